/*
 * Sends a favorite request for one question as a POST and reports the parsed result through
 * callbacks. Favorite packs the question id, the stored access token, the endpoint and both
 * callbacks into a dictionary, then starts Process as a coroutine. Process unpacks them, waits for
 * the response and fills a FavoriteModel or an ErrorModel from the JSON. It then calls at most one
 * callback and destroys this component, so each instance serves a single request. The Success and
 * Error methods here are default handlers that only log.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public class RequestUserFavoriteQuestionController : MonoBehaviour, IRequest
{
    
    public void  Favorite (String questionId)
    {
        // Without caller callbacks the result goes to this class's own logging handlers below.
        Favorite(questionId, this.Success, this.Error);
 
    }
    public void  Favorite (String questionId, Action < IApiSuccess>  success, Action < IApiError> error)
    {
        var param = new Dictionary<string, string>();
        param.Add("question_id", questionId);
        // The token is read when Favorite runs, so the request carries whatever token is stored at
        // that moment.
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        
        var dictionaryObjects = new Dictionary<string,object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userFavoriteQuestion);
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
        
        
        // Keys are matched exactly; a missing key leaves its local null, and a value of the wrong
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
        ErrorModel errorModel = new ErrorModel();
        
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        FavoriteModel favoriteModel = new FavoriteModel();
        
        if (obj.type ==JSONObject.Type.OBJECT) {
            int responseCount = obj.list.Count;
            int ctr=0;
            while(ctr<responseCount){
                
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];
                
                if(key=="id"){
                    // id, question_id and user_id arrive as JSON strings and are converted from
                    // value.str; a null str gives 0, and non-numeric text throws FormatException.
                    favoriteModel.id =  Convert.ToInt32(value.str);
                }
                
                if(key=="question_id"){
                    favoriteModel.questionId =  Convert.ToInt32(value.str);
                }  

                if(key=="user_id"){
                    favoriteModel.userId =  Convert.ToInt32(value.str);
                } 
                
                if(key=="created_at"){
                    favoriteModel.createdAt =  value.str;
                } 

                if(key=="updated_at"){
                    favoriteModel.updatedAt =  value.str;
                } 

                if(key == "error")
                {
                    errorModel.message = value.str;
                }

                if(key == "code")
                {
                    // code, unlike the ids, is read as a JSON number.
                    errorModel.code =  Convert.ToInt32(value.n);
                }
               
                ctr++;
            }        
        }
        else 
        {
            //something is wrong with the server response
            errorModel.message=w.error;
        }

        // An error is reported only when a message was found, either from an error key in the body
        // or from w.error when the body is not a JSON object.
        if(!string.IsNullOrEmpty(errorModel.message)){
            errorResponse.SetResponse(errorModel);
        }

        //assign whatever response from server as a response of ApiSuccess
        successResponse.SetResponse(favoriteModel);
        // The FavoriteModel is built either way but reaches success only when no error response
        // was set; a null callback means nothing is called.
        if(errorResponse.Response() !=null){
            if (error != null) {
               error(errorResponse);
            }
        }
        else if (success != null){
           success(successResponse);
        }

        
        StopCoroutine(Process(dictionaryObjects));
        // Destroying the component after one request means a new instance is needed for each
        // further request.
        Destroy(this);


    }
    
    private void OnDisable() {
         // Disabling the object also removes the component, so a pending request stops with it.
         StopCoroutine(Process(null));
        Destroy(this);
    }

    public void  Success ( IApiSuccess success)
    {
            if (success.Response() != null) {
            Debug.Log("Success:"+success.Response());

            FavoriteModel favoriteModel = (FavoriteModel)success.Response();

            // An id of 0 is the int default and means the response carried no id.
            if(favoriteModel.id!=0){
                Debug.Log(favoriteModel.id);
            }

            

        }
    }
    public void  Error ( IApiError error)
    {
            if (error.Response() != null) {
                // The cast relies on Process only ever storing an ErrorModel in the error
                // response.
                Debug.Log("Error:" + ((ErrorModel) error.Response()).message);
            
            }
    }
    
}
