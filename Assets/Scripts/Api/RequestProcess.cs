using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The Process of the plain requests: POSTs the params to the endpoint, hands the answer to success or
/// its "error" text to error, then removes the request component.
/// </summary>
public static class RequestProcess {

	public static IEnumerator Post(MonoBehaviour request, Dictionary<string, object> dictionaryObjects){
		// A missing key throws here. A key that is present but null only skips that callback.
		Action<IApiSuccess> success = (Action<IApiSuccess>)dictionaryObjects["success"];
		Action<IApiError> error = (Action<IApiError>)dictionaryObjects["error"];

		WWWForm form = Api.Instance.POSTFormHandler ((Dictionary<string, string>)dictionaryObjects["params"]);
		WWW w = new WWW (Api.Instance.GetURLEndpoint ((string)dictionaryObjects["endpoint"]), form);
		yield return w;

		JSONObject obj = new JSONObject (Api.Instance.HandleWWWResponse (w));
		int errorIndex = obj.keys.IndexOf ("error");
		// The call fails when the answer is not a JSON object or carries an "error" key. The
		// message is that key's text, or else the transport error.
		if (obj.type != JSONObject.Type.OBJECT || errorIndex >= 0) {
			IApiError errorResponse = new ApiError ();
			errorResponse.SetResponse (errorIndex >= 0 ? obj.list [errorIndex].str : w.error);
			if (error != null) {
				error (errorResponse);
			}
		} else if (success != null) {
			IApiSuccess successResponse = new ApiSuccess ();
			successResponse.SetResponse (obj);
			success (successResponse);
		}
		// Runs after either callback, so the component is removed whatever the outcome.
		UnityEngine.Object.Destroy (request);
	}
}
