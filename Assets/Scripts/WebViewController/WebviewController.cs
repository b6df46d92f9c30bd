/*
 * Shows and hides this panel by playing the inherited tween sequence forward or in reverse.
 * inTransition makes open and close calls that overlap a running tween return without effect.
 * OpenURL activates the object and stores an optional callback. Close plays the sequence in
 * reverse, and when it ends it runs that callback once, stops the loading icon and deactivates the
 * object.
 */
using System;
using UnityEngine;

public class WebviewController : SelectableGroup , ITweenableGroup
{
    private GameObject webViewObj;
    /// <summary>
    /// Set from the start of a forward or reverse play until its completion callback runs.
    /// </summary>
    bool inTransition;
    private Action backButton;

    public bool isOpen { get; private set; }
    public string currentURL { get; private set; }
    public string origin { get; private set; }

    [SerializeField]
    private TweenRectRotation loadingIcon;


    protected override void Awake()
    {
        base.Awake();
        webViewObj = new GameObject("new webViewObject");
    }

    public void OpenURL(string url)
    {
        OpenURL(url, false);
    }
    public void OpenURL(string url, bool show)
    {
        OpenURL(url, show, null);
    }
    public void OpenURL(string url, bool show, Action backButton)
    {
        if (inTransition)
            return;
        inTransition = true;
        this.backButton = backButton;

        gameObject.SetActive(true);
        PlayAtOnce(() =>
        {
            inTransition = false;
        });
    }
    [ContextMenu("Back")]
    public void Back()
    {
    }
    [ContextMenu("Forward")]
    public void Forward()
    {

    }
    public void Close()
    {
        if (inTransition)
            return;
        inTransition = true;


        Debug.Log("Closing:" + currentURL);

        PlayAtOnceReverse(() =>
        {
            if (this.backButton != null)
            {
                this.backButton();
                // Cleared so that a later Close without a new OpenURL does not run it again.
                this.backButton = null;
            }

            loadingIcon.StopTween();
            gameObject.SetActive(false);
            isOpen = false;
            inTransition = false;
        });
    }
}
