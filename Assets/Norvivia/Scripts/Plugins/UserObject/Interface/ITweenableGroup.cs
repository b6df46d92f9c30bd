/*
 * Contract for a keyed group of tweens on a GameObject. A single tween can be played by integer
 * id, or the whole group can play in sequence or all at once, forward or reversed. Each variant
 * can take an Action or a receiver object with a method name as its callback.
 */
using UnityEngine;
using System;

public interface ITweenableGroup
{
    string Key { get; }

    GameObject gameObject { get; }

    /// <summary>
    /// Default body shared with DisableObjects below: the `as` cast yields null when the
    /// implementer is not also an ISelectableGroup, so `?.` turns the call into a silent no-op.
    /// </summary>
    void EnableObjects() { (this as ISelectableGroup)?.EnableObjects(); }

    void DisableObjects() { (this as ISelectableGroup)?.DisableObjects(); }

    void Play(int id);

    void Play(int id, GameObject eventReceiver, string callback);

    void Play(int id, GameObject eventReceiver, string callback, Action actionCallback);

    void Play(int id, Action actionCallback);

    void PlaySequence();

    void PlaySequence(Action actionCallback);

    void PlaySequence(Action actionCallback, bool onStart);

    void PlayReverse(int id);

    void PlayReverse(int id, GameObject eventReceiver, string callback);

    void PlayReverse(int id, Action actionCallback);

    void PlayReverse(int id, GameObject eventReceiver, string callback, Action actionCallback);

    void PlaySequenceReverse(Action actionCallback);

    void PlaySequenceReverse(Action actionCallback, bool onStart);

    void PlayAtOnce();

    void PlayAtOnce(Action actionCallback);

    void PlayAtOnce(Action actionCallback, bool onStart);

    void PlayAtOnceReverse();

    void PlayAtOnceReverse(Action actionCallback);

    void PlayAtOnceReverse(Action actionCallback, bool onStart);

    void ResetTweeners();

    void SetOnStartEvent(Action callback);
}
