/*
 * Asks the server to unfollow a user and turns the JSON reply into a UserModel for the caller's
 * success or error callback. The one-argument UnFollow uses this component's own logging handlers
 * instead. UnFollow passes the endpoint, the user_id and access token, and the callbacks to the
 * Process coroutine in one dictionary. Process posts the form, waits for the reply, parses it and
 * calls one callback. The component then destroys itself, as it also does when disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestUserUnFollowController : MonoBehaviour, IRequest {

    public void UnFollow(string userId)
    {
        UnFollow(userId, Success, Error);
    }

    public void UnFollow( string userId, Action<IApiSuccess> success, Action<IApiError> error  ){

		Dictionary< string, string > d = new Dictionary<string,string> ();
		d.Add ("user_id", userId);
		d.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userUnfollow);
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

		UserModel userModel = new UserModel();

		if (parsedData.type == JSONObject.Type.OBJECT) {

			int responseCount = parsedData.list.Count;
			int ctr = 0;

			while (ctr < responseCount) {

				string key = parsedData.keys [ctr];
				JSONObject value = parsedData.list [ctr];

				if (key == "id") { 

					// Here id is read from the string form, so the server must send it as numeric
					// text or Convert.ToInt32 throws.
					userModel.id = Convert.ToInt32 (value.str);
				}

				if (key == "email") {

					userModel.email = value.str;
				}

				if (key == "username") {

					userModel.username = value.str;
				}

				if (key == "gender") {

					// Only the text "1" maps to Male. Any other value, including "2" or a null
					// str, maps to Female.
					userModel.gender = value.str == "1" ?  "Male" : "Female";
				}

				if (key == "birthday") {

					userModel.birthday = value.str;
				}
               
                if (key == "default_profile_image")
                {

                    userModel.defaultProfileImage = value.str;
                }

                if (key == "created_at") {

					userModel.createdAt = value.str;
				}

				if (key == "updated_at") {

					userModel.updatedAt = value.str;
				}

				if (key == "error") {

					// The whole JSON node is stored here, not its text, so the error callback
					// receives a JSONObject.
					errorResponse.SetResponse (value);
				}

				ctr += 1;
			}

			// The model is set only for an object reply. A non-object reply leaves successResponse
			// empty, but that case goes to the error callback.
			successResponse.SetResponse (userModel);

		} else {

			errorResponse.SetResponse ("Error");
		}

		// An "error" key or a non-object reply sends the result to error. Otherwise success gets
		// the UserModel, which has only the fields the reply contained.
		if (errorResponse.Response () == null) {
			if (success != null) {
				success (successResponse);
			}
		} else if (error != null) {
			error (errorResponse);
		}
		StopCoroutine (Process(dictionaryObjects));
        Destroy(this);
	}

    private void OnDisable()
    {
        StopCoroutine(Process(null));
        Destroy(this);
    }

    public void Success(IApiSuccess success){
		
		if (success.Response () != null) {

			Debug.Log ("Success:" + success.Response ());

			UserModel userModel = (UserModel)success.Response ();

			// An id of 0 means the reply had no id key or carried 0, so the details are not
			// logged.
			if (userModel.id != 0) {

				Debug.Log ("id:" + userModel.id);
				Debug.Log ("email:" + userModel.email);
				Debug.Log ("username:" + userModel.username);
			}
		}
	}

	public void Error(IApiError error){
		
		if (error.Response () != null) {

			Debug.Log ("Error:" + error.Response ());
		}
	}
}
