/*
 * Each step of the tween reaches the abstract UpdateValue by message name through the "onupdate"
 * key, and the subclass writes the value into a component of type T1. Start and complete behaviour
 * comes from two TweenCallback fields that groups fill in before calling Play or PlayReverse, and
 * ResetCallbacks empties them. When isReversible is set, Play and PlayReverse share the forward
 * flag and flip direction on every call instead of always going one way.
 */
using UnityEngine;
using System;

/// <summary>
/// Class <c>Tweenable</c> - Class to animate values over time using the iTween library <c>ValueTo</c> method.
/// </summary>
public abstract class Tweenable <T,T1> : BaseTweenable, iTweenable
{

    /// <summary>
    /// Target of UpdateValue; a subclass must assign it before the first Play, as the transform
    /// tweens do in Awake, since every step writes through it.
    /// </summary>
    protected T1 component;

    [SerializeField]
    protected T from;
    [SerializeField]
    protected T to;

    /// <summary>
    /// Sent to iTween as the enum's name via ToString.
    /// </summary>
    [SerializeField]
    protected iTween.EaseType easing;

    public abstract void SetFrom(T value);
    public abstract void SetTo(T value);

    protected abstract void UpdateValue(T value);

    /// <summary>
    /// When true the tween runs in real time, unaffected by Time.timeScale.
    /// </summary>
    [SerializeField]
    protected bool ignoreTimeScale = true;

    /// <summary>
    /// Lets groups reach this component's GameObject, which is where chained sequence messages are
    /// sent.
    /// </summary>
    public override MonoBehaviour tweenBehavior
    {
        get
        {
            return this;
        }
    }

    public override TweenCallback OnStartEventCallback
    {
        get
        {
            return onStartEventCallback;
        }
        set
        {
            onStartEventCallback = value;
        }
    }

    public override TweenCallback OnCompleteEventCallback
    {
        get
        {
            return onCompleteEventCallback;
        }
        set
        {
            onCompleteEventCallback = value;
        }
    }

    public T From
    {
        get
        {
            return from;
        }
    }

    public T To
    {
        get
        {
            return to;
        }
    }

    /// <summary>
    /// Empty structs have HasCallback false, so the next Play sends no start or complete message
    /// and any stored delegates are dropped.
    /// </summary>
    public override void ResetCallbacks()
    {
        onStartEventCallback = new TweenCallback();
        onCompleteEventCallback = new TweenCallback();
    }

    /// <summary>
    /// Only read when a hash is built, so it takes effect on the next Play or PlayReverse.
    /// </summary>
    public void SetDuration(float val)
    {
        time = val;
    }

