/*
 * Shows a paged grid of answered questions, for the current user or for another viewer id, with
 * one prefab item per question. Every LoadList overload ends in LoadList(id, callback). That
 * method either replays a cached page or requests the page through a
 * RequestUserAnsweredQuestionListController added to this object. Both paths go through the same
 * handler, which builds the items and advances nextPage. Scrolling past the end sets loadNextPage
 * and loads the following page, and OnAnsweredListUpdated drops the page cache so later loads go
 * back to the server.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class AnsweredQuestionsController : SelectableGroup, ITweenableGroup, IListing {
	[SerializeField]
	private GameObject prefabQuestion;
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private Paginate pagination;
	/// <summary>
	/// Set while a scroll-triggered page load is running. It lets LoadList fetch beyond the first
	/// page, and it stops OnValueChange from starting a second load until the handler or the error
	/// path clears it.
	/// </summary>
	private bool loadNextPage = false;

	[SerializeField] private string viewerID = string.Empty;

	[SerializeField] private List<QuestionItemController> questions = new List<QuestionItemController>();
	/// <summary>
	/// Keyed by question id as a string, so a question already shown is not instantiated again when
	/// the same page is loaded a second time.
	/// </summary>
	[SerializeField] private Dictionary<string, QuestionModel> createdQuestions = new Dictionary<string, QuestionModel>();

	/// <summary>
	/// The 1-based page to load next; a value of 1 makes the handler rebuild the grid from scratch.
	/// </summary>
	private int nextPage = 1;
	/// <summary>
	/// While true, cached pages are ignored and the next load goes to the server.
	/// </summary>
	private bool answeredListUpdated = true;

	/// <summary>
	/// Pages already received, keyed by their currentPage; only the first response for a page is
	/// stored.
	/// </summary>
	[SerializeField]
	private Dictionary<int, UserCreatedModel> questionAnsweredPaginatedList = new Dictionary<int, UserCreatedModel>();

	public void LoadList(){
		this.LoadList(string.Empty);
	}

	public void LoadList(Action<bool, string> callback){
		this.LoadList (string.Empty, callback);
	}

	public void LoadList(string id){
		this.LoadList(id, null);
	}

	public void OnAnsweredListUpdated(){
		this.answeredListUpdated = true;
		this.questionAnsweredPaginatedList.Clear ();
	}

	public void LoadList(string id, Action<bool, string> callback){
		// With no id the list is the current user's, and nothing is loaded when that user has
		// answered no questions.
		if (string.IsNullOrEmpty(id)) {
			id = string.Empty;
			if(AskSteve.User.current.questionsAnswered == 0){
				return;
			}
		}
		Action<UserCreatedModel> loadAnsweredQuestions = delegate(UserCreatedModel userCreatedModel) {
			// A first page replaces whatever the grid held, including the items OnDisable kept.
			if(nextPage == 1){
				foreach(var question in this.questions){
					GameObject.Destroy(question.gameObject);
				}
				this.viewerID = id;
				this.questions.Clear();
				this.createdQuestions.Clear();
			}
			Debug.Log("userCreatedModel.paginate.currentPage:"+userCreatedModel.paginate.currentPage);
			Debug.Log("userCreatedModel.paginate.total:"+userCreatedModel.paginate.total);
			Debug.Log("userCreatedModel.paginate.lastPage:"+userCreatedModel.paginate.lastPage);
			Debug.Log("userCreatedModel.paginate.perPage:"+userCreatedModel.paginate.perPage);
			Debug.Log("userCreatedModel.paginate.from:"+userCreatedModel.paginate.from);
			Debug.Log("userCreatedModel.paginate.to:"+userCreatedModel.paginate.to);
			Paginate p = userCreatedModel.paginate;
			this.pagination = p;
			Debug.Log("page:"+p.currentPage);
			List<QuestionModel> listQuestionModel = userCreatedModel.listQuestionModel;
			if(!questionAnsweredPaginatedList.ContainsKey(p.currentPage)){
				this.questionAnsweredPaginatedList.Add(p.currentPage, userCreatedModel);
			}
			foreach(QuestionModel question in listQuestionModel){
				Debug.Log(question.id);
				Debug.Log(question.question);
				CategoryModel category = question.category;
				Debug.Log("==========================================");
				Debug.Log("category_id:"+category.id);
				Debug.Log("category:"+category.category);

				if(!this.createdQuestions.ContainsKey(question.id.ToString())){
					this.createdQuestions.Add(question.id.ToString(), question);
					GameObject go = GameObject.Instantiate(this.prefabQuestion);
					QuestionItemController itemQuestion = go.GetComponent<QuestionItemController>();
					this.questions.Add(itemQuestion);
					itemQuestion.Initialize(question);
					itemQuestion.GetComponent<RectTransform>().SetParent(this.grid.transform);
				}
			}

			// Moves to the next page but not past lastPage. With lastPage 3, page 1 gives 2, and
			// page 3 stays 3, so further scrolling asks for the last page again and the id check
			// above drops its repeats.
			nextPage = Mathf.Clamp(nextPage+1, 1, pagination.lastPage);
			loadNextPage = false;
			this.answeredListUpdated = false;

			if(callback != null){
				callback(true, string.Empty);
			}

			UIController.Instance.OffLoading();
			
			return;
		};

		// Once items exist, only a scroll trigger loads more; a plain LoadList call with items
		// present does nothing.
		if(this.createdQuestions.Count == 0 || loadNextPage){
			bool questionsExistedYet = this.questionAnsweredPaginatedList.ContainsKey(nextPage) && !this.answeredListUpdated;
			if(questionsExistedYet){
				loadAnsweredQuestions(this.questionAnsweredPaginatedList[nextPage]);
			}
			else{

				// The loading overlay is shown only for the first load, not for scroll-triggered
				// pages.
				if(!loadNextPage){
					UIController.Instance.OnLoading();
				}
				var requestListAnsweredController = this.gameObject.AddComponent<RequestUserAnsweredQuestionListController>();
				requestListAnsweredController.List(this.pagination.perPage.ToString(), this.nextPage.ToString(), id, 
					delegate(IApiSuccess success)
				{
						if(success.Response() != null){
							Debug.Log("Success:" + success.Response());
							loadAnsweredQuestions((UserCreatedModel)success.Response());
						}
				}, 
					delegate(IApiError error)
				{
						if(error.Response() != null){
							// Clearing the flag lets a later scroll retry the same page.
							this.loadNextPage = false;
							Debug.Log("Error:" + error.Response());
							if(callback != null){
								callback(false, error.Response().ToString());
							}							
							UIController.Instance.OffLoading();
						}
				}
				);
				
			}
		}
	}

	public void ClearList(){
		foreach(QuestionItemController question in this.questions){
			GameObject.Destroy(question.gameObject);
		}
		this.questions.Clear();
		this.createdQuestions.Clear();
		this.nextPage = 1;
		// Also marks the list stale and drops the page cache.
		this.OnAnsweredListUpdated();
	}

	public string ViewerId {
		get {
			return this.viewerID;
		}
		set {
			this.viewerID = value;
		}
	}

	[ContextMenu("LoadAllCreatedQuestions")]
	public void LoadAllAnsweredQuestions(){
		this.LoadList();
	}
	
	/// <summary>
	/// Resets paging so the next LoadList starts from page 1, but keeps the first five item objects
	/// in the grid; those are destroyed when the first page arrives.
	/// </summary>
	void OnDisable(){
		loadNextPage = false;
		nextPage = 1;
		createdQuestions.Clear();
		int count = questions.Count;
		List<GameObject> toRemoveObject = new List<GameObject>();
		for(int i=0; i<count; i++){
			if(i>4){
				toRemoveObject.Add(questions[i].gameObject);
			}
		}
		if(questions.Count > 5){
			questions.RemoveRange(5, count-5);
		}
		foreach(var go in toRemoveObject){
			GameObject.Destroy(go);
		}
	}
	
	public void OnValueChange(Vector2 pos){
		
		// A y below 0 triggers the next page, and the flag keeps it to one request per trigger.
		if(pos.y < 0){
			if(!loadNextPage){
				loadNextPage = true;
				this.LoadList(ViewerId);

			}
		}
	}
}
