/*
 * A tutorial panel that closes with its reverse animation and then runs a one-time close callback.
 */
using UnityEngine;
using System;

public class FTUETutorial : SelectableGroup, ITweenableGroup {
	public static int ftue_tutorialIndex = 1;
	Action onBack;

	bool inTransistion = false;
	bool isProcessing = false;

	Action closeCallback;

	public void SetCallback(Action closeCallback){
		this.closeCallback = closeCallback;
	}

	public override void PlaySequence(Action actionCallback){
		animating = true;
		base.PlaySequence (() => {
			actionCallback();
			animating = false;
		});
	}

	/// <summary>
	/// The panel is hidden only after the caller's action has run.
	/// </summary>
	public override void PlaySequenceReverse(Action actionCallback){
		animating = true;
		base.PlaySequenceReverse (() => {
			actionCallback();
			this.gameObject.SetActive(false);
			animating = false;
		});
	}

	/// <summary>
	/// The animating flag makes Close do nothing during an animation, and the callback is cleared
	/// after one run.
	/// </summary>
	public void Close(){
		if(animating){
			return;
		}

		PlaySequenceReverse (() => {
			if(closeCallback != null){
				closeCallback();
				closeCallback = null;
			}
		});
	}
}
