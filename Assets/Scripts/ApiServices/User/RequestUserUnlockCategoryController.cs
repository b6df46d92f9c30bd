/*
 * Unlocks a category for the signed-in user by posting the category, transaction data, platform
 * and ad flag, and parses the reply into a CategoryProperty. The four-string Unlock forwards to
 * the full overload with this component's logging handlers and a transaction_type of 0. Process
 * posts the form and waits for the reply. It reads each key of the JSON object into either the
 * CategoryProperty or an ErrorModel, then decides the outcome from the ErrorModel message alone.
 * Each instance handles one request: it destroys itself after the callback, or when disabled.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class RequestUserUnlockCategoryController : MonoBehaviour, IRequest {

    public void Unlock(string categoryId, string transactionId, string transactionDetails, string isVideoAds)
    {
        Unlock( categoryId, transactionId, transactionDetails, isVideoAds, Success, Error );
    }

	/// <summary>
	/// transaction_type defaults to 0 and is sent as its decimal text. isVideoAds is passed through
	/// unchanged, so the caller chooses its text form.
	/// </summary>
	public void Unlock( string categoryId, string transactionId, string transactionDetails, string isVideoAds, Action<IApiSuccess> success, Action<IApiError> error, int transaction_type = 0  ){

		Dictionary< string, string > d = new Dictionary<string,string> ();
		d.Add ("category_id", categoryId);
		d.Add ("transaction_id", transactionId);
		d.Add ("transaction_details", transactionDetails);
		d.Add ("transaction_type", transaction_type.ToString ());
		d.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		d.Add ("platform", AskSteve.User.platform ());
		d.Add ("is_video_ads", isVideoAds);


		Dictionary< string, object > dString = new Dictionary<string, object>();
		dString.Add ("endpoint", Endpoints.Instance.userUnlockCategory);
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

        // The ErrorModel starts with code 0 and a null message. Only a non-empty message later
        // marks the request as failed, so a reply that sets only "code" still counts as success.
        ErrorModel errorModel = new ErrorModel(0, null);

        string response = Api.Instance.HandleWWWResponse(www);

		var parsedData = new JSONObject( response );

		CategoryProperty categoryProperty = new CategoryProperty ();

		if (parsedData.type == JSONObject.Type.OBJECT) {

			int responseCount = parsedData.list.Count;
			int ctr = 0;

			while (ctr < responseCount) {

				string key = parsedData.keys [ctr];
				JSONObject value = parsedData.list [ctr];

				if (key == "id") { 

					categoryProperty.id = Convert.ToInt32 (value.str);
				}

				if (key == "category") {

					categoryProperty.category = value.str;
				}

				if (key == "type") {

					categoryProperty.typeId = Convert.ToInt32 (value.str);
				}

				if (key == "is_trending") {

					// is_trending is read as a number and becomes true only for exactly 1. Any
					// other number, such as 0 or 2, gives false.
					categoryProperty.isTrending = Convert.ToInt32(value.n) == 1 ? true : false;
				}

				if (key == "status") {

					categoryProperty.status = Convert.ToInt32 (value.str);
				}

				if (key == "mocash_to_unlock") {

					categoryProperty.mocashToUnlock = Convert.ToInt32 (value.str);
				}

				if (key == "mocash_temp_to_unlock") {

					categoryProperty.mocashToTempUnlock = Convert.ToInt32 (value.str);
				}
				if (key == "create_text_cost") {

					categoryProperty.mocashToCreateTextQuestions = Convert.ToInt32 (value.str);
				}
				if (key == "create_photo_cost") {

					categoryProperty.mocashToCreatePhotoQuestions = Convert.ToInt32 (value.str);
				}
				if (key == "create_video_cost") {

					categoryProperty.mocashToCreateVideoQuestions = Convert.ToInt32 (value.str);
				}

				if (key == "description") { 

					// A JSON null becomes an empty string rather than null, and every backslash is
					// removed from the text.
					categoryProperty.description = (value.IsNull)?string.Empty:value.str.Replace("\\",string.Empty);
				}

				if (key == "expiration") { 

                    categoryProperty.expiration = (value.IsNull) ? string.Empty : value.str.Replace("\\", string.Empty);
				}

				if (key == "temp_expiration") { 

					categoryProperty.temp_expiration = value.str;
				}

				if (key == "remaining_time") { 

					categoryProperty.remaining_time = value.str;
					// TimeSpan.Parse needs text such as "01:30:00", which gives 1 hour 30 minutes.
					// Text in another form throws and ends the coroutine before any callback runs.
					TimeSpan timespan = TimeSpan.Parse (categoryProperty.remaining_time);
					categoryProperty.timeSpan = timespan;
				}

				if (key == "spend_create_a_question") { 

					categoryProperty.mocashToCreateQuestions = Convert.ToInt32 (value.n);
				}

				if (key == "is_locked") {

					categoryProperty.isLocked = Convert.ToInt32 (value.str);
				}

				if (key == "image") {

                    categoryProperty.imageURL = (value.IsNull) ? string.Empty : value.str.Replace("\\", string.Empty);
                }

				if (key == "created_at") {

					categoryProperty.createdAt = value.str;
				}

				if (key == "updated_at") {

					categoryProperty.updatedAt = value.str;
				}

				if (key == "error") {

                    // "error" and "code" fill the ErrorModel rather than the category, so a single
                    // reply can carry both category fields and an error.
                    errorModel.message = value.str;
				}

                if (key == "code")
                {
                    errorModel.code = Convert.ToInt32(value.n);
                }

                ctr += 1;
			}

            // A reply without category text leaves successResponse with no model. Success is still
            // called if no error message arrived either.
            if (!string.IsNullOrEmpty(categoryProperty.category))
            {
                successResponse.SetResponse(categoryProperty);
            }

        } else {

            errorModel.message = www.error;
        }

        if (!string.IsNullOrEmpty(errorModel.message))
        {
            errorResponse.SetResponse(errorModel);
        }

        // The error path is checked first. When an error is present but the error callback is
        // null, the request ends with no callback at all.
        if (errorResponse.Response() != null) {

			if (error != null) {
				error (errorResponse);
			}

		} else if(success != null) {
			success (successResponse);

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

			// The as-cast gives null when the response is not a CategoryProperty, and then only
			// the first log line is written.
			CategoryProperty categoryProperty = success.Response () as CategoryProperty;

			if (categoryProperty != null && categoryProperty.id != 0) {

				Debug.Log ("id:" + categoryProperty.id);
				Debug.Log ("category:" + categoryProperty.category);
			}
		}
	}

	public void Error(IApiError error){
		
		if (error.Response () != null) {

			Debug.Log ("Error:" + error.Response ());
		}
	}
}
