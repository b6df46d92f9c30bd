/*
 * Bundles a message target, a method name and an optional delegate for one start or complete event
 * of a tween.
 */
using UnityEngine;
[System.Serializable]
public struct TweenCallback {
    public GameObject eventReceiver;
    public string callback;
    public System.Action actionCallback;

    public TweenCallback(GameObject eventReceiver = null, string callback = null, System.Action actionCallback = null)
    {
        this.eventReceiver = eventReceiver;
        this.callback = callback;
        this.actionCallback = actionCallback;
    }

    public bool HasCallback
    {
        get
        {
            // The delegate does not count here, and a default instance gives false.
            return eventReceiver != null && !string.IsNullOrEmpty(callback);
        }
    }
}
