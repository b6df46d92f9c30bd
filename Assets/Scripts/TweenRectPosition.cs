/*
 * Tweens a RectTransform's anchoredPosition, which is measured from its anchors and not in world
 * space. Awake caches the RectTransform and may play at once.
 */
using UnityEngine;

public class TweenRectPosition : Tweenable<Vector2, RectTransform> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<RectTransform>();
        if (playOnStart)
        {
            Play();
        }
    }

    protected override void UpdateValue(Vector2 value)
    {
        component.anchoredPosition = value;
    }

    public override void SetFrom(Vector2 value)
    {
        from = value;
    }

    public override void SetTo(Vector2 value)
    {
        to = value;
    }
}
