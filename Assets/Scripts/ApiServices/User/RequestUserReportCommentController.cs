/*
 * Sends a report about a comment to the server as a POST form and turns the JSON reply into a
 * ReportCommentModel. Start calls Report with the two public fields, so the values set in the
 * Inspector, or set before the component's first frame, are the ones sent. Report packs the form
 * fields, the endpoint and this component's own Success and Error handlers into one object
 * dictionary. Process unpacks that dictionary, waits for the request to finish and parses the
 * reply. It then calls either Success or Error, and both of them only log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestUserReportCommentController : MonoBehaviour, IRequest {

	/// <summary>
	/// Read once by Start, so changing it later has no effect unless Report is called again by
	/// hand.
	/// </summary>
	public string commentId;
	public string message;

	private void Start(){
		Report (commentId, message);
	}

	public void Report( string commentId, string message ){

		// The access token is read from SecurePlayerPrefs when Report runs, so a token stored
		// after this call is not used by it.
		Dictionary< string, string > d = new Dictionary<string,string> ();
		d.Add ("comment_id", commentId);
		d.Add ("message", message);
		d.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userReportComment);
		dString.Add ("params", d);

		Action<IApiSuccess> s = Success;
		dString.Add ("success", s);

		Action<IApiError> e = Error;
		dString.Add ("error", e);

		StartCoroutine (Process (dString));
	}

	public IEnumerator Process( Dictionary<string, object> dictionaryObjects) {

		Dictionary<string, string> param = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;

		// Keys other than these four are ignored. A missing key leaves its local null, so a
		// missing callback means nothing is called at the end.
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

		WWWForm form = Api.Instance.POSTFormHandler (param);
		string url = Api.Instance.GetURLEndpoint (endpoint);

		WWW www = new WWW (url, form);

		yield return www;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		string response = Api.Instance.HandleWWWResponse(www);

		var parsedData = new JSONObject( response );

		ReportCommentModel reportCommentModel = new ReportCommentModel();

		if (parsedData.type == JSONObject.Type.OBJECT) {

			// keys and list are parallel: entry ctr of keys names the value at entry ctr of list.
			int responseCount = parsedData.list.Count;
			int ctr = 0;

			while (ctr < responseCount) {

				string key = parsedData.keys [ctr];
				JSONObject value = parsedData.list [ctr];

				if (key == "id") { 

					// id is read as a JSON number, while comment_id and user_id are read as text
					// and converted. Those two must arrive as numeric strings such as "42", or
					// Convert.ToInt32 throws and the coroutine stops before any callback.
					reportCommentModel.id = Convert.ToInt32 (value.n);
				}

				if (key == "comment_id") {

					reportCommentModel.commentId = Convert.ToInt32(value.str);
				}

				if (key == "user_id") {

					reportCommentModel.userId = Convert.ToInt32 (value.str);
				}

				if (key == "message") {

					reportCommentModel.message = value.str;
				}

				if (key == "created_at") {

					reportCommentModel.createdAt = value.str;
				}

				if (key == "updated_at") {

					reportCommentModel.updatedAt = value.str;
				}

				// A non-null error response decides the branch below. Any reply with an "error"
				// key therefore goes to the error callback, even if the other fields were filled.
				if (key == "error") {

					errorResponse.SetResponse (value.str);
				}

				ctr += 1;
			}

		} else {

			// Any reply that does not parse to a JSON object, such as an array or plain text, is
			// treated as an error.
			errorResponse.SetResponse ("Error");
		}

        successResponse.SetResponse(reportCommentModel);

		if (errorResponse.Response () == null) {
			if (success != null) {
				success (successResponse);
			}
		} else if (error != null) {
			
			error (errorResponse);
		}
	}

	public void Success(IApiSuccess success){
		
		if (success.Response () != null) {

			Debug.Log ("Success:" + success.Response ());

			// The cast holds because Process always sets a ReportCommentModel before calling
			// success.
			ReportCommentModel reportCommentModel = (ReportCommentModel)success.Response ();

			if (reportCommentModel.id != 0) {

				Debug.Log (reportCommentModel.id);
				Debug.Log (reportCommentModel.userId);
				Debug.Log (reportCommentModel.commentId);
				Debug.Log (reportCommentModel.message);
			}
		}
	}

	public void Error(IApiError error){
		
		if (error.Response () != null) {

			Debug.Log ("Error:" + error.Response ());
		}
	}
}
