/*
 * Shows the comments on one question as a vertical list of prefab items and posts new ones.
 * Loading requests the comments for a question id, turns each entry into a Comment, and adds an
 * item only for ids not already in commentList, so a reload of the same question just appends new
 * comments. Switching to another question id clears the list first, and reversing the panel's
 * sequence clears it too. Submitting posts the text last passed to OnUpdateComment, then reloads
 * the list and credits any cash amount the response returns.
 */
using JalsaLio.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommentWallController :  SelectableGroup, ITweenableGroup, IListing  {

	[SerializeField]
	private GameObject commentPrefab;
	[SerializeField]
	private VerticalLayoutGroup grid;
	[SerializeField]
	private InputField inputField;
	[SerializeField]
	private Paginate pagination;
    public bool loadNextPage = false;
    [SerializeField]
	private string viewerID = string.Empty;
	[SerializeField]
	private Dictionary<string, Comment> commentList = new Dictionary<string, Comment>();
	[SerializeField]
	private List<CommentController> commentObjects = new List<CommentController>();
	/// <summary>
	/// Latest text from OnUpdateComment; SubmitComment sends this value, not inputField.text.
	/// </summary>
	private string comment;
	/// <summary>
	/// Question currently shown; set by LoadComments and reused by the parameterless overloads and
	/// by SubmitComment.
	/// </summary>
	private string questionId;
	private int nextPage = 1;
	/// <summary>
	/// Back-button callback saved while a submit is in flight, so it can be restored when the
	/// response or alert completes.
	/// </summary>
	private Action onBack;
	/// <summary>
	/// Set at the start of SubmitComment and cleared on each exit path, so repeated taps send at
	/// most one post at a time.
	/// </summary>
	private bool isSubmitting;

	public void OnUpdateComment(string comment)
	{
		this.comment = comment;
	}

	[ContextMenu("SubmitComment")]
	public void SubmitComment()
	{
		if(isSubmitting)
		{
			return;
		}

		isSubmitting = true;

		// For empty text the flag is cleared only when the alert is dismissed, so taps while the
		// alert is open are ignored.
		if(string.IsNullOrEmpty(comment))
		{
			AlertController.Instance.Alert("Empty comment is not allowed.", () => {
				isSubmitting = false;

			});
			return;
		}

		// The back button is disabled during the request and the saved callback is put back
		// afterwards.
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.OnLoading();
		UIController.Instance.SetBackButtonToNull();

		string url = Api.Instance.GetURLEndpoint("user/question/comment" );
		WWWForm wForm = new WWWForm ();
		wForm.AddField ("access_token", SecurePlayerPrefs.GetString("access_token"));
		wForm.AddField ("question_id", questionId);
		wForm.AddField("comment", comment);
		Debug.Log(url);
		WWWExt ext = new WWWExt (url, wForm, 
			(w) => {

			if (string.IsNullOrEmpty (w.error)) {

				isSubmitting = false;
				inputField.text = string.Empty;
				UIController.Instance.SetBackButton(onBack);
				UIController.Instance.OffLoading();
				// Reloads the same questionId, so existing items stay and only the new comment's
				// id gets an item.
				LoadList();
				NorviviaDebugger.DebugLog("Comment Response:" + w.text);
				Dictionary<string, object> dict = Json.Deserialize(w.text) as Dictionary<string, object>;
				if(dict != null)
				{
					if(dict.ContainsKey("cash"))
					{
						// int.Parse throws if the value isn't integer text; for example "cash": 5
						// credits 5.
						int cashTransacted = int.Parse(dict["cash"].ToString());
						Game.Manager.AddUserMocash(cashTransacted);
					}
				}
			}
			else
			{

				AlertController.Instance.Alert(w.error, () => {

					isSubmitting = false;
					UIController.Instance.SetBackButton(onBack);
					UIController.Instance.OffLoading();
				});

			}

			// These run after both branches; on error they run at once, without waiting for the
			// alert, whose callback repeats them.
			isSubmitting = false;
			UIController.Instance.SetBackButton(onBack);
			UIController.Instance.OffLoading();

			});
	}

	[ContextMenu("LoadList")]
	public void LoadList()
	{
		// Unlike the other overloads this reloads the current question directly, without playing
		// the group's sequence.
		LoadComments(questionId, null);
	}

	public void LoadList(Action<bool, string> callback)
	{
		LoadList(questionId, callback);
	}

	public void LoadList(string id)
	{
		LoadList(id, null);
	}
		
	public void LoadList(string id, Action<bool, string> callback)
	{
		// The load is passed to PlaySequence as its callback instead of running immediately.
		PlaySequence(() => {
			LoadComments(id, callback);
		});
	}

	private void LoadComments(string id, Action<bool, string> callback)
	{
		// A different question drops all items; the same id keeps them, so only unseen ids are
		// added below.
		if(questionId != id)
		{
            ClearList();
		}
	
        questionId = id;
        // GET request; the token and question id travel in the query string.
        string url = Api.Instance.GetURLEndpoint("user/question/comment/" + id + "?access_token=" + SecurePlayerPrefs.GetString("access_token")+"&question_id="+id);
		Debug.Log(url);
		WWWExt ext = new WWWExt (url, null, 
			(w) => {

			if (string.IsNullOrEmpty (w.error)) {
						
				Dictionary<string, object> dict = Json.Deserialize(w.text) as Dictionary<string, object>;
				// A response without a data entry adds nothing but is still reported as success.
				if(dict != null && dict.ContainsKey("data"))
				{
					List<object> comments = dict["data"] as List<object>;

					for(int i = 0;i < comments.Count;i++)
					{
						Comment comment = new Comment();

						Dictionary<string, object> dataDict = comments[i] as Dictionary<string, object>;
						if(dataDict != null)
						{
							string commentId =  (!dataDict.ContainsKey("id") ? null : dataDict["id"].ToString());
							string questionID =  (!dataDict.ContainsKey("question_id") ? null : dataDict["question_id"].ToString());
							string commentString =  (!dataDict.ContainsKey("comment") ? null : dataDict["comment"].ToString());
	
							Dictionary<string, object> userDataDict = (!dataDict.ContainsKey("user") ? null : dataDict["user"] as Dictionary<string, object>);
							ASUserObject user = null;

							if(userDataDict != null)
							{

								// These user fields are read without a key check, so each must be
								// present; gender and birthday may be null.
								string userid = userDataDict["id"].ToString();
								string email = userDataDict["email"].ToString();
								string username = userDataDict["username"].ToString();
								string gender = (userDataDict["gender"] == null ? null :  userDataDict["gender"].ToString());
								string birthday = (userDataDict["birthday"] == null ? null : userDataDict["birthday"].ToString());
								string profileImage = userDataDict["default_profile_image"].ToString();
								// A null shoutout becomes an empty string.
								string shoutout = (userDataDict["shoutout"] == null ? string.Empty : userDataDict["shoutout"]).ToString();
								string displayName = userDataDict["display_name"].ToString();

								user = new ASUserObject(userid, email, username, gender,  birthday, 
									profileImage, 0,0,0,0, null, shoutout, displayName);

							}

							comment = new Comment(commentId, questionID, commentString, user);

							// Deduplication by id: each new item is moved to first sibling, so
							// entries A, B, C in one response display as C, B, A above earlier
							// items.
							if(!commentList.ContainsKey(comment.id))
							{
								CommentController commentObject = GameObject.Instantiate(commentPrefab).GetComponent<CommentController>();

								commentObject.Init(comment);
								commentObject.GetComponent<RectTransform>().SetParent(grid.transform);
								commentObject.GetComponent<RectTransform>().localScale = Vector3.one;
								commentObject.GetComponent<RectTransform>().SetAsFirstSibling();

								commentObjects.Add(commentObject);
								commentList.Add(comment.id, comment);
							}
						}
					}
				}

				// The overlay is turned off on both outcomes, whether or not this load turned it
				// on.
				UIController.Instance.OffLoading();

				if(callback != null)
				{
					callback(true, string.Empty);
				}

			} else {

				UIController.Instance.OffLoading();

				if(callback != null)
				{
					callback(false, w.error.ToString());
				}

                Debug.Log(w.error);

			}
		});
	}

	public string ViewerId {
		get {
			return viewerID;
		}
		set {
			viewerID = value;
		}
	}

	public void OpenCommentWall(string id, Action actionCallback)
	{
		// The caller's callback runs before the comments start loading.
		PlaySequence(() => {
		
			actionCallback();
			LoadComments(id, null);
		});
	}

	public override void PlaySequenceReverse(Action actionCallback)
	{
		// The list is cleared after the reverse sequence completes, so the next opening starts
		// empty.
		base.PlaySequenceReverse (() => {

			ClearList();
			actionCallback();

		});
	}
		

	/// <summary>
	/// Destroys every item object and empties both collections; questionId is kept.
	/// </summary>
	public void ClearList()
	{
		foreach(CommentController commentController in commentObjects)
		{
			Destroy(commentController.gameObject);
		}

		commentObjects.Clear();
		commentList.Clear();
	}
}
