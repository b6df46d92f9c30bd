/*
 * Runs the forgot-password panel. Open animates it in, and Submit posts the entered email to the
 * account/password/reset endpoint and shows the server's message. OnCancel animates the panel out
 * and brings back the LoginForm group. The onBack field carries the back-button callback between
 * these steps, while isProcessing and inTransistion block repeated submits and overlapping
 * animations.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using JalsaLio.MiniJSON;

public class ForgotPassword : SelectableGroup, ITweenableGroup
{
	[SerializeField] string email;
	[SerializeField] InputField emailField;
	Action onBack;
	bool isProcessing;
	bool inTransistion;
	public void UpdateUserEmail(string value)
	{
		email = value;
	}

	public void Submit()
	{
		if (isProcessing)
			return;
		
		isProcessing = true;
		if (String.IsNullOrEmpty (email)) {
			AlertController.Instance.Alert ("Email field is empty.", () => {
				isProcessing = false;
			});
			return;
		}

		// While the request runs, onBack holds the callback Open installed and the back button is
		// off. Every exit below reinstates that button and resets onBack to backToLogin.
		var backToLogin = onBack;
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();
		UIController.Instance.OnLoading ();
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			UIController.Instance.OffLoading ();
			AlertController.Instance.Alert ("No Internet Connection", () => {
				UIController.Instance.SetBackButton (onBack);
				onBack = backToLogin;
				isProcessing = false;
			});
		}
		else
		{
			// After the device-level check, a live request to an external address confirms the
			// connection before the form is posted.
			InternetConnectivity.CheckReachability("https://google.com", delegate(string error, bool hasConnection) {
				if (hasConnection)
				{
					WWWForm form = new WWWForm();
					form.AddField("email", email);
					string url = Api.Instance.GetURLEndpoint("account/password/reset");
					Debug.Log(url);
					this.LoadUrl(url, form, delegate(WWW w) {
						UIController.Instance.OffLoading ();
						if (!String.IsNullOrEmpty (w.error)) {
							AlertController.Instance.Alert (w.error, () => {
								UIController.Instance.SetBackButton (onBack);
								onBack	= backToLogin;
								isProcessing = false;
							});
							return;
						}
						Debug.Log (w.text);
						var dic = Json.Deserialize (w.text) as Dictionary<string, object>;
						if (dic != null && dic.ContainsKey ("message")) {
							var message = dic ["message"].ToString ();
							// The server's "Sent!" reply is replaced with a friendlier text; any
							// other message is shown as received.
							if (message == "Sent!") {
								message = "Great! We've sent the instructions to your email. Go check it!";
							}
							AlertController.Instance.Alert (message, () => {
								UIController.Instance.SetBackButton (onBack);
								onBack = backToLogin;
								// onBack must already be restored here, because OnCancel finishes
								// by setting onBack as the back button.
								OnCancel ();
								isProcessing = false;
							});
						} else {
							// A response without a message shows no alert and closes nothing; it
							// only releases the back button and the submit guard.
							UIController.Instance.SetBackButton (onBack);
							onBack = backToLogin;
							isProcessing = false;
						}
					});
				}
				else
				{
					UIController.Instance.OffLoading ();
					AlertController.Instance.Alert (error, () => {
						UIController.Instance.SetBackButton (onBack);
						onBack = backToLogin;
						isProcessing = false;
					});
				}
			});
		}	
	}

	public void Open(Action callback)
	{
		if (inTransistion)
			return;
		
		inTransistion = true;
		// Stores the caller's back callback so OnCancel can restore it; the button stays off
		// during the tween and then points to OnCancel.
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();
		PlaySequence (delegate {
			UIController.Instance.SetBackButton (OnCancel);
			inTransistion = false;
			if(callback != null)
				callback();
		});
	}

	public void OnCancel()
	{
		if (inTransistion)
			return;
		
		inTransistion = true;
		UIController.Instance.SetBackButtonToNull ();
		emailField.text = String.Empty;
		PlaySequenceReverse (delegate {
			this.Group ("LoginForm").PlaySequence (delegate {
				UIController.Instance.SetBackButton (onBack);
				inTransistion = false;
				gameObject.SetActive(false);
			});
		});
	}
}
