/*
 * On Start, registers a user from inspector-set fields by POSTing them as a form, then reads an
 * OAuth-style token set from the JSON reply. The flow matches the other request controllers:
 * Register builds the parameter and callback dictionary, and Process unpacks it, sends the request
 * and parses the reply. The reply goes to Success, which stores the tokens in SecurePlayerPrefs,
 * or to Error, which logs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestRegisterController : MonoBehaviour, IRequest {

	public string email;
	public string username;
	public string password;
	public string gender;
	public string birthday;

	/// <summary>
	/// All five fields are sent as given, so they must be set in the inspector before Start.
	/// </summary>
	void Start(){
		Register (email, username, password, gender, birthday);
	}

	/***
	 * Register a user
	 **/
	public void Register(string email, string username, string password, string gender, string birthday){
		
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("email", email);
		param.Add ("username", username);
		param.Add ("password", password);
		param.Add ("gender", gender);
		param.Add ("birthday", birthday);

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", Endpoints.Instance.register);
		dictionaryObjects.Add ("params", param);
		System.Action<IApiSuccess> success = Success;
		dictionaryObjects.Add ("success", success);
		System.Action<IApiError> error = Error;
		dictionaryObjects.Add ("error", error);

		StartCoroutine(Process(dictionaryObjects));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects){
		Dictionary<string, string> param = null;
		System.Action<IApiSuccess> success = null;
		System.Action<IApiError> error = null;
		string endpoint = null;

		//Assign Values
		foreach(KeyValuePair<string, object> entry in dictionaryObjects){
			if(entry.Key.Equals("endpoint")){
				endpoint = (string)entry.Value;
			}
			if(entry.Key.Equals("params")){
				param = (Dictionary<string, string>)entry.Value;
			}
			if(entry.Key.Equals("success")){
				success = (System.Action<IApiSuccess>)entry.Value;
			}
			if(entry.Key.Equals("error")){
				error = (System.Action<IApiError>)entry.Value;
			}
		}

		// POSTFormHandler turns the parameter dictionary into the form body.
		WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
		string url = Api.Instance.GetURLEndpoint (endpoint);

		WWW w = new WWW(url, POSTForm);
		yield return w;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();
		// There is no check of w.error before parsing here, unlike the refresh controller, so a
		// transport failure is reported only if its text contains an "error" string.
		string response = Api.Instance.HandleWWWResponse (w);

		//convert to json
		JSONObject obj = new JSONObject(response);
		TokenModel tokenModel = new TokenModel();
		for(int i = 0; i < obj.list.Count; i++){
			string key = obj.keys[i];
			JSONObject value = obj.list[i];

			if(key == "access_token"){
				tokenModel.accessToken = value.str; 
			}

			if(key == "token_type"){
				tokenModel.tokenType = value.str; 
			}

			if(key == "expires_in"){
				// expires_in is taken as a JSON number and truncated to int.
				tokenModel.expiresIn = (int)value.n; 
			}

			if(key == "refresh_token"){
				tokenModel.refreshToken = value.str; 
			}

			// Only a string-valued "error" key routes the reply to the error callback.
			if( key == "error" && value.type == JSONObject.Type.STRING){
				errorResponse.SetResponse(value.str);
			}
		}

		// The token model becomes the success payload even when its fields are empty, because only
		// an "error" string marks failure.
		successResponse.SetResponse (tokenModel);
		if (errorResponse.Response () == null) {
			if (success != null)
				success (successResponse);
		} else if (error != null)
			error (errorResponse);
	}

	/***
	 * On success
	 **/
	public void Success(IApiSuccess success){
		if (success.Response () != null) { 
			Debug.Log ("Success:" + success.Response());

			TokenModel tokenModel = (TokenModel)success.Response ();
			Debug.Log ("tokenType:" + tokenModel.tokenType);
			Debug.Log ("expiresIn:" + tokenModel.expiresIn);

			// Unlike the refresh controller, no PlayerPrefs.Save follows these writes.
			SecurePlayerPrefs.SetString ("access_token", tokenModel.accessToken);
			SecurePlayerPrefs.SetString ("token_type", tokenModel.tokenType);
			SecurePlayerPrefs.SetInt ("expires_in",tokenModel.expiresIn);
			SecurePlayerPrefs.SetString ("refresh_token", tokenModel.refreshToken);
		}
	}

	/***
	 * On Error
	 **/
	public void Error(IApiError error){
		if (error.Response () != null) {
			Debug.Log ("Error:" + error.Response());
		}
	}		

}
