/*
 * Reports either a question or a user through one panel. Each Open overload saves the current back
 * callback, blanks back during the show tween and picks which report to send. After the tween it
 * stores the target and points back at Cancel. inTransition makes Open, sending and Cancel ignore
 * calls while a tween or request is running. After a report, success or failure, the panel tweens
 * out, hides, restores the saved back callback and clears it once the alert is dismissed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using AskSteve;

public class ReportPanel : SelectableGroup, ITweenableGroup {

	[SerializeField]
	private string reportMessage = string.Empty;

	[SerializeField]
	private string reportSuceeded;
	[SerializeField]
	private string reportTemplateMessage;
	private System.Action onBack;
	private System.Action reportEvent;

	private QuestionModel question = null;
	private string userId;

	[SerializeField]
	private Text reportText;

	bool inTransition = false;

	/// <summary>
	/// The question is stored only after the show tween finishes; until then inTransition blocks
	/// sending.
	/// </summary>
	public void Open(QuestionModel question) {

		if (inTransition) {
			return;
		}
		inTransition = true;
		
		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();

		this.gameObject.SetActive (true);
		
		reportText.text = reportTemplateMessage;

		reportEvent = ReportQuestion;

		PlaySequence (()=>{
			this.question = question;
			inTransition = false;
			UIController.Instance.SetBackButton (Cancel);
		});

	}

	public void Open(string id) {

		if (inTransition) {
			return;
		}
		inTransition = true;

		onBack = UIController.Instance.GetOnBackButtonCallback ();
		UIController.Instance.SetBackButtonToNull ();

		reportText.text = reportTemplateMessage;

		this.gameObject.SetActive (true);
		reportEvent = ReportUser;

		PlaySequence (()=>{
			userId = id;
			inTransition = false;
			UIController.Instance.SetBackButton (Cancel);
		});
		
	}

	/// <summary>
	/// Keeps the typed message for whichever report is sent.
	/// </summary>
	public void OnValueChange (string val){
		reportMessage = val;
	}

	/// <summary>
	/// Posts the user id, message and stored access token. A JSON object without an "error" key
	/// counts as success; otherwise the "error" value is shown. A non-object reply shows "Unknown
	/// Error", and a transport failure shows w.error.
	/// </summary>
	public void ReportUser()
	{
		if (inTransition) {
			return;
		}
		inTransition = true;

		string url = Api.Instance.GetURLEndpoint ("user/report/user");
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("reported_user_id", userId);
		wwwForm.AddField ("message", reportMessage);
		wwwForm.AddField ("access_token", SecurePlayerPrefs.GetString("access_token"));
		
		this.LoadUrl (url, wwwForm, (WWW w) => {
			if(string.IsNullOrEmpty(w.error)) {
				JSONObject json = new JSONObject(w.text);
				if(json.type == JSONObject.Type.OBJECT) {
					Dictionary<string, string> res = json.ToDictionary();
					
					if (!res.ContainsKey("error")) {
						
						PlaySequenceReverse (()=>{
							inTransition = false;
							// Only the success path clears the message, so after a failure the
							// typed text is kept.
							reportMessage = string.Empty;
							this.gameObject.SetActive(false);
							UIController.Instance.SetBackButton(onBack);
							AlertController.Instance.Alert("User has been reported",delegate {
								onBack = null;
							});
						});
					
					} else {
						
						PlaySequenceReverse (()=>{
							inTransition = false;
							this.gameObject.SetActive(false);
							UIController.Instance.SetBackButton(onBack);
							AlertController.Instance.Alert(res["error"],delegate {
								onBack = null;
							});
						});
					}
				} else {
					PlaySequenceReverse (()=>{
						inTransition = false;
						this.gameObject.SetActive(false);
						UIController.Instance.SetBackButton(onBack);
						AlertController.Instance.Alert("Unknown Error",delegate {
							onBack = null;
						});
					});
				}
			} else {
				PlaySequenceReverse (()=>{
					inTransition = false;
					this.gameObject.SetActive(false);
					UIController.Instance.SetBackButton(onBack);
					AlertController.Instance.Alert(w.error,delegate {
						onBack = null;
					});
				});
			}
			
		});
	}

	public void ReportQuestion()
	{
		if (inTransition) {
			return;
		}
		inTransition = true;

		// A new request component is added for each send. Both callbacks act only when Response()
		// is non-null.
		RequestUserReportQuestionController reportQuestionController = this.gameObject.AddComponent<RequestUserReportQuestionController>();
		reportQuestionController.Report (question.id.ToString (), reportMessage, (IApiSuccess success)=> {
			if(success.Response()!=null){
				PlaySequenceReverse (()=>{
					question = null;
					inTransition = false;
					reportMessage = string.Empty;
					this.gameObject.SetActive(false);
					UIController.Instance.SetBackButton(onBack);
					AlertController.Instance.Alert(reportSuceeded,delegate {
						onBack = null;
					});
				});	
			}
		}, (IApiError error)=> {
			if(error.Response()!=null){
				PlaySequenceReverse (()=>{
					question = null;
					inTransition = false;
					this.gameObject.SetActive(false);
					UIController.Instance.SetBackButton(onBack);
					AlertController.Instance.Alert(error.Response().ToString(),delegate {
						onBack = null;
					});
				});	
			}
		});

	}

	/// <summary>
	/// Runs the event chosen by Open once, then clears it, so further presses do nothing until the
	/// next Open.
	/// </summary>
	public void Report()
	{
		if (reportEvent != null) {
			reportEvent ();
			reportEvent = null;
		}
	}

	/// <summary>
	/// Unlike the report paths, back is restored and onBack cleared at once, without waiting for an
	/// alert.
	/// </summary>
	public void Cancel()
	{
		if (inTransition) {
			return;
		}
		inTransition = true;

		PlaySequenceReverse (()=>{
			question = null;
			UIController.Instance.SetBackButton(onBack);
			onBack = null;
			inTransition = false;
			reportMessage = string.Empty;
			this.gameObject.SetActive(false);
		});	
	}
}
