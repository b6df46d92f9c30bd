/*
 * Extends the ad data contract with setup, show, close and link-opening actions, each optionally
 * followed by a callback.
 */
using UnityEngine;

public interface INorviViaAdObject : INorviViaAd
{
    void Initialize(string name, string link, string text, Texture2D texture);

    void Show();

    void Show(System.Action callback);

    void Close();

    void Close(System.Action callback);

    void OpenLink();

    void OpenLink(System.Action callback);
}
