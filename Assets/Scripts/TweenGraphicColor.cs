/*
 * Tweens the color of any UI Graphic, such as an Image or a Text. Awake caches the Graphic and may
 * play at once, and UpdateValue writes each value to color.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenGraphicColor : Tweenable<Color, Graphic> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<Graphic>();
        if (playOnStart)
        {
            Play();
        }
    }

    protected override void UpdateValue(Color value)
    {
        component.color = value;
    }

    public override void SetFrom(Color value)
    {
        from = value;
    }

    public override void SetTo(Color value)
    {
        to = value;
    }
}
