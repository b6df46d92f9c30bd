/*
 * Tweens a LensFlare's brightness. Awake caches the LensFlare and, when playOnStart is set, plays
 * during Awake. UpdateValue assigns each tweened float.
 */
using UnityEngine;

public class TweenLensFlare : Tweenable<float, LensFlare> {

    [SerializeField]
    private bool playOnStart;

    protected virtual void Awake () {
        component = GetComponent<LensFlare>();
        if (playOnStart)
        {
            Play();
        }
    }

    protected override void UpdateValue(float value)
    {
        component.brightness = value;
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
