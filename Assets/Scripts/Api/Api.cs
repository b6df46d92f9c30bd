using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds the request forms and URLs of the backend and reads its answers.
/// </summary>
public class Api {

	private static Api instance;

	/// <summary>
	/// Created on first use and kept for the rest of the run. There is no locking around creation.
	/// </summary>
	public static Api Instance {
		get {
			if(instance == null){
				instance = new Api();
			}
			return instance;
		}
	}

	/***
	 * One field per parameter; a null value is sent empty
	 **/
	public WWWForm POSTFormHandler(Dictionary<string, string> param){
		WWWForm form = new WWWForm();
		// A null dictionary gives an empty form.
		if(param != null){
			foreach(KeyValuePair<string, string> entry in param){
				form.AddField(entry.Key, entry.Value ?? string.Empty);
			}
		}
		return form;
	}

	public string GetURLEndpoint(string endpoint){
		// Leading slashes are dropped because baseURL always ends in exactly one, so "/user" and
		// "user" both give baseURL + "user".
		return Endpoints.Instance.baseURL + endpoint.TrimStart('/');
	}

	/***
	 * handle WWW response, if has error it will return the error message
	 **/
	public string HandleWWWResponse(WWW w){
		// A body takes priority over the error, so a failed call that sent JSON returns that JSON.
		// Only an empty body with an error is wrapped as {"error": message}, so callers always
		// parse the same shape.
		if(!string.IsNullOrEmpty(w.text)){
			return w.text;
		}
		if(!string.IsNullOrEmpty(w.error)){
			return JalsaLio.MiniJSON.Json.Serialize(new Dictionary<string, object>{ { "error", w.error } });
		}
		return string.Empty;
	}
}
