/*
 * Fetches the question for a category and parses it into QuestionModel objects with a nested
 * CategoryModel and a list of AnswerModel. The request flow matches the other request controllers:
 * List packs the endpoint, the parameters and the callbacks into a dictionary, and Process unpacks
 * it, sends a GET with the category id as a path segment and the token as a query string, then
 * parses the reply. One difference is that a single-object reply is rewrapped as a one-element
 * array before parsing. Success and Error here only log what they receive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestQuestionsPerCategoryController : MonoBehaviour, IRequest {

	public string categoryId;

	/// <summary>
	/// Start lists the category named by the inspector field categoryId.
	/// </summary>
	void Start(){
		List(categoryId);
	}

	/***
	 * List questions of a category 
	 **/
	public void List(string categoryId){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("category_id", categoryId);
		param.Add ("access_token", SecurePlayerPrefs.GetString("access_token"));

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", Endpoints.Instance.questionsPerCategory);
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

		string accessToken = null;
		string categoryId = null;
		//Create querystring
		foreach(KeyValuePair<string, string> entry in param){
			if(entry.Key.Equals("access_token")){
				accessToken = "?" + entry.Key + "=" + entry.Value;
			}

			if(entry.Key.Equals("category_id")){
				// With category "7" and token "abc", the URL becomes base + "/7?access_token=abc";
				// the debug log fires before the token is appended.
				categoryId = "/" + entry.Value;
			}
		}

		//Process URL
		string url = Api.Instance.GetURLEndpoint(endpoint);
		url += categoryId;
		Debug.Log (url);
		url += accessToken;
		WWW w = new WWW(url);
		yield return w;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();
		string response = Api.Instance.HandleWWWResponse (w);

		JSONObject obj = new JSONObject(response);
		// An object with an "error" key is not wrapped, so it fails the array check below and is
		// reported only as "Error", not with the server's message. Any other object is turned from
		// {...} into [{...}] and reparsed.
		if (obj.type == JSONObject.Type.OBJECT && !obj.keys.Contains ("error")) {
			obj = new JSONObject ("[" + response + "]");	// the route answers the category's next question, as one object
		}

		//response model
		QuestionModel questionModel = new QuestionModel();
		List<QuestionModel> collectionQuestionModel = new List<QuestionModel>();
		// categoryModel is created once, outside the question loop, so every question parsed from
		// one reply gets this same instance; later category fields overwrite earlier ones.
		CategoryModel categoryModel = new CategoryModel();
		AnswerModel answerModel = new AnswerModel();
		List<AnswerModel> collectionAnswerModel = new List<AnswerModel>();


		if (obj.type == JSONObject.Type.ARRAY) {

			foreach(JSONObject obj2 in obj.list){
				// Each array element is assumed to be a JSON object, since its keys and list are
				// read directly.
				int responseCount = obj2.list.Count;
				questionModel = new QuestionModel();

				//question
				int ctr = 0;
				while(ctr < responseCount){
					string key = obj2.keys[ctr];
					JSONObject value = obj2.list[ctr];

					if (key == "id") {
						// Ids arrive as numeric strings; non-numeric text makes Convert.ToInt32
						// throw.
						questionModel.id = Convert.ToInt32(value.str);
					}
					if( key == "question" ){
						questionModel.question = value.str;
					}
					if( key == "category" ){

						//category
						if( value.type == JSONObject.Type.OBJECT ){
							int responseCount2 = value.list.Count;
							int ctr2 = 0;
							while(ctr2 < responseCount2){
								string key2 = value.keys[ctr2];
								JSONObject value2 = value.list[ctr2];

								if( key2 == "id" ){
									categoryModel.id = Convert.ToInt32(value2.str);
								}

								if( key2 == "category" ){
									categoryModel.category = value2.str ;
								}

								if( key2 == "type" ){
									categoryModel.typeId = Convert.ToInt32(value2.str);
								}

								if( key2 == "status" ){
									categoryModel.status = Convert.ToInt32(value2.str);
								}

								if( key2 == "mocash_to_unlock" ){
									categoryModel.mocashToUnlock = Convert.ToInt32(value2.str);
								}

								if( key2 == "is_locked" ){
									categoryModel.isLocked = Convert.ToInt32(value2.str);
								}

								if( key2 == "image" ){
									categoryModel.imageURL = value2.str;
								}

								ctr2++;	
							}
						}
						// The category is attached even when the value is not an object, in which
						// case the model keeps whatever it already held.
						questionModel.category = categoryModel;
					}
					if( key == "image" ){
						questionModel.imageURL = value.str;
					}
					if( key == "video" ){
						questionModel.videoURL = value.str;
					}
					if( key == "is_comment_type" ){
						// Only "0" means false; any other string, including null, sets
						// isCommentType to true.
						questionModel.isCommentType = (value.str == "0")?(false):(true);
					}
					if( key == "created_at" ){
						questionModel.createdAt = value.str;
					}
					if( key == "updated_at" ){
						questionModel.updatedAt = value.str;
					}

					//answer
					if( key == "answers" ){
						// A new answer list per "answers" key keeps questions from sharing one
						// list; a non-array value leaves it empty.
						collectionAnswerModel = new List<AnswerModel>();
						if( value.type == JSONObject.Type.ARRAY ){
							foreach(JSONObject value2 in value.list){
								
								int responseCount2 = value2.list.Count;
								// Unlike the category, each answer gets its own model instance.
								answerModel = new AnswerModel();

								int ctr2 = 0;
								while(ctr2 < responseCount2){
									string key2 = value2.keys[ctr2];
									JSONObject value3 = value2.list[ctr2];

									if( key2 == "id" ){
										answerModel.id = Convert.ToInt32(value3.str);
									}

									if( key2 == "answer" ){
										answerModel.answer = value3.str;
									}

									if( key2 == "points" ){
										answerModel.points = Convert.ToInt32(value3.str);
									}

									if( key2 == "created_at" ){
										answerModel.createdAt = value3.str;
									}

									if( key2 == "updated_at" ){
										answerModel.updatedAt = value3.str;
									}

									ctr2++;	
								}
								collectionAnswerModel.Add(answerModel);
							}
						}
						questionModel.answers = collectionAnswerModel;
					}
					
					ctr++;
				}
				collectionQuestionModel.Add(questionModel);
			}
		}else{
			// Any reply that is still not an array after the wrapping step, including an error
			// object, takes this branch.
			errorResponse.SetResponse("Error");
		}

		// The error check decides the outcome, and the question list is attached either way.
		successResponse.SetResponse (collectionQuestionModel);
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

			List<QuestionModel> collectionQuestionModel = (List<QuestionModel>)success.Response ();
			foreach (QuestionModel questionModel in collectionQuestionModel)
			{
				Debug.Log(questionModel.id);
				Debug.Log(questionModel.question);
				// Process never sets description, so this logs the model's default.
				Debug.Log(questionModel.description);

				CategoryModel category = questionModel.category;
				Debug.Log("==========================================");
				Debug.Log("category_id:" + category.id);
				Debug.Log("category:" + category.category);
				Debug.Log("typeId:" + category.typeId);
				Debug.Log("status:" + category.status);
				Debug.Log("imageURL:" + category.imageURL);
				Debug.Log("createdAt:" + category.createdAt);
				Debug.Log("updatedAt:" + category.updatedAt);
				Debug.Log("==========================================");

				List<AnswerModel> collectionAnswerModel = questionModel.answers;
				// Nothing sets answers when the reply has no "answers" key, so this loop relies on
				// that key being present.
				foreach (AnswerModel answerModel in collectionAnswerModel)
				{
					Debug.Log("+++++++++++++++++++++++++++++++++++++++++");

					Debug.Log(answerModel.id);
					Debug.Log(answerModel.answer);
					Debug.Log(answerModel.points);
					Debug.Log(answerModel.createdAt);
					Debug.Log(answerModel.updatedAt);

					Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
				}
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
