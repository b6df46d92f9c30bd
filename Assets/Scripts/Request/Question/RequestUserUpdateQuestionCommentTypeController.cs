/*
 * Edits an existing question through a multipart POST that attaches the image and video as raw
 * bytes, then parses the reply into a QuestionModel with its CategoryModel. Start sends the
 * request with the values in the component's public fields, so adding the component is enough to
 * fire it, and Modify can also be called directly with other values. Process unpacks the request
 * dictionary, downloads any media, waits for the server and then calls the success or error
 * handler of this class. The Activity class at the end is a data holder for the activity feed
 * request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestUserUpdateQuestionCommentTypeController : MonoBehaviour, IRequest {

	public string questionId;
	public string question;
	public string description;
	public string categoryId;
	public string imageURL;
	public string videoURL;

	void Start () {
		Modify(questionId, question, description, categoryId, imageURL, videoURL);
	}
    	
	/// <summary>
	/// All six values and the stored access token become form fields. The callbacks are always this
	/// class's Success and Error.
	/// </summary>
	public void Modify(string questionId, string question, string description, string categoryId, string imageURL, string videoURL){
		Dictionary<string,string> dicParam = new Dictionary<string,string>();
		dicParam.Add("question_id", questionId);
		dicParam.Add("question", question);
		dicParam.Add("description", description);
		dicParam.Add("category_id", categoryId);
		dicParam.Add("image", imageURL);
		dicParam.Add("video", videoURL);
		dicParam.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
		Dictionary<string,object> requestDictionary = new Dictionary<string,object>();
		requestDictionary.Add("endpoint", Endpoints.Instance.userUpdatedQuestionCommentType);
		requestDictionary.Add("params", dicParam);
		Action<IApiSuccess> actionSuccess = Success ;
		requestDictionary.Add("success", actionSuccess);
		Action<IApiError> actionError = Error ;
		requestDictionary.Add("error", actionError); 
		StartCoroutine (Process(requestDictionary));   
	}   
	public IEnumerator Process(Dictionary<string,object> dictionaryObjects){
        Dictionary<string, string> param = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error= null;
		string endpoint = null;
		// Values are taken out by key. A missing entry stays null, and a foreach over a null param
		// would throw below.
		foreach(KeyValuePair<string,object> entry in dictionaryObjects)
		{
			if (entry.Key.Equals("endpoint")) {
				endpoint = (string)entry.Value;
			}
			if (entry.Key.Equals("params")) {
				param = (Dictionary<string,string>)entry.Value;
			}
			if (entry.Key.Equals("success")) {
				success = (Action<IApiSuccess>)entry.Value;
			}
			if (entry.Key.Equals("error")) {
				error = (Action<IApiError>)entry.Value;
			}

		} 
		WWWForm form = new WWWForm();
		foreach(KeyValuePair<string, string> entry in param)
		{
			// An image or video with a non-empty value is treated as a URL or path: it is fetched
			// first and its bytes are attached under the same key. An empty media value is sent as
			// a plain text field instead.
			if((entry.Key == "video" || entry.Key == "image") && !string.IsNullOrEmpty(entry.Value)){
				WWW videoFile = new WWW(entry.Value);
				// Each fetch is awaited in turn, so several media files download one after another
				// before the POST starts.
				yield return videoFile;
				form.AddBinaryData (entry.Key, videoFile.bytes);
			}
			else{
				form.AddField(entry.Key, entry.Value); 
			}	
		} 
		string url = Api.Instance.GetURLEndpoint(endpoint); 
		WWW w = new WWW(url, form);
		yield return w;    
        //Response Scructure
        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        
		// Both models start at their defaults, so keys that are absent from the reply leave
		// default values in the result.
		QuestionModel questionModel = new QuestionModel();
		CategoryModel categoryModel = new CategoryModel();

        if (obj.type == JSONObject.Type.OBJECT) {
            for(int ctr = 0; ctr < obj.list.Count; ctr++){  
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];  
                if(key == "id"){
					// Here the id is read from the string form of the value. Convert.ToInt32 gives
					// 0 for a null string and throws on text that is not an integer.
					questionModel.id = Convert.ToInt32(value.str);    
                }  
                if(key == "question"){
					questionModel.question = value.str;    
                } 
                if(key == "description"){
					questionModel.description = value.str;    
                } 
                if(key == "is_comment_type"){
					questionModel.isCommentType = Convert.ToInt32(value.n) == 1 ? true : false;    
                }  
				// The nested category object is walked the same way, and its numeric fields are
				// also parsed from strings.
				if(key == "category"){
					if (value.type == JSONObject.Type.OBJECT) {
						for(int ctr2 = 0; ctr2 < value.list.Count; ctr2++){  
							string key2 = value.keys[ctr2];
							JSONObject value2 = value.list[ctr2];  
							if(key2 == "id"){
								categoryModel.id = Convert.ToInt32(value2.str);    
							}  
							if(key2 == "category"){
								categoryModel.category = value2.str;    
							} 
							if(key2 == "type"){
								categoryModel.typeId = Convert.ToInt32(value2.str);    
							}  
							if(key2 == "status"){
								categoryModel.status = Convert.ToInt32(value2.str);    
							} 
							if(key2 == "mocash_to_unlock"){
								categoryModel.mocashToUnlock = Convert.ToInt32(value2.str);    
							}  
							if(key2 == "is_locked"){
								categoryModel.isLocked= Convert.ToInt32(value2.str);    
							}  
							if(key2 == "image"){
								// The image URL goes through StrHelper.CleanURLString, which is
								// passed the JSON node itself rather than its string.
								categoryModel.imageURL = StrHelper.CleanURLString(value2);    
							} 
							if(key2 == "created_at"){
								categoryModel.createdAt = value2.str;    
							}
							if(key2 == "updated_at"){
								categoryModel.updatedAt = value2.str;    
							}
						}
					}
					// The category model is attached whenever a category key exists. If the value
					// is not an object, the model carries only defaults.
					questionModel.category = categoryModel;
                }
                if(key == "error"){
                    errorResponse.SetResponse(value.str);
                }
            }
        } 
        else{
            // A reply that is not a JSON object is reported as the generic text "Error".
            errorResponse.SetResponse("Error");
        }
        successResponse.SetResponse(questionModel);

        // Success runs only while no error text has been set. Either callback is skipped when it
        // is null.
        if(errorResponse.Response() == null){
            if(success != null){
                success(successResponse);
            }
        } else if(error != null){
            error(errorResponse);
        }
    }  

    /// <summary>
    /// Details are logged only for a non-zero id, which Process leaves at 0 when the reply has no
    /// id.
    /// </summary>
    public void Success(IApiSuccess success){
        if(success.Response() != null){
            UnityEngine.Debug.Log("Success:" + success.Response());
			QuestionModel questionModel = (QuestionModel)success.Response();
			if(questionModel.id != 0){
				UnityEngine.Debug.Log("id:" + questionModel.id);
				UnityEngine.Debug.Log("question:" + questionModel.question);
				UnityEngine.Debug.Log("description:" + questionModel.description);
				UnityEngine.Debug.Log("isCommentType:" + questionModel.isCommentType);
				UnityEngine.Debug.Log("=========================================");
				CategoryModel categoryModel = questionModel.category;
				UnityEngine.Debug.Log("category id:" + categoryModel.id);
				UnityEngine.Debug.Log("category name:" + categoryModel.category);
				UnityEngine.Debug.Log("=========================================");
			}
        }
    }

    public void Error(IApiError error){
        if(error.Response() != null){
            UnityEngine.Debug.Log("Error:" + error.Response());
        }
    }

}


/// <summary>
/// Holds one page of the activity feed: the pagination block and the list of parsed entries. Both
/// are null until RequestUserActivityController fills them.
/// </summary>
public class Activity {
	public Paginate paginate;
	public List<UserActivityModel> listActivityModel;

	public Activity(){
		this.paginate = null;
		this.listActivityModel= null;
	}
}
