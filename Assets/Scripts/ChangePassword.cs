/*
 * Collects the current, new and confirmation passwords from input-field callbacks, posts them to
 * the change/password endpoint, and animates the panel in and out. Submit checks the required
 * fields and connectivity, then sends a form with the stored access token. Its exit paths hide
 * loading, restore the back button and clear isProcessing. Open and OnCancel share onBack, the
 * back-button callback that was active before the panel opened, and inTransistion blocks
 * overlapping animations. When hasSetPassword is not 1, the sequences skip index 0, and Submit
 * leaves current_password out.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using AskSteve;

public class ChangePassword : SelectableGroup, ITweenableGroup
{
	[SerializeField] private string currentPassword;
	[SerializeField] private InputField currentPasswordField;

	[SerializeField] private string newPassword;
	[SerializeField] private InputField newPasswordField;

	[SerializeField] private string confirmPassword;
	[SerializeField] private InputField confirmPasswordField;

	/// <summary>
	/// Holds the back callback captured in Open, which OnCancel restores when the panel closes.
	/// </summary>
	private System.Action onBack;

	private bool isProcessing;

	private bool inTransistion;

	public void UpdateUserCurrentPassword(string value)
	{
		currentPassword = value;
	}

	public void UpdateUserNewPassword(string value)
	{
		newPassword = value;
	}

	public void UpdateUserConfirmPassword(string value)
	{
		confirmPassword = value;
	}

	public void Submit()
	{
		// Prevents a second submit while a request or alert is pending. Each alert or exit path
		// resets it.
		if (isProcessing)
			return;

		isProcessing = true;

		if (string.IsNullOrEmpty(newPassword)) {
			AlertController.Instance.Alert("New password is required", () => {
				isProcessing = false;
			});
			return;
		}
		if (string.IsNullOrEmpty(confirmPassword)) {
			AlertController.Instance.Alert("Confirmation password is required", () => {
				isProcessing = false;
			});
			return;
		}

		// The pre-Open callback is kept in backToLogin while onBack temporarily holds the current
		// one, normally OnCancel. Each exit gives the current one back to the button and returns
		// onBack to the pre-Open value for OnCancel to use.
		System.Action backToLogin = onBack;
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		UIController.Instance.OnLoading();

		// A quick local check comes first; the reachability probe below confirms actual access.
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			UIController.Instance.OffLoading();
			UIController.Instance.SetBackButton(onBack);
			onBack = backToLogin;
			isProcessing = false;

			AlertController.Instance.Alert("No Internet Connection");

			return;
		}

		InternetConnectivity.CheckReachability("https://google.com", (error, hasConnection) => {
			if (hasConnection)
			{
				WWWForm form = new WWWForm();

				form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
				// Only users who already have a password must prove the current one.
				if (User.current.hasSetPassword == 1)
					form.AddField("current_password", currentPassword);
				form.AddField("new_password", newPassword);
				form.AddField("confirm_new_password", confirmPassword);

				string url = Api.Instance.GetURLEndpoint("change/password");
				Debug.Log(url);

				
				this.LoadUrl(url, form, (WWW w) => {
					UIController.Instance.OffLoading();

					// Transport errors leave the panel open so the user can retry.
					if (!string.IsNullOrEmpty(w.error)) {
						UIController.Instance.SetBackButton(onBack);
						onBack = backToLogin;

						isProcessing = false;

						AlertController.Instance.Alert(w.error);
					}
					else {
						UIController.Instance.OffLoading();
						
						//Response
						string text = w.text;
						// An error key wins over message. If the body is not a JSON object, the
						// raw text is shown.
						Dictionary<string, object> response = Facebook.MiniJSON.Json.Deserialize(w.text) as Dictionary<string, object>;
						
						if (response != null)
						{
							if (response.ContainsKey("error"))
								text = response["error"].ToString();

							else if (response.ContainsKey("message"))
								text = response["message"].ToString();
						}
						
						UIController.Instance.SetBackButton(onBack);
						onBack = backToLogin;

						isProcessing = false;

						// Dismissing this alert closes the panel even when the body carried an
						// error key.
						AlertController.Instance.Alert(text, () => {
							OnCancel();
						});
					}
				});
			}
			else
			{
				UIController.Instance.OffLoading();
				UIController.Instance.SetBackButton(onBack);
				onBack = backToLogin;

				isProcessing = false;

				AlertController.Instance.Alert("Cannot reach server");
			}
		});
	}

	/// <summary>
	/// The back button is disabled during the animation and becomes OnCancel once it finishes.
	/// </summary>
	public void Open(System.Action callback)
	{
		if (inTransistion)
			return;

		inTransistion = true;

		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();

		System.Action actionCallback = () => {
			UIController.Instance.SetBackButton(OnCancel);
			inTransistion = false;

			if (callback != null)
				callback();
		};

		if (User.current.hasSetPassword == 1)
			PlaySequence(actionCallback);
		else
			PlaySequenceWithSkip(actionCallback, 0);
	}

	/// <summary>
	/// Clears the input texts, plays the panel out, then plays the EditProfile group in. Only then
	/// are the back button restored and this object deactivated.
	/// </summary>
	public void OnCancel()
	{
		if (inTransistion)
			return;

		inTransistion = true;

		UIController.Instance.SetBackButtonToNull();

		currentPasswordField.text = string.Empty;
		newPasswordField.text = string.Empty;
		confirmPasswordField.text = string.Empty;

		System.Action actionCallback = () => {
			TweenableManagerExtension.Group( this, "EditProfile").PlaySequence(() => {
				UIController.Instance.SetBackButton(onBack);
				inTransistion = false;
				gameObject.SetActive(false);
			});
		};

		if (User.current.hasSetPassword == 1)
			PlaySequenceReverse(actionCallback);
		else
			PlaySequenceReverseWithSkip(actionCallback, 0);
	}
}
