/*
 * Shows a paged activity feed. LoadList asks the server for one page of user activities, turns
 * each activity into a typed message model, and adds one prefab item per new message under the
 * grid. The messages dictionary (keyed by message id) and the messageControllers list together
 * hold what is on screen, while loadNextPage and nextPage track paging. OnValueChange sets
 * loadNextPage before calling LoadList so that a further page is fetched. Page 1 replaces
 * everything shown and later pages append. Logout clears the list, and OnDisable resets paging
 * while keeping only the first five items.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

//===================================================================

public class FeedController : SelectableGroup, ITweenableGroup, IListing
{
	[SerializeField]
	private GameObject prefabMessage;
	[SerializeField]
	private GridLayoutGroup grid;

	/// <summary>
	/// Starts as the inspector value, whose perPage sizes the first request; each successful
	/// response replaces it with the server's paging data.
	/// </summary>
	[SerializeField]
	private Paginate pagination;

	/// <summary>
	/// Set by OnValueChange and cleared when a request finishes. While true, further scroll events
	/// don't start another request, and LoadList fetches even when messages is non-empty.
	/// </summary>
	private bool loadNextPage = false;

	[SerializeField]
	private List<MessageItemController> messageControllers = new List<MessageItemController>();

	/// <summary>
	/// Page number for the next request; it stays at least 1 and at most the last page reported by
	/// the server.
	/// </summary>
	private int nextPage = 1;

	public string ViewerId { get; set; }

	/// <summary>
	/// Keyed by the message id string; an activity whose id is already here is skipped, so a page
	/// fetched twice adds no duplicates.
	/// </summary>
	[SerializeField]
	private Dictionary<string, BaseMessageModel> messages = new Dictionary<string, BaseMessageModel>();
	[SerializeField]
	private Dictionary<string, UserActivityModel> activities = new Dictionary<string, UserActivityModel>();

	protected override void Awake ()
	{
		base.Awake ();
		Game.Manager.OnLoggedout += ClearList;
	}	

	[ContextMenu("LoadList")]
	public void LoadList(){
		LoadList (string.Empty);
	}

	/// <summary>
	/// Drops the item from both collections, so a later page can add it again; its GameObject is
	/// not destroyed here.
	/// </summary>
	public void DeleteMessage(MessageItemController message){
		messageControllers.Remove (message);
		messages.Remove (message.messageModel.id.ToString());
	}
	
	public void LoadList(System.Action<bool,string> callback){
		LoadList (string.Empty,callback);
	}

	public void LoadList(string id)
	{
		LoadList (id, null);
	}

	public void LoadList(string id,System.Action<bool,string> callback)
	{
        // With items already shown and no paging requested, the call does nothing and the callback
        // is never invoked.
        if (messages.Count == 0 || loadNextPage)
		{
            // A new request component is added to this GameObject on each fetch.
            RequestUserActivityController currentActivity = gameObject.AddComponent<RequestUserActivityController>();

            currentActivity.List
            (pagination.perPage.ToString(), nextPage.ToString(),
             delegate (IApiSuccess success)
			{
				if (success.Response() != null)
				{
					// Page 1 is a fresh load, so items from an earlier load are destroyed before
					// the new ones are added.
					if (nextPage == 1)
					{
						foreach (MessageItemController m in messageControllers) {
							Destroy (m.gameObject);
						}
						messageControllers.Clear ();
						messages.Clear ();
					}
					Debug.Log ("Success:" + success.Response ());

					Activity activity = (Activity)success.Response ();
					Debug.Log ("activity.paginate.currentPage:" + activity.paginate.currentPage);
					Debug.Log ("activity.paginate.total:" + activity.paginate.total);
					Debug.Log ("activity.paginate.lastPage:" + activity.paginate.lastPage);
					Debug.Log ("activity.paginate.perPage:" + activity.paginate.perPage);
					Debug.Log ("activity.paginate.from:" + activity.paginate.from);
					Debug.Log ("activity.paginate.to:" + activity.paginate.to);

					Paginate paginate = activity.paginate;

					pagination = paginate;

					Debug.Log ("page:" + paginate.currentPage);
					List<UserActivityModel> userModels = activity.listActivityModel;
					UserActivityModel userModel;
					for (int i = 0; i < userModels.Count; i++) 
					{
						userModel = userModels [i];
						Debug.Log ("=====================");
						Debug.Log (userModel.id);
						Debug.Log (userModel.activity);
						Debug.Log (userModel.createdAt);
						Debug.Log (userModel.updatedAt);
						if (userModel.question != null) {
							Debug.Log ("userModel.question.id:" + userModel.question.id);
						}
						Debug.Log ("=====================");
						Debug.Log ("userModel.flag:" + userModel.flag);

						// The flag is cast straight to ActivityType; a value matching none of the
						// cases leaves messageModel null, and the activity is skipped.
						ActivityType userModelActivityType = (ActivityType)userModel.flag;
						BaseMessageModel messageModel = null;
						switch (userModelActivityType) {
						// Vote activities fall through and are built with the QuestionCreated
						// type, carrying the question and the creator's id, image and name.
						case ActivityType.QuestionCreated:
						case ActivityType.Vote:
							{
								MessageModel<QuestionModel> questMModel = new MessageModel<QuestionModel> (userModel.id.ToString (), userModel.user.id.ToString(), AskSteve.User.current.id.ToString (), userModel.activity, ActivityType.QuestionCreated, userModel.question, userModel.user);
								questMModel.param.creatorUserID = userModel.user.id.ToString ();
								questMModel.param.creatorProfileImage = userModel.user.defaultProfileImage;
								// When a display name exists it replaces every occurrence of the
								// username in the activity text and becomes the creator name;
								// otherwise the username is used.
								if (!string.IsNullOrEmpty (userModel.user.displayName)) 
								{
									if (questMModel.message.Contains(userModel.user.username))
									{
										questMModel.message = questMModel.message.Replace (userModel.user.username, userModel.user.displayName);
									}
									questMModel.param.creatorUserName = userModel.user.displayName;
								} else {
									questMModel.param.creatorUserName = userModel.user.username;
								}
								messageModel = questMModel;
							}
							break;
						case ActivityType.Follow:
							{						
								MessageModel<UserModel> userMModel = new MessageModel<UserModel> (userModel.id.ToString (), userModel.user.id.ToString(), AskSteve.User.current.id.ToString (), userModel.activity, ActivityType.Follow, userModel.user, userModel.user);
								if (!string.IsNullOrEmpty (userModel.user.displayName)) {
									if (userMModel.message.Contains(userModel.user.username))
									{
										userMModel.message = userMModel.message.Replace (userModel.user.username, userModel.user.displayName);
									}
								}
								messageModel = userMModel;
							}
							break;
						case ActivityType.Comment:
							{						
								MessageModel<QuestionModel> questMModel = new MessageModel<QuestionModel> (userModel.id.ToString (), userModel.user.id.ToString(), AskSteve.User.current.id.ToString (), userModel.activity, ActivityType.Comment, userModel.question, userModel.user);
								if (!string.IsNullOrEmpty (userModel.user.displayName)) {
									if (questMModel.message.Contains(userModel.user.username))
									{
										questMModel.message = questMModel.message.Replace (userModel.user.username, userModel.user.displayName);
									}
								}
								messageModel = questMModel;
							}
							break;
						case ActivityType.Admin:
							{
								// same model as Follow
								MessageModel<UserModel> userMModel = new MessageModel<UserModel> (userModel.id.ToString (), userModel.user.id.ToString (),AskSteve.User.current.id.ToString (), userModel.activity, ActivityType.Admin, userModel.user, userModel.user);
								if (!string.IsNullOrEmpty (userModel.user.displayName)) {
									if (userMModel.message.Contains(userModel.user.username))
									{
										userMModel.message = userMModel.message.Replace (userModel.user.username, userModel.user.displayName);
									}
								}
								messageModel = userMModel;
							}
							break;	
						case ActivityType.Link:
							{
								MessageModel<string> userMModel = new MessageModel<string> (userModel.id.ToString (), userModel.user.id.ToString (),AskSteve.User.current.id.ToString (), userModel.activity, ActivityType.Link, userModel.link, userModel.user);
								if (!string.IsNullOrEmpty (userModel.user.displayName)) {
									if (userMModel.message.Contains(userModel.user.username))
									{
										userMModel.message = userMModel.message.Replace (userModel.user.username, userModel.user.displayName);
									}
								}
								messageModel = userMModel;
							}
							break;	
						}
						if (messageModel != null) {
							Debug.Log (messageModel.id.ToString ());
							if (!messages.ContainsKey (messageModel.id.ToString ())) {

								// Unread activities are reported as read when they are first added
								// to the feed.
								if (!userModel.hasRead) {
									RequestUserActivityMarkAsReadController.Submit (userModel.id.ToString ());
								}
								messages.Add (messageModel.id.ToString (), messageModel);
								MessageItemController m = Instantiate (prefabMessage).GetComponent<MessageItemController> ();

								messageControllers.Add (m);
								m.Init (messageModel);

								// Parenting under the grid lets the GridLayoutGroup place the new
								// item after the existing ones.
								m.GetComponent<RectTransform> ().SetParent (grid.transform);
							}
						}
					}
					// Advances for the next scroll. With lastPage 3, page 1 becomes 2, then 3, and
					// further loads stay on 3, refetching the last page, whose known ids are
					// skipped.
					nextPage = Mathf.Clamp (nextPage+1, 1, pagination.lastPage);
					loadNextPage = false;

					if (callback != null) {
						callback.Invoke (true, string.Empty);
					}
				}
			}, delegate(IApiError error) {
				// An error without a response leaves loadNextPage set and does not invoke the
				// callback.
				if (error.Response () != null) {
					loadNextPage = false;
					Debug.Log ("Error:" + error.Response ());

					if (callback != null) {
						callback.Invoke (false, error.Response ().ToString ());
					}
				}
			});
		} 
	}

/// <summary>
/// Unlike OnDisable, this leaves nextPage as it is.
/// </summary>
public void ClearList(){
	foreach (MessageItemController m in messageControllers) {
		Destroy (m.gameObject);
	}
	messageControllers.Clear ();
	messages.Clear ();
}

/// <summary>
/// Each item must carry a Selectable component; the items are locked along with the base group.
/// </summary>
public override void DisableObjects(){
	base.DisableObjects ();
	if (messageControllers != null && messageControllers.Count > 0) {
		for (int i = 0; i < messageControllers.Count; i++) {
			messageControllers [i].gameObject.GetComponent<Selectable> ().interactable = false;
		}
	}
}

public override void EnableObjects(){
	base.EnableObjects ();
	if (messageControllers != null && messageControllers.Count > 0) {
		for (int i = 0; i < messageControllers.Count; i++) {
			messageControllers [i].gameObject.GetComponent<Selectable> ().interactable = true;
		}
	}
}

	/// <summary>
	/// Clearing messages makes the next LoadList fetch page 1, which replaces the remaining items.
	/// For 12 items, indices 5 to 11 are collected and destroyed, and RemoveRange(5, 7) drops them
	/// from the list, leaving the first five visible.
	/// </summary>
	void OnDisable()
	{
		loadNextPage = false;
		nextPage = 1;
		messages.Clear ();
		int childs = messageControllers.Count;
		List<GameObject> controllers = new List<GameObject> ();
		for (int i = 0; i < childs; i++) {
			if (i > 4) {
				controllers.Add (messageControllers [i].gameObject);
			}
		}

		if (messageControllers.Count > 5) {
			messageControllers.RemoveRange (5, childs - 5);
		}


		foreach (GameObject g in controllers) {
			Destroy (g);
		}
	}

	#region IListing implementation

	public void OnValueChange (Vector2 pos)
	{
        // A negative y scroll position starts a fetch of the next page; the flag stops repeated
        // events from stacking requests until the current one completes.
        if (pos.y < 0 && !loadNextPage) 
		{
			loadNextPage = true;
			LoadList ();
		}
	}

	#endregion




}
