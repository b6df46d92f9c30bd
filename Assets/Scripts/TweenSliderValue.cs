/*
 * Tweens a Slider's value, and the slider property exposes the cached Slider. Awake caches it and
 * may play at once. The Slider clamps each value to its minValue and maxValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenSliderValue : Tweenable<float, Slider> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<Slider>();
        if (playOnStart)
        {
            Play();
        }
    }

    public Slider slider
    {
        get
        {
            return component;
        }
    }

    protected override void UpdateValue(float value)
    {
        component.value = value;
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
