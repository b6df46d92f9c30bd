/*
 * Deletes one question for the signed-in user by posting its id and the stored access token, then
 * reports whether the server confirmed the delete. Start sends the request for the questionId
 * field, so that field must be set before the component's first frame. Delete packs the data and
 * starts Process. Process posts the form built by Api.POSTFormHandler and reads deleted and error
 * from the JSON reply, then calls one of this class's own logging handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RequestUserDeleteQuestionController : MonoBehaviour, IRequest
{
    public string questionId;

    #region IRequest implementation

    void Start()
    {
        Delete(questionId);
    }

    public void Delete(string questionId)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("question_id", questionId);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userDeleteQuestion);
        dictionaryObjects.Add("params", param);
        // Delete always routes results to this class's own Success and Error; callers cannot pass
        // their own.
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

        WWWForm form = Api.Instance.POSTFormHandler(param);
        string url = Api.Instance.GetURLEndpoint(endpoint);

        WWW w = new WWW(url, form);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();

        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);

        bool isDeletedResponse = false;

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

                if (key == "deleted")
                {
                    // deleted counts as true only when its number is above zero; a missing key,
                    // zero or a negative number leaves it false.
                    isDeletedResponse = (Convert.ToInt32(value.n) > 0) ? true : false;
                }

                if (key == "error")
                {
                    errorResponse.SetResponse(value.str);
                }
                ctr++;
            }
        }
        else
        {
            // Any reply that is not a JSON object is reported with the generic text Error.
            errorResponse.SetResponse ("Error");
        }

        // The flag is set on the success payload in every case. A reply with no error key succeeds
        // even when deleted is false, so callers must check the boolean.
        successResponse.SetResponse(isDeletedResponse);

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

    public void Success(IApiSuccess success)
    {
        if (success.Response() != null)
        {
            Debug.Log("Success:" + success.Response());
        }
    }

    public void Error(IApiError error)
    {
        if (error.Response() != null)
        {
            Debug.Log("Error:" + error.Response());
        }
    }

    #endregion
}
