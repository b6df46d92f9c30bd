/*
 * Looks up a set of users by id and reports them as a list of UserModel, including whether the
 * signed-in user follows each one. Start runs Get with the collectionId field. Get joins the ids,
 * adds the stored access token and starts Process. Process builds a GET URL, treats each element
 * of the reply as one user object and calls one of this class's own logging handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserFacebookFriendsController : MonoBehaviour, IRequest
{
    public List<string> collectionId;

    #region IRequest implementation

    void Start()
    {
        Get(collectionId);
    }

    public void Get(List<string> collectionId)
    {
        // Ids are joined with commas, so 12, 34 and 56 give 12,34,56. collectionId must not be
        // null, because ToArray is called on it.
        string ids = String.Join(",", collectionId.ToArray());

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("ids", ids);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userFacebookFriends);
        dictionaryObjects.Add("params", param);
        dictionaryObjects.Add("success", new Action<IApiSuccess>(this.Success));
        dictionaryObjects.Add("error", new Action<IApiError>(this.Error));
        StartCoroutine(Process(dictionaryObjects));
    }

    public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;
        string endpoint = null;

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

        string accessToken = null;
        string userId = null;

        foreach (KeyValuePair<string, string> entry in param)
        {
            if (entry.Key.Equals("access_token"))
            {
                accessToken = "?" + entry.Key + "=" + entry.Value;
            }
            if (entry.Key.Equals("ids"))
            {
                // An empty ids value adds no path segment at all, rather than a trailing slash.
                userId = (!string.IsNullOrEmpty(entry.Value)) ? "/" + entry.Value : null;
            }
        }
        // Example: with endpoint URL E and ids 12,34, the URL is E/12,34?access_token=…; with no
        // ids it is E?access_token=….
        string url = Api.Instance.GetURLEndpoint(endpoint);
        url += userId;
        url += accessToken;

        WWW w = new WWW(url);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();

        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject objResponse = new JSONObject(response);
        UserModel userModel = new UserModel();
        List<UserModel> collectionUserModel = new List<UserModel>();

        // Each element of the reply's list becomes one user. Any element that is not a JSON object
        // marks the whole request as failed with the text Error, although the other users are
        // still parsed.
        foreach (JSONObject obj in objResponse.list)
        {
            if (obj.type == JSONObject.Type.OBJECT)
            {
                int responseCount = obj.list.Count;
                userModel = new UserModel();
                int ctr = 0;
                string key = string.Empty;
                JSONObject value = null;

                while (ctr < responseCount)
                {
                    key = obj.keys[ctr];
                    value = obj.list[ctr];

                    if (key == "id")
                    {
                        userModel.id = Convert.ToInt32(value.str);
                    }
                    if (key == "email")
                    {
                        userModel.email = value.str;
                    }
                    if (key == "username")
                    {
                        userModel.username = value.str;
                    }
                    if (key == "gender")
                    {
                        // Only the text 1 maps to Male; any other value maps to Female.
                        userModel.gender = (value.str == "1") ? "Male" : "Female";
                    }
                    if (key == "birthday")
                    {
                        userModel.birthday = value.str;
                    }
                    if (key == "default_profile_image")
                    {
                        userModel.defaultProfileImage = value.str;
                    }
                    if (key == "is_following")
                    {
                        userModel.isFollowing = value.b;
                    }
                    if (key == "created_at")
                    {
                        userModel.createdAt = value.str;
                    }
                    if (key == "updated_at")
                    {
                        userModel.updatedAt = value.str;
                    }
                    // An error key inside any user object fails the whole request, and a later
                    // error text overwrites an earlier one.
                    if (key == "error")
                    {
                        errorResponse.SetResponse(value.str);
                    }
                    ctr++;
                }
                collectionUserModel.Add(userModel);
            }
            else
            {
                errorResponse.SetResponse("Error");
            }
        }

        // The list is built even on failure; the error callback is chosen whenever any error text
        // was recorded.
        successResponse.SetResponse(collectionUserModel);

        if (errorResponse.Response() == null)
        {
            if (success != null)
            {
                success(successResponse);
            }
        }
        else if (error != null)
        {
            error(errorResponse);
        }
    }

    /// <summary>
    /// Default success handler; it casts the payload to List&lt;UserModel&gt;, which Process always
    /// supplies, and logs each user's main fields.
    /// </summary>
    public void Success(IApiSuccess success)
    {
        if (success.Response() != null)
        {
            Debug.Log("Success:" + success.Response());

            List<UserModel> collectionUserModel = (List<UserModel>)success.Response();
            foreach (UserModel userModel in collectionUserModel)
            {
                Debug.Log("user_id:" + userModel.id);
                Debug.Log("username:" + userModel.username);
                Debug.Log("email:" + userModel.email);
                Debug.Log("isFollowing:" + userModel.isFollowing);
            }
        }
    }

    /// <summary>
    /// Default error handler that only logs the error payload.
    /// </summary>
    public void Error(IApiError error)
    {
        if (error.Response() != null)
        {
            Debug.Log("Error:" + error.Response());
        }
    }

    #endregion
}
