/*
 * Fetches one page of questions created by a user and turns the JSON reply into a UserCreatedModel
 * that holds the question list and the paging numbers. List packs the query values, the stored
 * access token, the endpoint and both callbacks into one object dictionary and starts Process as a
 * coroutine on this component. Process unpacks that dictionary by key and builds a GET URL, then
 * waits for the WWW request. It parses each question with its category and answers, calls at most
 * one callback and destroys the component. The short List overload routes results to the Success
 * and Error handlers at the bottom, which only log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each instance serves a single request, because Process destroys the component once it has
/// reported a result.
/// </summary>
public class RequestUserCreatedQuestionListController : MonoBehaviour, IRequest
{

    #region IRequest implementation

    /// <summary>
    /// Convenience overload: results go to this component's own Success and Error, which only write
    /// to the log.
    /// </summary>
    public void List(string perPage, string page, string userId)
    {
        this.List(perPage, page, userId, this.Success, this.Error);
    }

    /// <summary>
    /// All three values are strings and are inserted into the URL as given. In Process, perPage and
    /// userId become path segments and page becomes a query pair.
    /// </summary>
    public void List(string perPage, string page, string userId, Action<IApiSuccess> success, Action<IApiError> error)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("user_id", userId);
        param.Add("per_page", perPage);
        param.Add("page", page);
        // The token is read when List is called, not when the request is later sent.
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userQuestionCreated);
        dictionaryObjects.Add("params", param);
        dictionaryObjects.Add("success", success);
        dictionaryObjects.Add("error", error);
        // Disabling the component runs OnDisable, which destroys it. A destroyed component's
        // coroutine does not resume, so neither callback fires in that case.
        StartCoroutine(Process(dictionaryObjects));
    }

    public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;
        string endpoint = null;

        // The dictionary is scanned for each known key, and a key that is absent leaves its
        // variable null. A missing params entry makes the next foreach throw, so List must always
        // supply it.
        foreach (KeyValuePair<string, object> entry in dictionaryObjects)
        {
            if (entry.Key.Equals("endpoint"))
            {
                endpoint = (string)entry.Value;
            }
            if (entry.Key.Equals("params"))
            {
                param = (Dictionary<string, string>)entry.Value;
            }
            if (entry.Key.Equals("success"))
            {
                success = (Action<IApiSuccess>)entry.Value;
            }
            if (entry.Key.Equals("error"))
            {
                error = (Action<IApiError>)entry.Value;
            }
        }

        string userId = null;
        string accessToken = null;
        string page = null;
        string perPage = null;
        // access_token and page are kept as ready-made key=value pairs, while per_page and user_id
        // keep only their bare values, which matches how the URL below uses each one. The log line
        // prints *** instead of the token value.
        foreach (KeyValuePair<string, string> entry in param)
        {
            Debug.Log(string.Format("{0}==>{1}", entry.Key, entry.Key.Equals("access_token") ? "***" : entry.Value));
            if (entry.Key.Equals("access_token"))
            {
                accessToken = string.Format("{0}={1}", entry.Key, entry.Value);
            }
            if (entry.Key.Equals("page"))
            {
                page = string.Format("{0}={1}", entry.Key, entry.Value);
            }
            if (entry.Key.Equals("per_page"))
            {
                perPage = entry.Value;
            }
            if (entry.Key.Equals("user_id"))
            {
                userId = entry.Value;
            }
        }

        string url = Api.Instance.GetURLEndpoint(endpoint);
        // Example with endpoint URL E, perPage 10, userId 5 and page 2: the URL is
        // E/10/5?access_token=…&page=2. With an empty or null userId the user segment is dropped,
        // giving E/10?access_token=…&page=2.
        if (string.IsNullOrEmpty(userId))
        {
            url = url + "/" + perPage + "?" + accessToken + "&" + page;
        }
        else
        {
            url = url + "/" + perPage + "/" + userId + "?" + accessToken + "&" + page;
        }

        // The masked log relies on accessToken being the exact key=value text built above, since
        // Replace looks for that whole string.
        Debug.Log(string.IsNullOrEmpty(accessToken) ? url : url.Replace(accessToken, "access_token=***"));

        WWW w = new WWW(url);
        yield return w;

        // successResponse is always filled later on. Whether it is delivered depends only on
        // whether errorResponse was given a value.
        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();

        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        QuestionModel questionModel = new QuestionModel();
        List<QuestionModel> collectionQuestionModel = new List<QuestionModel>();
        CategoryModel categoryModel = new CategoryModel();
        Paginate paginate = new Paginate();

        // Only a top-level JSON object is parsed. Keys are walked by index over the parallel keys
        // and list collections, so key order in the reply does not matter and unknown keys are
        // ignored.
        if (obj.type == JSONObject.Type.OBJECT)
        {
            int responseCount = obj.list.Count;
            int ctr = 0;
            string key = string.Empty;
            JSONObject value = null;

            while (ctr < responseCount)
            {
                key = obj.keys[ctr];
                value = obj.list[ctr];

                if (key == "total")
                {
                    // Paging values are read from the numeric field n and converted with
                    // Convert.ToInt32. A missing key leaves that field as a new Paginate has it.
                    paginate.total = Convert.ToInt32(value.n);
                }
                if (key == "per_page")
                {
                    paginate.perPage = Convert.ToInt32(value.n);
                }
                if (key == "current_page")
                {
                    paginate.currentPage = Convert.ToInt32(value.n);
                }
                if (key == "last_page")
                {
                    paginate.lastPage = Convert.ToInt32(value.n);
                }
                if (key == "from")
                {
                    paginate.from = Convert.ToInt32(value.n);
                }
                if (key == "to")
                {
                    paginate.to = Convert.ToInt32(value.n);
                }
                if (key == "data")
                {
                    // Each element of data becomes one QuestionModel with its own fresh answer
                    // list. An element that is not a JSON object still adds an empty QuestionModel
                    // to the result.
                    foreach (JSONObject j in value.list)
                    {
                        questionModel = new QuestionModel();
                        AnswerModel answerModel = new AnswerModel();
                        List<AnswerModel> collectionAnswerModel = new List<AnswerModel>();

                        if (j.type == JSONObject.Type.OBJECT)
                        {
                            int responseCount2 = j.list.Count;
                            int ctr2 = 0;
                            string key2 = string.Empty;
                            JSONObject value2 = null;

                            while (ctr2 < responseCount2)
                            {
                                key2 = j.keys[ctr2];
                                value2 = j.list[ctr2];

                                if (key2 == "id")
                                {
                                    // The id is read from the string field and parsed, so it must
                                    // arrive as numeric text; other text makes Convert.ToInt32
                                    // throw FormatException.
                                    questionModel.id = Convert.ToInt32(value2.str);
                                }
                                if (key2 == "description")
                                {
                                    // Escaping is undone in three steps: each backslash-n pair is
                                    // first parked as ||n, every remaining backslash is removed,
                                    // and the parked pairs become real newlines. Example:
                                    // Line1\nSay \"hi\" becomes Line1, a newline, then Say "hi". A
                                    // JSON null gives empty text.
                                    string question = string.Empty;
                                    if (!value2.IsNull)
                                    {
                                        question = value2.str.Replace("\\n", "||n");
                                        question = question.Replace("\\", string.Empty);
                                        question = question.Replace("||n", "\n");
                                    }
                                    questionModel.question = question;
                                }
                                if (key2 == "created_by_user_id")
                                {
                                    questionModel.creatorUserID = value2.str;
                                }
                                if (key2 == "created_by_username")
                                {
                                    questionModel.creatorUserName = value2.str;
                                }
                                if (key2 == "default_profile_image")
                                {
                                    // Every backslash is removed, so an escaped slash in the URL
                                    // becomes a plain slash. A JSON null gives an empty string.
                                    questionModel.creatorProfileImage = (value2.IsNull) ? string.Empty : value2.str.Replace("\\", string.Empty);
                                }
                                if (key2 == "category")
                                {
                                    // A fresh CategoryModel per question keeps questions from
                                    // sharing one. If category is not a JSON object, the question
                                    // still receives this empty model.
                                    categoryModel = new CategoryModel();

                                    if (value2.type == JSONObject.Type.OBJECT)
                                    {
                                        int responseCount3 = value2.list.Count;
                                        int ctr3 = 0;
                                        string key3 = string.Empty;
                                        JSONObject value3 = null;

                                        while (ctr3 < responseCount3)
                                        {
                                            key3 = value2.keys[ctr3];
                                            value3 = value2.list[ctr3];

                                            if (key3 == "id")
                                            {
                                                // Category id, type, status, unlock cost and lock
                                                // flag are all read from the string field and parsed
                                                // as integers, so each one needs numeric text.
                                                categoryModel.id = Convert.ToInt32(value3.str);
                                            }
                                            if (key3 == "category")
                                            {
                                                categoryModel.category = value3.str;
                                            }
                                            if (key3 == "type")
                                            {
                                                categoryModel.typeId = Convert.ToInt32(value3.str);
                                            }
                                            if (key3 == "status")
                                            {
                                                categoryModel.status = Convert.ToInt32(value3.str);
                                            }
                                            if (key3 == "mocash_to_unlock")
                                            {
                                                categoryModel.mocashToUnlock = Convert.ToInt32(value3.str);
                                            }
                                            if (key3 == "is_locked")
                                            {
                                                categoryModel.isLocked = Convert.ToInt32(value3.str);
                                            }
                                            if (key3 == "image")
                                            {
                                                categoryModel.imageURL = (value3.IsNull) ? string.Empty : value3.str.Replace("\\", string.Empty);
                                            }
                                            ctr3++;
                                        }
                                    }
                                    questionModel.category = categoryModel;
                                }
                                if (key2 == "video")
                                {
                                    questionModel.videoURL = (value2.IsNull) ? string.Empty : value2.str.Replace("\\", string.Empty);
                                }
                                if (key2 == "is_voted")
                                {
                                    // is_voted and is_favorite use the JSON boolean field, while
                                    // is_approved and is_comment_type below compare text instead.
                                    questionModel.isVoted = value2.b;
                                }
                                if (key2 == "is_favorite")
                                {
                                    questionModel.isFavorite = value2.b;
                                }
                                if (key2 == "vote_count")
                                {
                                    questionModel.voteCount = Convert.ToInt32(value2.n);
                                }
                                if (key2 == "image")
                                {
                                    questionModel.imageURL = (value2.IsNull) ? string.Empty : value2.str.Replace("\\", string.Empty);
                                }
                                if (key2 == "is_approved")
                                {
                                    // Only the exact text 0 gives false; 1, any other text or a
                                    // null string value gives true.
                                    questionModel.isApproved = (value2.str == "0") ? false : true;
                                }
                                if (key2 == "is_comment_type")
                                {
                                    questionModel.isCommentType = (value2.str == "0") ? false : true;
                                }
                                if (key2 == "created_at")
                                {
                                    questionModel.createdAt = value2.str;
                                }
                                if (key2 == "updated_at")
                                {
                                    questionModel.updatedAt = value2.str;
                                }
                                if (key2 == "answers")
                                {                              
                                    // If answers is not an array, the question still gets the
                                    // empty list created at the start of this element.
                                    if (value2.type == JSONObject.Type.ARRAY)
                                    {
                                        foreach (JSONObject j2 in value2.list)
                                        {
                                            // Each answer object is walked by key in the same way
                                            // as the question, so keys it lacks leave those fields
                                            // as a new AnswerModel has them.
                                            int responseCount3 = j2.list.Count;
                                            answerModel = new AnswerModel();
                                            int ctr3 = 0;

                                            string key3 = string.Empty;
                                            JSONObject value3 = null;

                                            while (ctr3 < responseCount3)
                                            {
                                                key3 = j2.keys[ctr3];
                                                value3 = j2.list[ctr3];

                                                if (key3 == "id")
                                                {
                                                    answerModel.id = Convert.ToInt32(value3.str);
                                                }
                                                if (key3 == "answer")
                                                {
                                                    // Same three-step unescaping as the question
                                                    // description, turning backslash-n pairs into
                                                    // newlines and dropping other backslashes.
                                                    string answer = string.Empty;
                                                    if (!value3.IsNull)
                                                    {
                                                        answer = value3.str.Replace("\\n", "||n");
                                                        answer = answer.Replace("\\", string.Empty);
                                                        answer = answer.Replace("||n", "\n");
                                                    }
                                                    answerModel.answer = answer;
                                                }
                                                if (key3 == "points")
                                                {
                                                    answerModel.points = Convert.ToInt32(value3.str);
                                                }
                                                if (key3 == "created_at")
                                                {
                                                    answerModel.createdAt = value3.str;
                                                }
                                                if (key3 == "updated_at")
                                                {
                                                    answerModel.updatedAt = value3.str;
                                                }
                                                ctr3++;
                                            }
                                            collectionAnswerModel.Add(answerModel);
                                        }                                         
                                    }
                                    // Answers are attached only when the reply has an answers key.
                                    questionModel.answers = collectionAnswerModel;
                                }
                                ctr2++;
                            }
                        }
                        collectionQuestionModel.Add(questionModel);
                    }
                }

                ctr++;
            }
        }
        else
        {
            // A non-object reply counts as an error only when WWW reported one. Without a
            // transport error, such a reply still reaches success, carrying an empty list and a
            // fresh Paginate.
            if (!string.IsNullOrEmpty(w.error))
            {
                errorResponse.SetResponse(w.error);
            }
        }

        // The model is built even on the error path; that path simply never hands it out.
        UserCreatedModel userCreatedModel = new UserCreatedModel();
        userCreatedModel.listQuestionModel = collectionQuestionModel;
        userCreatedModel.paginate = paginate;

        successResponse.SetResponse(userCreatedModel);

        // The outcome is chosen by whether errorResponse was given a value. A null callback for
        // the chosen outcome means nothing is called.
        if (errorResponse.Response() == null)
        {
            if (success != null)
            {
                success(successResponse);
            }
        }
        else
        {
            if (error != null)
            {
                error(errorResponse);
            }
        }
        StopCoroutine(Process(dictionaryObjects));
        // Only this component is destroyed; the GameObject that carries it remains.
        Destroy(this);
    }

    /// <summary>
    /// Deactivating the GameObject or disabling the component destroys it as well, so an unfinished
    /// request is abandoned without calling either callback.
    /// </summary>
    void OnDisable()
    {
        StopCoroutine(Process(null));
        Destroy(this);
    }


    /// <summary>
    /// Default success handler for the short List overload; it only logs. It casts the payload to
    /// UserCreatedModel, which Process always supplies. It also dereferences each question's
    /// category and answers, so both must be set on every question.
    /// </summary>
    public void Success(IApiSuccess success)
    {
        if (success.Response() != null)
        {
            Debug.Log("Success:" + success.Response());

            UserCreatedModel createdModel = (UserCreatedModel)success.Response();

            Debug.Log("userCreatedModel.paginate.currentPage:" + createdModel.paginate.currentPage);
            Debug.Log("userCreatedModel.paginate.total:" + createdModel.paginate.total);
            Debug.Log("userCreatedModel.paginate.lastPage:" + createdModel.paginate.lastPage);
            Debug.Log("userCreatedModel.paginate.perPage:" + createdModel.paginate.perPage);
            Debug.Log("userCreatedModel.paginate.from:" + createdModel.paginate.from);
            Debug.Log("userCreatedModel.paginate.to:" + createdModel.paginate.to);


            List<QuestionModel> collectionQuestionModel = createdModel.listQuestionModel;
            foreach (QuestionModel model in collectionQuestionModel)
            {
                Debug.Log(model.id);
                Debug.Log(model.question);
                Debug.Log(model.description);
                CategoryModel category = model.category;
                Debug.Log("==========================================");
                Debug.Log("category_id:" + category.id);
                Debug.Log("category:" + category.category);
                Debug.Log("typeId:" + category.typeId);
                Debug.Log("status:" + category.status);
                Debug.Log("imageURL:" + category.imageURL);
                Debug.Log("createdAt:" + category.createdAt);
                Debug.Log("updatedAt:" + category.updatedAt);
                Debug.Log("==========================================");
                List<AnswerModel> collectionAnswerModel = model.answers;
                foreach (AnswerModel answerModel in collectionAnswerModel)
                {
                    Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
                    Debug.Log(answerModel.id);
                    Debug.Log(answerModel.answer);
                    Debug.Log(answerModel.points);
                    Debug.Log(answerModel.createdAt);
                    Debug.Log(answerModel.updatedAt);
                    Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
                }
            }
        }
    }

    /// <summary>
    /// Default error handler; it logs the error payload when there is one.
    /// </summary>
    public void Error(IApiError error)
    {
        if (error.Response() != null)
        {
            Debug.Log("Error:" + error.Response());
        }
    }

    #endregion
}
