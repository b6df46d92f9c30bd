/*
 * Pages through the questions a user created (an empty id means the signed-in user) into a grid of
 * prefab items. Each page comes either from a cache of earlier page responses keyed by page
 * number, used only while createdQuestionListUpdated is false, or from a new request component. A
 * shared loader lambda deduplicates by question id, advances nextPage up to the last page and
 * clears loadNextPage. Scrolling past the end sets loadNextPage and asks for the next page;
 * deleting or clearing marks the cache stale, and disabling resets paging while keeping the first
 * five item objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreatedQuestionsController : SelectableGroup, ITweenableGroup, IListing {

	[SerializeField]
	private GameObject prefabQuestion;
	[SerializeField]
	private GridLayoutGroup grid;
	[SerializeField]
	private Paginate pagination;
	/// <summary>
	/// Set while a scroll-triggered load is pending; it blocks further scroll loads and lets
	/// LoadList fetch even when items already exist.
	/// </summary>
	private bool loadNextPage = false;
	[SerializeField]
	private string viewerID = string.Empty;
	[SerializeField]
	private List<QuestionItemController> questions = new List<QuestionItemController>();
	[SerializeField]
	private Dictionary<string, QuestionModel> createdQuestions = new Dictionary<string, QuestionModel>();
	/// <summary>
	/// Page the next fetch asks for, kept within 1 and the server's last page.
	/// </summary>
	private int nextPage = 1;
    public Text header;
    /// <summary>
    /// While true, cached pages are ignored and every page is requested again.
    /// </summary>
    private bool createdQuestionListUpdated = true;

    /// <summary>
    /// Page responses keyed by page number, reused when stepping through pages again.
    /// </summary>
    [SerializeField]
    private Dictionary<int, UserCreatedModel> createdQuestionPaginatedList = new Dictionary<int, UserCreatedModel>();

	public void LoadList()
	{
		LoadList(string.Empty);
	}

	public void LoadList(Action<bool,string> callback)
	{
		LoadList(string.Empty, callback);
	}

	public void LoadList(string id)
	{
		LoadList(id, null);
	}

    /// <summary>
    /// Called after deletions or a clear so later loads refetch instead of showing stale cached
    /// pages.
    /// </summary>
    public void OnCreatedQuestionListUpdated()
    {
        createdQuestionListUpdated = true;
        createdQuestionPaginatedList.Clear();
    }

    public void LoadList(string id, Action<bool, string> callback)
	{
		// For the signed-in user, nothing is loaded and no callback fires when their
		// created-question count is zero.
		if(string.IsNullOrEmpty(id))
		{
			id = string.Empty;

			if(AskSteve.User.current.questionsCreated == 0)
			{
				return;
			}
		}

        Action<UserCreatedModel> loadCreatedQuestions = (UserCreatedModel userCreatedModel) =>
        {
            // Loading page 1 replaces every existing item and records whose questions are now
            // shown.
            if (nextPage == 1)
            {
                foreach (QuestionItemController questionItem in questions)
                {
                    Destroy(questionItem.gameObject);
                }

                viewerID = id;
                questions.Clear();
                createdQuestions.Clear();
            }

            Debug.Log("userCreatedModel.paginate.currentPage:" + userCreatedModel.paginate.currentPage);
            Debug.Log("userCreatedModel.paginate.total:" + userCreatedModel.paginate.total);
            Debug.Log("userCreatedModel.paginate.lastPage:" + userCreatedModel.paginate.lastPage);
            Debug.Log("userCreatedModel.paginate.perPage:" + userCreatedModel.paginate.perPage);
            Debug.Log("userCreatedModel.paginate.from:" + userCreatedModel.paginate.from);
            Debug.Log("userCreatedModel.paginate.to:" + userCreatedModel.paginate.to);

            Paginate resultPaginate = userCreatedModel.paginate;
            // The server's pagination replaces the field, so later requests use its perPage and
            // lastPage.
            pagination = resultPaginate;

            Debug.Log("page:" + resultPaginate.currentPage);

            List<QuestionModel> result = userCreatedModel.listQuestionModel;

            // The first response seen for a page number is the one cached.
            if (!createdQuestionPaginatedList.ContainsKey(resultPaginate.currentPage))
            {
                createdQuestionPaginatedList.Add(resultPaginate.currentPage, userCreatedModel);
            }

            foreach(QuestionModel question in result)
            {
                Debug.Log(question.id);
                Debug.Log(question.question);
                CategoryModel categoryModel = question.category;
                Debug.Log("==========================================");
                Debug.Log("category_id:" + categoryModel.id);
                Debug.Log("category:" + categoryModel.category);

                // Questions already shown are skipped, so refetching a page adds nothing twice.
                if (!createdQuestions.ContainsKey(question.id.ToString()))
                {
                    createdQuestions.Add(question.id.ToString(), question);
                    QuestionItemController questionItem = GameObject.Instantiate(prefabQuestion).GetComponent<QuestionItemController>();
                    questions.Add(questionItem);

                    questionItem.Initialize(question);

                    questionItem.GetComponent<RectTransform>().SetParent(grid.transform);
                }
            }

            // With nextPage 2 and lastPage 3 this gives 3; at 3 it stays 3, so later scrolls
            // refetch the last page and add nothing new.
            nextPage = Mathf.Clamp(nextPage + 1, 1, pagination.lastPage);
            loadNextPage = false;
            createdQuestionListUpdated = false;

            if (callback != null)
            {
                callback(true, string.Empty);
            }

            UIController.Instance.OffLoading();

        };

        // Otherwise the existing list is left as is and the callback is not called.
        if (createdQuestions.Count == 0 || loadNextPage)
        {
            bool fromCacheExist = createdQuestionPaginatedList.ContainsKey(nextPage) && !createdQuestionListUpdated;

            if (fromCacheExist)
            {
                loadCreatedQuestions(createdQuestionPaginatedList[nextPage]);
            }
            else
            {
                // Scroll-triggered loads show no overlay; only the initial load does.
                if (!loadNextPage)
                {
                    UIController.Instance.OnLoading();
                }

                // A new request component is added to this GameObject for each fetch.
                RequestUserCreatedQuestionListController request = gameObject.AddComponent<RequestUserCreatedQuestionListController>();

                // perPage comes from the last pagination seen; before any response it is the
                // serialized value.
                request.List(pagination.perPage.ToString(), nextPage.ToString(), id,
                (IApiSuccess success) =>
                {
                    if (success.Response() != null)
                    {

                        Debug.Log("Success:" + success.Response());

                        UserCreatedModel userCreatedModel = (UserCreatedModel)success.Response();
                        loadCreatedQuestions(userCreatedModel);
                    }
                },
                (IApiError error) =>
                {
                    if (error.Response() != null)
                    {
                        // Clearing the flag lets a later scroll retry the failed page.
                        loadNextPage = false;
                        Debug.Log("Error:" + error.Response());

                        if (callback != null)
                        {
                            callback(false, error.Response().ToString());
                        }

                        UIController.Instance.OffLoading();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Full reset: destroys the items, returns to page 1 and marks the cache stale.
    /// </summary>
    public void ClearList()
    {
        foreach (QuestionItemController questionItem in questions)
        {
            Destroy(questionItem.gameObject);
        }

        questions.Clear();
        createdQuestions.Clear();
        nextPage = 1;
        OnCreatedQuestionListUpdated();
    }

    public string ViewerId {
		get {
			return viewerID;
		}
		set {
			viewerID = value;
		}
	}

	[ContextMenu("LoadAllCreatedQuestions")]
	public void LoadAllCreatedQuestions()
	{
		LoadList();
	}

	/// <summary>
	/// With 12 items, indices 5 to 11 are removed and destroyed while the first five objects
	/// remain; because createdQuestions is emptied, the next LoadList fetches page 1, which
	/// destroys those five.
	/// </summary>
	void OnDisable()
	{
		loadNextPage = false;
		nextPage = 1;
		createdQuestions.Clear();

		int createdQuestionCount = questions.Count;

		List<GameObject> createdQuestionsToRemove = new List<GameObject>();
		for (var i = 0; i < createdQuestionCount; i++)
		{
			// Only indices 5 and above are removed.
			if(i > 4)
			{
				createdQuestionsToRemove.Add(questions[i].gameObject);
			}
		}

		if(questions.Count > 5)
		questions.RemoveRange(5,(createdQuestionCount-5));

		foreach (GameObject item in createdQuestionsToRemove)
		{
			Destroy(item);
		}
	}

	/// <summary>
	/// Posts a delete for the item's question; on success it removes the item from both
	/// collections, destroys it and marks the cache stale, on failure it alerts and restores the
	/// back button.
	/// </summary>
	public void Delete(QuestionItemController questionItem)
	{
		// The current back callback is saved, disabled during the request and restored on either
		// outcome.
		Action currentBack = UIController.Instance.GetOnBackButtonCallback ();

		UIController.Instance.SetBackButtonToNull();
		UIController.Instance.OnLoading();

		string url = Api.Instance.GetURLEndpoint("user/delete/question");
		WWWForm wForm = new WWWForm();
		wForm.AddField ("access_token", SecurePlayerPrefs.GetString("access_token"));
		wForm.AddField("question_id", questionItem.question.id.ToString());
		Debug.Log(url);
		WWWExt ext = new WWWExt (url, wForm, 
			(w) => {
				
				if(!string.IsNullOrEmpty(w.error)){

					AlertController.Instance.Alert(w.error, () => {

						UIController.Instance.SetBackButton(currentBack);
						UIController.Instance.OffLoading();
						
					});

				}else{
					
					Debug.Log(w.text);

					UIController.Instance.SetBackButton(currentBack);
					UIController.Instance.OffLoading();

					createdQuestions.Remove(questionItem.question.id.ToString());
					questions.Remove(questionItem);
					Destroy(questionItem.gameObject);
                    OnCreatedQuestionListUpdated();
                }

			});
	}

	public void OnValueChange(Vector2 pos)
	{
		// A vertical value below zero counts as reaching the end; the flag stops further loads
		// until the page arrives or fails.
		if (pos.y < 0 && loadNextPage == false)
		{
			loadNextPage = true;
			LoadList(viewerID);
		}
	}

}
