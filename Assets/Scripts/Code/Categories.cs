using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AskSteve;
using JalsaLio;
using JalsaLio.MiniJSON;

/// <summary>
/// Holds the category list (with the player's lock state), the category being played and its questions,
/// and tells the category menu when a category is selected, played again or its questions arrive.
/// </summary>
public class Categories : MonoBehaviour
{
    static Categories instance;

    public delegate void CategoryEvent(CategoryProperty category);
    public delegate void QuestionEvent();

    public event CategoryEvent OnSelected, OnPlayAgain;
    public event QuestionEvent OnQuestionDownloaded, OnQuestionDownloadFailed;

    /// <summary>
    /// The list object is never replaced, only cleared and refilled, so holders of it (such as the
    /// category menu) see every reload.
    /// </summary>
    public List<CategoryProperty> categories { get; private set; } = new List<CategoryProperty>();
    public CategoryProperty createCatgory { get; private set; }
    public bool isLoadingCategories { get; private set; }
    public bool needsUpdating { get; private set; }

    // true while a category is being unlocked by watching an ad (no CA$H is charged for it)
    public bool isadUnlock;
    // the answer id the player picked, read by the result panel
    public string selectedAnswer;

    CategoryProperty currentCategory;
    List<QuestionModel> questions = new List<QuestionModel>();
    IApiError loadError;

    public static Categories Manager
    {
        get
        {
            if (!instance)
            {
                instance = (Categories)FindObjectOfType(typeof(Categories));
            }
            if (!instance)
            {
                instance = new GameObject("CategoriesManager").AddComponent<Categories>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    /// <summary>
    /// Calls back with the error of the last load once the category list is no longer loading.
    /// </summary>
    public void CheckIfStillLoading(Action<IApiError, bool> callback)
    {
        StartCoroutine(WaitForCategories(callback));
    }

    IEnumerator WaitForCategories(Action<IApiError, bool> callback)
    {
        // While loading, the callback runs once at once with (null, true) and again with
        // (loadError, false) when loading ends; otherwise it runs only once.
        if (isLoadingCategories)
            callback(null, true);
        while (isLoadingCategories)
            yield return null;
        callback(loadError, false);
    }

    /// <summary>
    /// Loads the category list from the server, then calls back.
    /// </summary>
    public void UpdateList(Action callback)
    {
        // Stays true until the request returns; the category menu waits on it before building
        // items.
        isLoadingCategories = true;
        loadError = null;

        string apiRoute = Api.Instance.GetURLEndpoint("categories") + "?access_token=" + SecurePlayerPrefs.GetString("access_token");
        this.LoadUrl(apiRoute, null, (w) =>
        {
            string response = Api.Instance.HandleWWWResponse(w);
            object data = Json.Deserialize(response);
            // Only a JSON array replaces the list. Any other response keeps the previous
            // categories.
            if (data is List<object>)
            {
                categories.Clear();
                // A null parse result counts as an empty list.
                CategoryModel[] models = response.JSONListToObjects<CategoryModel>() ?? new CategoryModel[0];
                foreach (CategoryModel model in models)
                {
                    CategoryProperty category = new CategoryProperty(model);
                    if (!string.IsNullOrEmpty(model.remaining_time))
                        category.timeSpan = TimeSpan.Parse(model.remaining_time);
                    category.InitTimer();
                    categories.Add(category);
                }
            }
            else
            {
                Dictionary<string, object> dict = data as Dictionary<string, object>;
                loadError = new ApiError();
                // Error text precedence: the server's error field, then the transport error, then
                // a fixed message.
                loadError.SetResponse(dict != null && dict.ContainsKey("error") ? dict["error"].ToString()
                    : !string.IsNullOrEmpty(w.error) ? w.error : "Unknown Error");
                NorviviaDebugger.DebugLog(loadError.Response(), this);
            }

            needsUpdating = loadError != null;
            // Cleared before the callback, so the callback already sees loading as finished.
            isLoadingCategories = false;
            if (callback != null)
                callback();
        });
    }

    public void SelectCategory(CategoryProperty category)
    {
        currentCategory = category;
        createCatgory = category;
        if (OnSelected != null)
            OnSelected(category);
    }

    public void PlayCategoryAgain()
    {
        if (OnPlayAgain != null)
            OnPlayAgain(currentCategory);
    }

    /// <summary>
    /// The questions of the category arrived: the first one is played.
    /// </summary>
    public void SetCurrentCategory(CategoryProperty category, List<QuestionModel> questions)
    {
        currentCategory = category;
        // Copied, so later changes to the caller's list do not affect it. GetCurrentQuestion
        // returns only the first entry.
        this.questions = new List<QuestionModel>(questions);
        if (OnQuestionDownloaded != null)
            OnQuestionDownloaded();
    }

    /// <summary>
    /// Plays one given question (a saved, created or answered one).
    /// </summary>
    public void SetCurrentCategory(CategoryProperty category, QuestionModel question)
    {
        currentCategory = category;
        // This overload does not raise OnQuestionDownloaded.
        questions = new List<QuestionModel>() { question };
    }

    public QuestionModel GetCurrentQuestion()
    {
        // Null when there are no questions.
        return questions.Count > 0 ? questions[0] : null;
    }

    public void DownloadQuestionFailed()
    {
        if (OnQuestionDownloadFailed != null)
            OnQuestionDownloadFailed();
    }

    /// <summary>
    /// Unlocks the category for the player (transaction type 0 = for a while with CA$H, 1 = bought; isVideoAds = after an ad),
    /// then calls back with a message or the server's error.
    /// </summary>
    public void UnLockCategory(CategoryProperty category, Action<string, ErrorModel> callback, int transactionType, bool isVideoAds = false)
    {
        this.UnLock(category.id.ToString(), "0", "0", isVideoAds ? "1" : "0", (success) =>
        {
            // The lock fields are copied into the existing object, so the same instance held by
            // the list and the menu items shows the unlock. With a null response, no callback is
            // made.
            if (success.Response() != null)
            {
                CategoryProperty response = (CategoryProperty)success.Response();
                category.isLocked = response.isLocked;
                category.remaining_time = response.remaining_time;
                category.expiration = response.expiration;
                category.temp_expiration = response.temp_expiration;
                category.timeSpan = response.timeSpan;

                if (callback != null)
                    callback("Successfully unlocked " + category.category + "!", null);
            }
        }, (error) =>
        {
            // The ad-unlock flag is cleared on any error, but the callback runs only when the
            // error carries a response.
            isadUnlock = false;
            if (error.Response() != null && callback != null)
                callback(null, (ErrorModel)error.Response());
        }, transactionType);
    }
}
