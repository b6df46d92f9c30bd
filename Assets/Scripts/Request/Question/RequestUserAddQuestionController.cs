/*
 * Sends a request to add a user question to the API, either as text only or with an attached image
 * or video file. Each Submit overload packs the form fields, the stored access token, the
 * platform, the endpoint and both callbacks into one dictionary, then starts the Process
 * coroutine. Process unpacks that dictionary, builds a WWWForm, posts it through WWWExt and
 * reports progress each frame. On completion it parses the JSON reply into a QuestionModel with
 * its category and answers, then calls either the error or the success callback. The www and
 * onprogress fields belong to the latest Submit, and StopProcesses, also run from OnDisable,
 * cancels whatever is in flight.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JalsaLio.MiniJSON;

/// <summary>
/// Unity component that runs question-upload requests as coroutines on itself, so it must stay
/// enabled for a request to finish.
/// </summary>
public class RequestUserAddQuestionController : MonoBehaviour, IRequest
{
	/// <summary>
	/// Progress callback of the most recent Submit; Process reads this field, not a parameter, so a
	/// second Submit replaces the callback a running request reports to, and Process sets it to
	/// null after the final report.
	/// </summary>
	private Action<float> onprogress;
	/// <summary>
	/// The request created by the most recent Process run; disposed in the completion callback and
	/// in StopProcesses.
	/// </summary>
	private WWWExt www;
    /// <summary>
    /// For text requests this mirrors the request's progress; for media uploads it is a looping
    /// value that rises slowly and wraps to 0, not a real percentage.
    /// </summary>
    public float progress { get; private set; }
    /// <summary>
    /// Text-only variant: posts the question, description, category and answers with no file
    /// fields, so Process takes the non-media progress path.
    /// </summary>
    public void Submit(
              string question,
              string description,
              string categoryId,
              string answer1,
              string points1,
              string answer2,
              string points2,
              string answer3,
              string points3,
              string answer4,
              string points4,
              Action<IApiSuccess> success,
              Action<IApiError> error,
              Action<float> onprogress = null
       )
    {
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("question", question);
		parameters.Add("description", description);
		parameters.Add("category_id", categoryId);
		parameters.Add("answer_1", answer1);
		parameters.Add("points_1", points1);
        parameters.Add("answer_2", answer2);
		parameters.Add("points_2", points2);
		parameters.Add("answer_3", answer3);
		parameters.Add("points_3", points3);
        // The fourth answer and its points are optional and checked separately, so either one can
        // be sent without the other; answers one to three are always added, even when empty.
        if (!string.IsNullOrEmpty(answer4))
        {
            parameters.Add("answer_4", answer4);
        }
        if (!string.IsNullOrEmpty(points4))
        {
            parameters.Add("points_4", points4);
        }

        // The access token is read from secure preferences at send time, so a token saved after
        // login is picked up without restarting this component.
        parameters.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        parameters.Add("platform", AskSteve.User.platform());
		
		// These key names must match the ones Process looks for; Process ignores any other key.
		Dictionary<string, object> dictionaryRequest = new Dictionary<string, object>();
		dictionaryRequest.Add("endpoint", Endpoints.Instance.userAddQuestion);
		dictionaryRequest.Add("params", parameters);
		dictionaryRequest.Add("success", success);
		dictionaryRequest.Add("error", error);
        // Stored before the coroutine starts, so the first progress report already reaches this
        // callback.
        this.onprogress = onprogress;
        StartCoroutine(Process(dictionaryRequest));
    }

    /// <summary>
    /// Convenience wrapper for the text-only Submit; it passes no progress callback, so the shared
    /// onprogress field is set to null.
    /// </summary>
    public void CreateTextQuestion(
              string question,
              string description,
              string categoryId,
              string answer1,
              string points1,
              string answer2,
              string points2,
              string answer3,
              string points3,
              string answer4,
              string points4,
              Action<IApiSuccess> success,
              Action<IApiError> error
       )
    {
        Submit(question,
            description,
            categoryId,
            answer1,
            points1,
            answer2,
            points2,
            answer3,
            points3,
            answer4,
            points4,
            success, error);
    }

    /// <summary>
    /// Image wrapper: calls the media Submit with isImage true and isVideo false, so the bytes go
    /// out under the form field "image" with the given file name.
    /// </summary>
    public void CreateImageQuestion(
              string question,
              string description,
              string categoryId,
              string answer1,
              string points1,
              string answer2,
              string points2,
              string answer3,
              string points3,
              string answer4,
              string points4,
              byte[] media,
              string imageFileName,
              Action<IApiSuccess> success,
              Action<IApiError> error,
              Action<float> onprogress = null
       )
    {
        Submit(question,
            description,
            categoryId,
            answer1,
            points1,
            answer2,
            points2,
            answer3,
            points3,
            answer4,
            points4,
            media,
            imageFileName,
            true,
            false,
            success,
            error,
            onprogress);
    }

    /// <summary>
    /// Video wrapper: calls the media Submit with isImage false and isVideo true, so the bytes go
    /// out under the form field "video" with a MIME subtype taken from the file name.
    /// </summary>
    public void CreateVideoQuestion(
              string question,
              string description,
              string categoryId,
              string answer1,
              string points1,
              string answer2,
              string points2,
              string answer3,
              string points3,
              string answer4,
              string points4,
              byte[] media,
              string videoFileName,
              Action<IApiSuccess> success,
              Action<IApiError> error,
              Action<float> onprogress = null
       )
    {
        Submit(question,
            description,
            categoryId,
            answer1,
            points1,
            answer2,
            points2,
            answer3,
            points3,
            answer4,
            points4,
            media,
            videoFileName,
            false,
            true,
            success,
            error,
            onprogress);
    }
	
	/// <summary>
	/// Media variant: the same text fields plus a file name and the file bytes; the two flags pick
	/// which field names they use. With both flags false, no file is attached and the request
	/// carries text fields only.
	/// </summary>
	public void Submit(
              string question,
              string description,
              string categoryId,
              string answer1,
              string points1,
              string answer2,
              string points2,
              string answer3,
              string points3,
              string answer4,
              string points4,
              byte[] fileBytes,
              string filename,
			  bool isImage,
			  bool isVideo,
              Action<IApiSuccess> success,
              Action<IApiError> error,
              Action<float> onprogress = null
       )
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("question", question);
		parameters.Add("description", description);
		parameters.Add("category_id", categoryId);
        // The filename field is sent as text, and Process also uses its presence to decide whether
        // to attach the bytes and which progress mode to use.
        if (isImage)
        {
            parameters.Add("image_filename", filename);
        }
        if (isVideo)
        {
            parameters.Add("video_filename", filename);
        }
        parameters.Add("answer_1", answer1);
        parameters.Add("points_1", points1);
		parameters.Add("answer_2", answer2);
		parameters.Add("points_2", points2);
		parameters.Add("answer_3", answer3);
        parameters.Add("points_3", points3);
        if (!string.IsNullOrEmpty(answer4))
        {
            parameters.Add("answer_4", answer4);
        }
        if (!string.IsNullOrEmpty(points4))
        {
            parameters.Add("points_4", points4);
        }
        parameters.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        parameters.Add("platform", AskSteve.User.platform());
		
		// One-entry map from form field name to bytes; Process uses each key as the binary field
		// name in AddBinaryData.
		Dictionary<string, byte[]> fileBytesByField = new Dictionary<string, byte[]>();
        if (isImage)
        {
            fileBytesByField.Add("image", fileBytes);
        }
        if (isVideo)
        {
            fileBytesByField.Add("video", fileBytes);
        }

        Dictionary<string, object> dictionaryRequest = new Dictionary<string, object>();
		dictionaryRequest.Add("endpoint", Endpoints.Instance.userAddQuestion);
		dictionaryRequest.Add("params", parameters);
        if (isImage) {
			dictionaryRequest.Add("image_bytes", fileBytesByField);
        }
        if (isVideo)
        {
            dictionaryRequest.Add("video_bytes", fileBytesByField);
        }
        dictionaryRequest.Add("success", success);
		dictionaryRequest.Add("error", error);
        this.onprogress = onprogress;
		StartCoroutine(Process(dictionaryRequest));
	}
	
    /// <summary>
    /// Coroutine that performs the request. It must get the dictionary shape built by Submit, where
    /// "params" is required and "image_bytes" or "video_bytes" go with a matching filename
    /// parameter. It yields once per frame until the request is done.
    /// </summary>
    public IEnumerator Process(Dictionary<string, object> dictionaryObjects) {
        Dictionary<string, string> parameters = null;
		Dictionary<string, byte[]> fileImageBytes = null;
		Dictionary<string, byte[]> fileVideoBytes = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;

		// Every key is matched with separate ifs, so the order of entries does not matter; a
		// missing "endpoint" leaves the endpoint null.
		foreach (KeyValuePair<string, object> kvp in dictionaryObjects)
		{
			if (kvp.Key.Equals("endpoint"))
			{
				endpoint = (string)kvp.Value;
			}
        if (kvp.Key.Equals("params"))
        {
                parameters = (Dictionary<string, string>)kvp.Value;
        }

        if (kvp.Key.Equals("image_bytes"))
        {
            fileImageBytes = (Dictionary<string, byte[]>)kvp.Value;
        }

        if (kvp.Key.Equals("video_bytes"))
        {
            fileVideoBytes = (Dictionary<string, byte[]>)kvp.Value;
        }

        if (kvp.Key.Equals("success"))
			{
				success = (Action<IApiSuccess>)kvp.Value;
			}

			if (kvp.Key.Equals("error"))
			{
                error = (Action<IApiError>)kvp.Value;
			}
		}
		
		WWWForm wwwForm = new WWWForm();

		string imageFilename = null;
        string videoFilename = null;
        // Every parameter, including the filename entries, is added to the form as a text field,
        // and the filenames are also captured here for the attachment step.
        foreach (KeyValuePair<string, string> param in parameters)
		{
			wwwForm.AddField(param.Key, param.Value);
            if (param.Key == "image_filename")
            {
                imageFilename = param.Value;
            }
            if (param.Key == "video_filename")
            {
                videoFilename = param.Value;
            }
        }

        // Bytes are attached only when the filename is non-empty, so an image with an empty
        // filename is sent without its file. The MIME type is fixed at image/jpg whatever the
        // extension.
        if (!string.IsNullOrEmpty(imageFilename))
        {
            foreach (KeyValuePair<string, byte[]> param in fileImageBytes)
            {
                NorviviaDebugger.DebugLog("imageFilename:" + imageFilename, this);
                wwwForm.AddBinaryData(param.Key, param.Value, imageFilename, "image/jpg");
            }
        }

        if (!string.IsNullOrEmpty(videoFilename))
        {
            foreach (KeyValuePair<string, byte[]> param in fileVideoBytes)
            {
                NorviviaDebugger.DebugLog("videoFilename:" + videoFilename + " / mimetype:video/" + MediaUploadController.GetExtensionName(videoFilename), this);
                // The MIME subtype is built from MediaUploadController.GetExtensionName of the
                // file name, placed after "video/".
                wwwForm.AddBinaryData(param.Key, param.Value, videoFilename, string.Format("video/{0}", MediaUploadController.GetExtensionName(videoFilename)));
            }
        }

        // The endpoint key is turned into a full URL by the shared Api instance.
        var url = Api.Instance.GetURLEndpoint(endpoint);

        // Logs the form's headers, such as the multipart content type, before sending.
        foreach (string key in wwwForm.headers.Keys)
        {
            Debug.Log(key + "=>" + wwwForm.headers[key]);
        }

        // WWWExt runs this lambda when the request completes; all parsing and callback dispatch
        // happen inside it, not in the coroutine loop below.
        www = new WWWExt(url, wwwForm, (w) =>
        {
            IApiSuccess apiSuccess = new ApiSuccess();
            IApiError apiError = new ApiError();
            // The error model starts with a null message; a non-empty message set later is the
            // only thing that marks the response as a failure.
            ErrorModel errorModel = new ErrorModel(0, null);
            QuestionModel question = new QuestionModel();
            CategoryModel category = new CategoryModel();
            AnswerModel answer = new AnswerModel();
            List<AnswerModel> answers = new List<AnswerModel>();

            foreach (KeyValuePair<string, string> kvp in w.responseHeaders)
            {
                NorviviaDebugger.DebugLog(kvp.Key + "=>" + kvp.Value, this);
            }

            // With no transport error the body is parsed; a body that is not a JSON object leaves
            // aryResponse null, so nothing is parsed and a default QuestionModel goes to success.
            if (string.IsNullOrEmpty(w.error))
            {
                var serverData = w.text;
                Dictionary<string, object> aryResponse = new Dictionary<string, object>();
                aryResponse = Json.Deserialize(serverData) as Dictionary<string, object>;
                if (aryResponse != null)
                {
                    foreach (KeyValuePair<string, object> kvp in aryResponse)
                    {
                        // Top-level keys are read in any order, and keys not listed here are
                        // ignored.
                        switch (kvp.Key)
                        {
                            case "id":
                                // Numeric fields are parsed from their string form, so both a JSON
                                // number 12 and the string "12" give 12.
                                question.id = System.Convert.ToInt32(kvp.Value.ToString());
                                break;
                            case "question":
                                question.question = kvp.Value.ToString();
                                break;
                            case "description":
                                question.description = kvp.Value.ToString();
                                break;
                            case "image":
                                // A null image becomes an empty string, and every backslash is
                                // removed from the URL text, so "a\b" becomes "ab".
                                question.imageURL = kvp.Value == null ? string.Empty : kvp.Value.ToString().Replace(@"\", string.Empty);
                                break;
                            case "video":
                                question.videoURL = kvp.Value == null ? string.Empty : kvp.Value.ToString().Replace(@"\", string.Empty);
                                break;
                            case "is_comment_type":
                                // Only the value 1 means a comment-type question; 0 or any other
                                // integer gives false.
                                question.isCommentType = System.Convert.ToInt32(kvp.Value.ToString()) == 1 ? true : false;
                                break;
                            case "user_mocash":
                                question.userMoCash = System.Convert.ToInt32(kvp.Value.ToString());
                                break;
                            case "mocash_required":
                                question.moCashRequired = System.Convert.ToInt32(kvp.Value.ToString());
                                break;
                            case "category":
                                // The category is assigned to the question only when the value is
                                // a JSON object; otherwise question.category keeps its default.
                                Dictionary<string, object> aryRowData = new Dictionary<string, object>();
                                aryRowData = kvp.Value as Dictionary<string, object>;
                                if (aryRowData != null)
                                {
                                    foreach (KeyValuePair<string, object> rowData in aryRowData)
                                    {
                                        switch (rowData.Key) {
                                            case "id":
                                                category.id = System.Convert.ToInt32(rowData.Value.ToString());
                                                break;
                                            case "category":
                                                category.category = rowData.Value.ToString();
                                                break;
                                            case "type":
                                                category.typeId = System.Convert.ToInt32(rowData.Value.ToString());
                                                break;
                                            case "status":
                                                category.status = System.Convert.ToInt32(rowData.Value.ToString());
                                                break;
                                            case "mocash_to_unlock":
                                                category.mocashToUnlock = System.Convert.ToInt32(rowData.Value.ToString());
                                                break;
                                            case "is_locked":
                                                category.isLocked = System.Convert.ToInt32(rowData.Value.ToString());
                                                break;
                                            case "image":
                                                category.imageURL = rowData.Value == null ? string.Empty : rowData.Value.ToString().Replace(@"\", string.Empty);
                                                break;
                                        }
                                    }
                                    question.category = category;
                                }
                                break;
                            case "answers":
                                List<object> aryAnswers = new List<object>();
                                // Each answer entry that is a JSON object becomes a new
                                // AnswerModel; entries of any other type are skipped, so answer
                                // count can be below the list length.
                                aryAnswers = kvp.Value as List<object>;
                                if (aryAnswers != null)
                                {
                                    for (int i = 0; i < aryAnswers.Count; i++)
                                    {
                                        Dictionary<string, object> aryAnswer = new Dictionary<string, object>();
                                        aryAnswer = aryAnswers[i] as Dictionary<string, object>;
                                        if (aryAnswer != null)
                                        {
                                            answer = new AnswerModel();
                                            foreach (KeyValuePair<string, object> rowAnswer in aryAnswer)
                                            {
                                                switch (rowAnswer.Key)
                                                {
                                                    case "id":
                                                        answer.id = System.Convert.ToInt32(rowAnswer.Value.ToString());
                                                        break;
                                                    case "answer":
                                                        answer.answer = rowAnswer.Value.ToString();
                                                        break;
                                                    case "points":
                                                        answer.points = System.Convert.ToInt32(rowAnswer.Value.ToString());
                                                        break;
                                                }
                                            }
                                            answers.Add(answer);
                                        }
                                    }
                                    // The answers list replaces the default only when "answers" is
                                    // a JSON array.
                                    question.answers = answers;
                                }
                                break;
                            // A server "error" key turns an HTTP success into an error callback
                            // whenever its text is non-empty; a null value gives an empty message
                            // and does not.
                            case "error":
                                errorModel.message = kvp.Value == null ? string.Empty : kvp.Value.ToString().Replace(@"\", string.Empty);
                                break;
                            // The numeric code is kept with the message in the same error model
                            // handed to the error callback.
                            case "code":
                                errorModel.code = System.Convert.ToInt32(kvp.Value.ToString());
                                break;
                        }
                    }
                }
            }
            else
            {
	  			Debug.Log(w.error);
	  			// The transport error is only logged; the caller gets this fixed user-facing
	  			// message instead.
	  			errorModel.message = "It seems like there's a connection issue - please try again.";
            }

            // The error callback fires only if apiError then has a response, which this block
            // gives it when the message is non-empty; otherwise success gets the parsed question.
            if (!string.IsNullOrEmpty(errorModel.message))
            {
                apiError.SetResponse(errorModel);
            }
            // The question is always set on the success object, but it is delivered only on the
            // non-error branch.
            apiSuccess.SetResponse(question);
            if (apiError.Response() != null)
            {
                if (error != null)
                {
                    error(apiError);
                }
            }
            else {
                if (success != null)
                {
                    success(apiSuccess);
                }
            }
			// Disposal happens after the callback returns, so callbacks can still read the
			// response through the objects passed to them.
			www.Dispose();
			StopCoroutine(Process(dictionaryObjects));
        });

        // Media uploads report a synthetic value: both branches add 0.1 per second and wrap at 1.
        // At 60 fps, deltaTime of about 0.0167 adds about 0.0017 a frame and reaches 1 after ten
        // seconds, then restarts at 0.
        if (!string.IsNullOrEmpty(imageFilename) || !string.IsNullOrEmpty(videoFilename))
        {
            while (!www.isDone)
            {
                if (www.uploadProgress >= 1) {
                    progress += 0.1f * Time.deltaTime;
                    if (progress >= 1)
                    {
                        progress = 0;
                    }
                    if (onprogress != null)
                    {
                        onprogress(progress);
                    }
                }
                else {
                    progress += 0.1f * Time.deltaTime;
                    if (progress >= 1)
                    {
                        progress = 0;
                    }
                    if (onprogress != null)
                    {
                        onprogress(progress);
                    }
                }
                // Waiting for the end of frame gives one progress report per rendered frame.
                yield return new WaitForEndOfFrame();
            }

            // After completion the real upload progress is reported once, and the callback is
            // cleared so no later report reaches it.
            progress = www.uploadProgress;
            if (onprogress != null)
            {
                onprogress(progress);
                onprogress = null;
            }
        }
        else {
            // Text-only requests report the request's own progress each frame until it is done.
            while (!www.isDone)
            {
                progress = www.progress;
                if (onprogress != null)
                {
                    onprogress(progress);
                }
                yield return new WaitForEndOfFrame();
            }

            // A final report with the finished progress value, after which the callback field is
            // cleared.
            progress = www.progress;
            if (onprogress != null)
            {
                onprogress(progress);
                onprogress = null;
            }
        }

        // Logged after the wait loop, when the request has completed.
        NorviviaDebugger.DebugLog(url, this);
    }
	
	/// <summary>
	/// Stops every coroutine on this component, including any Process wait loop, and disposes the
	/// current request. Call it to cancel an upload; Submit must be called again to retry.
	/// </summary>
	public void StopProcesses()
    {
        StopAllCoroutines();
        if (www != null)
        {
            www.Dispose();
        }
    }

    /// <summary>
    /// Disabling or destroying the component cancels any request in flight, since coroutines cannot
    /// keep running on an inactive component.
    /// </summary>
    void OnDisable()
    {
        StopProcesses();
    }

    /// <summary>
    /// Logging handler with the success callback signature. It casts the response to QuestionModel
    /// and reads its category and answers, so it needs both set, which the parse does only when the
    /// reply has them.
    /// </summary>
    public void Success(IApiSuccess success)
    {
        if (success.Response() != null)
        {
            NorviviaDebugger.DebugLog("Success:" + success.Response(), this);
            QuestionModel question = (QuestionModel)success.Response();
			NorviviaDebugger.DebugLog("id:" + question.id, this);
			NorviviaDebugger.DebugLog("question:" + question.question, this);
			NorviviaDebugger.DebugLog("description:" + question.description, this);
			NorviviaDebugger.DebugLog("isCommentType:" + question.isCommentType, this);
			NorviviaDebugger.DebugLog("user mocash:" + question.userMoCash, this);
			NorviviaDebugger.DebugLog("mocash required:" + question.moCashRequired, this);
			NorviviaDebugger.DebugLog("=========================================", this);
			CategoryModel category = question.category;
			NorviviaDebugger.DebugLog("category id:" + category.id, this);
			NorviviaDebugger.DebugLog("category name:" + category.category, this);
			NorviviaDebugger.DebugLog("=========================================", this);
			List<AnswerModel> answers = question.answers;
            foreach (AnswerModel answer in answers)
			{
				NorviviaDebugger.DebugLog("+++++++++++++++++++++++++++++++++++++++", this);
				NorviviaDebugger.DebugLog("answer id:" + answer.id, this);
				NorviviaDebugger.DebugLog("answer answer:" + answer.answer, this);
				NorviviaDebugger.DebugLog("answer points:" + answer.points, this);
				NorviviaDebugger.DebugLog("+++++++++++++++++++++++++++++++++++++++", this);
			}
		}
    }

    /// <summary>
    /// Logging handler with the error callback signature; it writes the error response only when
    /// one was set.
    /// </summary>
    public void Error(IApiError error)
    {
        if (error.Response() != null)
        {
            NorviviaDebugger.DebugLog("Error:" + error.Response(), this);
        }
    }
}
