/*
 * Collects a question and its answers from parallel lists of input fields, keeps a
 * remaining-character label per field, and turns the submit buttons on only while every field is
 * non-empty and within the limit. Submit checks the stored text and connectivity, then asks for
 * confirmation through AlertCreateQuestion with the category's cost for the current question type.
 * The confirmed callback uploads a text, image or video question through uploadQuestion, using
 * media path and bytes from mediaUploader. The back-button callback is saved in Submit and
 * restored when an upload succeeds, fails or is cancelled. On a successful upload, SuccessLogs
 * resets the fields, adjusts the user's balance, refreshes the created-questions list and shows
 * the created alert.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

using AskSteve;


public class QuestionCreatorController : SelectableGroup, ITweenableGroup {

	public enum CreateStep {
		Question,
		Answer
	}

	/// <summary>
	/// Supplies the image or video path and bytes for media questions, and handles the return to
	/// media selection or preview.
	/// </summary>
	public MediaUploadController mediaUploader;

	/// <summary>
	/// fields, inputText and limitLabel are read with the same index. ResetFields loops over
	/// inputText.Count and indexes the other two lists, so they must be at least as long. Submit
	/// reads inputText[0] to [3], so at least four entries are needed.
	/// </summary>
	public List<InputField> fields = new List<InputField>();
	public List<string> inputText = new List<string>();
	/// <summary>
	/// Set by OnSelect and read by UpdateField, so a field's select event must fire before its
	/// change event for the right label to update.
	/// </summary>
	public int currentField = 0;
	public List<Text> limitLabel = new List<Text>();
	/// <summary>
	/// Remaining count shown is characterLimit minus text length: with 255, "abc" shows 252, and
	/// 260 characters show -5.
	/// </summary>
	public int characterLimit = 255;
	public Color limitColor;

	/// <summary>
	/// Cast to int to index buttonGroup, so buttonGroup must be ordered to match the QuestionType
	/// values.
	/// </summary>
	public QuestionType questionType {
		get;
		set;
	}

	public CreateStep step = CreateStep.Question;

	public List<TweenableObjectsController> buttonGroup = new List<TweenableObjectsController>();
	public Button[] submitBtn;
	public Button cancelBtn;
	public LoadingController loadingController;
	public RequestUserAddQuestionController uploadQuestion;

	/// <summary>
	/// Back-button callback captured in Submit and put back after the upload ends or is cancelled.
	/// </summary>
	private System.Action onBack;

	/// <summary>
	/// Refreshes every limit label before the group tween, so text kept from an earlier visit shows
	/// the right count. The type's button group is then tweened with its objects disabled and
	/// re-enabled at the end. After that the caller's callback runs, and finally the cancel button
	/// is enabled only if the tutorial is done.
	/// </summary>
	public override void PlaySequence (System.Action actionCallback)
	{
		for(int i=0;i<limitLabel.Count;i++) {
			limitLabel[i].text = (characterLimit - fields[i].text.Length).ToString ();
		}
		base.PlaySequence (()=>{
			buttonGroup[(int)questionType].DisableObjects();
			buttonGroup[(int)questionType].PlaySequence(()=>{
				buttonGroup[(int)questionType].EnableObjects();
				actionCallback();
				if(!User.current.is_tutorial_done){
					cancelBtn.interactable = false;
				}else{
					cancelBtn.interactable = true;
				}
			});
		});
	}

	/// <summary>
	/// Reverses in the opposite order to PlaySequence: first the type's button group tweens out,
	/// then the base group.
	/// </summary>
	public override void PlaySequenceReverse (System.Action actionCallback)
	{
		buttonGroup [(int)questionType].DisableObjects ();
		buttonGroup [(int)questionType].PlaySequenceReverse (delegate {
			base.PlaySequenceReverse (actionCallback);
		});
	}

	public void OnSelect(int i) {
		currentField = i;
	}

	/// <summary>
	/// Counts come from fields[currentField].text, not from value. For example, 10 characters with
	/// a limit of 255 show 245 in gray.
	/// </summary>
	public void UpdateField(string value) {
		limitLabel[currentField].text = (characterLimit - fields[currentField].text.Length).ToString ();
		if(fields[currentField].text.Length>characterLimit) {
			inputText[currentField] = inputText[currentField];
			limitLabel[currentField].color = limitColor;
		}
		// Only the label colour signals overflow; the over-long value is still stored, and Update
		// keeps submit disabled.
		inputText[currentField] = value;
		if(fields[currentField].text.Length>characterLimit) {
			limitLabel[currentField].color = limitColor;
		} else {
			limitLabel[currentField].color = Color.gray;
		}
	}

	/// <summary>
	/// Runs every frame and stops at the first field that is empty or over the limit; with an empty
	/// fields list, all submit buttons stay enabled.
	/// </summary>
	void Update()
	{
		bool anyLimited = false;
		for(int i=0;i<fields.Count;i++) {
			if(fields[i].text.Length>characterLimit) {
				anyLimited = true;
				break;
			}
			if(string.IsNullOrEmpty(fields[i].text)){
				anyLimited = true;
				break;
			}
		}

		foreach (Button btn in submitBtn) {
			if(anyLimited) {
				btn.interactable = false;
			} else {
				btn.interactable = true;
			}
		}

	}

	/// <summary>
	/// While the tutorial is not done the typed text is kept when leaving.
	/// </summary>
	public void Cancel()
	{
		if(User.current.is_tutorial_done){
			ResetFields();
		}
		UIController.Instance.OnBack();

	}
	/// <summary>
	/// Labels are blanked rather than set to the full count; PlaySequence fills them in again on
	/// the next show.
	/// </summary>
	public void ResetFields()
	{
		for(int i=0;i<inputText.Count;i++) {
			inputText[i] = string.Empty;
			fields[i].text = string.Empty;
			limitLabel[i].text = string.Empty;
		}
	}
	public void BackToMedia()
	{
		ResetFields();
		mediaUploader.BackToMedia ();
	}
	public void ReviewMedia()
	{
		mediaUploader.BackToPreview ();
	}

	/// <summary>
	/// Installed as the back button during a video upload. On confirmation it hides loading, stops
	/// the upload processes and restores the callback saved in Submit.
	/// </summary>
	public void CancelUpload()
	{
		AlertController.Instance.AlertYesNo ("Are you sure you want to cancel your video upload?",()=>{

			loadingController.OffLoading ();
			uploadQuestion.StopProcesses(); 
			UIController.Instance.SetBackButton(onBack);

		}, false);
	}

	public void Submit()
	{

		bool validation = true;

		// Captured before validation, so even a rejected submit replaces the saved callback.
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		// Validation reads inputText, which UpdateField fills, not the fields themselves.
		foreach (string text in inputText) {
			if(string.IsNullOrEmpty(text)){
				validation = false;
				break;
			}
		}

		if (!validation) {
			AlertController.Instance.Alert ("Fill all fields");
		}else if(Application.internetReachability == NetworkReachability.NotReachable) {
			AlertController.Instance.Alert ("No internet connection");
		} else {
			// Runs only after the user confirms the cost alert. parameters is rebuilt on each run,
			// and the questionType key is added only on success.
			System.Action createQuestionCallback = delegate {
				Dictionary<string,object> parameters = new Dictionary<string, object>();
				parameters.Add("topic",Categories.Manager.createCatgory.category);
				parameters.Add("user",User.current.id);
				if(questionType == QuestionType.Text) {
					UIController.Instance.SetBackButtonToNull();
					loadingController.OnLoading ();
					// The first field is passed for both of the first two arguments. inputText[1]
					// to [3] are each followed by the string "10", and the category id is sent as
					// a string.
					uploadQuestion.CreateTextQuestion (
						inputText[0],
						inputText[0],
						Categories.Manager.createCatgory.id.ToString(),
						inputText[1],
						"10",
						inputText[2],
						"10",
						inputText[3],
						"10",
						null,null,
						(IApiSuccess success)=> {
						UIController.Instance.SetBackButton(onBack);
						loadingController.OffLoading ();
						SuccessLogs (success);
						parameters.Add("questionType","TEXT");
						DeltaDnaHandler.Instance.RecordEvent("onCreateQuestion",parameters);
					}, (IApiError error)=> {
						loadingController.OffLoading ();
						UIController.Instance.SetBackButton(onBack);
						// An error with no response object still hides loading and restores back,
						// but shows no alert.
						if (error.Response () != null) {
							System.Action errorAction = delegate {
								ErrorModel errorModel = (ErrorModel)error.Response();
								if(errorModel.code == 100){
									AlertController.Instance.AlertNoMoCash();
								}else{
									AlertController.Instance.Alert (errorModel.message);
								}
							};
							
							// If a yes/no panel is open, it is closed first and the alert is shown
							// from its close callback, so the two panels never overlap.
							if(AlertController.Instance.yesNoMessagePanel.gameObject.activeSelf) {
								AlertController.Instance.CloseYesNoPanel(delegate {
									errorAction();
								});
							} else {
								errorAction();
							}
						}
					});
				} else if (questionType == QuestionType.Image) {
					UIController.Instance.SetBackButtonToNull();
					loadingController.OnLoading ();

					string fullPath = mediaUploader.imagePath;
					string fullFileName = MediaUploadController.GetFullFileName(fullPath);
					string fileName = MediaUploadController.GetFileName(fullFileName);

		Debug.Log ("Image path:"+fullPath);
		Debug.Log("Image Full File Name:"+fullFileName);
		Debug.Log("Image File Name:"+fileName);

		Debug.Log ("mediaUploader.imageBytes:"+mediaUploader.imageBytes.ToString ()+" "+mediaUploader.imageBytes.Length);

					uploadQuestion.CreateImageQuestion (
						inputText[0],
						inputText[0],
						Categories.Manager.createCatgory.id.ToString(),
						inputText[1],
						"10",
						inputText[2],
						"10",
						inputText[3],
						"10",
						null,null,
						mediaUploader.imageBytes,
						fileName+ ".jpg",
						(IApiSuccess success)=> {
							loadingController.OffLoading ();
							UIController.Instance.SetBackButton(onBack);
							SuccessLogs (success);
							parameters.Add("questionType","PHOTO");
							DeltaDnaHandler.Instance.RecordEvent("onCreateQuestion",parameters);
						}, (IApiError error)=> {
							loadingController.OffLoading ();
							UIController.Instance.SetBackButton(onBack);
							if (error.Response () != null) {
								System.Action errorAction = delegate {
									ErrorModel errorModel = (ErrorModel)error.Response();
									if(errorModel.code == 100){
										AlertController.Instance.AlertNoMoCash();
									}else{
										AlertController.Instance.Alert (errorModel.message);
									}
								};

								if(AlertController.Instance.yesNoMessagePanel.gameObject.activeSelf) {
									AlertController.Instance.CloseYesNoPanel(delegate {
										errorAction();
									});
								} else {
									errorAction();
								}
							}
						},(float progress)=>{
							UIController.Instance.UpdateProgress(progress);
						});
				} else {
					UIController.Instance.SetBackButton(CancelUpload);
					loadingController.OnLoading (true);

					string fullPath = mediaUploader.videoPath;
					string fullFileName = MediaUploadController.GetFullFileName(fullPath);

		Debug.Log("Video path:"+fullPath);
		Debug.Log("Video Full File Name:"+fullFileName);
		Debug.Log ("mediaUploader.videoBytes:"+mediaUploader.videoBytes.ToString()+" "+mediaUploader.videoBytes.Length);

					uploadQuestion.CreateVideoQuestion (
						inputText[0],
						inputText[0],
						Categories.Manager.createCatgory.id.ToString(),
						inputText[1],
						"10",
						inputText[2],
						"10",
						inputText[3],
						"10",
						null,null,
						mediaUploader.videoBytes,
						fullFileName,
						(IApiSuccess success)=> {
							loadingController.OffLoading ();
							UIController.Instance.SetBackButton(onBack);
							SuccessLogs (success);
							parameters.Add("questionType","VIDEO");
							DeltaDnaHandler.Instance.RecordEvent("onCreateQuestion",parameters);
						}, (IApiError error)=> {
							loadingController.OffLoading ();
							UIController.Instance.SetBackButton(onBack);
							if (error.Response () != null) {
								System.Action errorAction = delegate {
									ErrorModel errorModel = (ErrorModel)error.Response();
									if(errorModel.code == 100){
										AlertController.Instance.AlertNoMoCash();
									}else{
										AlertController.Instance.Alert (errorModel.message);
									}
								};
								
								if(AlertController.Instance.yesNoMessagePanel.gameObject.activeSelf) {
									AlertController.Instance.CloseYesNoPanel(delegate {
										errorAction();
									});
								} else {
									errorAction();
								}
							}
						},(float progress)=>{
							UIController.Instance.UpdateProgress(progress);
						});
				}
			};

			// Picks the category's cost for the type; a QuestionType outside these three cases
			// shows no confirmation and uploads nothing.
			switch(questionType){
			case QuestionType.Text:
				AlertController.Instance.AlertCreateQuestion(questionType, Categories.Manager.createCatgory.mocashToCreateTextQuestions,createQuestionCallback);
				break;
			case QuestionType.Image:
				AlertController.Instance.AlertCreateQuestion(questionType, Categories.Manager.createCatgory.mocashToCreatePhotoQuestions,createQuestionCallback);
				break;
			case QuestionType.Video:
				AlertController.Instance.AlertCreateQuestion(questionType, Categories.Manager.createCatgory.mocashToCreateVideoQuestions,createQuestionCallback);
				break;
			}
		}

		
	}

	/// <summary>
	/// Does nothing when the response is null; otherwise casts it to QuestionModel, logs it and
	/// finishes the creation flow.
	/// </summary>
	private void SuccessLogs(IApiSuccess success) {
		Debug.Log ("SuccessLogs");
		if (success.Response () != null) {
			Debug.Log ("Success:" + success.Response ());
			QuestionModel questionModel = (QuestionModel)success.Response ();
			Debug.Log ("Ca$hRequired:" + questionModel.moCashRequired);
			Debug.Log ("userCa$h:" + questionModel.userMoCash);

			Debug.Log ("id:" + questionModel.id);
			Debug.Log ("question:" + questionModel.question);
			Debug.Log ("description:" + questionModel.description);

			Debug.Log ("video:" + questionModel.videoURL);

			Debug.Log ("isCommentType:" + questionModel.isCommentType);

			Debug.Log ("=========================================");
			CategoryModel category = questionModel.category;
			Debug.Log ("category id:" + category.id);
			Debug.Log ("category name:" + category.category);
			Debug.Log ("=========================================");

			List<AnswerModel> answers = questionModel.answers;
			foreach(AnswerModel answer in answers){
				Debug.Log ("+++++++++++++++++++++++++++++++++++++++");
				Debug.Log ("answer id:" + answer.id);
				Debug.Log ("answer answer:" + answer.answer);
				Debug.Log ("answer points:" + answer.points);
				Debug.Log ("+++++++++++++++++++++++++++++++++++++++");
			}

			// Clears the form only after a successful creation, so a failed upload keeps what was
			// typed.
			ResetFields();
			Audio.Manager.PlaySfx("SFX/Applause");

			Debug.Log ("You've successfully created a question!\nYou've spent " + UnitsUtility.ConvertNumber(questionModel.moCashRequired) + " Ca$h!");

			// The cost is subtracted locally unless the IAP flag is set. The flag is cleared
			// either way, so it covers only this one creation.
			if(IAP.Manager.isIAP==false){
				Game.Manager.AddUserMocash(-(questionModel.moCashRequired));
			}
			IAP.Manager.isIAP = false;
			
			// Looks up the created-questions group by name so its list reflects the new question.
			CreatedQuestionsController createdQuestionsController = (CreatedQuestionsController)this.Group("CreatedQuestions");
			createdQuestionsController.OnCreatedQuestionListUpdated();

			// The same yes/no-panel check as for errors; the created alert then leads on to
			// OnStevesCategories.
			if(AlertController.Instance.yesNoMessagePanel.gameObject.activeSelf) {
				AlertController.Instance.CloseYesNoPanel(delegate {
					AlertController.Instance.AlertQuestionCreated(questionModel,UIController.Instance.OnStevesCategories);
				});
			} else {
				AlertController.Instance.AlertQuestionCreated(questionModel,UIController.Instance.OnStevesCategories);
			}
		}
	}
}
