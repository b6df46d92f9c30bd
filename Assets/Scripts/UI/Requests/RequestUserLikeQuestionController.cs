using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Sends one like for a question to the userLikeQuestion endpoint and parses the reply into a
/// LikeModel for the Success and Error handlers.
/// </summary>
public class RequestUserLikeQuestionController : MonoBehaviour, IRequest
{
    public string questionId;


    // Use this for initialization
    void Start()
    {
        // Uses the questionId set on the component, so it must be assigned before the first frame.
        // Like can also be called directly with another id.
        Like(questionId);
    }

    public void Like(string questionId)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("question_id", questionId);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

        Dictionary<string, object> obj = new Dictionary<string, object>() {
            {"endpoint",Endpoints.Instance.userLikeQuestion},
            {"params",param},
            {"success",new Action<IApiSuccess> (Success)},
            {"error",new Action<IApiError> (Error)}
        };

        //start running coroutine
        StartCoroutine(Process(obj));
    }

    /// <summary>
    /// Any of the four keys that is absent stays null, so a missing "endpoint" or "params" reaches
    /// the Api helpers as null.
    /// </summary>
    public System.Collections.IEnumerator Process(Dictionary<string, object> dictionaryObjects)
    {
        //initiate param variable
        Dictionary<string, string> param = null;

        //initiate callback success and error
        Action<IApiSuccess> success = null; Action<IApiError> error = null;

        //declare url endpoint
        string endpoint = null;

        //loop through the dictionary object from the parameter
        foreach (KeyValuePair<string, object> entry in dictionaryObjects)
        {
            //process endpoint callback
            if (entry.Key.Equals("endpoint")) { endpoint = (string)entry.Value; }


            //process param callback
            if (entry.Key.Equals("params")) { param = (Dictionary<string, string>)entry.Value; }

            //process success callback
            if (entry.Key.Equals("success"))
            {
                success = (Action<IApiSuccess>)entry.Value;
            }

            //process error callback
            if (entry.Key.Equals("error"))
            {
                error = (Action<IApiError>)entry.Value;
            }
        }

        //initiate form for POST request
        WWWForm form = Api.Instance.POSTFormHandler(param);
        //generate url from endpoint dictionary object
        string url = Api.Instance.GetURLEndpoint(endpoint);


        //process the url postform handler
        WWW w = new WWW(url, form);

        //start and yield wait for the response
        yield return w;

        //declare success response variable
        IApiSuccess successResponse = new ApiSuccess();
        //declare error response variable
        IApiError errorResponse = new ApiError();

        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
            LikeModel likemodel = new LikeModel();
        
			//check if the response is object type
			if (obj.type == JSONObject.Type.OBJECT)
			{
				
				  // keys and list are parallel, so the same index gives a field's name and its
				  // value.
				  int responseCount = obj.list.Count;
				int ctr = 0;
				//process json to string
				while (ctr < responseCount)
				{
					//get key and value by index in the json response
					string key = obj.keys[ctr];
					JSONObject value = obj.list[ctr];
					if (key == "id")
					{
                        // id is read as a JSON number, while question_id and user_id arrive as
                        // strings. Convert.ToInt32 throws FormatException on a non-numeric string
                        // and returns 0 for a null one.
                        likemodel.id = Convert.ToInt32(value.n);
                    }
					if (key == "question_id")
					{
                        likemodel.questionId = Convert.ToInt32(value.str);
                    }
					if (key == "user_id")
					{
                        likemodel.userId = Convert.ToInt32(value.str);
                    }
					if (key == "created_at")
					{
						likemodel.createdAt = value.str;
					}
					if (key == "updated_at")
					{
						likemodel.updatedAt = value.str;
					}

					if (key == "error")
					{
						errorResponse.SetResponse(value.str);
					}



					ctr++;
				}
			} else {
				// A reply that is not a JSON object, such as a bare value or one that failed to
				// parse, is reported as the generic "Error".
				errorResponse.SetResponse ("Error");
			}

        // The model is attached even when an error was read; only the choice of callback depends
        // on the error.
        successResponse.SetResponse(likemodel);

        if (errorResponse.Response() == null)
        {
            //check if the success callback is not null
            if (success != null)
            {
                //fire the action success
                success(successResponse);
            }
        }
        //check if the error callback is not null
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

            LikeModel likemodel = (LikeModel)success.Response();
            // id stays 0 when the reply had no "id" key.
            if (likemodel.id != 0)
            {
                Debug.Log(likemodel.id);
            }
        }
    }

    public void Error(IApiError error)
    {
        if (error.Response() != null)
        {
            Debug.Log("Error:" + error.Response());
        }
    }
}
