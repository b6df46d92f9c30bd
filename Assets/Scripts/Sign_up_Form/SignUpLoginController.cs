/*
 * Shows and hides a pop-up by chaining the tweens in popElements so each one starts when the
 * previous one ends. OpenPopUp links element i to play element i+1, and the last one reports
 * OnCompleteSequence to this object, so with three elements it runs 0, 1, 2 and then the callback.
 * ClosePopup links them the other way and plays them in reverse from the last. OnSignUp and
 * OnLogin pass the choice to UIController.
 */
using System;
using UnityEngine;

public class SignUpLoginController : SelectableGroup, ITweenableGroup {
  public BaseTweenable[] popElements;

  public void OpenPopUp(Action actionCallback) {
    // The object is switched on first so its tweens can run, in both directions.
    if (this.gameObject.activeSelf == false) {
      this.gameObject.SetActive(true);
    }
    for (int i = 0; i < popElements.Length; i++) {
      if (i < (popElements.Length - 1)) {
        popElements[i].OnCompleteEventCallback = new TweenCallback {
          eventReceiver = popElements[i + 1].tweenBehavior.gameObject,
          callback = "Play"
        };
      }
      else {
        popElements[i].OnCompleteEventCallback = new TweenCallback {
          eventReceiver = this.gameObject,
          callback = "OnCompleteSequence"
        };
      }
    }

    // Stored before the first tween starts, so it is in place when OnCompleteSequence arrives at
    // the end of the chain.
    onCompleteSequence = actionCallback;

    popElements[0].Play();
  }

  public void ClosePopup (Action actionCallback) {
    if (this.gameObject.activeSelf == false) {
      this.gameObject.SetActive(true);
    }
    for (int i = (popElements.Length - 1); i > -1; i--) {
      if (i > 0) {
        popElements[i].OnCompleteEventCallback = new TweenCallback {
          eventReceiver = popElements[i - 1].tweenBehavior.gameObject,
          callback = "PlayReverse"
        };
      }
      else {
        popElements[i].OnCompleteEventCallback = new TweenCallback {
          eventReceiver = this.gameObject,
          callback = "OnCompleteSequence"
        };
      }
    }

    onCompleteSequence = actionCallback;

    popElements [popElements.Length - 1].PlayReverse();
  }

  public void OnSignUp () {
    UIController.Instance.OnSignUp();
  }

  public void OnLogin() {
    UIController.Instance.OnEmailLogin();
  }
}
