/*
 * Posts a MoCash amount, with a transaction id, to the user's MoCash endpoint and parses the reply
 * into a UserMoCashModel. The AddMoCash overloads turn the integer amount, and the transaction id
 * if given, into text and forward to one of two UpdateMoCash overloads. The two overloads differ
 * in whether transaction_id is fixed at "0" or taken from the caller. Either one hands a
 * dictionary of endpoint, form fields and callbacks to the Process coroutine. Process posts,
 * waits, parses and invokes the callbacks, and then the component destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class RequestUserUpdateMoCashController : MonoBehaviour, IRequest {

	/// <summary>
	/// With this overload the result only reaches this component's logging handlers.
	/// </summary>
	public void AddMoCash( int mocash ){
		UpdateMoCash( mocash.ToString(), Success, Error );
	}

	public void AddMoCash( int mocash, Action<IApiSuccess> success, Action<IApiError> error ){
		UpdateMoCash( mocash.ToString(), success, error );
	}

    public void AddMoCash(int mocash, int transactionID, Action<IApiSuccess> success, Action<IApiError> error)
    {
        UpdateMoCash(mocash.ToString(), transactionID.ToString(), success, error);
    }

    public void UpdateMoCash( string mocash, Action<IApiSuccess> success, Action<IApiError> error  ){

		Dictionary< string, string > d = new Dictionary<string,string> ();
		// This overload always sends transaction_id as "0". Callers with a real transaction id go
		// through the four-argument overload instead.
		d.Add ("transaction_id", "0");
		d.Add ("mocash", mocash);
		d.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));
		d.Add ("platform", AskSteve.User.platform ());

		Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userMocash);
		dString.Add ("params", d);

		Action<IApiSuccess> s = success;
		dString.Add ("success", s);

		Action<IApiError> e = error;
		dString.Add ("error", e);

		StartCoroutine (Process (dString));
	}

	/// <summary>
	/// Takes both values as text, e.g. AddMoCash(50, 7, ...) arrives here as "50" and "7".
	/// </summary>
	public void UpdateMoCash( string mocash, string transactionID, Action<IApiSuccess> success, Action<IApiError> error ){

		Dictionary< string, string > d = new Dictionary<string,string> ();
		d.Add ("transaction_id", transactionID);
		d.Add ("mocash", mocash);
        d.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userMocash);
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

		WWWForm form = Api.Instance.POSTFormHandler (param);
		string url = Api.Instance.GetURLEndpoint (endpoint);

		WWW www = new WWW (url, form);

		yield return www;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		string response = Api.Instance.HandleWWWResponse(www);

		var parsedData = new JSONObject( response );

		UserMoCashModel userMoCashModel = new UserMoCashModel();

		if (parsedData.type == JSONObject.Type.OBJECT) {

			int responseCount = parsedData.list.Count;
			int ctr = 0;

			while (ctr < responseCount) {

				string key = parsedData.keys [ctr];
				JSONObject value = parsedData.list [ctr];

				if (key == "id") { 

					// The three ids are parsed from their text through Convert.ToInt32, while
					// mocash is read from the numeric value n.
					userMoCashModel.id = Convert.ToInt32 (value.str);
				}

				if (key == "transaction_id") {

					userMoCashModel.transactionId = Convert.ToInt32(value.str);
				}

				if (key == "user_id") {

					userMoCashModel.userId = Convert.ToInt32 (value.str);
				}

				if (key == "mocash") {

					userMoCashModel.mocash = Convert.ToInt32 (value.n);
				}

				if (key == "created_at") {

					userMoCashModel.createdAt = value.str;
				}

				if (key == "updated_at") {

					userMoCashModel.updatedAt = value.str;
				}

				if (key == "error") {

					// An "error" key stores its text as the error response, and a non-object reply
					// stores "Error".
					errorResponse.SetResponse (value.str);
				}

				ctr += 1;
			}

		} else {

			errorResponse.SetResponse ("Error");
		}

        // The model is set whatever the outcome, so a callback can read whichever fields were
        // parsed.
        successResponse.SetResponse(userMoCashModel);

		if (success != null) {
			success (successResponse);

		}

		if (error != null) {
			
			error (errorResponse);
		}

		StopCoroutine (Process(null));
        // The component removes itself after the callbacks, so each request needs a new instance.
        Destroy(this);
    }

    public void Success(IApiSuccess success){
		
		if (success.Response () != null) {

			Debug.Log ("Success:" + success.Response ());

			UserMoCashModel userMoCashModel = (UserMoCashModel)success.Response ();

			// An id of 0 means the reply had no id key or carried 0, so only the raw response line
			// is logged.
			if (userMoCashModel.id != 0) {

				Debug.Log ("id:" + userMoCashModel.id);
				Debug.Log ("transaction_id:" + userMoCashModel.transactionId);
				Debug.Log ("user_id:" + userMoCashModel.userId);
				Debug.Log ("mocash:" + userMoCashModel.mocash);
			}
		}
	}

	public void Error(IApiError error){
		
		if (error.Response () != null) {

			Debug.Log ("Error:" + error.Response ());
		}
	}
}
