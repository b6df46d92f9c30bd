/*
 * Tweens a RectTransform's localScale, relative to its parent. Awake caches the RectTransform and
 * may play at once, and UpdateValue writes each tweened vector.
 */
using UnityEngine;

public class TweenRectScale : Tweenable<Vector3, RectTransform> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<RectTransform>();
        if (playOnStart)
        {
            Play();
        }
    }

    protected override void UpdateValue(Vector3 value)
    {
        component.localScale = value;
    }

    public override void SetFrom(Vector3 value)
    {
        from = value;
    }

    public override void SetTo(Vector3 value)
    {
        to = value;
    }
}
