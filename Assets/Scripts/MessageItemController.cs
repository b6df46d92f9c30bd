/*
 * Shows a feed message's text and, when the sender has a profile image, downloads it into the
 * picture. Select chooses what to open from the message type: QuestionCreated, Vote and Comment
 * open the question, Follow opens the sender's profile, and Link hands its string param to the UI
 * controller. Admin and any other type do nothing. Init must run before Select, because Select
 * reads the stored model.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// One message of the feed; tapping it opens its question, its sender's profile or its link.
/// The lists toggle its Button with their other selectables.
/// </summary>
[RequireComponent(typeof(Button))]
public class MessageItemController : MonoBehaviour
{
	[SerializeField]
	private Text messageText;
	[SerializeField]
	private Image picture;

	public BaseMessageModel messageModel;

	public void Init(BaseMessageModel messageModel)
	{
		this.messageModel = messageModel;
		messageText.text = messageModel.message;
		if (messageModel.user != null && !string.IsNullOrEmpty (messageModel.user.defaultProfileImage)) {
			StartCoroutine (LoadPicture (messageModel.user.defaultProfileImage));
		}
	}

	/// <summary>
	/// A failed download leaves the current sprite as it is. A good one becomes a sprite with a
	/// centre pivot and 200 pixels per unit.
	/// </summary>
	IEnumerator LoadPicture(string url)
	{
		WWW w = new WWW (url);
		yield return w;
		Texture2D texture = string.IsNullOrEmpty (w.error) ? w.texture : null;
		if (texture != null) {
			picture.sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f), 200f);
		}
		// The request is released once its texture has been taken.
		w.Dispose ();
	}

	public void Select()
	{
		switch (messageModel.type) {
		case ActivityType.QuestionCreated:
		case ActivityType.Vote:
		case ActivityType.Comment:
			// The cast expects these types to carry a QuestionModel param. Any other param type
			// throws InvalidCastException.
			OpenQuestion (((MessageModel<QuestionModel>)messageModel).param);
			break;
		case ActivityType.Follow:
			UIController.Instance.InboxToOtherUserProfile (messageModel.senderId);
			break;
		case ActivityType.Link:
			UIController.Instance.OnLink (((MessageModel<string>)messageModel).param);
			break;
		}
	}

	void OpenQuestion(QuestionModel question)
	{
		if (question == null)
			return;

		//the question opens inside its category: the categories must be known first
		Action open = () => {
			// If the question has no category, or its category id is not in the loaded list, it
			// opens with a null category.
			CategoryProperty category = question.category == null ? null : Categories.Manager.categories.Find (obj => obj.id == question.category.id);
			UIController.Instance.InboxToQuestion (category, question);
		};
		// If the list is empty and nothing is loading, a load starts and the question opens when
		// it ends. Otherwise the question opens only if the check reports that loading has
		// finished.
		if (!Categories.Manager.isLoadingCategories && Categories.Manager.categories.Count == 0) {
			Categories.Manager.UpdateList (open);
		} else {
			Categories.Manager.CheckIfStillLoading ((error, isLoading) => { if (!isLoading) open (); });
		}
	}
}
