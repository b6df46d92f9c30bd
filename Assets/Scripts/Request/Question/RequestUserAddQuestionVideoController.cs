using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Controller for user add question with video request
/// </summary>
public class RequestUserAddQuestionVideoController : MonoBehaviour, IRequest {

	/// <summary>
	/// The bytes are sent as a file part named "video". Both callbacks may be null. Process
	/// destroys this component when it finishes.
	/// </summary>
	public void Submit(string question, string description, string categoryId, byte [] videoBytes, string videoFilename, Action<IApiSuccess> success, Action<IApiError> error) {
		Dictionary<string, string> param = new Dictionary<string, string>();
		
		// append parameters
		param.Add("question", question);
		param.Add("description", description);
		param.Add("category_id", categoryId);
		param.Add("filename", videoFilename);
		// The token is read when Submit runs. The parameters are not logged in this controller.
		param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		// byte variables
		Dictionary<string, byte [] > paramVideoBytes = new Dictionary<string, byte []>();

		paramVideoBytes.Add ("video", videoBytes);
		
		//append endpoint
		Dictionary<string, object> dictVariables = new Dictionary<string, object>();
		dictVariables.Add("endpoint", Endpoints.Instance.userAddQuestionVideo);
		
		// append params
		dictVariables.Add("params", param);

		// append bytes
		dictVariables.Add("video_bytes", paramVideoBytes);

		// append success
		dictVariables.Add("success", success);
		
		// append error
		dictVariables.Add("error", error);
		
		// Add request to stack
		StartCoroutine(Process(dictVariables));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects) {
		Dictionary<string, string> param = null;
		Dictionary<string, byte[] > videoBytes = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;

		foreach (KeyValuePair<string, object> entry in dictionaryObjects)
		{
			if (entry.Key.Equals("endpoint"))
			{
				endpoint = (string) entry.Value;
			}
			
			if (entry.Key.Equals("params"))
			{
				param = (Dictionary<string, string>) entry.Value;
			}

			if (entry.Key.Equals("video_bytes"))
			{
				videoBytes = (Dictionary<string, byte[] >) entry.Value;
			}
			
			if (entry.Key.Equals("success"))
			{
				success = (Action<IApiSuccess>) entry.Value;
			}
			
			if (entry.Key.Equals("error"))
			{
				error = (Action<IApiError>) entry.Value;
			}
		}

		string videoFilename = null;
		WWWForm form = new WWWForm();
		// The filename is captured while the fields are added, because the binary loop below needs
		// it to name the part and to build its type.
		foreach (KeyValuePair<string, string> entry in param)
		{
			form.AddField(entry.Key, entry.Value);
			
			if (entry.Key == "filename") {
				videoFilename = entry.Value;
			}
		}

		foreach (KeyValuePair<string, byte[] > entry in videoBytes)
		{
			// The type is "video/" plus whatever GetExtensionName returns for the filename, so a
			// result of "mp4" gives "video/mp4". The filename must be captured by the loop above
			// before this loop runs.
			form.AddBinaryData(entry.Key, entry.Value, videoFilename, "video/" + MediaUploadController.GetExtensionName (videoFilename));
		}

		// WWW vars
		string url = Api.Instance.GetURLEndpoint(endpoint);
		WWW w = new WWW(url, form);
		yield return w;
		
		// callback
		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();
		
		// handle WWW response, if has error it will return the error message.
		string response = Api.Instance.HandleWWWResponse(w);
		
		// try to transform the json string
		JSONObject obj = new JSONObject(response);
		
		// containter where our models should be saved.
		QuestionModel questionModel = new QuestionModel();
		CategoryModel categoryModel = new CategoryModel ();
		AnswerModel answerModel = new AnswerModel ();
		List<AnswerModel> collectionAnswerModel = new List<AnswerModel> ();
		
		/*******************
		 *	Response example
		 *
		 * 
		 {
	
			    "id": 8129,
			    "question": "What car do you drive?",
			    "description": "",
			    "image": "",
			    "video": "",
			    "answers": [
			        {
			            "answer_id": 57235,
			            "answer": "Subaru Forester",
			            "image": "",
			            "points": "0",
			            "created_at": "2014-07-08 10:40:41",
			            "updated_at": "2014-07-08 10:40:41"
			        },
			        {
			            "answer_id": 57236,
			            "answer": "Subaru Legacy",
			            "image": "",
			            "points": "1",
			            "created_at": "2014-07-08 10:40:41",
			            "updated_at": "2014-07-08 10:40:41"
			        },
			        {
			            "answer_id": 57237,
			            "answer": "Subaru WRX",
			            "image": "",
			            "points": "2",
			            "created_at": "2014-07-08 10:40:41",
			            "updated_at": "2014-07-08 10:40:41"
			        }
			    ],
			    "category": {
			        "id": 17,
			        "category": "Coffee Culture",
			        "image": "",
			        "type": 3,
			        "status": 1,
			        "mocash_to_unlock": 0,
			        "is_locked": 0,
			        "created_at": "2014-06-19 06:21:42",
			        "updated_at": "2014-06-19 06:21:42"
			    }
				}
		*/
		
		// check if the response of our api is object and not null
		if (obj.type == JSONObject.Type.OBJECT)
		{
			// check how many response of our api and loop it since this is a list of object
			int responseCount = obj.list.Count;
			int ctr = 0;
			
			while (ctr < responseCount)
			{
				// temporary hold for loop keys and value objects
				string key = obj.keys[ctr];
				JSONObject value = obj.list[ctr];
				
				// parse the value from json response
				if (key == "id")
				{
					// The id may be a number, which is truncated, or a numeric string. For
					// example, 8129 and "8129" both give 8129.
					questionModel.id = value.type == JSONObject.Type.NUMBER ? (int)value.n : Convert.ToInt32(value.str);
				}
				
				if (key == "question")
				{
					questionModel.question = value.str;
				}
				
				if (key == "description")
				{
					questionModel.description = value.str;
				}
				
				if (key == "video")
				{
					questionModel.videoURL = value.str;
				}

				if (key == "user_mocash")
				{
					// Convert.ToInt32 rounds ties to even, so 2.5 gives 2 and 3.5 gives 4. The
					// category fields below truncate instead.
					questionModel.userMoCash = Convert.ToInt32(value.n);
				}
				
				if (key == "mocash_required")
				{
					questionModel.moCashRequired = Convert.ToInt32(value.n);
				}

				if (key == "is_comment_type")
				{
					// Only exactly 1 counts as a comment type. Any other value, including 2, gives
					// false.
					questionModel.isCommentType = Convert.ToInt32(value.n) == 1 ? true : false;
				}

				// parse the value from json response
				if (key == "category")
				{
					// this only gives our Dictionary type
					if (value.type == JSONObject.Type.OBJECT)
					{
						// check how many response of our api and loop it since this is a list of object
						int responseCount2 = value.list.Count;
						int ctr2 = 0;
						
						while (ctr2 < responseCount2)
						{
							// temporary hold for loop keys and value objects
							string key2 = value.keys[ctr2];
							JSONObject value2 = value.list[ctr2];
							
							
							// parse the value to our category model
							if (key2 == "id")
							{
								// A category number may be a JSON number or a string. A
								// non-numeric string throws and ends the coroutine with no
								// callback.
								categoryModel.id = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
							}
							
							if (key2 == "category")
							{
								categoryModel.category = value2.str;
							}
							
							if (key2 == "type")
							{
								categoryModel.typeId = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
							}
							
							if (key2 == "status")
							{
								categoryModel.status = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
							}
							
							if (key2 == "mocash_to_unlock")
							{
								categoryModel.mocashToUnlock = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
							}
							
							if (key2 == "is_locked")
							{
								categoryModel.isLocked = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
							}
							
							if (key2 == "image")
							{
								categoryModel.imageURL = StrHelper.CleanURLString(value2);
							}
							
							if (key2 == "created_at")
							{
								categoryModel.createdAt = value2.str;
							}
							
							if (key2 == "updated_at")
							{
								categoryModel.updatedAt = value2.str;
							}
							
							// iterator
							ctr2++;
						}
					}
					
					// put user json response to our model
					questionModel.category = categoryModel;
				}
				
				// parse the value from json response, here we are mapping our answer models
				if (key == "answers" && value.type == JSONObject.Type.ARRAY) {
					// A fresh AnswerModel is made for each element, so list entries never share
					// one instance. Entries that are not objects are still added as empty models,
					// which keeps the list length equal to the array length.
					foreach(JSONObject obj2 in value.list) {
						//reinitialized the answerModel to parse too much response
						answerModel = new AnswerModel ();
						
						// this only gives our Dictionary type
						if (obj2.type == JSONObject.Type.OBJECT)
						{
							// check how many response of our api and loop it since this is a list of object
							int responseCount2 = obj2.list.Count;
							int ctr2 = 0;
							
							while (ctr2 < responseCount2)
							{
								// temporary hold for loop keys and value objects
								string key2 = obj2.keys[ctr2];
								JSONObject value2 = obj2.list[ctr2];
								
								
								// parse the value to our answer model
								if (key2 == "answer_id")
								{
									answerModel.id = value2.type == JSONObject.Type.NUMBER ? (int)value2.n : Convert.ToInt32(value2.str);
								}
								
								if (key2 == "answer")
								{
									answerModel.answer = value2.str;
								}
								
								if (key2 == "points")
								{
									// Points are read only from str, matching the string values in
									// the sample. A JSON number leaves str null, and
									// Convert.ToInt32(null) gives 0. A non-numeric string throws
									// FormatException and ends the coroutine with no callback.
									answerModel.points = Convert.ToInt32(value2.str);
								}
								
								if (key2 == "created_at")
								{
									answerModel.createdAt = value2.str;
								}
								
								if (key2 == "updated_at")
								{
									answerModel.updatedAt = value2.str;
								}
								
								// iterator
								ctr2++;
							}
						}
						
						// put user json response to our model
						collectionAnswerModel.Add (answerModel);
					}
					
					// put user json response to our model
					questionModel.answers = collectionAnswerModel;
				}
				
				// get the error message
				if (key == "error")
				{
					// An "error" key routes the result to the error callback, even though other
					// fields may have been parsed.
					errorResponse.SetResponse(value.str);
				}
				
				// iterator
				ctr++;
			}
		}
		else
		{
			// A response that is not a JSON object, including error text from HandleWWWResponse,
			// gets the generic "Error".
			errorResponse.SetResponse("Error");
		}
		
		// put response to our callback response model
		successResponse.SetResponse(questionModel);
		
		
		// check the callback function if exist, it will automatically select
		// what callback to use whether it has error or successful response.
		if (errorResponse.Response () == null) {
			// The success model is always set, and errorResponse alone picks the callback. A null
			// callback is skipped silently.
			if (success != null) {
				success(successResponse);
			}
		} else if (error != null) {
			error(errorResponse);
		}

		StopCoroutine(Process(dictionaryObjects));
		// The component removes itself once the callback has run, so each instance serves one
		// upload. OnDisable also destroys it when the object is disabled or the scene changes, and
		// then no callback is made.
		Destroy (this);
	}

