using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class RequestUserCommentQuestionController : MonoBehaviour, IRequest {

	/// <summary>
	/// Both fields are read once in Start, so they must be set before the component starts.
	/// </summary>
	public string 	questionId;
	public string 	comment;
	
	public RequestUserCommentQuestionController(){}   
    
    void Start(){
	    Comment(questionId,comment);
  	}
   
	public void Comment(string questionId, string comment)
	{
		// These pairs become the POST form fields through POSTFormHandler.
		Dictionary<string,string> param = new Dictionary<string,string>();
		param.Add("question_id", questionId);
		param.Add("comment", comment);
		param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
		
		
		Dictionary<string, System.Object> requestData = new Dictionary<string, System.Object>();
	   	requestData.Add("endpoint",Endpoints.Instance.userCommentQuestion);
	   	requestData.Add("params",param);
	   	requestData.Add("success",new Action<IApiSuccess>(Success));
	   	requestData.Add("error",new Action<IApiError>(this.Error));
		StartCoroutine(Process(requestData));
	}
	
	public System.Collections.IEnumerator Process(Dictionary<string, System.Object> dictionaryObjects)
	{
		Dictionary<string,string> param = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;
		
		foreach (KeyValuePair<string, System.Object> entry in dictionaryObjects) {
			if(entry.Key.Equals("endpoint"))
				endpoint = (string)entry.Value;
			if(entry.Key.Equals("params"))
				param = (Dictionary<string,string>)entry.Value;
			if(entry.Key.Equals("success"))
				success = (Action<IApiSuccess>)entry.Value;
			if(entry.Key.Equals("error"))
				error = (Action<IApiError>)entry.Value;
		}

		
	   	WWWForm form = Api.Instance.POSTFormHandler(param);
	   	string url = Api.Instance.GetURLEndpoint (endpoint);
	   	
	   	Debug.Log(url);
	   	
	   	WWW w = new WWW (url, form);
	 	
		yield return w;
	  
	  
	    IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();
        
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        
		CommentModel			commentModel = new CommentModel();
		UserModel 				userModel = new UserModel();
		
        // w.error is not checked here. A failed request is detected only when the body is not a
        // JSON object or carries an "error" key.
        if (obj.type == JSONObject.Type.OBJECT)
        {
			int responseCount = obj.list.Count;
			int ctr = 0; 
			while (ctr < responseCount)
			{
				string key = obj.keys[ctr];
				JSONObject value = obj.list[ctr];

				if(key == "id")
				{
					// The comment id is read as a JSON number, while the user id below is parsed
					// from a string.
					commentModel.id = Convert.ToInt32(value.n);
				}
				
				if(key == "comment")
				{
					commentModel.comment = value.str;
				}
				
				if(key == "created_at")
				{
					commentModel.createdAt = value.str;
				}
				
				if(key == "updated_at")
				{
					commentModel.updatedAt = value.str;
				}
				
				if(key == "user")
				{
					// The "user" value is walked by keys and list, so it is expected to be a JSON
					// object.
					int responseCount2 = value.list.Count;
					userModel = new UserModel();
					int ctr2 = 0; 
					while (ctr2 < responseCount2)
					{
						string key2 = value.keys[ctr2];
						JSONObject value2 = value.list[ctr2];
						
						if(key2 == "id")
						{
							userModel.id = Convert.ToInt32(value2.str);
						}
						
						if(key2 == "email")
						{
							userModel.email = value2.str;
						}
						
						if(key2 == "username")
						{
							userModel.username = value2.str;
						}
						
						ctr2++;
					}
					
					commentModel.user = userModel;
				}
			    
			    
			    // An "error" key marks the request as failed even when other fields were parsed,
			    // and its string becomes the error response.
			    if(key == "error")
				{
			 		errorResponse.SetResponse(value.str);
				}
				
				ctr++;
			}  
		}else{
			// A body that is not an object gets the fixed text "Error" so that the error callback
			// runs.
			errorResponse.SetResponse("Error");
		}
		
		// The comment model is attached in every case, but it reaches Success only when no error
		// was set.
		successResponse.SetResponse(commentModel);

        if(errorResponse.Response() == null) {
            if(success != null) success(successResponse);
        } else {
            if(error != null) error(errorResponse);
        }
    }
    
    public void Success(IApiSuccess success) {
        if(success.Response() != null) {
        	
        	Debug.Log("Success:" + success.Response());
        	
        	CommentModel commentModel = (CommentModel)success.Response();
        	
        	// A zero id is treated as "no comment returned", so the details are skipped.
        	if(commentModel.id != 0){
        		Debug.Log("comment id:" + commentModel.id);
	        	Debug.Log("comment comment:" + commentModel.comment);
	       		
	       		UserModel 	userModel = commentModel.user;
	       		
	       		Debug.Log("user id:" + userModel.id);
	       		Debug.Log("user username:" + userModel.username);
	       		Debug.Log("user email:" + userModel.email);
        	}
        }
    }
    
    public void Error(IApiError error) {
        if(error.Response() != null) {	
        	Debug.Log("Error:" + error.Response());
        }
    }
   
}
