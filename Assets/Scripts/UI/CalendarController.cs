/*
 * A modal birthday picker. Open stores the caller's callback and the current back button, disables
 * back during the intro tween, then makes back cancel. Select reformats the pressed date, and
 * Cancel closes without calling back. Instance is set in Awake, so it stays null until this object
 * wakes.
 */
using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// The birthday picker over the sign-up form and the profile; it answers "MM/DD/YYYY".
/// </summary>
public class CalendarController : SelectableGroup, ITweenableGroup
{
	public static CalendarController Instance { get; private set; }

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
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();
		PlaySequence (() => {
			UIController.Instance.SetBackButton (Cancel);
		});
	}

	/***
	 * The day pressed, as month/day/year (e.g. "3/15/1990")
	 **/
	public void Select(string date)
	{
		// The invariant culture reads "3/15/1990" as month/day/year, which becomes "03/15/1990".
		// An unparseable string throws FormatException.
		DateTime day = DateTime.Parse (date, CultureInfo.InvariantCulture);
		Close (day.ToString ("MM/dd/yyyy", CultureInfo.InvariantCulture));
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
			// The callback runs only after a selection, and only once the close tween has
			// finished.
			if (value != null)
				callback (value);
		});
	}
}
