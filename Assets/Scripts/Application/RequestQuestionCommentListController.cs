/*
 * On Start, fetches the comments of one question and turns the JSON reply into a list of
 * CommentModel objects, each with a nested UserModel. List packs the endpoint, the query values
 * and both callbacks into a loosely typed dictionary, and starts Process as a coroutine. Process
 * unpacks that dictionary by key, builds a GET URL, waits for the WWW download, and parses the
 * reply. It then hands the list to the success callback, or hands an error to the error callback.
 * The default Success and Error here only log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestQuestionCommentListController : MonoBehaviour, IRequest{

	public string questionId;

	/// <summary>
	/// Start uses the inspector-set questionId, so the field must be set before the object starts;
	/// a null id yields a bare "/" in the path.
	/// </summary>
	void Start(){
		List(questionId);
	}

	/***
	 * List 
	 **/
	public void List(string questionId){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("question_id", questionId);
		// The token is read from the same SecurePlayerPrefs key that the register and refresh
		// controllers write.
		param.Add ("access_token", SecurePlayerPrefs.GetString("access_token"));

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", Endpoints.Instance.userCommentQuestion);
		dictionaryObjects.Add ("params", param);
		// Callbacks are stored as these exact delegate types because Process casts them back to
		// Action<IApiSuccess> and Action<IApiError>; another delegate type would fail the cast.
		System.Action<IApiSuccess> success = Success;
		dictionaryObjects.Add ("success", success);
		System.Action<IApiError> error = Error;
		dictionaryObjects.Add ("error", error);

		StartCoroutine(Process(dictionaryObjects));
	}

	/// <summary>
	/// Any key missing from dictionaryObjects leaves its local null; a missing "params" entry
	/// throws when the query loop enumerates it.
	/// </summary>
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

		string accessToken = null;
		string questionId = null;
		//Create querystring
		foreach(KeyValuePair<string, string> entry in param){
			if(entry.Key.Equals("access_token")){
				// With token "abc" and question id "42", the pieces are "?access_token=abc" and
				// "/42", and the URL becomes base + "/42?access_token=abc"; the id must be
				// appended before the query string.
				accessToken = "?" + entry.Key + "=" + entry.Value;
			}

			if(entry.Key.Equals("question_id")){
				questionId = "/" + entry.Value;
			}
		}

		//Process URL
		string url = Api.Instance.GetURLEndpoint(endpoint);
		url += questionId;
		url += accessToken;
		WWW w = new WWW(url);
		yield return w;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();
		string response = Api.Instance.HandleWWWResponse (w);

		JSONObject obj = new JSONObject(response);

		//comment model
		CommentModel commentModel = new CommentModel();
		List<CommentModel> collectionCommentModel = new List<CommentModel>();
		UserModel userModel = new UserModel();


		// JSONObject keeps keys and values in parallel lists, so keys[ctr] names list[ctr].
		if (obj.type == JSONObject.Type.OBJECT) {
			int responseCount = obj.list.Count;
			int ctr = 0;
			while(ctr < responseCount){
				string key = obj.keys[ctr];
				JSONObject value = obj.list[ctr];

				// An "error" key marks the call as failed even when a comments array is also
				// present.
				if( key == "error" ){
					errorResponse.SetResponse(value.str);
				}

				if( key == "comments" && value.type == JSONObject.Type.ARRAY ){
					//assign value on model
					foreach(JSONObject obj2 in value.list){

						// A fresh model per array element keeps the list from holding one object
						// repeated.
						commentModel = new CommentModel();

						// A non-object element is still added to the list, as an empty
						// CommentModel.
						if( obj2.type == JSONObject.Type.OBJECT ){
							int responseCount2 = obj2.list.Count;
							int ctr2 = 0;
							while(ctr2 < responseCount2){
								string key2 = obj2.keys[ctr2];
								JSONObject value2 = obj2.list[ctr2];

								if( key2 == "id" ){
									// The id is expected as a numeric string; Convert.ToInt32
									// throws FormatException on non-numeric text.
									commentModel.id = Convert.ToInt32(value2.str);
								}

								if( key2 == "comment" ){
									commentModel.comment = value2.str;
								}

								if( key2 == "created_at" ){
									commentModel.createdAt = value2.str;
								}

								if( key2 == "updated_at" ){
									commentModel.updatedAt = value2.str;
								}

								if( key2 == "user" ){
									Debug.Log( value2.type );
									userModel = new UserModel();
									int responseCount3 = value2.list.Count;
									int ctr3 = 0;
									while(ctr3 < responseCount3){
										string key3 = value2.keys[ctr3];
										JSONObject value3 = value2.list[ctr3];

										if( key3 == "id" ){
											userModel.id = Convert.ToInt32(value3.str);
										}

										if( key3 == "email" ){
											userModel.email = value3.str;
										}

										if( key3 == "username" ){
											userModel.username = value3.str;
										}

										if( key3 == "gender" ){
											// Only the string "0" maps to "Female"; any other
											// value, including null, maps to "Male".
											userModel.gender = (value3.str == "0")?("Female"):("Male");
										}

										if( key3 == "birthday" ){
											userModel.birthday = value3.str;
										}

										if( key3 == "created_at" ){
											userModel.createdAt = value3.str;
										}

										if( key3 == "updated_at" ){
											userModel.updatedAt = value3.str;
										}

										ctr3++;
									}
									commentModel.user = userModel;
								}

								ctr2++;	
							}
						}
						collectionCommentModel.Add(commentModel);
					}
				}
				ctr++;
			}
		}else{
			// A reply that is not a JSON object, such as an array or unparseable text, is reported
			// only as "Error".
			errorResponse.SetResponse("Error");
		}

		// The success payload is always set, and is an empty list when no comments array came
		// back; the error check below decides which callback runs.
		successResponse.SetResponse (collectionCommentModel);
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

			// The cast matches the List<CommentModel> set in Process, so a different payload type
			// would throw here.
			List<CommentModel> collectionCommentModel = (List<CommentModel>)success.Response ();
			foreach (CommentModel commentModel in collectionCommentModel)
			{
				Debug.Log("===========================");
				Debug.Log(commentModel.id);
				Debug.Log(commentModel.comment);
				UserModel user = commentModel.user;
				Debug.Log("user id:" + user.id);
				Debug.Log("user email:" + user.email);
				Debug.Log("user username:" + user.username);
				Debug.Log("user gender:" + user.gender);
				Debug.Log("user birthday:" + user.birthday);
				Debug.Log("user createdAt:" + user.createdAt);
				Debug.Log("user updatedAt:" + user.updatedAt);
				Debug.Log("===========================");
			}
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