	void OnDisable () {        
		//reset when switching to a different scene.        
		StopCoroutine (Process(null));     
		Destroy (this);
	}

	public void Success(IApiSuccess success) {
		if (success.Response () != null) {
			Debug.Log("Success:" + success.Response());

			QuestionModel questionModel = (QuestionModel)success.Response();
			Debug.Log("id:" + questionModel.id);
			Debug.Log("question:" + questionModel.question);
			Debug.Log("description:" + questionModel.description);
			Debug.Log("video:" + questionModel.videoURL);
			Debug.Log("isCommentType:" + questionModel.isCommentType);
			Debug.Log("user mocash:" + questionModel.userMoCash);
			Debug.Log("mocash required:" + questionModel.moCashRequired);
			
			Debug.Log("=========================================");
			
			CategoryModel category = questionModel.category;
			Debug.Log("category id:" + category.id);
			Debug.Log("category name:" + category.category);
			
			Debug.Log("=========================================");
			
			List<AnswerModel> collectionAnswerModel = questionModel.answers;
			foreach(AnswerModel answer in collectionAnswerModel) {
				Debug.Log("+++++++++++++++++++++++++++++++++++++++");
				Debug.Log("answer id:" + answer.id);
				Debug.Log("answer answer:" + answer.answer);
				Debug.Log("answer points:" + answer.points);
				Debug.Log("+++++++++++++++++++++++++++++++++++++++");
			}
		}
	}
	
	public void Error(IApiError error) {
		if (error.Response() != null) {
			Debug.Log("Error:" + error.Response());
		}
	}

}
