/*
 * Runs two lens flares that pulse without end on the splash screen and fades them out before the
 * group's own sequence. Awake saves each flare's brightness range and duration, sets pingPong
 * looping on flare brightness and position, and starts all four tweens. PlaySequence stops the
 * brightness loops, fades both flares from their current brightness to zero, then runs the base
 * sequence. When that finishes it puts back the saved range, looping and duration before calling
 * the caller's callback.
 */
using System;
using UnityEngine;

public class SplashScreenController : TweenableGroup, ITweenableGroup {

  [SerializeField]
  private TweenTransformPosition flarePosition1;
  [SerializeField]
  private TweenLensFlare lensflare1;
  [SerializeField]
  private TweenTransformPosition flarePosition2;
  [SerializeField]
  private TweenLensFlare lensflare2;

  private float defaultLensBrightness;
  private float defaultToLensBrightness;
  private float defaultFlareTime;

  private float defaultFlareTime2;
  private float defaultLensBrightness2;
  private float defaultToLensBrightness2;

  private float currentBrightness;
  private float currentBrightness2;

  protected override void Awake () {
    base.Awake();

    // The saved values are what PlaySequence restores once its fade-out is done.
    defaultFlareTime = lensflare1.Duration;
    defaultFlareTime2 = lensflare2.Duration;
    flarePosition1.loopType = iTween.LoopType.pingPong;
    lensflare1.loopType = iTween.LoopType.pingPong;

    flarePosition2.loopType = iTween.LoopType.pingPong;
    lensflare2.loopType = iTween.LoopType.pingPong;

    defaultLensBrightness = lensflare1.From;
    defaultToLensBrightness = lensflare1.To;

    defaultLensBrightness2 = lensflare2.From;
    defaultToLensBrightness2 = lensflare2.To;

    lensflare1.Play();
    flarePosition1.Play();

    lensflare2.Play();
    flarePosition2.Play();
  }

  public override void PlaySequence (Action actionCallback) {

    // Brightness is read before StopTween and written back after it, so the fade starts from the
    // brightness on screen at that moment.
    currentBrightness = lensflare1.GetComponent<LensFlare> ().brightness;
    currentBrightness2 = lensflare2.GetComponent<LensFlare> ().brightness;
    lensflare1.StopTween ();
    lensflare2.StopTween ();
    lensflare1.GetComponent<LensFlare> ().brightness = currentBrightness;
    lensflare2.GetComponent<LensFlare> ().brightness = currentBrightness2;

    lensflare1.loopType = iTween.LoopType.none;
    lensflare2.loopType = iTween.LoopType.none;

    lensflare1.SetFrom(currentBrightness);
    lensflare1.SetTo(0f);

    lensflare2.SetFrom(currentBrightness2);
    lensflare2.SetTo(0f);

    // The flares fade over 2 and 3 seconds; the second fade is started from the first flare's
    // "onstart" callback, and the base sequence runs on the second flare's "oncomplete".
    lensflare1.SetDuration(2f);
    lensflare2.SetDuration(3f);

    lensflare1.Play(() => {
      lensflare2.Play(() => {

        base.PlaySequence(() => {

          // The settings are restored but the tweens are not replayed here.
          lensflare1.SetFrom(defaultLensBrightness);
          lensflare1.SetTo(defaultToLensBrightness);
          lensflare1.loopType = iTween.LoopType.pingPong;

          lensflare2.SetFrom(defaultLensBrightness2);
          lensflare2.SetTo(defaultToLensBrightness2);
          lensflare2.loopType = iTween.LoopType.pingPong;

          lensflare1.SetDuration(defaultFlareTime);
          lensflare2.SetDuration(defaultFlareTime2);

          actionCallback();
        });
      }, "oncomplete");
    }, "onstart");
  }
}
