/*
 * An abstract base for tweens. It keeps the timing fields and leaves playing, stopping and
 * callback handling to subclasses. Its convenience overloads route to the abstract Play and
 * PlayReverse with "oncomplete" as the callback type.
 */
using UnityEngine;
using System;

/// <summary>
/// Class <c>BaseTweenable</c> - Base of every tween: timing, callbacks and the play methods that <c>Tweenable</c> fills in.
/// </summary>
public abstract class BaseTweenable : MonoBehaviour, iTweenable
{
    [SerializeField]
    protected float time = 1f;

    [SerializeField]
    protected float tweenDelay;

    public iTween.LoopType loopType = iTween.LoopType.none;

    [SerializeField]
    protected bool isReversible;

    /// <summary>
    /// Starts true, so a fresh tween counts as playing forward.
    /// </summary>
    protected bool forward = true;

    protected TweenCallback onStartEventCallback;
    protected TweenCallback onCompleteEventCallback;

    /// <summary>
    /// Total run time including the start delay, e.g. time 1 with tweenDelay 0.5 gives 1.5.
    /// </summary>
    public float Duration
    {
        get
        {
            return time + tweenDelay;
        }
    }

    public abstract MonoBehaviour tweenBehavior { get; }

    public abstract TweenCallback OnStartEventCallback { get; set; }

    public abstract TweenCallback OnCompleteEventCallback { get; set; }

    public abstract void ResetCallbacks();

    public abstract void Play();

    public abstract void PlayReverse();

    public abstract void Play(Action callback, string callbackType);

    public abstract void PlayReverse(Action callback, string callbackType);

    /// <summary>
    /// The callback fires on completion because "oncomplete" is the callback type passed on.
    /// </summary>
    public void Play(Action callback)
    {
        Play(callback, "oncomplete");
    }

    public void PlayReverse(Action callback)
    {
        PlayReverse(callback, "oncomplete");
    }

    /// <summary>
    /// Binds at run time against the concrete type, so the subclass's own SetFrom(Vector3) is the
    /// one that runs.
    /// </summary>
    public void SetFrom(Vector3 value)
    {
        ((dynamic)this).SetFrom(value);
    }

    public abstract void ResetTweener();

    public abstract void StopTween();

    protected abstract void OnCompleteCallback();

    protected abstract void OnStartCallback();
}
