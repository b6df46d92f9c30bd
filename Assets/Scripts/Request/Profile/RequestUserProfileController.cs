/*
 * Fetches one user's profile with an HTTP GET and turns the JSON reply into a UserModel that
 * carries a list of SocialModel entries. Start requests the profile for the id set in the
 * inspector. Profile packs the endpoint, the query values and two callbacks into a dictionary and
 * hands it to the Process coroutine. Process builds the URL from the base endpoint, an optional
 * "/id" segment and an "?access_token=..." query, waits for the WWW request, then reads the reply
 * key by key. It then calls Success when no error text was recorded and Error otherwise; both
 * handlers only write to the Unity log.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserProfileController : MonoBehaviour, IRequest
{
    /// <summary>
    /// Profile id that Start passes on. Start reads it once, so it must be set in the inspector or
    /// by another component before Start runs.
    /// </summary>
    public string id;

    private void Start ()
	{
        Profile (id);
	}

	/// <summary>
	/// The parameter hides the id field, so a caller can fetch any profile, not just the inspector
	/// one. The access token is read from SecurePlayerPrefs at call time, so it must already be
	/// stored when this runs.
	/// </summary>
	public void Profile (string id)
	{
        Dictionary<string, string> param = new Dictionary<string, string> ();
        param.Add ("id", id);
        param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
        dictionaryObjects.Add ("endpoint", Endpoints.Instance.userProfile);
        dictionaryObjects.Add ("params", param);
        // Callbacks are wrapped as typed delegates because Process gets them back from an
        // object-valued dictionary by casting to these exact types.
        dictionaryObjects.Add ("success", new Action<IApiSuccess> (Success));
        dictionaryObjects.Add ("error", new Action<IApiError> (Error));

        // The coroutine belongs to this MonoBehaviour, so destroying the object or deactivating
        // its GameObject stops it before any callback runs.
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

        // Each known key fills its own local, so the order of the dictionary doesn't matter. A
        // missing key leaves its local null, and a value of the wrong type throws
        // InvalidCastException at its cast.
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
        string userId = null;

        // Precondition: dictionaryObjects must carry a "params" entry, because enumerating a null
        // dictionary throws.
        foreach (KeyValuePair<string, string> entry in param)
        {
            if (entry.Key.Equals("access_token"))
            {
                accessToken = "?" + entry.Key + "=" + entry.Value;
            }

            if (entry.Key.Equals("id"))
            {
                // A null or empty id adds no path segment, so the request goes to the bare
                // endpoint.
                userId = ( ! string.IsNullOrEmpty(entry.Value)) ? ("/" + entry.Value) : null;
            }
        }

        // Example: with id "42" and token "t", the URL is the base endpoint + "/42" +
        // "?access_token=t". Appending a null piece adds nothing.
        string url = Api.Instance.GetURLEndpoint (endpoint);
        url += userId;
        url += accessToken;

        WWW w = new WWW(url);
        // Suspends until the download finishes, so everything below runs on a later frame.
        yield return w;

        // Both wrappers start empty. Whether the error wrapper's Response() is still null after
        // parsing decides which callback runs.
        IApiSuccess successResponse = new ApiSuccess ();
        IApiError errorResponse = new ApiError ();

        string response = Api.Instance.HandleWWWResponse (w);
        JSONObject j = new JSONObject(response);

        UserModel userModel = new UserModel ();
        SocialModel socialModel = new SocialModel ();
        List<SocialModel> collectionSocialModel = new List<SocialModel> ();

        // Only a top-level JSON object is parsed. A reply of any other JSON type records the
        // generic "Error" text.
        if (j.type == JSONObject.Type.OBJECT)
        {
            int responseCount = j.list.Count;
            for (int ctr = 0; ctr < responseCount; ctr++)
            {
                string key = j.keys [ctr];
                JSONObject value = j.list [ctr];

                if (key == "id")
                {
                    // id is read from the string form value.str, while the counts below use the
                    // numeric value.n. The parser therefore expects id as a JSON string and the
                    // counts as JSON numbers.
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
                    // Only the string "1" maps to "Male"; "0" or any other value gives "Female".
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

                if (key == "questions_answered_count")
                {
                    userModel.questionsAnsweredCount = Convert.ToInt32(value.n);
                }

                if (key == "questions_created_count")
                {
                    userModel.questionsCreatedCount = Convert.ToInt32(value.n);
                }

                if (key == "following_count")
                {
                    userModel.followingCount = Convert.ToInt32(value.n);
                }

                if (key == "follower_count")
                {
                    userModel.followerCount = Convert.ToInt32(value.n);
                }

                if (key == "created_at")
                {
                    userModel.createdAt = value.str;
                }

                if (key == "updated_at")
                {
                    userModel.updatedAt = value.str;
                }

                if (key == "socials")
                {
                    Debug.Log ("socials:" + value.type);
                    if (value.type == JSONObject.Type.ARRAY)
                    {
                        foreach (JSONObject obj in value.list)
                        {
                            // A fresh SocialModel for each element keeps every list entry a
                            // separate object. Reusing one instance would make all entries alias
                            // the last one parsed.
                            socialModel = new SocialModel ();

                            // An element that isn't an object is still added to the list, as an
                            // empty SocialModel.
                            if (obj.type.Equals (JSONObject.Type.OBJECT))
                            {
                                int objCount = obj.list.Count;
                                for (int ctr2 = 0; ctr2 < objCount; ctr2++)
                                {
                                    string key2 = obj.keys [ctr2];
                                    JSONObject value2 = obj.list [ctr2];

                                    if (key2 == "id")
                                    {
                                        socialModel.id = Convert.ToInt32(value2.str);
                                    }

                                    if (key2 == "social_key")
                                    {
                                        socialModel.key = value2.str;
                                    }

                                    if (key2 == "social_value")
                                    {
                                        socialModel.value = value2.str;
                                    }
                                }
                            }

                            collectionSocialModel.Add (socialModel);
                        }
                    }

                    // This is assigned even when socials isn't an array, in which case the profile
                    // gets an empty list.
                    userModel.collectionSocialModel = collectionSocialModel;
                }

                // An "error" key at the top level sends the whole reply to the error callback,
                // even if profile fields were also parsed.
                if (key == "error")
                {
                    errorResponse.SetResponse (value.str);
                }
            }
        }
        else
        {
            errorResponse.SetResponse ("Error");
        }

        // The success payload is filled before the check, but it is delivered only when no error
        // text was set. A null callback is skipped silently.
        successResponse.SetResponse (userModel);
        if (errorResponse.Response () == null)
        {
            if (success != null)
                success (successResponse);
        }
        else if (error != null)
            error (errorResponse);
    }

    /// <param name="success">
    /// Sample reponse
    /// {
    ///     data: {} ~ null or updated object
    /// }
    /// </param>
    public void Success (IApiSuccess success)
    {
        if (success.Response () != null)
        {
            Debug.Log ("Success:" + success.Response ().ToString ());
            UserModel u = (UserModel)success.Response ();

            // u.id stays 0 when the reply had no id, so for such replies nothing is logged beyond
            // the raw ToString line.
            if (u.id != 0)
            {
                Debug.Log ("id:" + u.id);
                Debug.Log ("email:" + u.email);
                Debug.Log ("questionsAnsweredCount:" + u.questionsAnsweredCount);
                Debug.Log ("questionsCreatedCount:" + u.questionsCreatedCount);

                foreach(SocialModel s in u.collectionSocialModel)
                {
                    Debug.Log ("key:" + s.key);
                    Debug.Log ("value:" + s.value);
                }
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
        // Logs only when a response was set, which is the only case in which Process calls this.
        if (error.Response () != null)
        {
            Debug.Log ("Error:" + error.Response ().ToString ());
        }
    }
}
