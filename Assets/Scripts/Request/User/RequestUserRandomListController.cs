/*
 * Requests one page of users from a random listing with a GET and parses the paginated JSON reply
 * into a RandomUser that holds a Paginate record and a list of UserModel. Start calls List with
 * the inspector's perPage and page strings. List adds the stored access token and starts the
 * Process coroutine with the endpoint and two callbacks. Process puts perPage in the URL path and
 * the token and page in the query, and it logs both the parameters and the URL with the token
 * masked. When the request completes, it reads the pagination numbers and the data array, then
 * calls Success or Error depending on whether any error was recorded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserRandomListController : MonoBehaviour, IRequest
{
    /// <summary>
    /// Both are kept as strings because they go into the URL unchanged.
    /// </summary>
    public string perPage;
    public string page;

	private void Start ()
	{
        List (perPage, page);
    }

    public void List (string perPage, string page)
    {
        Dictionary<string, string> param = new Dictionary<string, string> ();
        param.Add ("per_page", perPage);
        param.Add ("page", page);
        param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
        dictionaryObjects.Add ("endpoint", Endpoints.Instance.listUserRandom);
        dictionaryObjects.Add ("params", param);
        dictionaryObjects.Add ("success", new Action<IApiSuccess> (Success));
        dictionaryObjects.Add ("error", new Action<IApiError> (Error));

        StartCoroutine (Process (dictionaryObjects));
	}

    /// <param name="dictionaryObjects">
    /// endpoint - path url, you can find this in Endpoints file
    /// params - param of the request function
    /// success - callback function if response status success
    /// error - callback function if response status failed
    /// </param>
    public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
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
                param = (Dictionary<string, string>) entry.Value;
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

        string accessToken = null;
        string page = null;
        string perPage = null;

        // Each parameter is logged, with the token value replaced by "***" before it reaches the
        // log.
        foreach (KeyValuePair<string, string> entry in param)
        {
            Debug.Log (entry.Key + "==>" + (entry.Key.Equals("access_token") ? "***" : entry.Value));
            if (entry.Key.Equals("access_token"))
            {
                // Unlike the other controllers, this piece has no leading "?"; the "?" is added
                // when the URL is assembled.
                accessToken = entry.Key + "=" + entry.Value;
            }

			if (entry.Key.Equals("page"))
			{
				page = entry.Key + "=" + entry.Value;
			}

			if (entry.Key.Equals ("per_page"))
			{
				// per_page keeps only its value because it becomes a path segment, not a query
				// pair.
				perPage = entry.Value;
			}
        }

		string url = Api.Instance.GetURLEndpoint(endpoint);
		// Example: perPage "10", page "2" and token "t" give the endpoint +
		// "/10?access_token=t&page=2". A missing piece leaves its slot empty; with no page, for
		// instance, the URL ends in "&".
		url += "/" + perPage + "?" + accessToken + "&" + page;

		// The token is masked only in the logged copy; the request below still uses the full URL.
		Debug.Log (string.IsNullOrEmpty (accessToken) ? url : url.Replace (accessToken, "access_token=***"));

		WWW w = new WWW(url);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess ();
        IApiError errorResponse = new ApiError ();

		string response = Api.Instance.HandleWWWResponse (w);
		JSONObject j = new JSONObject(response);

        RandomUser randomUser = new RandomUser ();
        Paginate paginate = new Paginate ();
        UserModel userModel = new UserModel ();
        List<UserModel> listUserModel = new List<UserModel> ();

        // Only a top-level object is parsed. Pagination values come from value.n as JSON numbers,
        // while the user fields below come from value2.str.
        if (j.type == JSONObject.Type.OBJECT)
        {
			int responseCount = j.list.Count;
			for (int ctr = 0; ctr < responseCount; ctr++)
			{
				string key = j.keys [ctr];
				JSONObject value = j.list [ctr];

                if (key == "total")
                {
                    // Convert.ToInt32 rounds the double in value.n to the nearest integer, so
                    // whole numbers such as 25 come through exactly.
                    paginate.total = Convert.ToInt32(value.n);
                }

                if (key == "per_page")
                {
                    paginate.perPage = Convert.ToInt32 (value.n);
                }

                if (key == "current_page")
                {
                    paginate.currentPage = Convert.ToInt32 (value.n);
                }

                if (key == "last_page")
                {
                    paginate.lastPage = Convert.ToInt32 (value.n);
                }

                if (key == "from")
                {
                    paginate.from = Convert.ToInt32 (value.n);
                }

                if (key == "to")
                {
                    paginate.to = Convert.ToInt32 (value.n);
                }

                // A top-level "error" key stores its string form, which sends the reply to the
                // error callback.
                if (key == "error")
                {
                    errorResponse.SetResponse (value.str);
                }

                if (key == "data")
                {
                    // Each element of data gets a new UserModel, so list entries stay distinct.
                    foreach (JSONObject j2 in value.list)
                    {
                        userModel = new UserModel ();

                        // An element that isn't an object still adds an empty UserModel, so list
                        // positions stay aligned with the data array.
                        if (j2.type == JSONObject.Type.OBJECT)
                        {
                            int responseCount2 = j2.list.Count;
                            for (int ctr2 = 0; ctr2 < responseCount2; ctr2++)
                            {
                                string key2 = j2.keys [ctr2];
                                JSONObject value2 = j2.list [ctr2];

                                if (key2 == "id")
                                {
                                    userModel.id = Convert.ToInt32(value2.str);
                                }

                                if (key2 == "email")
                                {
                                    userModel.email = value2.str;
                                }

                                if (key2 == "username")
                                {
                                    userModel.username = value2.str;
                                }

                                if (key2 == "gender")
                                {
                                    // Only "1" maps to "Male"; any other value gives "Female".
                                    userModel.gender = (value2.str == "1") ? "Male" : "Female";
                                }

                                if (key2 == "mocash")
                                {
                                    // mocash is read from the string form, so "150" gives 150.
                                    userModel.mocash = Convert.ToInt32(value2.str);
                                }

                                if (key2 == "birthday")
                                {
                                    userModel.birthday = value2.str;
                                }

                                if (key2 == "default_profile_image")
                                {
                                    userModel.defaultProfileImage = value2.str;
                                }

                                if (key2 == "created_at")
                                {
                                    userModel.createdAt = value2.str;
                                }

                                if (key2 == "updated_at")
                                {
                                    userModel.updatedAt = value2.str;
                                }

                                if (key2 == "error")
                                {
                                    // An error key inside a user entry stores the JSONObject
                                    // itself rather than its text. Any non-null response still
                                    // sends the reply to Error.
                                    errorResponse.SetResponse (value2);
                                }
                            }
                        }

                        listUserModel.Add (userModel);
                    }
                }
            }
        }

        // The paginate record and the list are attached whether or not the reply contained them,
        // so missing keys give zeros and an empty list.
        randomUser.listUserModel = listUserModel;
        randomUser.paginate = paginate;

        successResponse.SetResponse (randomUser);
        // The callback is chosen only by whether parsing recorded any error.
        if (errorResponse.Response () == null)
        {
            if (success != null)
                success (successResponse);
        }
        else if (error != null)
            error (errorResponse);
    }

    /// <summary>
    /// The cast to RandomUser holds because Process always stores one. The method logs the paging
    /// numbers, then each user's id, name, email and mocash.
    /// </summary>
    public void Success (IApiSuccess success)
    {
        if (success.Response () != null)
        {
            Debug.Log ("Success:" + success.Response ().ToString ());
            RandomUser r = (RandomUser)success.Response ();

            Debug.Log ("randomUser.paginate.currentPage:" + r.paginate.currentPage);
            Debug.Log ("randomUser.paginate.total:" + r.paginate.total);
            Debug.Log ("randomUser.paginate.lastPage:" + r.paginate.lastPage);
            Debug.Log ("randomUser.paginate.perPage:" + r.paginate.perPage);
            Debug.Log ("randomUser.paginate.from:" + r.paginate.from);
            Debug.Log ("randomUser.paginate.to:" + r.paginate.to);

            List<UserModel> l = r.listUserModel;

            foreach (UserModel u in l)
            {
                Debug.Log ("=====================");
                Debug.Log (u.id);
                Debug.Log (u.username);
                Debug.Log (u.email);
                Debug.Log (u.mocash);
                Debug.Log ("=====================");
            }
        }
    }
    
    /// <param name="error">
    /// Sample error
    /// {
    ///     error: {
    ///               400: [
    ///                 error 1,
    ///                 error 2
    ///               ]
    ///             }
    /// }
    /// </param>
    public void Error (IApiError error)
    {
        // Logs the recorded error, which may be a string or a JSONObject depending on where in the
        // reply the error key appeared.
        if (error.Response () != null)
        {
            Debug.Log ("Error:" + error.Response ().ToString ());
        }
    }
}