    /// <summary>
    /// With isReversible set, if forward is false it becomes true and the tween runs from→to; if
    /// forward is already true, PlayReverse runs to→from and forward ends false. Example: three
    /// Play calls in a row run forward, reverse, forward. Without isReversible every call runs
    /// from→to and forward is untouched.
    /// </summary>
    public override void Play()
    {
        if (isReversible)
        {
            if (!forward)
            {
                forward = true;
            }
            else
            {
                PlayReverse();
                forward = false;
                return;
            }
        }

        // A callback's keys go into the hash only when its HasCallback is true, so the four
        // branches cover each set/unset pair of start and complete callbacks and are otherwise
        // identical.
        if (onStartEventCallback.HasCallback && onCompleteEventCallback.HasCallback)
        {
            // The actionCallback delegates are not given to iTween; they run only when the named
            // message reaches OnStartCallback or OnCompleteCallback on a tweener.
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "onstart", onStartEventCallback.callback,
                "onstarttarget", onStartEventCallback.eventReceiver,
                "oncomplete", onCompleteEventCallback.callback,
                "oncompletetarget", onCompleteEventCallback.eventReceiver,
                "onupdate", "UpdateValue",
                "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
        else if (onStartEventCallback.HasCallback)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "onstart", onStartEventCallback.callback,
                "onstarttarget", onStartEventCallback.eventReceiver,
                "onupdate", "UpdateValue",
                 "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
        else if (onCompleteEventCallback.HasCallback)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "oncomplete", onCompleteEventCallback.callback,
                "oncompletetarget", onCompleteEventCallback.eventReceiver,
                "onupdate", "UpdateValue",
                "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
        else
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "onupdate", "UpdateValue",
                "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
    }

    /// <summary>
    /// Mirror of Play with from and to swapped. When reversible and forward is false, the call
    /// turns into a forward Play and forward ends true, so either method flips direction each time
    /// it is used.
    /// </summary>
    public override void PlayReverse()
    {
        if (isReversible)
        {
            if (forward)
            {
                forward = false;
            }
            else
            {
                Play();
                forward = true;
                return;
            }
        }
        if (onStartEventCallback.HasCallback && onCompleteEventCallback.HasCallback)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                 "from", to,
                 "to", from,
                 "onstart", onStartEventCallback.callback,
                 "onstarttarget", onStartEventCallback.eventReceiver,
                 "oncomplete", onCompleteEventCallback.callback,
                 "oncompletetarget", onCompleteEventCallback.eventReceiver,
                 "onupdate", "UpdateValue",
                 "easetype", easing.ToString(),
                 "ignoretimescale", ignoreTimeScale,
                 "time", time,
                 "delay", tweenDelay,
                 "looptype", loopType));

        }
        else if (onStartEventCallback.HasCallback)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", to,
                "to", from,
                "onstart", onStartEventCallback.callback,
                 "onstarttarget", onStartEventCallback.eventReceiver,
                "onupdate", "UpdateValue",
                 "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
        else if (onCompleteEventCallback.HasCallback)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", to,
                "to", from,
                "oncomplete", onCompleteEventCallback.callback,
                 "oncompletetarget", onCompleteEventCallback.eventReceiver,
                "onupdate", "UpdateValue",
                 "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
        else
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", to,
                "to", from,
                 "onupdate", "UpdateValue",
                 "easetype", easing.ToString(),
                "ignoretimescale", ignoreTimeScale,
                "time", time,
                "delay", tweenDelay,
                "looptype", loopType));
        }
    }

    /// <summary>
    /// Hands the delegate straight to iTween under the key in callbackType, with no stored
    /// TweenCallback and no isReversible toggle; groups pass "onstart" or "oncomplete".
    /// </summary>
    public override void Play(Action callback,string callbackType)
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", from,
            "to", to,
            callbackType, callback,
            "onupdate", "UpdateValue",
             "easetype", easing.ToString(),
            "ignoretimescale", ignoreTimeScale,
             "time", time,
            "delay", tweenDelay,
            "looptype", loopType));
    }

    /// <summary>
    /// Same as the delegate Play overload but runs to→from.
    /// </summary>
    public override void PlayReverse(Action callback, string callbackType)
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", to,
            "to", from,
            callbackType, callback,
            "onupdate", "UpdateValue",
             "easetype", easing.ToString(),
            "ignoretimescale", ignoreTimeScale,
             "time", time,
            "delay", tweenDelay,
            "looptype", loopType));
    }

    /// <summary>
    /// Writes from at once without starting a tween, and does not stop one already running.
    /// </summary>
    public override void ResetTweener()
    {
        UpdateValue(from);
    }

    /// <summary>
    /// iTween.Stop on the GameObject halts every iTween on it, including other tweeners on the same
    /// object.
    /// </summary>
    public override void StopTween()
    {
        iTween.Stop(gameObject);
    }

    /// <summary>
    /// Reached by message when a group names OnCompleteCallback on this object; runs the delegate
    /// once, then clears it so a later completion does not repeat it.
    /// </summary>
    protected override void OnCompleteCallback()
    {
        if (onCompleteEventCallback.actionCallback != null)
        {
            onCompleteEventCallback.actionCallback();
        }

        onCompleteEventCallback.actionCallback = null;
    }

    /// <summary>
    /// Same run-once rule as OnCompleteCallback, for the start event.
    /// </summary>
    protected override void OnStartCallback()
    {
        if (onStartEventCallback.actionCallback != null)
        {
            onStartEventCallback.actionCallback();
        }

        onStartEventCallback.actionCallback = null;
    }
}
