/*
 * Shows one answer bar: its letter, answer text and percent label, with a tweened slider for the
 * bar's fill. InitSlider sets the slider's range and the tween's from and to values and writes the
 * labels, but doesn't play the tween.
 */
using UnityEngine;
using UnityEngine.UI;
using AskSteve;

public class StatController : MonoBehaviour {
  [SerializeField]
  private Text percent;
  [SerializeField]
  private Text letter;
  [SerializeField]
  private Text answer;
  [SerializeField]
  private TweenSliderValue tweenSlider;

  /// <summary>
  /// Exposes the tween so callers can play it after InitSlider.
  /// </summary>
  public TweenSliderValue slider
  {
    get { return tweenSlider; }
  }

  public void AssignAnswer(string answer) {
    this.answer.text = answer;
  }

  /* USED WHEN SETTING THE ANSWER BAR AFTER THE SENT ANSWER HAS BEEN CONFIRMED TO HAVE BEEN SELECTED */
  public void InitSlider (float minValue, float maxValue, float from, float to, string letter, int displayedPercent) {
    tweenSlider.slider.minValue = minValue;
    tweenSlider.slider.maxValue = maxValue;

    tweenSlider.SetFrom(from);	
    tweenSlider.SetTo(to);

    this.letter.text = letter;

    // Example: to 0 with displayedPercent 40 shows "0%"; any other to shows "40%".
    if (to == 0) {
      percent.text = 0 + "%";
    }
    else {
      percent.text = displayedPercent + "%";
    }
  }

  public void OnValueChange (float val) {}
}
