/*
 * Checks internet access in two stages. If Unity reports the network as not reachable, the
 * callback gets false at once; otherwise a coroutine run through CoroutineSurrogate fetches a URL
 * with WWW and reports whether it finished without an error. The three overloads differ only in
 * the URL (fixed or supplied) and in the callback shape, and the last one adds a message.
 */
using System.Collections;
using UnityEngine;
using System;

public static class InternetConnectivity
{
    /// <summary>
    /// The callback may run synchronously when no network is reported, or later once the request
    /// completes.
    /// </summary>
    public static void CheckReachability(Action<bool> callback)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            callback(false);
            return;
        }
        CoroutineSurrogate.StopCoroutine(_CheckReachability(callback));
        CoroutineSurrogate.StartCoroutine(_CheckReachability(callback));
    }

    static IEnumerator _CheckReachability(Action<bool> callback)
    {
        var w = new WWW("http://google.com");

        yield return w;

        // Response headers are only logged; success depends solely on w.error being empty, and the
        // body is not inspected.
        foreach (var entry in w.responseHeaders)
        {
            NorviviaDebugger.DebugLog(entry.Key + "=>" + entry.Value);
        }

        if (!string.IsNullOrEmpty(w.error))
        {
            callback(false);
        }
        else
        {
            callback(true);
        }

        CoroutineSurrogate.StopCoroutine(_CheckReachability(callback));
    }

    /// <summary>
    /// Same flow as the fixed-URL check, against the caller's URL.
    /// </summary>
    public static void CheckReachability(string url, Action<bool> callback)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            callback(false);
            return;
        }
        CoroutineSurrogate.StopCoroutine(_CheckReachability(url, callback));
        CoroutineSurrogate.StartCoroutine(_CheckReachability(url, callback));
    }

    static IEnumerator _CheckReachability(string url, Action<bool> callback)
    {
        var w = new WWW(url);

        yield return w;

        foreach (var entry in w.responseHeaders)
        {
            NorviviaDebugger.DebugLog(entry.Key + "=>" + entry.Value);
        }

        if (!string.IsNullOrEmpty(w.error))
        {
            callback(false);
        }
        else
        {
            callback(true);
        }

        CoroutineSurrogate.StopCoroutine(_CheckReachability(url, callback));
    }

    /// <summary>
    /// The message is null on success. A DNS failure is replaced by a hint to check the connection,
    /// and other WWW errors pass through unchanged.
    /// </summary>
    public static void CheckReachability(string url, Action<string, bool> callback)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            callback("No internet connection", false);
            return;
        }
        CoroutineSurrogate.StopCoroutine(_CheckReachability(url, callback));
        CoroutineSurrogate.StartCoroutine(_CheckReachability(url, callback));
    }

    static IEnumerator _CheckReachability(string url, Action<string, bool> callback)
    {
        var w = new WWW(url);

        yield return w;

        foreach (var entry in w.responseHeaders)
        {
            NorviviaDebugger.DebugLog(entry.Key + "=>" + entry.Value);
        }

        if (!string.IsNullOrEmpty(w.error))
        {
            if (w.error.Contains("Could not contact DNS servers"))
            {
                callback("Could not contact DNS servers. Please check your internet connection", false);
            }
            else
            {
                callback(w.error, false);
            }
        }
        else
        {
            callback(null, true);
        }

        CoroutineSurrogate.StopCoroutine(_CheckReachability(url, callback));
    }
}
