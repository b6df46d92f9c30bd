/*
 * Fetches the signed-in user's questions with a GET and turns the JSON array reply into a list of
 * QuestionModel objects, each with a CategoryModel and a list of AnswerModel objects. Start calls
 * List, which puts only the stored access token into the parameters and starts the Process
 * coroutine with the endpoint and two callbacks. Process builds the URL, logs it with the token
 * masked, waits for the request and reads each array element key by key, descending into the
 * category object and the answers array. It then calls Success with the list, or Error when the
 * reply was not an array.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserQuestionController : MonoBehaviour, IRequest
{
	private void Start ()
	{
        List ();
    }

    /// <summary>
    /// No category_id is added here, so Process requests the plain endpoint with only the token
    /// query.
    /// </summary>
    public void List ()
    {
        Dictionary<string, string> param = new Dictionary<string, string> ();
        param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
        dictionaryObjects.Add ("endpoint", Endpoints.Instance.userQuestions);
        dictionaryObjects.Add ("params", param);
        dictionaryObjects.Add ("success", new Action<IApiSuccess> (Success));
        dictionaryObjects.Add ("error", new Action<IApiError> (Error));

        StartCoroutine (Process (dictionaryObjects));
	}

    /// <param name="dictionaryObjects">
    /// endpoint - path url, you can find this in Endpoints file
    /// params - param of the request function
    /// success - callback function if response status success
    /// error - callback function if response status failed
    /// </param>
    public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
        string endpoint = null;
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;

        // Keys are matched one by one, so insertion order doesn't matter. An absent key leaves its
        // local null.
        foreach (KeyValuePair<string, object> entry in dictionaryObjects)
        {
            if (entry.Key.Equals("endpoint"))
            {
                endpoint = (string)entry.Value;
            }

            if (entry.Key.Equals("params"))
            {
                param = (Dictionary<string, string>) entry.Value;
            }

            if (entry.Key.Equals("success"))
            {
                success = (Action<IApiSuccess>) entry.Value;
            }

            if (entry.Key.Equals("error"))
            {
                error = (Action<IApiError>) entry.Value;
            }
        }

		string accessToken = null;
        string categoryId = null;

        // Enumerating param requires the "params" entry, because a null dictionary throws here.
        foreach (KeyValuePair<string, string> entry in param)
        {
            if (entry.Key.Equals("access_token"))
            {
                accessToken = "?" + entry.Key + "=" + entry.Value;
            }

            if (entry.Key.Equals ("category_id"))
            {
                // A category_id entry adds a "/value" path segment; for example, "20" gives
                // ".../20".
                categoryId = "/" + entry.Value;
            }
        }

        string url = Api.Instance.GetURLEndpoint(endpoint);
		// Appending a null string adds nothing, so with no category the URL is the base endpoint +
		// "?access_token=...".
		url += categoryId;
        url += accessToken;

        // Replace swaps the token query for a masked copy, so the logged URL does not show the
        // token. With no token, the URL is logged unchanged.
        Debug.Log (string.IsNullOrEmpty (accessToken) ? url : url.Replace (accessToken, "?access_token=***"));

        WWW w = new WWW(url);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess ();
        IApiError errorResponse = new ApiError ();

        string response = Api.Instance.HandleWWWResponse (w);
        JSONObject j = new JSONObject(response);

        // These starting instances are replaced for each element below; they only give the locals
        // a value before the loops.
        QuestionModel questionModel = new QuestionModel ();
        List<QuestionModel> collectionQuestionModel = new List<QuestionModel> ();
        CategoryModel categoryModel = new CategoryModel ();
        AnswerModel answerModel = new AnswerModel ();
        List<AnswerModel> collectionAnswerModel = new List<AnswerModel> ();

        // The reply must be a top-level array. An object reply falls to the else branch and
        // records "Error".
        if (j.type == JSONObject.Type.ARRAY)
        {
            foreach (JSONObject obj in j.list)
            {
                // Each element is read as a keyed object through obj.keys and obj.list, where each
                // key sits at the same index as its value.
                int responseCount = obj.list.Count;
                // A new QuestionModel for each element keeps list entries from sharing one
                // instance.
                questionModel = new QuestionModel ();

                for (int ctr = 0; ctr < responseCount; ctr++)
                {
                    string key = obj.keys [ctr];
                    JSONObject value = obj.list [ctr];

                    if (key == "id")
                    {
                        questionModel.id = Convert.ToInt32(value.str);
                    }

                    if (key == "question")
                    {
                        questionModel.question = value.str;
                    }

                    if (key == "category")
                    {
                        // Reset for each question, so questions don't share a category object. If
                        // the value isn't an object, the question gets an empty CategoryModel.
                        categoryModel = new CategoryModel ();

                        if (value.type == JSONObject.Type.OBJECT)
                        {
                            int responseCount2 = value.list.Count;
                            for (int ctr2 = 0; ctr2 < responseCount2; ctr2++)
                            {
                                string key2 = value.keys [ctr2];
                                JSONObject value2 = value.list [ctr2];

                                if (key2 == "id")
                                {
                                    categoryModel.id = Convert.ToInt32 (value2.str);
                                }

                                if (key2 == "category")
                                {
                                    categoryModel.category = value2.str;
                                }

                                if (key2 == "type")
                                {
                                    // The reply's "type" key is stored as typeId. Like the other
                                    // category numbers, it is read from the string form
                                    // value2.str, so "1" gives 1.
                                    categoryModel.typeId = Convert.ToInt32 (value2.str);
                                }
                                
                                if (key2 == "status")
                                {
                                    categoryModel.status = Convert.ToInt32 (value2.str);
                                }

                                if (key2 == "mocash_to_unlock")
                                {
                                    categoryModel.mocashToUnlock = Convert.ToInt32 (value2.str);
                                }

                                if (key2 == "is_locked")
                                {
                                    // is_locked is kept as an int, while is_comment_type below
                                    // becomes a bool.
                                    categoryModel.isLocked = Convert.ToInt32 (value2.str);
                                }

                                if (key2 == "image")
                                {
                                    categoryModel.imageURL = value2.str;
                                }
                            }
                        }

                        questionModel.category = categoryModel;
                    }

					if (key == "image")
					{
						questionModel.imageURL = value.str;
					}

					if (key == "video")
					{
						questionModel.videoURL = value.str;
					}

                    if (key == "is_comment_type")
                    {
						// Only "0" means false; "1" or any other text gives true.
						questionModel.isCommentType = (value.str == "0") ? false : true;
                    }

                    if (key == "created_at")
                    {
                        questionModel.createdAt = value.str;
                    }

                    if (key == "updated_at")
                    {
                        questionModel.updatedAt = value.str;
                    }

                    if (key == "answers")
                    {
                        // A fresh list for each question; without it, every question would share
                        // and extend one answers list.
                        collectionAnswerModel = new List<AnswerModel> ();

                        if (value.type == JSONObject.Type.ARRAY)
                        {
                            foreach (JSONObject value2 in value.list)
                            {
                                int responseCount3 = value2.list.Count;
                                // A new AnswerModel for each answer keeps list entries distinct.
                                answerModel = new AnswerModel ();

                                for (int ctr3 = 0; ctr3 < responseCount3; ctr3++)
                                {
                                    string key3 = value2.keys [ctr3];
                                    JSONObject value3 = value2.list [ctr3];

                                    if (key3 == "id")
                                    {
                                        answerModel.id = Convert.ToInt32(value3.str);
                                    }

                                    if (key3 == "answer")
                                    {
                                        answerModel.answer = value3.str;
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
                                }

                                // Added even when the element had none of the known keys, so the
                                // answer list stays aligned with the reply's array.
                                collectionAnswerModel.Add (answerModel);
                            }
                        }

                        // Assigned even when answers isn't an array, which gives the question an
                        // empty list.
                        questionModel.answers = collectionAnswerModel;
                    }
                }

                // Added only after all its keys are read. A question whose reply lacked a category
                // or answers key keeps those members at their defaults.
                collectionQuestionModel.Add (questionModel);
            }
        }
        else
        {
            errorResponse.SetResponse ("Error");
        }

        // The list is stored before the check. An empty array yields an empty list, and Success is
        // still called with it.
        successResponse.SetResponse (collectionQuestionModel);
        if (errorResponse.Response () == null)
        {
            if (success != null)
                success (successResponse);
        }
        else if (error != null)
            error (errorResponse);
    }

    /// <param name="success">
    /// Sample reponse
    /// {
    ///     data: [
    /// {
    ///     id: 2,
    ///         question: "Do you know how to play ragtime?",
    ///         description: "Do you know how to play ragtime?",
    ///         category: {
    ///             id: 20,
    ///             category: "Music",
    ///             description: "Music, genre, artists, vocals, guitar, bass, drum, synthesize, pop, classic, spanish, country, broadway, etc.",
    ///             type: 1
    ///         },
    /// image: null,
    /// video: null,
    /// is_comment_type: 0,
    /// created_at: "2015-08-20 06:36:57",
    /// updated_at: "2015-08-20 06:36:57",
    ///         answers: [
    /// {
    ///     id: 1,
    ///             answer: "best answer",
    ///             points: 2000,
    ///             created_at: "2015-08-20 06:56:10",
    ///             updated_at: "2015-08-20 06:56:10"
    ///         },
    /// {
    ///     id: 2,
    ///             answer: "nothin'",
    ///             points: 1000,
    ///             created_at: "2015-08-20 06:57:55",
    ///             updated_at: "2015-08-20 06:57:55"
    ///         }
    ///         ]
    ///     },
    /// {.....}
    ///     ]
    /// }
    /// </param>
    public void Success (IApiSuccess success)
    {
        if (success.Response () != null)
        {
            Debug.Log ("Success:" + success.Response ().ToString ());
            // The cast holds because Process always stores a List<QuestionModel> in the success
            // wrapper.
            List<QuestionModel> collectionQuestionModel = (List<QuestionModel>)success.Response ();

            foreach (QuestionModel questionModel in collectionQuestionModel)
            {
                Debug.Log (questionModel.id);
                Debug.Log (questionModel.question);
                Debug.Log (questionModel.description);
                CategoryModel categoryModel = questionModel.category;
                Debug.Log ("==========================================");
                Debug.Log ("category_id:" + categoryModel.id);
                Debug.Log ("category:" + categoryModel.category);
                Debug.Log ("typeId:" + categoryModel.typeId);
                Debug.Log ("status:" + categoryModel.status);
                Debug.Log ("imageURL:" + categoryModel.imageURL);
                Debug.Log ("createdAt:" + categoryModel.createdAt);
                Debug.Log ("updatedAt:" + categoryModel.updatedAt);
                Debug.Log ("==========================================");
                List<AnswerModel> collectionAnswerModel = questionModel.answers;

                // Answers are logged per question in reply order, with plus-sign lines marking
                // each one.
                foreach (AnswerModel answerModel in collectionAnswerModel)
                {
                    Debug.Log ("+++++++++++++++++++++++++++++++++++++++++");
                    Debug.Log (answerModel.id);
                    Debug.Log (answerModel.answer);
                    Debug.Log (answerModel.points);
                    Debug.Log (answerModel.createdAt);
                    Debug.Log (answerModel.updatedAt);
                    Debug.Log ("+++++++++++++++++++++++++++++++++++++++++");
                }
            }
        }
    }

    /// <param name="error">
    /// Sample error
    /// {
    ///     error: {
    ///               400: [
    ///                 error 1,
    ///                 error 2
    ///               ]
    ///             }
    /// }
    /// </param>
    public void Error (IApiError error)
    {
        if (error.Response () != null)
        {
            // Logs the text Process recorded, which here is always the generic "Error".
            Debug.Log ("Error:" + error.Response ().ToString ());
        }
    }
}
