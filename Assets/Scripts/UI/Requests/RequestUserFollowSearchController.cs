/*
 * Sends a paged user search as a POST request and turns the JSON reply into a RandomUser holding
 * pagination numbers and a list of ASFriendObject entries. Search builds the form fields,
 * including the stored access token, and packs endpoint, fields and callbacks into one dictionary
 * that the Process coroutine unpacks. Process waits for the WWW response, reads the top-level
 * pagination keys and each entry under "data", then fires either the success or the error
 * callback, never both. After that the component destroys itself, so each instance serves a single
 * request. Success and Error are default callbacks that only log.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class RequestUserFollowSearchController : MonoBehaviour, IRequest {
	//add default search function to get success and error cllbacks
	public void Search(string page, string perPage, string search){
		// This overload routes results to this class's own logging Success and Error methods.
		Search (page, perPage, search, new Action<IApiSuccess> (Success), new Action<IApiError> (Error));
	}
	
	//execute search
	public void Search(string page, string perPage, string search, Action<IApiSuccess> success, Action<IApiError> error){
		// Process sends these entries as POST form fields. The token is read from
		// SecurePlayerPrefs at call time, so it must already be stored before searching.
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("page",page);
        param.Add("per_page",perPage);
        param.Add("search",search);
        param.Add("access_token", SecurePlayerPrefs.GetString ("access_token"));

		// Process matches these four key names exactly; a misspelled key would leave that value
		// null inside the coroutine.
		Dictionary<string, object> obj = new Dictionary<string, object>() {
			{"endpoint",Endpoints.Instance.userRandomSearch},
			{"params",param},
			{"success",success},
			{"error",error}
		};

		//start running coroutine
		StartCoroutine(Process(obj));
	}

	//process coroutine step by step, make a template via copying this
	public System.Collections.IEnumerator Process(Dictionary<string, object> dictionaryObjects) {
        //initiate param variable
        Dictionary<string, string> param = null;

		//initiate callback success and error
		Action<IApiSuccess> success = null; Action<IApiError> error = null;

		//declare url endpoint
		string endpoint = null;

		//loop through the dictionary object from the parameter
		foreach (KeyValuePair<string, object> entry in dictionaryObjects) {
			//process endpoint callback
			if(entry.Key.Equals("endpoint")){ endpoint = (string)entry.Value; }
            //process param callback
            if (entry.Key.Equals("params")) { param = (Dictionary<string, string>)entry.Value; }

            //process success callback
            if (entry.Key.Equals("success")){ 
				success = (Action<IApiSuccess>)entry.Value; 
			}

			//process error callback
			if (entry.Key.Equals("error")){ 
				error = (Action<IApiError>)entry.Value; 
			}
		}

		//initiate form for POST request
		WWWForm POSTForm = Api.Instance.POSTFormHandler (param);

		//generate url from endpoint dictionary object
		string url = Api.Instance.GetURLEndpoint (endpoint);

		//process the url postform handler
		WWW w = new WWW (url, POSTForm);

		//start and yield wait for the response
		yield return w;

        Debug.Log(url);

		//declare success response variable
		IApiSuccess successResponse = new ApiSuccess ();
		//declare error response variable
		IApiError errorResponse = new ApiError ();

		// The handled response text is parsed by JSONObject; a reply that is not a JSON object
		// skips all parsing and only the WWW error is checked.
		string response = Api.Instance.HandleWWWResponse (w);

		JSONObject obj = new JSONObject(response);

        RandomUser randomUser = new RandomUser();
        Paginate paginate = new Paginate();
        UserModel userModel = new UserModel();
        List<ASUserObject> userObjects = new List<ASUserObject>();

        //check if the response is object type
        if (obj.type == JSONObject.Type.OBJECT) {
			// JSONObject keeps keys and values in parallel lists, so the same index ctr pairs each
			// key with its value.
			int responseCount = obj.list.Count;
			int ctr = 0;

			//process json to string
			while (ctr < responseCount) {
				//get key and value by index in the json response
				string key = obj.keys[ctr];
				JSONObject value = obj.list [ctr];
                if (key == "total")
                {
                    // value.n is numeric and Convert.ToInt32 rounds to the nearest even integer,
                    // so 2.5 gives 2 and 3.5 gives 4; a key absent from the reply leaves that
                    // field as new Paginate() set it.
                    paginate.total = Convert.ToInt32(value.n);
                }
                if (key == "per_page")
                {
                    paginate.perPage = Convert.ToInt32(value.n);
                }
                if (key == "current_page")
                {
                    paginate.currentPage = Convert.ToInt32(value.n);
                }
                if (key == "last_page")
                {
                    paginate.lastPage = Convert.ToInt32(value.n);
                }
                if (key == "from")
                {
                    paginate.from = Convert.ToInt32(value.n);
                }
                if (key == "to")
                {
                    paginate.to = Convert.ToInt32(value.n);
                }
                if (key == "data")
                {
                    // Each element of "data" yields one ASFriendObject; an element that is not an
                    // object still produces one, with every field null or zero.
                    foreach (JSONObject j in value.list)
                    {
                        string _id = null, _email = null, _username = null, _gender = null, _birthday = null, _picture = null;
                        // These counts are never read from the reply and are always passed as 0.
                        int _questionAnswered = 0, _questionCreated = 0, _following = 0, _follower = 0;
                        string _isFollowing = null;
                        string display_name = null;
                        ASUserObject userObject = null;
                        if (j.type == JSONObject.Type.OBJECT)
                        {
                            int responseCount2 = j.list.Count;
                            int ctr2 = 0;
                            while (ctr2 < responseCount2)
                            {
                                //get key and value by index in the json response
                                string key2 = j.keys[ctr2];
                                JSONObject value2 = j.list[ctr2];
                                if (key2 == "id") { _id = value2.str; }
                                if (key2 == "email") { _email = value2.str; }
                                if (key2 == "username") { _username = value2.str; }
                                if (key2 == "display_name") { display_name = value2.str; }
                                if (key2 == "gender") { _gender = value2.str; }
                                if (key2 == "is_following") { _isFollowing = value2.str; }
                                if (key2 == "birthday") { _birthday = value2.str; }
                                // A JSON null becomes an empty string; otherwise every backslash
                                // is removed, so "img\/p.png" becomes "img/p.png".
                                if (key2 == "default_profile_image") { _picture = value2.IsNull ? String.Empty : value2.str.Replace("\\", string.Empty); }
                                // An "error" key inside any single item sets the error response,
                                // which later sends the whole result to the error callback even
                                // though other items parsed.
                                if (key2 == "error")
                                {
                                    errorResponse.SetResponse(value2);
                                }
                                ctr2++;
                            }
                        }

                        // Only the exact string "1" marks the user as followed; null or any other
                        // text gives false.
                        bool _followed = _isFollowing == "1" ? true : false;
                        userObject = new ASFriendObject(_id, _email, _username,
                            _gender, _birthday, _picture, _questionAnswered, _questionCreated,
                            _following, _follower, _followed, null, null, display_name);

                        userObjects.Add(userObject);
                    }
                }
				ctr++;
			}
		} else {
			//handle error
			if(!String.IsNullOrEmpty(w.error))
				errorResponse.SetResponse(w.error);
		}

        randomUser.listUserObject = userObjects;
        randomUser.paginate = paginate;
        // The success response is always filled, but it is delivered only when no error was
        // recorded.
        successResponse.SetResponse(randomUser);

        //check if the error is null
        if (errorResponse.Response() == null)
        {
            //check if the success callback is not null
            if (success != null)
            {
                //fire the action success
                success(successResponse);
            }
        }
        else
        {
            //check if the error callback is not null
            if (error != null)
            {
                error(errorResponse);
            }
        }

        StopCoroutine(Process(dictionaryObjects));
        // Removing this component after the callbacks have run makes each instance a one-shot
        // request; a new search needs a new component.
        Destroy(this);

    }

    /// <summary>
    /// Disabling the component also removes it, so an instance cannot be re-enabled and reused.
    /// </summary>
    void OnDisable() {
        StopCoroutine(Process(null));
        Destroy(this);
    }

    /// <summary>
    /// Casts the response to RandomUser, so it only fits results built by Process, then logs the
    /// pagination values and each user's id, username and email.
    /// </summary>
    public void Success(IApiSuccess success){
        if (success.Response() != null)
        {
            Debug.Log("Success:" + success.Response());
            RandomUser randomUser = (RandomUser)success.Response();

            Debug.Log("search.paginate.currentPage:" + randomUser.paginate.currentPage);
            Debug.Log("search.paginate.total:" + randomUser.paginate.total);
            Debug.Log("search.paginate.lastPage:" + randomUser.paginate.lastPage);
            Debug.Log("search.paginate.perPage:" + randomUser.paginate.perPage);
            Debug.Log("search.paginate.from:" + randomUser.paginate.from);
            Debug.Log("search.paginate.to:" + randomUser.paginate.to);

            List<ASUserObject> userObjects = randomUser.listUserObject;

            foreach (ASUserObject userObject in userObjects)
            {
                Debug.Log("=====================");
                Debug.Log(userObject.id);
                Debug.Log(userObject.username);
                Debug.Log(userObject.email);
                Debug.Log("=====================");
            }
        }
    }

    /// <summary>
    /// Logs the error only when a response was actually set.
    /// </summary>
    public void Error(IApiError error){
        if (error.Response() != null)
        {
            Debug.Log("Error:" + error.Response());
        }
    }
}
