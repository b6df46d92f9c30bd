/*
 * One selectable answer in a question view. The SetAnswer overloads fill its labels and show the
 * scrollbar only for answers over 72 characters. Choose checks for a running transition and for
 * connectivity, disables the answers through the scene's QuestionController, and calls Answer,
 * which posts the choice in the Process coroutine. Process parses the JSON reply into an
 * AnswerResponseModel and calls Success or Error. Success passes the results to
 * QuestionController, marks the answered-questions list stale and records an analytics event,
 * while Error shows an alert with the saved back-button callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class AnswerController : TweenRectPosition {
	AnswerModel answerModel;
	QuestionModel questionModel;
	[SerializeField] private Text answerLabel = default (Text);
	[SerializeField] private Text answerLetterLabel = default (Text);
	[SerializeField] private Scrollbar scrollBar = default (Scrollbar);
	QuestionController qcontroller;

	public int siblingIndex;

	/// <summary>
	/// Back-button callback saved by Choose while the request runs; Error hands it to the alert and
	/// then drops it.
	/// </summary>
	private System.Action onBack = default(System.Action);

	protected override void Awake ()
	{
		base.Awake ();
		// Choose and Success both call this QuestionController, so one must exist in the scene
		// when this component wakes.
		qcontroller = (QuestionController)GameObject.FindObjectOfType(typeof(QuestionController));
	}

	public void ChangeSiblingIndex(){
		ChangeSiblingIndex(this.siblingIndex);
	}

	public void SetScrollVal(){
		this.scrollBar.value = 1;
	}

	[ContextMenu("CountCharacters")]
	public void CountCharacters(){
		Debug.Log(answerLabel.text.ToCharArray().Length + string.Empty);
	}

	/// <summary>
	/// Moves this tile to position i among its siblings and stores i, so the parameterless overload
	/// can put it back there later.
	/// </summary>
	public void ChangeSiblingIndex(int i){
		component.SetSiblingIndex(i);
		this.siblingIndex = i;
	}

	public void SetAnswer(AnswerModel answerModel){
		this.answerModel = answerModel;
		this.answerLabel.text = answerModel.answer;
		// Resets the label position so a new answer does not keep the offset of the previous one.
		this.answerLabel.rectTransform.anchoredPosition = new Vector2(0f,0f);
		// An empty text hides the scrollbar. A 72-character answer fits without one, while a
		// 73-character answer gets it.
		if (string.IsNullOrEmpty (this.answerLabel.text)) {
			this.scrollBar.gameObject.SetActive(false);
		}
		else {
			if((this.answerLabel.text.ToCharArray().Length > 72)){
				this.scrollBar.gameObject.SetActive(true);
			}
			else {
				this.scrollBar.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Same as the one-argument overload, but it also keeps the question so Choose and Success can
	/// read its id and media URLs.
	/// </summary>
	public void SetAnswer(AnswerModel answerModel, QuestionModel questionModel){
		this.answerModel = answerModel;
		this.answerLabel.text = answerModel.answer;
		this.questionModel = questionModel;
		this.answerLabel.rectTransform.anchoredPosition = new Vector2(0f,0f);
		if (string.IsNullOrEmpty (this.answerLabel.text)) {
			this.scrollBar.gameObject.SetActive(false);
		}
		else {
			if((this.answerLabel.text.ToCharArray().Length > 72)){
				this.scrollBar.gameObject.SetActive(true);
			}
			else {
				this.scrollBar.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Also sets the letter label shown beside the answer.
	/// </summary>
	public void SetAnswer(AnswerModel answerModel, QuestionModel questionModel, string letterLabel){
		this.answerModel = answerModel;
		this.answerLabel.text = answerModel.answer;
		this.answerLetterLabel.text = letterLabel;
		this.questionModel = questionModel;
		this.answerLabel.rectTransform.anchoredPosition = new Vector2(0f,0f);
		if (string.IsNullOrEmpty (this.answerLabel.text)) {
			this.scrollBar.gameObject.SetActive(false);
		}
		else {
			if((this.answerLabel.text.ToCharArray().Length > 72)){
				this.scrollBar.gameObject.SetActive(true);
			}
			else {
				this.scrollBar.gameObject.SetActive(false);
			}
		}
	}

	public void Choose(){
		// Taps during a UI transition are ignored.
		if (!UIController.Instance.inTransition) {
			Audio.Manager.PlaySfx ("SFX/Let's See");
			UIController.Instance.OnLoading();
			// Without a connection only the alert is shown and no request is sent.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				AlertController.Instance.Alert ("No Internet Connection");
			} else {
				// The back button is removed while the answer is being sent; its callback is kept
				// for Error.
				onBack = UIController.Instance.GetOnBackButtonCallback();
				UIController.Instance.SetBackButtonToNull();
				qcontroller.DisableAnswers();
				Debug.Log("question id:"+questionModel.id);
				Answer(questionModel.id + string.Empty, answerModel.id + string.Empty);
			}
		}
	}

	public void Answer(string questionId, string answerId){
		// The chosen answer is stored before the request, so it stays set even when the request
		// fails.
		Categories.Manager.selectedAnswer = answerId;
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("question_id", questionId);
		param.Add("answer_id", answerId);
		param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
		
		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		// Request details travel in one dictionary that Process unpacks by key.
		dictionaryObjects.Add("endpoint", Endpoints.Instance.questionAnswer);
		dictionaryObjects.Add("params", param);
		dictionaryObjects.Add("success", new System.Action<IApiSuccess>(Success));
		dictionaryObjects.Add("error", new System.Action<IApiError>(Error));
		
		StartCoroutine(Process(dictionaryObjects));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
	{
		Dictionary<string, string> param = null;
		System.Action<IApiSuccess> success = null;
		System.Action<IApiError> error = null;
		string endpoint = null;
		// A key that is missing leaves its variable null.
		foreach (KeyValuePair<string,object> entry in dictionaryObjects) {
			if(entry.Key.Equals("endpoint")){
				endpoint = (string)entry.Value;
			}
			if(entry.Key.Equals("params")){
				param = (Dictionary<string, string>)entry.Value;
			}
			if(entry.Key.Equals("success")){
				success = (System.Action<IApiSuccess>)entry.Value;
			}
			if(entry.Key.Equals("error")){
				error = (System.Action<IApiError>)entry.Value;
			}
		}
		WWWForm POSTForm = Api.Instance.POSTFormHandler(param);
		string url = Api.Instance.GetURLEndpoint(endpoint);
		WWW w = new WWW(url, POSTForm);
		// Waits for the POST to finish before parsing the reply.
		yield return w;

		bool hasError = false;
		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		AnswerResponseModel answerResponseModel = new AnswerResponseModel();
		AnswerStatisticsModel answerStatisticsModel = new AnswerStatisticsModel();
		List<AnswerStatisticsModel> collectionAnswerStatisticsModel = new List<AnswerStatisticsModel>();
		AnswerUserHasAnsweredModel answerUserHasAnsweredModel = new AnswerUserHasAnsweredModel();

		string response = Api.Instance.HandleWWWResponse(w);
		JSONObject obj = new JSONObject(response);
		if (obj.type == JSONObject.Type.OBJECT) {
			int responseCount = obj.list.Count;
			// keys and list are parallel, so index ctr gives a key and its value.
			for(int ctr=0; ctr<responseCount; ctr++){
				var key = obj.keys[ctr];
				var value = obj.list[ctr];
			    if(key == "question_id"){
						// The question id arrives as a string and is parsed with Convert.ToInt32,
						// while total is read as a number from n. A non-numeric string throws
						// here.
						answerResponseModel.questionId = Convert.ToInt32(value.str);
				}
				if(key == "total"){
						answerResponseModel.total = Convert.ToInt32(value.n);
				}
				if(key == "statistics"){
					if(value.type == JSONObject.Type.ARRAY){
						answerStatisticsModel = new AnswerStatisticsModel();
						foreach (var obj2 in value.list) {
							// Each array element gets its own model. It is added even when the
							// element is not an object, in which case its fields keep their
							// defaults.
							answerStatisticsModel = new AnswerStatisticsModel();
							if(obj2.type == JSONObject.Type.OBJECT){
								int responseCount2 = obj2.list.Count;
								for(int ctr2=0; ctr2<responseCount2; ctr2++){
									var key2 = obj2.keys[ctr2];
									var value2 = obj2.list[ctr2];
									if(key2 == "answer_id"){
										answerStatisticsModel.answerId = Convert.ToInt32(value2.str);
								}
								if(key2 == "answer"){
									// A null answer becomes empty; otherwise every backslash is
									// removed, so don\'t becomes don't.
									answerStatisticsModel.answer = value2.IsNull ? string.Empty : value2.str.Replace("\\", string.Empty);
								}
								if(key2 == "points"){
										answerStatisticsModel.points = Convert.ToInt32(value2.str);
								}
								if(key2 == "total"){
										answerStatisticsModel.total = Convert.ToInt32(value2.n);
								}
								if(key2 == "percent"){
										answerStatisticsModel.percent = value2.n;
								}
								}
							}
							collectionAnswerStatisticsModel.Add(answerStatisticsModel);
						}
						answerResponseModel.statistics = collectionAnswerStatisticsModel;
					}
				}
				if(key == "user_has_answered"){
					if(value.type == JSONObject.Type.ARRAY){
						// One model is shared by all array elements, so for each key the last
						// element's value wins.
						answerUserHasAnsweredModel = new AnswerUserHasAnsweredModel();
						foreach (var obj2 in value.list) {
							int responseCount2 = obj2.list.Count;
							for(int ctr2=0; ctr2<responseCount2; ctr2++){
								var key2 = obj2.keys[ctr2];
								var value2 = obj2.list[ctr2];
								if(key2 == "answer_id"){
									answerUserHasAnsweredModel.answerId = Convert.ToInt32(value2.str);
								}
								if(key2 == "answer"){
									answerUserHasAnsweredModel.answer = value2.IsNull ? string.Empty : value2.str.Replace("\\", string.Empty);
								}
								if(key2 == "points"){
									answerUserHasAnsweredModel.points = Convert.ToInt32(value2.str);
								}
								if(key2 == "total"){
									answerUserHasAnsweredModel.total = Convert.ToInt32(value2.n);
								}
								if(key2 == "percent"){
									answerUserHasAnsweredModel.percent = value2.n;
								}
							}
						}
					}
					// Assigned even when the value is not an array, in which case it is the
					// freshly made default model.
					answerResponseModel.userHasAnswered = answerUserHasAnsweredModel;
				}
				if(key == "mocash_bonus"){
					answerResponseModel.mocashBonus = Convert.ToInt32(value.n);
				}
				// Any error key marks the reply as failed, whatever else it contains.
				if(key == "error"){
					string err = value.IsNull ? string.Empty : value.str.Replace("\\", string.Empty);
					errorResponse.SetResponse(err);
					hasError = true;
				}
			  
			}
		}
		else {
			// A reply that is not a JSON object counts as a failure.
			errorResponse.SetResponse("Error");
			hasError = true;
		}
		// The success response always holds an AnswerResponseModel, which is what Success casts it
		// to.
		successResponse.SetResponse(answerResponseModel);

		// The error callback runs when the error response holds a value; otherwise success runs
		// only if no error was flagged.
		if(errorResponse.Response() != null){
			if(error != null){
				error(errorResponse);
			}
		}
		else {
			if(success != null && !hasError){
				success(successResponse);
			}
		}
	}

	public void Success(IApiSuccess success){
		if(success.Response() != null){
			var response = (AnswerResponseModel)success.Response();
			Debug.Log("questionId:"+response.questionId);
			Debug.Log("total:"+response.total);
			List<AnswerStatisticsModel> collectionAnswerStatisticsModel = response.statistics;
			foreach (AnswerStatisticsModel el in collectionAnswerStatisticsModel) {
				Debug.Log("=================================");
				Debug.Log("answerId:"+el.answerId);
				Debug.Log("answer:"+el.answer);
				Debug.Log("total:"+el.total);
				Debug.Log("percent:"+el.percent);
				Debug.Log("=================================");
			}
			AnswerUserHasAnsweredModel answerUserHasAnsweredModel = response.userHasAnswered;
			Debug.Log("+++++++++++++++++++++++++++++++++++++");
			Debug.Log("answerId:"+answerUserHasAnsweredModel.answerId);
			Debug.Log("answer:"+answerUserHasAnsweredModel.answer);
			Debug.Log("total:"+answerUserHasAnsweredModel.total);
			Debug.Log("percent:"+answerUserHasAnsweredModel.percent);
			Debug.Log("+++++++++++++++++++++++++++++++++++++");
			UIController.Instance.OffLoading();
			// Hands the results to QuestionController, then marks the AnsweredQuestions group
			// stale so its next load fetches from the server.
			qcontroller.AssignResults(response);
			((AnsweredQuestionsController)TweenableManagerExtension.Group(this, "AnsweredQuestions")).OnAnsweredListUpdated();

			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams.Add("questionId", questionModel.id + string.Empty);

			// Video takes priority over photo. A question with both a video and an image URL is
			// reported as VIDEO, and one with neither is TEXT.
			string questionType = string.Empty;
			if(!string.IsNullOrEmpty(this.questionModel.videoURL)){
				questionType = "VIDEO";
			}
			else if(!string.IsNullOrEmpty(this.questionModel.imageURL)){
				questionType = "PHOTO";
			}
			else {
				questionType = "TEXT";
			}

			eventParams.Add("questionType", questionType);
			eventParams.Add("topic", this.questionModel.category.category);
			eventParams.Add("user", AskSteve.User.current.id);
			DeltaDnaHandler.Instance.RecordEvent("onAnswerQuestion", eventParams);
		}
	}

	public void Error(IApiError error){
		if(error.Response() != null){
			Debug.Log("Error:" + error.Response());
			UIController.Instance.OffLoading();
			// The saved back callback goes to the alert and is then cleared, so a later error does
			// not reuse it.
			AlertController.Instance.Alert(error.Response().ToString(), onBack);
			onBack = null;
		}
	}
}
