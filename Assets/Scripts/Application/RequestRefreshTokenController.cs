/*
 * Trades the stored refresh token for a new access token through an OAuth-style refresh grant,
 * sent as a POST form. RefreshToken takes caller callbacks and starts Process, which checks the
 * transport error first, then reads the token fields from the JSON reply. A reply counts as a
 * success only when it has a non-empty access_token. Process runs this class's own Success or
 * Error before the caller's callback, so Success stores the new tokens before the caller's code
 * runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestRefreshTokenController : MonoBehaviour, IRequest {

	/// <summary>
	/// There is no Start hook, so some other code must call this with its own callbacks.
	/// </summary>
	public void RefreshToken(System.Action<IApiSuccess> success, System.Action<IApiError> error){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("refresh_token", SecurePlayerPrefs.GetString("refresh_token"));
		// "grant_type=refresh_token" selects the OAuth 2.0 refresh flow at the token endpoint.
		param.Add ("grant_type", "refresh_token");

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", Endpoints.Instance.oauthAccessToken);
		dictionaryObjects.Add ("params", param);
		dictionaryObjects.Add ("success", success);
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
			
		WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
		string url = Api.Instance.GetURLEndpoint (endpoint);
		Debug.Log (url);

		WWW w = new WWW(url, POSTForm);
		yield return w;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		// A network or HTTP error from WWW skips parsing and is reported with WWW's own message.
		if (!string.IsNullOrEmpty (w.error)) {
			errorResponse.SetResponse(w.error);
		}
		else
		{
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
					// expires_in is read as a JSON number, and the cast drops any fraction, so
					// 3600.0 becomes 3600.
					tokenModel.expiresIn = (int)value.n; 
				}

				if(key == "refresh_token"){
					tokenModel.refreshToken = value.str; 
				}

				// Only a string-valued "error" counts; an error given as an object or number is
				// ignored here.
				if( key == "error" && value.type == JSONObject.Type.STRING){
					errorResponse.SetResponse(value.str);
				}
			}

			// A reply without an error key but also without an access_token still fails.
			if (!string.IsNullOrEmpty (tokenModel.accessToken)) {
				successResponse.SetResponse (tokenModel);
			} else {
				errorResponse.SetResponse ("No valid access_token");
			}
		}

		// If the reply has both an error string and a token, the error wins.
		if (errorResponse.Response () == null) {
			if (success != null) {
				// The built-in Success runs only when the caller supplied a callback, so passing
				// null skips both logging and saving the tokens.
				Success (successResponse); 
				success (successResponse);
			}
		} else if (error != null) {
			Error (errorResponse);
			error (errorResponse);
		}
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

			SecurePlayerPrefs.SetString ("access_token", tokenModel.accessToken);
			SecurePlayerPrefs.SetString ("token_type", tokenModel.tokenType);
			SecurePlayerPrefs.SetInt ("expires_in",tokenModel.expiresIn);
			SecurePlayerPrefs.SetString ("refresh_token", tokenModel.refreshToken);
			// PlayerPrefs.Save writes pending preference changes to disk right away instead of
			// waiting for the application to quit.
			PlayerPrefs.Save ();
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
