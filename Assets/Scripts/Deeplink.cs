/*
 * Keeps a single persistent deep-link manager. Init moves any link saved in PlayerPrefs into link
 * and deletes the saved key. Get asks the social SDK for a link. Links whose query has request_ids
 * are passed on unchanged with false; other links are unescaped and passed on with true, but only
 * when they differ from the saved link.
 */
using System;
using UnityEngine;
using AskSteve;

public class Deeplink : MonoBehaviour {

    static Deeplink instance;

    public string link { get; private set; }
    bool isInitialised;

    /// <summary>
    /// Created on first use under a new object that is kept across scene loads.
    /// </summary>
    public static Deeplink Manager
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("DeeplinkManager").AddComponent<Deeplink>();
                instance.Init();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    void Awake()
    {
        if (!isInitialised)
            Init();
    }

    /// <summary>
    /// Reads the saved link and removes it, so a link survives one restart only. When no key
    /// exists, link keeps its current value.
    /// </summary>
    public void Init()
    {
        link = PlayerPrefs.GetString("deepLink", link);
        if (PlayerPrefs.HasKey("deepLink"))
            PlayerPrefs.DeleteKey("deepLink");
        isInitialised = true;
    }

    /// <summary>
    /// With isPause true the link is reported but not saved, so it is not carried to the next
    /// launch. A link equal to the saved one, or to link when nothing is saved, is dropped without
    /// a callback. new Uri throws on a message that is not an absolute URI.
    /// </summary>
    public void Get(Action<bool, string> callback, bool isPause)
    {
        AskSteveFacebook.GetDeeplink((bool success, string message) =>
        {
            if (success)
            {
                NorviviaDebugger.DebugLog("message:" + message, this);
                if (!string.IsNullOrEmpty(message))
                {
                    Uri uri = new Uri(message);
                    int getIndex = uri.Query.IndexOf("request_ids");
                    if (getIndex != -1)
                    {
                        NorviviaDebugger.DebugLog(message + ", index:" + getIndex, this);
                        if (callback != null)
                            callback(false, message);
                    }
                    else
                    {
                        NorviviaDebugger.DebugLog(message + ", index:" + getIndex, this);
                        string data = WWW.UnEscapeURL(message);
                        if (PlayerPrefs.GetString("deepLink", link) != data)
                        {
                            if(!isPause)
                                PlayerPrefs.SetString("deepLink", data);
                            if (callback != null)
                                callback(true, data);
                        }
                    }
                }
            }
        });
    }
}
