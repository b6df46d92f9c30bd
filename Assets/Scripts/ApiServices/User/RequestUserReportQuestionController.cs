/*
 * Reports a question to the server and parses the reply into a ReportQuestionModel, which goes to
 * a success or error callback chosen by the caller. The two-argument Report forwards to the
 * four-argument one with this component's own logging handlers. The request travels as a
 * dictionary of endpoint, form fields and callbacks into the Process coroutine. Process posts the
 * request, waits for it, parses the JSON and picks one callback. After that callback runs, or if
 * the component is disabled first, the component destroys itself, so each instance serves one
 * request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestUserReportQuestionController : MonoBehaviour, IRequest {

	public void Report( string questionId, string message  ){
		Report(questionId, message, Success, Error);
	}

	/// <summary>
	/// The callbacks run inside the coroutine once the response has arrived. Either may be null,
	/// and then that outcome is dropped without notice.
	/// </summary>
	public void Report( string questionId, string message, Action<IApiSuccess> success, Action<IApiError> error  ){

		Dictionary< string, string > d = new Dictionary<string,string> ();
		d.Add ("question_id", questionId);
		d.Add ("message", message);
		d.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userReportQuestion);
		dString.Add ("params", d);

		Action<IApiSuccess> s = success;
		dString.Add ("success", s);

		Action<IApiError> e = error;
		dString.Add ("error", e);

		StartCoroutine (Process (dString));
	}

	public IEnumerator Process( Dictionary<string, object> dictionaryObjects) {

		Dictionary<string, string> param = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;

		foreach (KeyValuePair<string, object> entry in dictionaryObjects){

			if (entry.Key.Equals ("endpoint")) {
				endpoint = (string)entry.Value;
			}

			if (entry.Key.Equals ("params")) {
				param = (Dictionary<string, string>)entry.Value;
			}

			if (entry.Key.Equals ("success")) {
				success = (Action<IApiSuccess>)entry.Value;
			}

			if (entry.Key.Equals ("error")) {
				error = (Action<IApiError>)entry.Value;
			}
		}

		// Api builds the form from the string parameters and turns the endpoint name into a full
		// URL.
		WWWForm form = Api.Instance.POSTFormHandler (param);
		string url = Api.Instance.GetURLEndpoint (endpoint);

		WWW www = new WWW (url, form);

		// The coroutine pauses here, across frames, until the WWW request finishes.
		yield return www;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		string response = Api.Instance.HandleWWWResponse(www);

		var parsedData = new JSONObject( response );

		ReportQuestionModel reportQuestionModel = new ReportQuestionModel();

		if (parsedData.type == JSONObject.Type.OBJECT) {

			int responseCount = parsedData.list.Count;
			int ctr = 0;

			while (ctr < responseCount) {

				string key = parsedData.keys [ctr];
				JSONObject value = parsedData.list [ctr];

				// id is taken from the numeric value, and the other ids from their text through
				// Convert.ToInt32. A question_id of "12" becomes 12, while non-numeric text throws
				// and ends the coroutine.
				if (key == "id") { 

					reportQuestionModel.id = Convert.ToInt32 (value.n);
				}

				if (key == "question_id") {

					reportQuestionModel.questionId = Convert.ToInt32(value.str);
				}

				if (key == "user_id") {

					reportQuestionModel.userId = Convert.ToInt32 (value.str);
				}

				if (key == "message") {

					reportQuestionModel.message = value.str;
				}

				if (key == "created_at") {

					reportQuestionModel.createdAt = value.str;
				}

				if (key == "updated_at") {

					reportQuestionModel.updatedAt = value.str;
				}

				if (key == "error") {

					errorResponse.SetResponse (value.str);
				}

				ctr += 1;
			}

		} else {

			errorResponse.SetResponse ("Error");
		}

        // The model is attached even when an error was found, but in that case only the error
        // callback is reached.
        successResponse.SetResponse(reportQuestionModel);

		if (errorResponse.Response () == null) {
			if (success != null) {
				success (successResponse);
			}
		} else if (error != null) {
			
			error (errorResponse);
		}
		StopCoroutine (Process(dictionaryObjects));
        // Destroy(this) removes only this component, not its GameObject, once the callback has
        // returned.
        Destroy(this);
	}

    /// <summary>
    /// Disabling the component before the reply arrives destroys it. Destroying a MonoBehaviour
    /// ends the coroutines it started, so no callback fires.
    /// </summary>
    private void OnDisable()
    {
        StopCoroutine(Process(null));
        Destroy(this);
    }

    public void Success(IApiSuccess success){
		
		if (success.Response () != null) {

			Debug.Log ("Success:" + success.Response ());

            ReportQuestionModel reportQuestionModel = (ReportQuestionModel)success.Response ();

			if (reportQuestionModel.id != 0) {

				Debug.Log (reportQuestionModel.id);
				Debug.Log (reportQuestionModel.userId);
				Debug.Log (reportQuestionModel.questionId);
				Debug.Log (reportQuestionModel.message);
			}
		}
	}

	public void Error(IApiError error){
		
		if (error.Response () != null) {

			Debug.Log ("Error:" + error.Response ());
		}
	}
}
