using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Controller for user add question for comments request
/// </summary>
public class RequestUserAddQuestionForCommentController : MonoBehaviour, IRequest {

	/// <summary>
	/// These fields are set in the Inspector. Start sends them once, so each enabled instance posts
	/// exactly one question.
	/// </summary>
	public string question;
	public string description;
	public string categoryId;
	public string imageURL;
	public string videoURL;

	private void Start () {
		this.Add (question, description, categoryId, imageURL, videoURL);
	}

	/// <summary>
	/// All keys are distinct literals, so Dictionary.Add cannot throw on duplicates. Values may be
	/// null or empty, and an empty image or video URL skips that upload.
	/// </summary>
	public void Add(string question, string description, string categoryId, string imageURL, string videoURL) {
		Dictionary<string, string> param = new Dictionary<string, string>();

		// append parameters
		param.Add("question", question);
		param.Add("description", description);
		param.Add("category_id", categoryId);
		param.Add("image", imageURL);
		param.Add("video", videoURL);
		// The token is read when Add runs, not when the form is sent. It is masked as *** in the
		// log below.
		param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

        //append endpoint
        Dictionary<string, object> dictVariables = new Dictionary<string, object>();
        dictVariables.Add("endpoint", Endpoints.Instance.userAddQuestionForComments);

        // append params
        dictVariables.Add("params", param);

        // append success
        Action<IApiSuccess> success = this.Success;
        dictVariables.Add("success", success);

        // append error
        Action<IApiError> error = this.Error;
        dictVariables.Add("error", error);

        // Add request to stack
        StartCoroutine(Process(dictVariables));
	}

	/// <summary>
	/// Each local stays null if its key is absent from the dictionary. The callbacks are
	/// null-checked before use, but a missing "params" makes the form loop throw.
	/// </summary>
	public IEnumerator Process(Dictionary<string, object> dictionaryObjects) {
		string endpoint = null;
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;

        foreach (KeyValuePair<string, object> entry in dictionaryObjects)
        {
            if (entry.Key.Equals("endpoint"))
            {
                endpoint = (string)entry.Value;
            }

            if (entry.Key.Equals("params"))
            {
                param = (Dictionary<string, string>)entry.Value;
            }

            if (entry.Key.Equals("success"))
            {
                success = (Action<IApiSuccess>)entry.Value;
            }

            if (entry.Key.Equals("error"))
            {
                error = (Action<IApiError>)entry.Value;
            }
        }

		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> entry in param)
        {
			// When an image URL is given, the file is fetched with WWW and the form waits mid-loop
			// until it arrives. The line that adds the plain field still runs afterwards, so the
			// form carries both the downloaded bytes and the URL text under the name "image".
			// Video works the same way.
			if (entry.Key == "image" && !string.IsNullOrEmpty(entry.Value)) {
				WWW imageFile = new WWW (entry.Value);
				yield return imageFile;

				form.AddBinaryData("image", imageFile.bytes);
			}

			if (entry.Key == "video" && !string.IsNullOrEmpty(entry.Value)) {
				WWW videoFile = new WWW (entry.Value);
				yield return videoFile;
				
				form.AddBinaryData("video", videoFile.bytes);
			}

			form.AddField (entry.Key, entry.Value);
            Debug.Log (entry.Key + "=>" + (entry.Key == "access_token" ? "***" : entry.Value));
		}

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

		/*******************
		 *	Response example
		 *
		 * 
		 {
		    "question": "Hello",
		    "user_mocash": 1,
		    "category": {
		        "id": 27,
		        "category": "Hotel",
		        "image": "",
		        "type": 3,
		        "status": 1,
		        "mocash_to_unlock": 0,
		        "is_locked": 0,
		        "created_at": "2015-07-16 10:02:58",
		        "updated_at": "2015-07-16 10:02:58"
		    },
		    "is_comment_type": 1
			}
		*/

		// check if the response of our api is object and not null
		if (obj.type == JSONObject.Type.OBJECT)
		{
			// check how many response of our api and loop it since this is a list of object
			int responseCount = obj.list.Count;
			int ctr = 0;
			
			// keys[ctr] and list[ctr] are parallel, so one index reads both the name and the value
			// of a field.
			while (ctr < responseCount)
			{
				// temporary hold for loop keys and value objects
				string key = obj.keys[ctr];
				JSONObject value = obj.list[ctr];

				// parse the value from json response
				if (key == "id")
				{
					// Convert.ToInt32 rounds to the nearest integer with ties to even, so 7.5
					// becomes 8 and 8.5 becomes 8. The category fields below use an (int) cast,
					// which truncates, so 8.9 becomes 8.
					questionModel.id = Convert.ToInt32(value.n);
				}

				if (key == "question")
				{
					questionModel.question = value.str;
				}

				if (key == "description")
				{
					questionModel.description = value.str;
				}

				if (key == "user_mocash")
				{
					questionModel.userMoCash = Convert.ToInt32(value.n);
				}

				if (key == "mocash_required")
				{
					questionModel.moCashRequired = Convert.ToInt32(value.n);
				}

				if (key == "is_comment_type")
				{
					// Only exactly 1 counts as a comment type. A value of 0, 2 or 1.4 gives false,
					// while 1.5 rounds to 2 and also gives false.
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
								// A category number may arrive as a JSON number or as a string, so
								// "27" and 27 both give 27. A non-numeric string throws
								// FormatException, which ends the coroutine without calling either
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
								// The whole JSONObject is passed to the helper, not just its
								// string.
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

				// get the error message
				if (key == "error")
				{
					// Any "error" key sends the result to the error callback, even if other fields
					// parsed fine.
					errorResponse.SetResponse(value.str);
				}

				// iterator
				ctr++;
			}
		}
		else
		{
			// Any response that does not parse to a JSON object gets the generic "Error",
			// including error text returned by HandleWWWResponse.
			errorResponse.SetResponse("Error");
		}
		
		// put response to our callback response model
		successResponse.SetResponse(questionModel);
		
		
		// check the callback function if exist, it will automatically select
		// what callback to use whether it has error or successful response.
		if (errorResponse.Response () == null) {
			if (success != null) {
				success(successResponse);
			}
		} else if (error != null) {
			error(errorResponse);
		}
	}

	public void Success(IApiSuccess success) {
		if (success.Response () != null) {
			Debug.Log("Success:" + success.Response());

			QuestionModel questionModel = (QuestionModel)success.Response();
			// Nothing is logged unless the parsed id is nonzero.
			if (questionModel.id != 0) {
				Debug.Log("id:" + questionModel.id);
				Debug.Log("question:" + questionModel.question);
				Debug.Log("description:" + questionModel.description);
				Debug.Log("isCommentType:" + questionModel.isCommentType);
				Debug.Log("user mocash:" + questionModel.userMoCash);
				Debug.Log("mocash required:" + questionModel.moCashRequired);

				Debug.Log("=========================================");
				
				CategoryModel category = questionModel.category;
				Debug.Log("category id:" + category.id);
				Debug.Log("category name:" + category.category);
				
				Debug.Log("=========================================");
			}
		}
	}

	public void Error(IApiError error) {
		if (error.Response() != null) {
			Debug.Log("Error:" + error.Response());
		}
	}

}
