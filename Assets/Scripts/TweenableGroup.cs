/*
 * Runs an ordered array of tweeners as one unit registered under a string key: single tweens by
 * index, chained sequences forward or backward, or all together. Sequences are built by rewriting
 * each tweener's complete callback so that, when it finishes, iTween sends "Play" or "PlayReverse"
 * to the next tweener's GameObject, and the final one sends "OnCompleteSequence" to this group.
 * The caller's action is kept in onCompleteSequence or onStartSequence and run once by
 * OnCompleteSequence or OnStartSequence, which then clear it. Callback links stay on the tweeners
 * after a run until they are overwritten or ResetCallbacks is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class TweenableGroup : MonoBehaviour, ITweenableGroup{

    /// <summary>
    /// Lookup key in iTweenManager; a second group with the same key is not registered.
    /// </summary>
    [SerializeField]
    protected string key;

    /// <summary>
    /// Order matters: sequences walk it front to back, or back to front in reverse. Only PlayAtOnce
    /// and ResetTweeners skip null entries; the other methods use entries directly.
    /// </summary>
    [SerializeField]
    protected BaseTweenable[] tweenable;

    /// <summary>
    /// Action for the current sequence, run and cleared by OnCompleteSequence.
    /// </summary>
    protected Action onCompleteSequence;
    /// <summary>
    /// Set by SetOnStartEvent or the onStart overloads; the plain sequence methods run it at their
    /// start and clear it.
    /// </summary>
    protected Action onStartSequence;

    protected bool animating;

    public string Key
    {
        get
        {
            return key;
        }
    }

    #region TweenableGroup singular methods

    #region Play virtual methods
    /// <summary>
    /// Activates this group's own GameObject if it is inactive itself (activeSelf ignores parents),
    /// and leaves the tweener's current callbacks as they are, so a complete link set by an earlier
    /// sequence still fires.
    /// </summary>
    public virtual void Play(int id)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].Play();
    }

    /// <summary>
    /// Replaces the complete callback with a message to eventReceiver and drops any stored
    /// delegate; the start callback is left as it was.
    /// </summary>
    public virtual void Play(int id, GameObject eventReceiver, string callback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = eventReceiver,
            callback = callback
        };

        tweenable[id].Play();
    }

    /// <summary>
    /// The delegate only runs if the named message reaches a tweener's OnCompleteCallback; with
    /// another receiver or name it is just stored.
    /// </summary>
    public virtual void Play(int id, GameObject eventReceiver, string callback, Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = eventReceiver,
            callback = callback,
            actionCallback = actionCallback
        };

        tweenable[id].Play();
    }

    /// <summary>
    /// Points the complete message at the tweener's own GameObject and OnCompleteCallback, which
    /// invokes actionCallback once and clears it.
    /// </summary>
    public virtual void Play(int id, Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = tweenable[id].tweenBehavior.gameObject,
            callback = "OnCompleteCallback",
            actionCallback = actionCallback
        };

        tweenable[id].Play();
    }
    #endregion
    #region Reverse virtual methods
    /// <summary>
    /// Reverse counterpart of Play(id); existing callbacks stay in place.
    /// </summary>
    public virtual void PlayReverse(int id)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].PlayReverse();
    }

    /// <summary>
    /// Same routing as Play(id, eventReceiver, callback) but runs to→from.
    /// </summary>
    public virtual void PlayReverse(int id, GameObject eventReceiver, string callback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = eventReceiver,
            callback = callback
        };

        tweenable[id].PlayReverse();
    }

    /// <summary>
    /// Same routing as Play(id, Action) but runs to→from.
    /// </summary>
    public virtual void PlayReverse(int id, Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = tweenable[id].tweenBehavior.gameObject,
            callback = "OnCompleteCallback",
            actionCallback = actionCallback
        };

        tweenable[id].PlayReverse();
    }

    /// <summary>
    /// Same routing as the four-argument Play but runs to→from.
    /// </summary>
    public virtual void PlayReverse(int id, GameObject eventReceiver, string callback, Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        tweenable[id].OnCompleteEventCallback = new TweenCallback()
        {
            eventReceiver = eventReceiver,
            callback = callback,
            actionCallback = actionCallback
        };

        tweenable[id].PlayReverse();
    }
    #endregion

    #endregion

    #region TweenableGroup multiple methods

    #region Sequence virtual methods
    /// <summary>
    /// Runs the sequence with no end action; a pending onStartSequence still runs first.
    /// </summary>
    public virtual void PlaySequence()
    {
        PlaySequence(null);
    }

    /// <summary>
    /// Needs at least one tweener, since tweenable[0] is started directly. Example with three: 0
    /// completes → Play on 1's object, 1 → Play on 2's, 2 → OnCompleteSequence on this group. Start
    /// callbacks are not touched.
    /// </summary>
    public virtual void PlaySequence(Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // A start action set by SetOnStartEvent fires here, before any tween runs, and is cleared
        // so it fires once.
        if (onStartSequence != null)
        {
            onStartSequence();
            onStartSequence = null;
        }

        for (var i = 0; i < tweenable.Length; i++)
        {
            if (i < tweenable.Length - 1)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = tweenable[i + 1].tweenBehavior.gameObject,
                    callback = "Play"
                };
            }
            else
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = gameObject,
                    callback = "OnCompleteSequence"
                };
            }
        }

        // Overwrites any earlier pending action; a null action makes OnCompleteSequence do
        // nothing.
        onCompleteSequence = actionCallback;

        tweenable[0].Play();
    }

    /// <summary>
    /// Chains every tweener except indexToSkip. Example with four and indexToSkip 1: 0 → 2, 2 → 3,
    /// 3 → OnCompleteSequence, and 0 starts. With indexToSkip 3, tweener 2 ends the chain. An index
    /// outside the array skips nothing.
    /// </summary>
    public virtual void PlaySequenceWithSkip(Action actionCallback, int indexToSkip)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (onStartSequence != null)
        {
            onStartSequence();
            onStartSequence = null;
        }

        for (var i = 0; i < tweenable.Length; i++)
        {
            if (i < tweenable.Length - 1)
            {
                var onCompleteEvent = new TweenCallback();
                if (indexToSkip != i)
                {
                    if (indexToSkip != i + 1)
                    {
                        onCompleteEvent.eventReceiver = tweenable[i + 1].tweenBehavior.gameObject;
                        onCompleteEvent.callback = "Play";
                    }
                    else
                    {
                        if (indexToSkip + 1 < tweenable.Length)
                        {
                            onCompleteEvent.eventReceiver = tweenable[indexToSkip + 1].tweenBehavior.gameObject;
                            onCompleteEvent.callback = "Play";
                        }
                        else
                        {
                            onCompleteEvent.eventReceiver = gameObject;
                            onCompleteEvent.callback = "OnCompleteSequence";
                        }
                    }

                    tweenable[i].OnCompleteEventCallback = onCompleteEvent;
                }
                else
                {
                    // The skipped tweener's own callback is left unchanged, and no link points to
                    // it.
                    continue;
                }
            }
            else if (indexToSkip != i)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = gameObject,
                    callback = "OnCompleteSequence"
                };
            }
        }

        onCompleteSequence = actionCallback;

        // Starts the lowest index that is not skipped; with indexToSkip 0 that is 1.
        for (var i = 0; i < tweenable.Length; i++)
        {
            if (indexToSkip != i)
            {
                tweenable[i].Play();
                break;
            }
            else
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Links run from the highest index down with PlayReverse. Example with four and indexToSkip 2:
    /// 3 → 1, 1 → 0, 0 → OnCompleteSequence, and 3 starts. With indexToSkip 0, tweener 1 ends the
    /// chain.
    /// </summary>
    public virtual void PlaySequenceReverseWithSkip(Action actionCallback, int indexToSkip)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (onStartSequence != null)
        {
            onStartSequence();
            onStartSequence = null;
        }

        for (var i = tweenable.Length - 1; i > -1; i--)
        {
            if(i>0)
            {
                var onCompleteEvent = new TweenCallback();
                if (indexToSkip != i)
                {
                    if(indexToSkip != i -1)
                    {
                        onCompleteEvent.eventReceiver = tweenable[i-1].tweenBehavior.gameObject;
                        onCompleteEvent.callback = "PlayReverse";
                    }
                    else
                    {
                        if(indexToSkip - 1 >= 0)
                        {
                            onCompleteEvent.eventReceiver = tweenable[indexToSkip - 1].tweenBehavior.gameObject;
                            onCompleteEvent.callback = "PlayReverse";
                        }
                        else
                        {
                            onCompleteEvent.eventReceiver = gameObject;
                            onCompleteEvent.callback = "OnCompleteSequence";
                        }
                    }

                    tweenable[i].OnCompleteEventCallback = onCompleteEvent;
                }
                else
                {
                    continue;
                }
            }
            else if(indexToSkip != i)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback() { eventReceiver = gameObject, callback = "OnCompleteSequence" };
            }
        }

        onCompleteSequence = actionCallback;

        // Starts the highest index that is not skipped.
        for(var i = tweenable.Length - 1; i > -1; i--)
        {
            if(indexToSkip != i)
            {
                tweenable[i].PlayReverse();
                break;
            }
            else
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Needs at least one tweener; the last one starts, each completion sends PlayReverse to the
    /// one before it, and index 0 ends the sequence.
    /// </summary>
    public virtual void PlaySequenceReverse(Action actionCallback)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (onStartSequence != null)
        {
            onStartSequence();
            onStartSequence = null;
        }

        for (var i = tweenable.Length-1; i > -1; i--)
        {
            if (i > 0)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = tweenable[i - 1].tweenBehavior.gameObject,
                    callback = "PlayReverse"
                };
            }
            else
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = gameObject,
                    callback = "OnCompleteSequence"
                };
            }
        }

        onCompleteSequence = actionCallback;

        tweenable[tweenable.Length - 1].PlayReverse();
    }

    /// <summary>
    /// With onStart true the action is tied to the start of the last tweener, not the first, and
    /// that tweener's complete callback is left unchanged; with onStart false it chains like
    /// PlaySequence(Action). It never runs a pending onStartSequence at entry, and onStart true
    /// overwrites it.
    /// </summary>
    public virtual void PlaySequence(Action actionCallback, bool onStart)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        for (var i = 0; i < tweenable.Length; i++)
        {
            if (i < tweenable.Length - 1)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = tweenable[i + 1].tweenBehavior.gameObject,
                    callback = "Play"
                };
            }
            else
            {
                var tweenCallback = new TweenCallback()
                {
                    eventReceiver = gameObject,
                    callback = onStart ? "OnStartSequence" : "OnCompleteSequence"
                };

                if (!onStart)
                {
                    tweenable[i].OnCompleteEventCallback = tweenCallback;
                }
                else
                {
                    // OnStartSequence runs when this final tweener begins, after the earlier ones
                    // have completed in turn.
                    tweenable[i].OnStartEventCallback = tweenCallback;
                }
            }
        }

        if (!onStart)
        {
            onCompleteSequence = actionCallback;
        }
        else
        {
            onStartSequence = actionCallback;
        }

        tweenable[0].Play();
    }

    /// <summary>
    /// Reverse of the overload above: the start event goes on tweener 0, the last one to play.
    /// </summary>
    public virtual void PlaySequenceReverse(Action actionCallback, bool onStart)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        for (var i = tweenable.Length-1; i > -1; i--)
        {
            if (i > 0)
            {
                tweenable[i].OnCompleteEventCallback = new TweenCallback()
                {
                    eventReceiver = tweenable[i - 1].tweenBehavior.gameObject,
                    callback = "PlayReverse"
                };
            }
            else
            {
                var tweenCallback = new TweenCallback()
                {
                    eventReceiver = gameObject,
                    callback = onStart ? "OnStartSequence" : "OnCompleteSequence"
                };

                if (!onStart)
                {
                    tweenable[i].OnCompleteEventCallback = tweenCallback;
                }
                else
                {
                    tweenable[i].OnStartEventCallback = tweenCallback;
                }
            }
        }

        if (!onStart)
        {
            onCompleteSequence = actionCallback;
        }
        else
        {
            onStartSequence = actionCallback;
        }

        tweenable[tweenable.Length-1].PlayReverse();
    }
    #endregion

    #region Play at once virtual methods

    /// <summary>
    /// Starts every non-null tweener together after clearing its callbacks, so links left by
    /// earlier sequences do not fire.
    /// </summary>
    public virtual void PlayAtOnce()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        for (var i = 0; i < tweenable.Length; i++)
        {
            if (tweenable[i] == null) continue;
            tweenable[i].ResetCallbacks();
            tweenable[i].Play();
        }
    }

    public virtual void PlayAtOnce(Action actionCallback)
    {
        PlayAtOnce(actionCallback, false);
    }

    /// <summary>
    /// Sorts the non-null tweeners by Duration alone, ascending. With onStart the action rides the
    /// shortest one's onstart; otherwise it rides the longest one's oncomplete. Example: durations
    /// 0.5, 2, 1 sort to 0.5, 1, 2, and the action goes on the 2 s tween. If every slot is null,
    /// nothing plays and the action never runs.
    /// </summary>
    public virtual void PlayAtOnce(Action actionCallback,bool onStart)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        var sortMethod = new SortByDuration();

        var tempTween = new List<iTweenable>();

        foreach (var tween in tweenable)
        {
            if (tween == null) continue;   // slots not filled yet, as in ResetTweeners
            tween.ResetCallbacks();
            tempTween.Add(tween);
        }

        tempTween.Sort(sortMethod);

        for(var i = 0; i < tempTween.Count; i++)
        {
            if (onStart)
            {
                if (i == 0)
                {
                    // The delegate overload skips the isReversible toggle, unlike the plain Play
                    // used for the others.
                    tempTween[i].Play(actionCallback, "onstart");
                }
                else
                {
                    tempTween[i].Play();
                }
            }
            else
            {
                if (i == tempTween.Count - 1)
                {
                    tempTween[i].Play(actionCallback, "oncomplete");
                }
                else
                {
                    tempTween[i].Play();
                }
            }
        }
    }

    #endregion

    #region Reverse Play at once virtual methods

    /// <summary>
    /// Each non-null tweener clears its callbacks and runs to→from.
    /// </summary>
    public virtual void PlayAtOnceReverse()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        for (var i = tweenable.Length-1; i > -1; i--)
        {
            if (tweenable[i] == null) continue;
            tweenable[i].ResetCallbacks();
            tweenable[i].PlayReverse();
        }
    }

    public virtual void PlayAtOnceReverse(Action actionCallback)
    {
        PlayAtOnceReverse(actionCallback, false);
    }

    /// <summary>
    /// Mirror of PlayAtOnce(Action, bool) using PlayReverse; the same Duration order picks the
    /// tweener that carries the action.
    /// </summary>
    public virtual void PlayAtOnceReverse(Action actionCallback,bool onStart)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        var sortMethod = new SortByDuration();

        var tempTween = new List<iTweenable>();

        foreach (var tween in tweenable)
        {
            if (tween == null) continue;   // slots not filled yet, as in ResetTweeners
            tween.ResetCallbacks();
            tempTween.Add(tween);
        }

        tempTween.Sort(sortMethod);

        for (var i = 0; i < tempTween.Count; i++)
        {
            if(onStart)
            {
                if (i == 0)
                {
                    tempTween[i].PlayReverse(actionCallback, "onstart");
                }
                else
                {
                    tempTween[i].PlayReverse();
                }
            }
            else
            {
                if (i == tempTween.Count - 1)
                {
                    tempTween[i].PlayReverse(actionCallback, "oncomplete");
                }
                else
                {
                    tempTween[i].PlayReverse();
                }
            }
        }
    }

    #endregion

    #endregion

    #region ResetTweeners method
    /// <summary>
    /// Snaps each non-null tweener to its from value without stopping tweens already running.
    /// </summary>
    public virtual void ResetTweeners()
    {
        foreach(var tween in tweenable)
        {
            if (tween != null) tween.ResetTweener();   // a category menu not filled yet holds empty slots
        }
    }
    #endregion

    #region SetEvent methods

    /// <summary>
    /// Replaces any pending start action; the next plain sequence call runs it at its start, or
    /// OnStartSequence does.
    /// </summary>
    public virtual void SetOnStartEvent(Action callback)
    {
        onStartSequence = callback;
    }

    #endregion

    #region Default methods
    /// <summary>
    /// key is read only here, so changing it later does not move the group in the manager.
    /// </summary>
    protected virtual void Awake()
    {
        this.AddToGroups();
    }

    /// <summary>
    /// Target of the "OnCompleteSequence" message from the final tweener; runs the action once and
    /// clears it, so a second arrival does nothing.
    /// </summary>
    protected virtual void OnCompleteSequence()
    {
        if (onCompleteSequence != null)
        {
            onCompleteSequence();
            onCompleteSequence = null;
        }
    }

    /// <summary>
    /// Target of the "OnStartSequence" message; same run-once rule.
    /// </summary>
    protected virtual void OnStartSequence()
    {
        if(onStartSequence != null)
        {
            onStartSequence();
            onStartSequence = null;
        }
    }

    #endregion
}
