/*
 * Sends a profile update for the signed-in user as a form POST and turns the JSON reply into an
 * ASUserObject, which it hands to a success or error callback. The short UpdateProfile overload
 * forwards to the full one with this component's own logging handlers. The full overload packs the
 * endpoint, the form fields and both callbacks into one dictionary and starts Process as a
 * coroutine. Process unpacks that dictionary, waits for the request, reads the reply key by key
 * and then calls one callback if it is set. When Process finishes, or when the component is
 * disabled, the component destroys itself, so each instance serves one request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RequestUserUpdateProfileController : MonoBehaviour, IRequest {

	/// <summary>
	/// Uses Success and Error below as the callbacks, so the result is only written to the log.
	/// </summary>
	public void UpdateProfile(string gender, string birthday, string displayName = null, int genderVisibility = 1, int birthdayVisibility = 1, int displayNameVisibility = 1){
        UpdateProfile(gender, birthday, displayName, genderVisibility, birthdayVisibility, displayNameVisibility, Success, Error);
	}

    /// <summary>
    /// Visibility values are sent as their integer text, so the default 1 goes out as "1". The
    /// access token is read from SecurePlayerPrefs at the moment of the call.
    /// </summary>
    public void UpdateProfile(string gender, string birthday, string displayName = null, int genderVisibility = 1, int birthdayVisibility = 1, int displayNameVisibility = 1, Action<IApiSuccess> success = null, Action<IApiError> error = null){
        Dictionary<string,string> dicParam = new Dictionary<string,string>();
        dicParam.Add("gender", gender);
        dicParam.Add("gender_visibility", genderVisibility.ToString());
        dicParam.Add("birthday", birthday);
        dicParam.Add("birthday_visibility", birthdayVisibility.ToString());
        // display_name is left out when it is null or empty, but display_name_visibility is sent
        // either way.
        if(!string.IsNullOrEmpty(displayName)){
            dicParam.Add("display_name", displayName);    
        }
        dicParam.Add("display_name_visibility", displayNameVisibility.ToString());
        dicParam.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        Dictionary<string,object> requestDictionary = new Dictionary<string,object>();
        requestDictionary.Add("endpoint", Endpoints.Instance.userUpdateProfile);
        requestDictionary.Add("params", dicParam);
        Action<IApiSuccess> actionSuccess = success ;
        requestDictionary.Add("success", actionSuccess);
        Action<IApiError> actionError = error ;
        requestDictionary.Add("error", actionError); 
        StartCoroutine (Process(requestDictionary));   
    }   
    /// <summary>
    /// Takes values out of the dictionary by matching each key. A missing key leaves its local at
    /// null, and a value of the wrong type makes its cast throw.
    /// </summary>
    public IEnumerator Process(Dictionary<string,object> dictionaryObjects){
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error= null;
        string endpoint = null;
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
        
        WWWForm form = Api.Instance.POSTFormHandler(param);
        string url = Api.Instance.GetURLEndpoint(endpoint); 
        WWW w = new WWW(url, form);
        // The coroutine suspends here until the request completes, so everything below runs on a
        // later frame.
        yield return w;    

        //Response Scructure
        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);

        //Results 
        string _id = null;
        string _email = null;
        string _username = null;
        string _gender = null;
        string _birthday = null;
        string _picture = null;
        string _displayName = null;

        // The visibility flags start as true, so a reply without a visibility key reads as
        // visible.
        bool display_name_visibility = true; 
        bool gender_visibility = true; 
        bool birthday_visibility = true; 


        ASUserObject userObject = null;
        if (obj.type == JSONObject.Type.OBJECT) {
            for(int ctr = 0; ctr < obj.list.Count; ctr++){  
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];  
                if(key == "id"){
                    _id = value.str;    
                }   
                if(key == "email"){
                    _email = value.str;    
                }   
                if(key == "display_name"){
                    _displayName = value.str;    
                }   
                if(key == "display_name_visibility"){
                    // Only a numeric value that converts to 1 counts as visible: 1 gives true and
                    // 0 gives false. Convert.ToInt32 rounds a float, so 0.6 would also give true.
                    // The gender and birthday flags below use the same rule.
                    display_name_visibility = Convert.ToInt32(value.n) == 1 ? true : false;    
                }   
                if(key == "username"){
                    _username = value.str;    
                }   
                if(key == "gender"){
                    _gender = value.str;    
                }   
                if(key == "gender_visibility"){
                    gender_visibility = Convert.ToInt32(value.n) == 1 ? true : false;    
                }   
                if(key == "birthday"){
                    // A JSON null becomes an empty string. Otherwise every backslash is stripped,
                    // so an escaped "a\/b" becomes "a/b". The profile image below is handled the
                    // same way.
                    _birthday = value.IsNull ? string.Empty : value.str.Replace("\\",string.Empty);    
                }   
                if(key == "birthday_visibility"){
                    birthday_visibility = Convert.ToInt32(value.n) == 1 ? true : false;    
                }   
                if(key == "default_profile_image"){
                    _picture = value.IsNull ? string.Empty : value.str.Replace("\\",string.Empty);    
                }   
                // An error key in the reply sends the outcome to the error callback, even when
                // user fields were also present.
                if(key == "error"){
                    errorResponse.SetResponse(value.str);
                }
            }
        }
        else{
            // Any reply that is not a JSON object, including an empty or unparsable body, is
            // reported as the generic text "Error".
            errorResponse.SetResponse("Error");
        }  

        // The user object is built and stored in the success response on both outcomes. The zeros
        // and nulls fill constructor slots that this reply does not supply.
        userObject = new ASUserObject(_id,_email,_username,_gender,_birthday,_picture,0,0,0,0,null,null,_displayName);
        userObject.birthday_visibility = birthday_visibility;
        userObject.display_name_visibility = display_name_visibility;
        userObject.gender_visibility = gender_visibility;
        successResponse.SetResponse(userObject);

        // The success callback runs only while the error response still holds null. A null
        // callback is skipped silently.
        if(errorResponse.Response() == null){
            if(success != null){
                success(successResponse);
            }
        } else if(error != null){
            error(errorResponse);
        }
        StopCoroutine(Process(dictionaryObjects)); 
        // Removing the component after the callbacks makes each instance single-use, so the next
        // update needs a fresh component.
        Destroy(this);
    }  

    /// <summary>
    /// Disabling the component destroys it as well. Destroying a MonoBehaviour ends its running
    /// coroutines, so a pending reply then reaches no callback.
    /// </summary>
    void OnDisable(){
        StopCoroutine(Process(null));  
        Destroy(this);  
    } 

    /// <summary>
    /// Logs the returned user's id and email. The cast relies on Process storing an ASUserObject in
    /// every success response.
    /// </summary>
    public void Success(IApiSuccess success){
        if(success.Response() != null){
            UnityEngine.Debug.Log("Success:" + success.Response());
            ASUserObject asUserObject = (ASUserObject)success.Response();
            UnityEngine.Debug.Log("id:" + asUserObject.id);
            UnityEngine.Debug.Log("email:" + asUserObject.email);
        }
    }

    public void Error(IApiError error){
        if(error.Response() != null){
            UnityEngine.Debug.Log("Error:" + error.Response());
        }
    }

}
