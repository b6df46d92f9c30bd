/*
 * Casts a vote on a comment by POSTing its id with the stored access token, then parses the reply
 * into a VoteModel. Start votes with the commentId set on the component. Vote packs the request
 * and this class's own handlers into a dictionary. Process sends the request, reads the reply and
 * calls one of the handlers, which only log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestUserVoteCommentController : MonoBehaviour, IRequest {

	public string commentId;

	void Start () {
		Vote(commentId);
	}
    
	/// <summary>
	/// Only comment_id and access_token are sent, and the callbacks are always Success and Error of
	/// this class.
	/// </summary>
	public void Vote(string commentId){
		Dictionary<string,string> dicParam = new Dictionary<string,string>();
		dicParam.Add("comment_id", commentId);
		dicParam.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
		Dictionary<string,object> requestDictionary = new Dictionary<string,object>();
		requestDictionary.Add("endpoint", Endpoints.Instance.userVoteComment);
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
		// Values are taken out by matching keys. A missing entry stays null.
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
			
		// The text-only form is built by Api.Instance.POSTFormHandler from the parameter
		// dictionary.
		WWWForm form = Api.Instance.POSTFormHandler(param);
		string url = Api.Instance.GetURLEndpoint(endpoint); 
		WWW w = new WWW(url, form);
		yield return w;    

        //Response Scructure
        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        
		VoteModel voteModel = new VoteModel();

        if (obj.type == JSONObject.Type.OBJECT) {
            for(int ctr = 0; ctr < obj.list.Count; ctr++){  
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];  
                if(key == "id"){
					// id is read as a JSON number, while comment_id and user_id are parsed from
					// strings. A missing key leaves 0.
					voteModel.id = Convert.ToInt32(value.n);    
                } 
                if(key == "comment_id"){
					voteModel.commentId = Convert.ToInt32(value.str);    
                } 
                if(key == "user_id"){
					voteModel.userId = Convert.ToInt32(value.str);    
                }  
                if(key == "created_at"){
					voteModel.createdAt = value.str;    
                }  
                if(key == "updated_at"){
					voteModel.updatedAt = value.str;    
                }  
                // An error key makes the error handler run instead of the success handler.
                if(key == "error"){
                    errorResponse.SetResponse(value.str);
                }
            }
        } 
        else{
            // A reply that is not a JSON object is reported as the generic text "Error".
            errorResponse.SetResponse("Error");
        }
		// The vote model is stored on both outcomes. Which callback runs depends only on whether
		// error text was set.
		successResponse.SetResponse(voteModel);
        if(errorResponse.Response() == null){
            if(success != null){
                success(successResponse);
            }
        }    
        else if(error != null){
            error(errorResponse);
        }
    }  

    public void Success(IApiSuccess success){
        if(success.Response() != null){
            UnityEngine.Debug.Log("Success:" + success.Response());
			VoteModel voteModel = (VoteModel)success.Response();
			// The detail lines are skipped while id is still 0, which is the case when the reply
			// has no id.
			if(voteModel.id != 0){
				UnityEngine.Debug.Log(voteModel.id);
				UnityEngine.Debug.Log(voteModel.commentId);
			}
        }
    }

    public void Error(IApiError error){
        if(error.Response() != null){
            UnityEngine.Debug.Log("Error:" + error.Response());
        }
    }

}
