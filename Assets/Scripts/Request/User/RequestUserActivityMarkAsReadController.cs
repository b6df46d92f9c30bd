/*
 * Sends a one-off POST that marks a feed activity as read. Submit builds the params with the
 * stored access token and creates a throwaway GameObject carrying this component to run the
 * coroutine. Success and Error both destroy that object, so each call cleans up after itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestUserActivityMarkAsReadController : MonoBehaviour, IRequest {

	/***
	 * Marks one activity of the feed as read
	 **/
	public static void Submit(string activityId){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("activity_id", activityId);
		param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		RequestUserActivityMarkAsReadController request = new GameObject ("RequestUserActivityMarkAsRead").AddComponent<RequestUserActivityMarkAsReadController> ();
		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", "user/activity/read");
		dictionaryObjects.Add ("params", param);
		// The handlers are stored as typed Action delegates under the keys "success" and "error",
		// next to the endpoint and params that Process passes to RequestProcess.Post.
		Action<IApiSuccess> success = request.Success;
		dictionaryObjects.Add ("success", success);
		Action<IApiError> error = request.Error;
		dictionaryObjects.Add ("error", error);

		request.StartCoroutine (request.Process (dictionaryObjects));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects){
		return RequestProcess.Post (this, dictionaryObjects);
	}

	public void Success(IApiSuccess success){
		Destroy (gameObject);
	}

	public void Error(IApiError error){
		// A failure is only logged and is not retried.
		Debug.Log ("Error:" + error.Response ());
		Destroy (gameObject);
	}
}
