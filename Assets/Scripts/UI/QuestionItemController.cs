/*
 * Drives one row in a saved, created or answered question list. Initialize fills the label and,
 * once the category is found by id, shows its icon. The icon is downloaded only when the shared
 * category has no sprite yet, and the result is cached on that category so later rows reuse it.
 * Select routes by item type, and Delete confirms before handing the row to its owning list
 * controller.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using AskSteve;

public class QuestionItemController : MonoBehaviour {

	public enum QuestionItemType {
		Saved,
		Created,
		Answered
	}

	CategoryProperty category;
	public Image categoryIcon;
	public Text questionLabel;
	public QuestionModel question;
	public QuestionItemType type = QuestionItemType.Saved;
	public GameObject deleteButton;

	public void Initialize(QuestionModel question){
		this.question = question;
		// Null when no category has this id; the icon is then left unchanged and Select passes
		// null on.
		category = Categories.Manager.categories.Find (obj => obj.id == this.question.category.id);
		categoryIcon.SetNativeSize ();
		questionLabel.text = this.question.question;
		// Stops a load started by an earlier Initialize, so a reused row cannot get a stale icon.
		StopCoroutine ("LoadIcon");
		if (category != null) {
			if(category.sprite == null) {
				StartCoroutine ("LoadIcon");
			} else {
				categoryIcon.sprite = category.sprite;
				categoryIcon.SetNativeSize ();
			}
		}

		if (deleteButton != null) {
						// The delete button shows only on questions created by the current user.
						if (this.question.creatorUserID != User.current.id) {
								deleteButton.SetActive (false);
						} else {
								deleteButton.SetActive (true);
						}
				} 
	}
	void OnDisable()
	{
		StopCoroutine ("LoadIcon");
	}

	/// <summary>
	/// On error it only logs and keeps the current icon. On success it builds a centred sprite from
	/// the texture and stores it on the shared category.
	/// </summary>
	IEnumerator LoadIcon() {
		WWW w = new WWW (category.imageURL);
		yield return w;
		if (!string.IsNullOrEmpty (w.error)) {
			Debug.Log (w.error);
		} else {
			Texture2D tex = w.texture;
			Sprite sp = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f), 200f);
			categoryIcon.sprite = sp;
			categoryIcon.SetNativeSize ();
			category.sprite = sp;
		}
		StopCoroutine ("LoadIcon");
	}

	public void Select() {

		if (type == QuestionItemType.Answered) {
			UIController.Instance.OnAnsweredQuestionResult (category, question);
		} else if(type == QuestionItemType.Created){
			// Created questions that are not yet approved open a pending notice instead of the
			// question.
			if(!question.isApproved){
				AlertController.Instance.AlertQuestionPendingApproval(question);
			}else{
				UIController.Instance.OnSelectCreatedQuestion (category, question);
			}
		} else {
			UIController.Instance.OnSelectSavedQuestion (category, question);
		}
	}

	[ContextMenu ("Delete")]
	public void Delete() {
		AlertController.Instance.AlertYesNo ("Are you sure you want to delete this question?", delegate {
		
			// Answered items get the confirmation, but neither branch matches them, so nothing is
			// deleted.
			if(type == QuestionItemType.Created){
				CreatedQuestionsController createdQuestionsController = (CreatedQuestionsController)this.Group("CreatedQuestions");
				createdQuestionsController.Delete (this);
			}else if(type == QuestionItemType.Saved){
				SavedQuestionController savedQuestionController = (SavedQuestionController)this.Group("SavedQuestion");
				savedQuestionController.Delete (this);
			}
		}, false);
	}

}
