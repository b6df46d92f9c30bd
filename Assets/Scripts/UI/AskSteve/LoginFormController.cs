/*
 * Logs in with the typed e-mail and password, then loads the profile before handing over to the
 * home flow. Submit disables the back button and sets the login status while its requests run. A
 * full success clears the form and calls OnEmailLoginSucceeded. Any failure goes through Error,
 * which clears the status and restores the saved back button after the alert closes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using AskSteve;

/// <summary>
/// The e-mail log-in form (key "LoginForm"); it also opens the ForgotPassword panel (key "ForgotPassword").
/// </summary>
public class LoginFormController : SelectableGroup, ITweenableGroup
{
	/// <summary>
	/// These are filled only through UpdateEmail and UpdatePassword, not read from the fields, and
	/// Submit validates these copies.
	/// </summary>
	[SerializeField] string email;
	[SerializeField] string password;
	[SerializeField] InputField emailField;
	[SerializeField] InputField passwordField;
	Action onBack;

	public void UpdateEmail(string value)
	{
		email = value;
	}

	public void UpdatePassword(string value)
	{
		password = value;
	}

	public void Submit()
	{
		// This is captured before validation so Error can restore it. The early returns never
		// disable the back button.
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		if (String.IsNullOrEmpty (email)) {
			AlertController.Instance.Alert ("Fill the email field");
			return;
		}
		if (String.IsNullOrEmpty (password)) {
			AlertController.Instance.Alert ("Fill the password field");
			return;
		}
		// This is checked after the fields, so empty fields are reported first even when offline.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			AlertController.Instance.Alert ("No Internet Connection");
			return;
		}

		UIController.Instance.SetBackButtonToNull ();
		Game.Manager.UpdateLoginStatus (true);
		User.Login (email, password, (IApiSuccess success) => {
			//the tokens are stored: fetch the profile, then go home
			User.InitProfile ((string error) => {
				// A failed profile load after a successful login also goes through Error, so the
				// form stays open.
				if (!String.IsNullOrEmpty (error)) {
					Error (error);
					return;
				}
				Game.Manager.UpdateLoginStatus (false);
				// Both the visible fields and the stored copies are cleared, so a later Submit
				// cannot reuse the old credentials.
				emailField.text = String.Empty;
				passwordField.text = String.Empty;
				email = password = String.Empty;
				UIController.Instance.OnEmailLoginSucceeded ();
			});
		}, (IApiError error) => {
			// Convert.ToString turns a null response into an empty string.
			Error (Convert.ToString (error.Response ()));
		});
	}

	void Error(string message)
	{
		Game.Manager.UpdateLoginStatus (false);
		AlertController.Instance.Alert (message, () => {
			// The back button comes back only once the alert is dismissed.
			UIController.Instance.SetBackButton (onBack);
		});
	}

	public void OnForgotPassword()
	{
		// The current back button is passed on unchanged to be restored after the hide tween.
		var back = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();
		PlaySequenceReverse (() => {
			//ForgotPassword keeps this back button and plays "LoginForm" again on its cancel
			UIController.Instance.SetBackButton (back);
			gameObject.SetActive (false);
			((ForgotPassword)this.Group ("ForgotPassword")).Open (null);
		});
	}
}
