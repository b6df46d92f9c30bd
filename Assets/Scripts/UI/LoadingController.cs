using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The loading overlay: shown while the app waits, with an optional close button and progress bar.
/// </summary>
public class LoadingController : MonoBehaviour
{
    [SerializeField]
    private GameObject closeButton;
    [SerializeField]
    private Slider progressBar;

    private Action onClose;

    public void OnLoading()
    {
        OnLoading(false, null);
    }

    public void OnLoading(bool withCloseButton)
    {
        OnLoading(withCloseButton, null);
    }

    /// <summary>
    /// Each call replaces the previous close callback, and a call without one drops it. The
    /// progress bar is hidden unless OnLoadingProgress shows it.
    /// </summary>
    public void OnLoading(bool withCloseButton, Action callback)
    {
        onClose = callback;
        closeButton.SetActive(withCloseButton);
        progressBar.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void OnLoadingProgress(bool withCloseButton, Action callback, float min, float max, float val)
    {
        OnLoading(withCloseButton, callback);
        progressBar.minValue = min;
        progressBar.maxValue = max;
        progressBar.value = val;
        progressBar.gameObject.SetActive(true);
    }

    public void UpdateProgress(float val)
    {
        progressBar.value = val;
    }

    public void OffLoading()
    {
        onClose = null;
        gameObject.SetActive(false);
    }

    // The close button: stops the loading and tells whoever started it.
    public void Close()
    {
        // Copied first because OffLoading clears onClose.
        Action callback = onClose;
        OffLoading();
        if (callback != null)
            callback();
    }
}
