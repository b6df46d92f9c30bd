/*
 * Uploads a profile image for the signed-in user as a multipart form and reports the server's
 * reply. UpdateDefaultImage packs the filename, the stored access token, the image bytes, the
 * endpoint and the callbacks into an object dictionary and starts Process. Process builds the form
 * and posts it, reads default_profile_image or error from the JSON reply, calls one callback and
 * destroys the component. UploadImage is a separate path: it builds its own form and hands it to
 * LoadUrl with a callback that reports the raw reply text.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserDefaultImageUploadController : MonoBehaviour, IRequest
{
    #region IRequest implementation

    /// <summary>
    /// Convenience overload that routes results to this component's logging handlers.
    /// </summary>
    public void UpdateDefaultImage(byte[] fileBytes, string filename)
    {
        this.UpdateDefaultImage(fileBytes, filename, this.Success, this.Error);
    }

    public void UpdateDefaultImage(byte[] fileBytes, string filename, Action<IApiSuccess> success, Action<IApiError> error)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        // image_filename is sent as an ordinary form field and also names the attached file in
        // Process.
        param.Add("image_filename", filename);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary<string, byte[]> imageBytes = new Dictionary<string, byte[]>();
        imageBytes.Add("image", fileBytes);

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userDefaultProfileImage);
        dictionaryObjects.Add("params", param);
        dictionaryObjects.Add("success", success);
        dictionaryObjects.Add("error", error);
        dictionaryObjects.Add("image_bytes", imageBytes);

        StartCoroutine(Process(dictionaryObjects));
    }

    public void UploadImage(byte[] fileBytes, string filename, Action<IApiSuccess> success, Action<IApiError> error)
    {
        // This path builds the URL as baseURL plus the endpoint rather than through
        // Api.GetURLEndpoint, and its form carries only the token and the file.
        string url = Endpoints.Instance.baseURL + Endpoints.Instance.userDefaultProfileImage;

        WWWForm form = new WWWForm();
        form.AddField("access_token", SecurePlayerPrefs.GetString("access_token").ToString());
        form.AddBinaryData("image", fileBytes, filename, "image/" + GetExtensionName(filename));

        // On success the payload is the raw response text, not a parsed URL. If the callback for
        // an outcome is null, nothing is reported for it.
        this.LoadUrl(url, form, delegate(WWW w)
           {
               if (!string.IsNullOrEmpty(w.error))
               {
                   if (error != null)
                   {
                       Debug.Log("Error Uploading:\n" + w.error);
                       IApiError apiError = new ApiError();
                       apiError.SetResponse(w.error);
                       error(apiError);
                   }
               }
               else
               {
                   if (success != null)
                   {
                       Debug.Log("Success Uploading:\n" + w.text);
                       IApiSuccess apiSuccess = new ApiSuccess();
                       apiSuccess.SetResponse(w.text);
                       success(apiSuccess);
                   }
               }
           });
    }

    public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;
        string endpoint = null;
        Dictionary<string, byte[]> imageBytes = null;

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
            if (entry.Key.Equals("image_bytes"))
            {
                imageBytes = (Dictionary<string, byte[]>)entry.Value;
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

        string imageFilename = null;
        WWWForm form = new WWWForm();
        // Every param becomes a form field, including the token; only the log line masks the
        // token.
        foreach (KeyValuePair<string, string> entry in param)
        {
            if (entry.Key == "image_filename")
            {
                imageFilename = entry.Value;
            }
            form.AddField(entry.Key, entry.Value);
            Debug.Log(entry.Key + "=>" + (entry.Key == "access_token" ? "***" : entry.Value));
        }

        // The image is attached only when a filename was given. Each byte entry is added under the
        // field name image with MIME type image/ plus the extension; for example, avatar.png gives
        // image/png.
        if (!string.IsNullOrEmpty(imageFilename))
        {
            foreach (KeyValuePair<string, byte[]> entry in imageBytes)
            {
                form.AddBinaryData("image", entry.Value, imageFilename, "image/" + GetExtensionName(imageFilename));
            }
        }

        string url = Api.Instance.GetURLEndpoint(endpoint);

        WWW w = new WWW(url, form);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = null;

        // A transport error skips parsing entirely. Otherwise, a top-level error key in the JSON
        // also turns the result into an error.
        if (!string.IsNullOrEmpty(w.error))
        {
            errorResponse = new ApiError();
            errorResponse.SetResponse(w.error);
        }
        else
        {
            string response = Api.Instance.HandleWWWResponse(w);
            JSONObject obj = new JSONObject(response);
            string defaultImageURL = null;

            if (obj.type == JSONObject.Type.OBJECT)
            {
                int responseCount = obj.list.Count;
                int ctr = 0;
                string key = string.Empty;
                JSONObject value = null;

                while (ctr < responseCount)
                {
                    key = obj.keys[ctr];
                    value = obj.list[ctr];
                    if (key == "default_profile_image")
                    {
                        defaultImageURL = StrHelper.CleanURLString(value);
                    }
                    if (key == "error")
                    {
                        errorResponse = new ApiError();
                        errorResponse.SetResponse(value.str);
                    }
                    ctr++;
                }
            }
            // The success payload is the image URL, or null when the reply is not an object or has
            // no default_profile_image key.
            successResponse.SetResponse(defaultImageURL);
        }

        // errorResponse stays null unless one of the two error cases set it, so the null check
        // must come before Response() is called.
        if (errorResponse != null && errorResponse.Response() != null)
        {
            if (error != null)
            {
                error(errorResponse);
            }
        }
        else
        {
            if (success != null)
            {
                success(successResponse);
            }
        }

        StopCoroutine(Process(dictionaryObjects));
        Destroy(this);
    }

    void OnDisable()
    {
        StopCoroutine(Process(null));
        Destroy(this);
    }

    /// <summary>
    /// Returns the text after the last slash, so photos/me/avatar.png gives avatar.png; a path with
    /// no slash is returned whole.
    /// </summary>
    private string GetFullFileName(string path)
    {
        string[] parts = path.Split('/');
        return parts[parts.Length - 1];
    }

    /// <summary>
    /// Returns the text after the last dot, so a.b.jpg gives jpg. A name with no dot is returned
    /// whole, which yields a MIME type such as image/photo.
    /// </summary>
    private string GetExtensionName(string fullFileName)
    {
        string[] parts = fullFileName.Split('.');
        return parts[parts.Length - 1];
    }

    /// <summary>
    /// Default success handler that only logs the payload.
    /// </summary>
    public void Success(IApiSuccess success)
    {
        if (success.Response() != null)
        {
            Debug.Log("Success:" + success.Response());
        }
    }

    /// <summary>
    /// Default error handler that only logs the payload.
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
