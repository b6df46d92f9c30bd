/*
 * Sends the app version and platform as a POST to "app/version" and runs RequestProcess.Post on
 * this component. Post hands the answer to the given success or error delegate and then destroys
 * this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestApplicationValidation : MonoBehaviour, IRequest {

	/***
	 * Asks the server whether this app version may still be used
	 **/
	public void VersionValidation(string appVersion, string platform, Action<IApiSuccess> success, Action<IApiError> error){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("app_version", appVersion);
		param.Add ("platform", platform);

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", "app/version");
		dictionaryObjects.Add ("params", param);
		dictionaryObjects.Add ("success", success);
		dictionaryObjects.Add ("error", error);

		// The coroutine runs on this component, so it stops if the component or its GameObject is
		// disabled first.
		StartCoroutine (Process (dictionaryObjects));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects){
		return RequestProcess.Post (this, dictionaryObjects);
	}

	/// <summary>
	/// Only logs the response. Post delivers the answer to the delegates passed in, not to this
	/// method.
	/// </summary>
	public void Success(IApiSuccess success){
		Debug.Log ("Success:" + success.Response ());
	}

	public void Error(IApiError error){
		Debug.Log ("Error:" + error.Response ());
	}
}
