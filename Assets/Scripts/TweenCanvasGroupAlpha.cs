/*
 * Tweens a CanvasGroup's alpha. Awake caches the CanvasGroup as the tween's component and, if
 * playOnStart is set, plays at once. UpdateValue writes each tweened value to alpha.
 */
using UnityEngine;

public class TweenCanvasGroupAlpha : Tweenable<float, CanvasGroup> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<CanvasGroup>();
        if (playOnStart)
        {
            Play();
        }
    }

    protected override void UpdateValue(float value)
    {
        component.alpha = value;
    }

    public override void SetFrom(float value)
    {
        from = value;
    }

    public override void SetTo(float value)
    {
        to = value;
    }
}
