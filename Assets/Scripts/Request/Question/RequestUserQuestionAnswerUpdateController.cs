/*
 * Sends an update for one answer to a question as a POST form and parses the reply into an
 * AnswerModel. Start calls Modify with the four inspector strings. Modify adds the stored access
 * token, bundles the endpoint, parameters and callbacks, and starts the Process coroutine. Process
 * turns the parameters into a WWWForm through Api.Instance.POSTFormHandler, waits for the reply,
 * reads its top-level keys, then calls Success or Error depending on whether any error text was
 * recorded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserQuestionAnswerUpdateController : MonoBehaviour, IRequest
{
	/// <summary>
	/// All four values are strings, ids and points included, because they go into the request
	/// parameters as text.
	/// </summary>
	public string questionId;
	public string answerId;
	public string answer;
	public string points;

	private void Start ()
	{
		Modify (questionId, answerId, answer, points);
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so each form field appears exactly once.
	/// </summary>
	public void Modify (string questionId, string answerId, string answer, string points)
	{
        Dictionary<string, string> param = new Dictionary<string, string> ();
        param.Add ("question_id", questionId);
        param.Add ("answer_id", answerId);
        param.Add ("answer", answer);
        param.Add ("points", points);
        param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
        dictionaryObjects.Add ("endpoint", Endpoints.Instance.userUpdateQuestionAnswer);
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

        // Each key fills its own local regardless of order. A value of the wrong type throws at
        // its cast.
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

        // Unlike the GET controllers, no values go into the URL. Passing a form makes WWW send a
        // POST with the parameters in the body.
        WWWForm form = Api.Instance.POSTFormHandler (param);
        string url = Api.Instance.GetURLEndpoint (endpoint);
        WWW w = new WWW(url, form);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess ();
        IApiError errorResponse = new ApiError ();

        string response = Api.Instance.HandleWWWResponse (w);
        JSONObject j = new JSONObject(response);

        AnswerModel answerModel = new AnswerModel ();

        // Only a top-level object is read; a reply of any other JSON type records "Error".
        if (j.type == JSONObject.Type.OBJECT)
        {
            int responseCount = j.list.Count;
            for (int ctr = 0; ctr < responseCount; ctr++)
            {
                string key = j.keys [ctr];
                JSONObject value = j.list [ctr];

                // The reply names the id key "answer_id" rather than "id", so the model's id comes
                // from that key.
                if (key == "answer_id")
                {
                    answerModel.id = Convert.ToInt32(value.str);
                }

                if (key == "answer")
                {
                    answerModel.answer = value.str;
                }

                if (key == "points")
                {
                    // points is read from the string form value.str, so it is expected as a JSON
                    // string; for example, "2000" gives 2000.
                    answerModel.points = Convert.ToInt32(value.str);
                }

                if (key == "created_at")
                {
                    answerModel.createdAt = value.str;
                }

                if (key == "updated_at")
                {
                    answerModel.updatedAt = value.str;
                }

                // An "error" key sends the reply to the error callback even if answer fields were
                // parsed.
                if (key == "error")
                {
                    errorResponse.SetResponse (value.str);
                }
            }
        }
        else
        {
            errorResponse.SetResponse ("Error");
        }

        // The choice rests on the error text alone. When it is null, the AnswerModel is delivered,
        // with default fields for any key the reply lacked.
        successResponse.SetResponse (answerModel);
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
    ///     data: {} ~ null or updated object
    /// }
    /// </param>
    public void Success (IApiSuccess success)
    {
        if (success.Response () != null)
        {
            Debug.Log ("Success:" + success.Response ().ToString ());
            // The cast holds because Process always stores an AnswerModel in the success wrapper.
            AnswerModel answerModel = (AnswerModel)success.Response ();
            Debug.Log ("+++++++++++++++++++++++++++++++++++++++");
            Debug.Log ("answer id:" + answerModel.id);
            Debug.Log ("answer answer:" + answerModel.answer);
            Debug.Log ("answer points:" + answerModel.points);
            Debug.Log ("+++++++++++++++++++++++++++++++++++++++");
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
            Debug.Log ("Error:" + error.Response ().ToString ());
        }
    }
}
