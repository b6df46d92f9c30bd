/*
 * Shows the user's favorite questions as a paged grid. LoadAllSavedQuestions fetches a page when
 * nothing is loaded or when scrolling has asked for the next one. A reply for page 1 first
 * rebuilds the list, rows are deduplicated by question id, and nextPage advances within the
 * server's last page. OnDisable resets paging and keeps only the first five row objects. Delete
 * removes a favorite on the server and then drops its row locally.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using AskSteve;

public class SavedQuestionController : SelectableGroup, ITweenableGroup {

	[SerializeField]
	private GameObject prefabQuestion;

	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private Paginate pagination;
	/// <summary>
	/// Set by OnValueChange while a next-page request is pending, so repeated scroll events send
	/// only one request.
	/// </summary>
	private bool loadNextPage = false;

	[SerializeField]
	private List<QuestionItemController> questions = new List<QuestionItemController>();

	[SerializeField]
	private Dictionary<string,QuestionModel> favoriteQuestions = new Dictionary<string,QuestionModel>();

	private int nextPage = 1;

	[ContextMenu("LoadAllSavedQuestions")]
	public void LoadAllSavedQuestions()
	{
		// The loading overlay is shown only for the first load, not for scroll-triggered pages.
		if (!loadNextPage && favoriteQuestions.Count == 0) {
			UIController.Instance.OnLoading ();
		}

		// With rows loaded and no pending page request, the call does nothing.
		if (favoriteQuestions.Count == 0 || loadNextPage) {
			RequestUserFavoriteQuestionListController userFaveQuestionListController = this.gameObject.AddComponent<RequestUserFavoriteQuestionListController> ();
			userFaveQuestionListController.List (pagination.perPage.ToString (), nextPage.ToString (), delegate(IApiSuccess success) {
				if (success.Response () != null) {
					// A page-1 reply destroys all existing rows, including the five OnDisable
					// keeps, before adding new ones.
					if(nextPage==1) {
						foreach(QuestionItemController question in questions){
							Destroy(question.gameObject);
						}
						questions.Clear();
						favoriteQuestions.Clear();
					}
					Debug.Log ("Success:" + success.Response ());
					FavoriteQuestionModel questionnaireModel = (FavoriteQuestionModel)success.Response ();
					Paginate paginate = questionnaireModel.paginate;
					// Replaced by the server's paginate, so later requests use its perPage and the
					// clamp below uses its lastPage.
					pagination = paginate;
					Debug.Log ("page:" + paginate.currentPage);
					List<QuestionModel> questionList = questionnaireModel.listQuestionModel;
					foreach (QuestionModel question in questionList) {
						Debug.Log(question.id);
						Debug.Log(question.question);
						question.isFavorite = true;
						CategoryModel category = question.category;

						Debug.Log ("==========================================");
						Debug.Log ("category_id:" + category.id);
						Debug.Log ("category:" + category.category);

						// A question already in the dictionary gets no second row.
						if(!favoriteQuestions.ContainsKey(question.id.ToString())) {
							favoriteQuestions.Add(question.id.ToString(),question);
							QuestionItemController questionItem = Instantiate(this.prefabQuestion).GetComponent<QuestionItemController>();
							questions.Add(questionItem);
							questionItem.Initialize(question);
							questionItem.GetComponent<RectTransform> ().SetParent (grid.transform);
						}
					}
					// With lastPage 3, nextPage 3 stays 3, so further scrolling re-fetches page 3
					// and the id check drops the repeats.
					nextPage = Mathf.Clamp (nextPage + 1, 1, pagination.lastPage);
					loadNextPage = false;
					UIController.Instance.OffLoading ();
				}
			}, delegate(IApiError error) {
				// The flag and the overlay are reset only when the error carries a response.
				if (error.Response () != null) {
					loadNextPage = false;
					Debug.Log ("Error:" + error.Response ());
					UIController.Instance.OffLoading ();
				}
			});
		}
	}

	/// <summary>
	/// Resets paging and the dictionary so the next load starts again at page 1. Rows past index 4
	/// are destroyed and removed; for example, 12 rows lose indices 5 to 11, and 5 stay.
	/// </summary>
	void OnDisable()
	{
		loadNextPage = false;
		nextPage = 1;
		favoriteQuestions.Clear();
		int count = questions.Count;
		List<GameObject> pending = new List<GameObject> ();
		for(int i=0;i<count;i++) {
			if(i>4) {
				pending.Add(questions[i].gameObject);
			}
		}
		
		if (questions.Count > 5) {
			questions.RemoveRange (5, count - 5);
		}
		
		foreach (GameObject pend in pending) {
			Destroy (pend);
		}
	}

	/// <summary>
	/// Unlike OnDisable, destroys every row and also resets paging.
	/// </summary>
	public void ClearList()
	{
		List<GameObject> pending = new List<GameObject> ();
		foreach (QuestionItemController questionItem in questions) {				
			pending.Add(questionItem.gameObject);
		}

		questions.Clear ();
		favoriteQuestions.Clear ();
		nextPage = 1;

		foreach (GameObject pend in pending) {
			Destroy(pend);
		}
	}

	/// <summary>
	/// Back is disabled during the request. On failure, back and the overlay are restored only
	/// after the alert is dismissed. On success the id leaves the dictionary and the row is removed
	/// and destroyed.
	/// </summary>
	public void Delete(QuestionItemController questionItem) {

		System.Action currentBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull();
		
		UIController.Instance.OnLoading ();
		string url = Api.Instance.GetURLEndpoint ("user/delete/favorite-question");
		
		WWWForm formData = new WWWForm ();
		formData.AddField ("access_token", SecurePlayerPrefs.GetString ("access_token"));
		formData.AddField ("question_id", questionItem.question.id.ToString());
		Debug.Log (url);
		WWWExt www = new WWWExt (url, formData, delegate(WWW w) {
			if(!string.IsNullOrEmpty(w.error)) {
				AlertController.Instance.Alert(w.error,delegate {
					UIController.Instance.SetBackButton(currentBack);
					UIController.Instance.OffLoading();
				});
			} else {
				Debug.Log(w.text);
				UIController.Instance.SetBackButton(currentBack);
				UIController.Instance.OffLoading();
				favoriteQuestions.Remove(questionItem.question.id.ToString());
				questions.Remove(questionItem);
				Destroy(questionItem.gameObject);
			}
		});
	}

	/// <summary>
	/// A y value below 0 asks for the next page, unless a request is already pending.
	/// </summary>
	public void OnValueChange(Vector2 pos) {
		if(pos.y < 0) {
			if(!loadNextPage) {
				loadNextPage = true;
				LoadAllSavedQuestions();
			}
		}
	}
}
