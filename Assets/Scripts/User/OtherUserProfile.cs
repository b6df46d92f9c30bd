/*
 * Loads another user's profile by id and fills the labels, avatar and follow button from it.
 * LoadProfile stores the user, the follow flag and a local follower count, then reports success or
 * the error text to its caller. UpdateUI, Follow and the list buttons all read that state, so
 * LoadProfile must succeed first. Follow sends an unfollow or a follow request and updates the
 * count locally, without reloading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;

/// <summary>
/// Another user's profile (key "OtherProfile"): names, counts, follow state; its buttons open that user's lists.
/// </summary>
public class OtherUserProfile : SelectableGroup, ITweenableGroup {

	[SerializeField]
	Text username, birthday, gender, status,
	follower, following, qaCreated, qaAnswered, followLabel;

	[SerializeField]
	Sprite defaultAvatar;

	[SerializeField]
	Image avatar;

	[SerializeField]
	Button followButton;

	ASUserObject user;
	bool isFollowing;
	int followers;

	public void LoadProfile(string id, Action<bool, string> callback){
		User.GetProfile(id, (success)=>{
			user = (ASUserObject)success.Response();
			// Only an ASFriendObject carries isFollowing, so any other user type counts as not
			// followed.
			isFollowing = user is ASFriendObject && ((ASFriendObject)user).isFollowing;
			// This is copied so Follow can adjust it without a reload, while the other counts are
			// shown straight from user.
			followers = user.follower;
			UpdateUI();
			callback(true, null);
		}, (error)=>{
			callback(false, error.Response().ToString());
		});
	}

	void UpdateUI(){
		username.text = string.IsNullOrEmpty(user.displayName) ? user.username : user.displayName;
		status.text = string.IsNullOrEmpty(user.status) ? "How y'all folks doing today?" : user.status;
		// A hidden birthday or gender shows as an empty label.
		birthday.text = user.birthday_visibility ? user.birthday : string.Empty;
		gender.text = user.gender_visibility ? user.gender : string.Empty;
		following.text = UnitsUtility.ConvertNumber(user.following);
		qaCreated.text = UnitsUtility.ConvertNumber(user.questionsCreated);
		qaAnswered.text = UnitsUtility.ConvertNumber(user.questionsAnswered);
		//no follow button on one's own profile
		followButton.gameObject.SetActive(user.id != User.current.id);
		UpdateFollowUI();

		// The default goes in first, so a user without a picture does not keep the previous user's
		// avatar.
		avatar.sprite = defaultAvatar;
		if(!string.IsNullOrEmpty(user.picture)){
			// The id is captured so a late download for a previously loaded profile cannot
			// overwrite the current one's avatar.
			string id = user.id;
			WWWExtensions.LoadUrl(this, user.picture, null, (w)=>{
				if(string.IsNullOrEmpty(w.error) && w.texture != null && user.id == id){
					avatar.sprite = Sprite.Create(w.texture, new Rect(0, 0, w.texture.width, w.texture.height), new Vector2(0.5f, 0.5f), 200);
				}
			});
		}
	}

	void UpdateFollowUI(){
		follower.text = UnitsUtility.ConvertNumber(followers);
		followLabel.text = isFollowing ? "Unfollow" : "Follow";
	}

	public void Follow(){
		Action<IApiSuccess> success = (s)=>{
			//an answer without a user id is a failure
			var model = s.Response() as UserModel;
			if(model == null || model.id == 0) return;
			isFollowing = !isFollowing;
			// For example, with 10 followers and not following, a successful follow shows 11 and
			// "Unfollow", and unfollowing then shows 10 again.
			followers += isFollowing ? 1 : -1;
			UpdateFollowUI();
			// The Followings panel is refreshed so it reflects the change.
			this.Group<FollowingPanelController>("Followings").OnFollowingListUpdated();
		};
		Action<IApiError> error = (e)=>{
			// A null error response shows no alert.
			if(e.Response() != null) AlertController.Instance.Alert(e.Response().ToString());
		};
		// Each tap adds a new request component to this object.
		if(isFollowing)
			gameObject.AddComponent<RequestUserUnFollowController>().UnFollow(user.id, success, error);
		else
			gameObject.AddComponent<RequestUserFollowController>().Follow(user.id, success, error);
	}

	public void OnFollowers(){
		UIController.Instance.OnFollowers(user.id);
	}

	public void OnFollowings(){
		UIController.Instance.OnFollowings(user.id);
	}

	public void OnCreatedQuestions(){
		UIController.Instance.OnCreatedQuestions(user.id);
	}

	public void OnAnsweredQuestions(){
		UIController.Instance.OnAnsweredQuestions(user.id);
	}

	public void OnUserSearch(){
		UIController.Instance.OnUserSearchFromOtherProfile(user.id);
	}
}
