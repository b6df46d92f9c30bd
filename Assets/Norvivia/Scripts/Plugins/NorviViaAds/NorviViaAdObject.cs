/*
 * Holds one ad's name, link, text and image, set by Initialize, and shows or closes the ad by
 * switching its GameObject on or off. Each callback overload first runs its plain counterpart,
 * then invokes the callback straight away in the same call when one is given. Subclasses can
 * override any step.
 */
using System;
using UnityEngine;

/// <summary>
/// The default INorviViaAdObject: holds the ad's name, link, text and image; shows and closes by activation.
/// </summary>
public abstract class NorviViaAdObject : MonoBehaviour, INorviViaAdObject, INorviViaAd
{
    protected string _name;
    protected string link;
    protected string textAd;
    protected Texture2D imageAd;

    public string Name { get { return _name; } }
    public string Link { get { return link; } }
    public string TextAd { get { return textAd; } }
    public Texture2D ImageAd { get { return imageAd; } }

    /// <summary>
    /// Overwrites all four values at once; the getters return whatever the latest call stored,
    /// including null.
    /// </summary>
    public virtual void Initialize(string name, string link, string text, Texture2D texture)
    {
        _name = name;
        this.link = link;
        textAd = text;
        imageAd = texture;
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The callback runs right after activation, in the same frame, not after any later animation.
    /// </summary>
    public virtual void Show(Action callback)
    {
        Show();
        if (callback != null)
            callback();
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }

    public virtual void Close(Action callback)
    {
        Close();
        if (callback != null)
            callback();
    }

    public virtual void OpenLink()
    {
        // Opens the stored link as given; call Initialize first so it is set.
        Application.OpenURL(link);
    }

    public virtual void OpenLink(Action callback)
    {
        OpenLink();
        if (callback != null)
            callback();
    }
}
