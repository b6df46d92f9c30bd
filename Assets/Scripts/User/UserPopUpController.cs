using System;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;

/// <summary>
/// A user's card over the question and the comment wall (key "ProfilePopUp").
/// </summary>
public class UserPopUpController : SelectableGroup, ITweenableGroup {

	[SerializeField]
	Text username, status, follower, following, qaCreated, qaAnswered;

	[SerializeField]
	Sprite defaultAvatar;

	[SerializeField]
	Image avatar;

	Action onBack;

	/// <summary>
	/// The loading overlay stays up until the request ends either way. The card is filled before it
	/// opens.
	/// </summary>
	public void LoadUser(string userId){
		UIController.Instance.OnLoading();
		User.GetProfile(userId, (success)=>{
			UIController.Instance.OffLoading();
			var user = (ASUserObject)success.Response();
			username.text = string.IsNullOrEmpty(user.displayName) ? user.username : user.displayName;
			status.text = string.IsNullOrEmpty(user.status) ? "How y'all folks doing today?" : user.status;
			follower.text = UnitsUtility.ConvertNumber(user.follower);
			following.text = UnitsUtility.ConvertNumber(user.following);
			qaCreated.text = UnitsUtility.ConvertNumber(user.questionsCreated);
			qaAnswered.text = UnitsUtility.ConvertNumber(user.questionsAnswered);
			// The default is set before Open so that a previous user's picture is not shown while
			// the new one downloads.
			avatar.sprite = defaultAvatar;
			Open();
			if(!string.IsNullOrEmpty(user.picture)){
				WWWExtensions.LoadUrl(this, user.picture, null, (w)=>{
					if(string.IsNullOrEmpty(w.error) && w.texture != null)
						avatar.sprite = Sprite.Create(w.texture, new Rect(0, 0, w.texture.width, w.texture.height), new Vector2(0.5f, 0.5f), 200);
				});
			}
		}, (error)=>{
			UIController.Instance.OffLoading();
			AlertController.Instance.Alert(error.Response().ToString());
		});
	}

	void Open(){
		// A second load while the card is open only refreshes it. Capturing the back handler again
		// would lose the one that Close restores.
		if(gameObject.activeSelf) return;
		onBack = UIController.Instance.GetOnBackButtonCallback();
		// The back button is off while the card tweens in, and Close takes it over once the card
		// is shown.
		UIController.Instance.SetBackButtonToNull();
		PlaySequence(()=>{
			UIController.Instance.SetBackButton(Close);
		});
	}

	public void Close(){
		UIController.Instance.SetBackButtonToNull();
		PlaySequenceReverse(()=>{
			UIController.Instance.SetBackButton(onBack);
			gameObject.SetActive(false);
		});
	}
}
