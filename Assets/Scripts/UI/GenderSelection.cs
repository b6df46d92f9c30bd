using UnityEngine;
using System;

/// <summary>
/// The gender picker of the profile; it answers "Male" or "Female" as the profile compares them.
/// </summary>
public class GenderSelection : SelectableGroup, ITweenableGroup
{
	public static GenderSelection Instance { get; private set; }

	Action<string> callback;
	Action onBack;

	protected override void Awake()
	{
		base.Awake ();
		Instance = this;
	}

	public void Open(Action<string> callback)
	{
		this.callback = callback;
		// The caller's back handler returns once the picker closes.
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();
		PlaySequence (() => {
			UIController.Instance.SetBackButton (Cancel);
		});
	}

	/***
	 * The button pressed: "Male" or "Female"
	 **/
	public void Select(string gender)
	{
		Close (gender);
	}

	public void Cancel()
	{
		Close (null);
	}

	void Close(string value)
	{
		UIController.Instance.SetBackButtonToNull ();
		PlaySequenceReverse (() => {
			UIController.Instance.SetBackButton (onBack);
			gameObject.SetActive (false);
			// Cancel passes null, so the caller's callback never fires with an empty value.
			if (value != null)
				callback (value);
		});
	}
}
