/*
 * Sends a follow request for one user as a POST and reports the parsed user through callbacks.
 * Follow packs the user id, the stored access token, the endpoint and both callbacks into a
 * dictionary and starts Process as a coroutine. Process posts the form, fills a UserModel from the
 * JSON object and calls at most one callback. It then destroys this component, so each instance
 * serves a single request. Success and Error here are default handlers that only log.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public class RequestUserFollowController : MonoBehaviour, IRequest
{
    
    public void  Follow (String userId)
    {
        // Without caller callbacks the result goes to the logging handlers below.
        Follow(userId, this.Success, this.Error);
 
    }
    public void  Follow (String userId, Action < IApiSuccess>  success, Action < IApiError> error)
    {
        var param = new Dictionary<string, string>();
        param.Add("user_id", userId);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        
        var dictionaryObjects = new Dictionary<string,object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userFollow);
        dictionaryObjects.Add("params", param);
        dictionaryObjects.Add("success", success);
        dictionaryObjects.Add("error", error);
       

        StartCoroutine(Process(dictionaryObjects));
    }
    
    public IEnumerator Process(Dictionary<string,object> dictionaryObjects) {
        
        //param 
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;
        String endpoint = null;
        
        
        // Keys are matched exactly; a missing key leaves its local null and a value of the wrong
        // type makes the cast throw.
        foreach (var entry in dictionaryObjects)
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
                success =  (Action< IApiSuccess > ) entry.Value;
            }
            if (entry.Key.Equals("error"))
            {
                error =  (Action<IApiError>) entry.Value; 
            }
        }
        
        //form 
        WWWForm form = Api.Instance.POSTFormHandler(param);
        
        //url
        string url = Api.Instance.GetURLEndpoint(endpoint);
        
        WWW w = new WWW(url, form);
        yield return w;
        
        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();  
        
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        UserModel userModel = new UserModel();
        
        // The transfer error is not consulted here; any body that parses as a JSON object is
        // walked key by key.
        if (obj.type ==JSONObject.Type.OBJECT) {
            int responseCount = obj.list.Count;
            int ctr=0;
            while(ctr<responseCount){
                
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];
                
                if(key=="id"){
                    // A returned id marks the user as followed. The id arrives as a JSON string,
                    // and a null str gives 0.
                    userModel.id =  Convert.ToInt32(value.str);
                    userModel.isFollowing = true;
                }
                
                if(key=="email"){
                    userModel.email =  value.str;
                }  

                 if(key=="username"){
                    userModel.username =  value.str;
                } 

                if(key=="gender"){
                    userModel.gender =  value.str;
                } 

                if(key=="birthday"){
                    userModel.birthday =  value.str;
                } 

                 if(key=="default_profile_image"){
                    userModel.defaultProfileImage =  value.str;
                } 
                
                if(key=="created_at"){
                    userModel.createdAt =  value.str;
                } 

                if(key=="updated_at"){
                    userModel.updatedAt =  value.str;
                } 

                if(key=="error"){
                    // The raw JSON value under error becomes the error response, which routes the
                    // result to the error callback.
                    errorResponse.SetResponse(value);
                }
               
                ctr++;
            }        
        }else {
            // A body that is not a JSON object becomes the literal Error response.
            errorResponse.SetResponse("Error");
        }

        //assign whatever response from server as a response of ApiSuccess
        successResponse.SetResponse(userModel);
        // The UserModel is built either way but goes only to success, and only when no error
        // response was set; a null callback drops the result.
        if (errorResponse.Response() == null) {
            if (success != null) {
                success(successResponse);
            }
        } else if (error != null) {
            error(errorResponse);
        }

        
        StopCoroutine(Process(dictionaryObjects));
        // Removing the component after one request means each further follow needs a new instance.
        Destroy(this);


    }
    
    private void OnDisable() {
         // Disabling the object removes the component, so a pending request stops before its
         // callbacks run.
         StopCoroutine(Process(null));
        Destroy(this);
    }

    public void  Success ( IApiSuccess success)
    {
            if (success.Response() != null) {
            Debug.Log("Success:"+success.Response());

            UserModel userModel = (UserModel)success.Response();

            // An id of 0 is the int default and means no id came back.
            if(userModel.id!=0){
                Debug.Log("id:"+userModel.id);
                Debug.Log("email:"+userModel.email);
                Debug.Log("username:"+userModel.username);
            }

            

        }
    }
    public void  Error ( IApiError error)
    {
            if (error.Response() != null) {
            // The response is either the raw error JSON or the literal Error, so it is logged
            // without a cast.
            Debug.Log("Error:"+error.Response());
            
            }
    }
    
}
