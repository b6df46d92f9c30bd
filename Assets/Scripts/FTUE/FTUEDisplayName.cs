/*
 * Lets a new user choose a display name and saves it through the API. Submit rejects an empty
 * name, blocks repeated taps and takes away the back-button handler, then checks connectivity and
 * posts the name. On success it updates the cached profile, plays the closing animation and fires
 * callback once. Each failure shows an alert, and dismissing it restores the back button and
 * allows another submit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FTUEDisplayName : SelectableGroup, ITweenableGroup {

	[SerializeField] string displayName;
	[SerializeField] InputField displayNameField;
	Action onBack;

	bool inTransistion = false;
	/// <summary>
	/// True from a submit until its request succeeds or its alert is dismissed; Submit returns at
	/// once while it is set.
	/// </summary>
	bool isProcessing = false;

	/// <summary>
	/// Invoked once after a successful save and then cleared, so a later submit needs it assigned
	/// again.
	/// </summary>
	public Action callback;

	public void UpdateDisplayName(string value){
		displayName = value;
	}

	public void Submit(){
		if(string.IsNullOrEmpty(displayName)){
			AlertController.Instance.Alert("Display name is empty! Choose your display name to continue.");
			return;
		}

		if(isProcessing){
			return;
		}
		isProcessing = true;

		// The back handler is stored and removed so back cannot leave mid-request; each exit path
		// below hands it back.
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();

		UIController.Instance.OnLoading();
		// The OS reachability check fails fast; when it passes, a probe request confirms that the
		// connection actually works.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			UIController.Instance.OffLoading();
			AlertController.Instance.Alert("No Internet Connection", () => {
				UIController.Instance.SetBackButton(onBack);
				isProcessing = false;
			});
			return;
		} else {

			InternetConnectivity.CheckReachability("https://google.com", (string error, bool hasConnection) =>{
				if(hasConnection){

					WWWForm postData = new WWWForm();
					postData.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
					postData.AddField("displayname", displayName);

					string URL = Api.Instance.GetURLEndpoint("user/edit/display-name");

					WWWExt wwwExt = new WWWExt(URL, postData, (WWW w) => {
						if(string.IsNullOrEmpty(w.error)){
							//the profile cache shows the chosen name too
							AskSteve.User.current.displayName = displayName;
							AskSteve.User.SaveProfile();
							UIController.Instance.OffLoading();
							// The field, the name and isProcessing are reset after the closing
							// animation, so the screen is blank and usable when shown again.
							PlaySequenceReverse(()=>{

								if(callback != null){
									callback.Invoke();
								}
								callback = null;

								this.gameObject.SetActive(false);
								UIController.Instance.SetBackButton(onBack);
								isProcessing = false;
								displayNameField.text = string.Empty;
								displayName = string.Empty;
							});

							Debug.Log(w.text);
						}else{
							Debug.Log(w.error);
							UIController.Instance.OffLoading();
							AlertController.Instance.Alert(w.error, () => {
								UIController.Instance.SetBackButton(onBack);
								isProcessing = false;
							});
						}
					});
				} else {
					UIController.Instance.OffLoading();
					AlertController.Instance.Alert(error, () => {
						UIController.Instance.SetBackButton(onBack);
						isProcessing = false;
					});
				}
			});
		}
	}
	
	public void OnCancel () {
		displayNameField.text = string.Empty;
		displayName = string.Empty;
	}

	/// <summary>
	/// After a successful API call, refetches the whole profile, stores it, reloads moCash from
	/// saved prefs and restores the back button. Nothing happens when either response is null.
	/// </summary>
	public void Success(IApiSuccess success){
		if(success.Response() != null){
			Debug.Log("Success:" + success.Response());
			AskSteve.User.GetProfile(null, (IApiSuccess s) => {
				if(s.Response() != null){
					AskSteve.User.current = (ASUserObject)s.Response();
					AskSteve.User.SaveProfile();
					Game.Manager.moCash = SecurePlayerPrefs.GetInt("mocash", 0);
					
					UIController.Instance.OffLoading();
					UIController.Instance.SetBackButton(onBack);
					
					isProcessing = false;
					displayNameField.text = string.Empty;
					displayName = string.Empty;
				}
			}, Error);
		}
	}
	public void Error(IApiError error){
		if(error.Response() != null){
			Debug.Log("Error:" + error.Response());
			UIController.Instance.OffLoading();
			string _error = error.Response().ToString();
			AlertController.Instance.Alert(_error, () =>{
				isProcessing = false;
				UIController.Instance.SetBackButton(onBack);
			});
		}
	}
}
