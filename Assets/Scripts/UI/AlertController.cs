/*
 * Drives one modal alert overlay that shows a plain message panel, a yes/no panel, or one of
 * several typed pop-ups chosen by AlertType, each shown and hidden with tween sequences. Callers
 * reach it through the static Instance and call an Alert variant. That call fills labels,
 * activates a panel, saves UIController's current back-button handler and installs Close in its
 * place. Closing paths play the reverse tween, restore that handler, deactivate the object and
 * then run any stored callback. The inTransition flag is shared by all open and close paths, so a
 * request made while a tween is running is dropped. Category unlock, category selection and
 * question creation keep their target category and callbacks in fields between the Alert call and
 * the button press that completes them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class AlertController : SelectableGroup, ITweenableGroup {
	/// <summary>
	/// Cached by Awake, so Instance can still return this component after it has deactivated
	/// itself.
	/// </summary>
	private static AlertController instance;

	[SerializeField]
	private GameObject defaultMessagePanel;
	public TweenableObjectsController yesNoMessagePanel;

	/// <summary>
	/// Always indexed by (int)alertType, so the slot order set in the inspector must match the
	/// AlertType values; the Default and YesNo alerts use their own panels instead.
	/// </summary>
	[SerializeField]
	private TweenableObjectsController[] alertPopUp;
	
	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Text alertMessageLabel;

	[SerializeField]
	private Text yesOrNoalertMessageLabel;

	[SerializeField]
	private Text alertNoMoCashLabel;

	[SerializeField]
	private Text alertBuyMocashLabel;

	[SerializeField]
	private Text alertUnlockCategoryHeaderLabel;

	[SerializeField]
	private Text alertUnlockCategoryLabel;

	[SerializeField]
	private Text alertUnlockCategoryPermLabel;

	[SerializeField]
	private Text alertUnlockCategoryTempLabel;

	[SerializeField]
	private Text alertUnlockCategoryExpLabel;

	[SerializeField]
	private Text alertUnlockCategoryHeaderLabelAd;

	[SerializeField]
	private Text alertUnlockCategoryLabelAd;

	[SerializeField]
	private Text alertUnlockCategoryPermLabelAd;

	[SerializeField]
	private Text alertUnlockCategoryTempLabelAd;

	[SerializeField]
	private Text alertUnlockCategoryExpLabelAd;

	[SerializeField]
	private Text alertEarnMoCashLabel;

	[SerializeField]
	private Text alertCreateQuestionLabel;

	[SerializeField]
	private Text alertRewardMessageLabel;

	[SerializeField]
	private Text alertCreateAmount;

	[SerializeField]
	private Text alertRewardAmount;

	[SerializeField]
	private Text alertInititalCashAmount;

	[SerializeField]
	private Text alertSelectCategoryMessage;

	[SerializeField]
	private Text categoryName;

	[SerializeField]
	private Text categoryType;

	[SerializeField]
	private Text categoryTimeRemaining;

	[SerializeField]
	private Text createQuestionCost;

	[SerializeField]
	private Image alertSelectedCategoryIcon;

	[SerializeField]
	private Image alertQuestionTypeIcon;

	[SerializeField]
	private Image alertCategoryIcon;

	[SerializeField]
	private Image alertCategoryIcon2;

	[SerializeField]
	private Image alertCategoryIcon3;

	[SerializeField]
	private string unloCkMessage;

	[SerializeField]
	private string earnMoCashMessage;

	[SerializeField]
	private string notEnoughMoCashToUnlock;

	[SerializeField]
	private string notEnoughMoCashToCreate;

	[SerializeField]
	private string createQuestionMessage;

	[SerializeField]
	private string mocashGiftMessage;

	[SerializeField]
	private string questionTypeMessage;

	[SerializeField]
	private string expiryLabel;

	[SerializeField]
	private string questionUnderReviewMessage;

	[SerializeField]
	private string createdQuestionPopUpMessage;

	[SerializeField]
	private Sprite textQuestion;

	[SerializeField]
	private Sprite imageQuestion;

	[SerializeField]
	private Sprite videoQuestion;

	[SerializeField]
	private GameObject createDetails;

	[SerializeField]
	private GameObject answerDetails;

	/// <summary>
	/// Headlines for the Reward pop-up. One is picked at random each time, so the list needs at
	/// least one entry or the index lookup throws.
	/// </summary>
	[SerializeField]
	private List<string> initialMessages;

	/// <summary>
	/// True from the start of any show or hide until its tween callback finishes; every public open
	/// and close method checks it first.
	/// </summary>
	public bool inTransition {get; private set;}

	/// <summary>
	/// Back-button handler that was active before the overlay took over; restored and nulled when
	/// the overlay closes.
	/// </summary>
	private Action onBackButtonCallback;
	/// <summary>
	/// Runs once after the current pop-up or default panel has finished hiding, then it is cleared.
	/// </summary>
	private Action onDoneAlert;
	private Action onTriggerYes;

	/// <summary>
	/// Panel currently in use; Close and the pop-up button handlers use it to pick which panel to
	/// reverse.
	/// </summary>
	private AlertType alertType;

	private Action onBuyMoCash;
	/// <summary>
	/// Receives (true, server message) on a successful unlock or (false, built message) on error
	/// code 100; cleared after either call.
	/// </summary>
	private Action<bool, string> onUnlockCategory;
	private CategoryProperty categoryToUnlock;

	public CategoryProperty getCategoryToUnlock {
		get {
			return this.categoryToUnlock;
		}
	}

	[SerializeField]
	private GameObject adsButton;

	[SerializeField]
	private GameObject unlockButton;

	[SerializeField]
	private string unlockHeader = "Unlock [Category]";

	/// <summary>
	/// Falls back to a scene search only when Awake has not yet cached the component.
	/// </summary>
	public static AlertController Instance {
		get { 
			if(instance == null) {
				instance = (AlertController)FindObjectOfType(typeof(AlertController));
			}
			return instance; 
		}
	}

	/// <summary>
	/// Caches the instance before hiding the object, because a scene search does not find
	/// components on inactive objects; the overlay then starts closed.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		if(instance == null) {
			instance = (AlertController)FindObjectOfType(typeof(AlertController));
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Toggles both input flags together so the hidden overlay neither takes clicks nor blocks
	/// raycasts to the UI behind it.
	/// </summary>
	public void EnableCanvasGroup (bool isEnabled)
	{
		this.canvasGroup.interactable = isEnabled;
		this.canvasGroup.blocksRaycasts = isEnabled;
	}

	/// <summary>
	/// Returns true if the default panel, the yes/no panel or any typed pop-up is active; for
	/// example, only the Reward pop-up being active still gives true.
	/// </summary>
	public bool isShown() {
		bool inState = false;

		if(defaultMessagePanel.activeSelf)
			inState = true;

		if(yesNoMessagePanel.gameObject.activeSelf)
			inState = true;

		bool panel = false;
		foreach(TweenableObjectsController t in alertPopUp) {
			if(t.gameObject.activeSelf) {
				panel = true;
				break;
			}

		}

		if(panel)
			inState = true;

		return inState;

	}

	/// <summary>
	/// Blocks a second claim while the request is in flight; the response callback resets it on
	/// both the success and the error path.
	/// </summary>
	private bool isClaiming;

	public void ClaimMoCash(Action onButtonPress) {
		
		if (isClaiming) {
			return;
		}
		isClaiming = true;

		// The stored access token is passed as a query parameter on the endpoint.
		string url = Api.Instance.GetURLEndpoint("initial/mocash?access_token=" + SecurePlayerPrefs.GetString("access_token"));
		UIController.Instance.OnLoading();
		WWWExt client = new WWWExt(url, null, (w)=>{
			UIController.Instance.OffLoading();

			if(string.IsNullOrEmpty(w.error)){
				// A response without a transport error can still carry an "error" key; that case
				// is only logged and shows no pop-up.
				Dictionary<string, object> json = JalsaLio.MiniJSON.Json.Deserialize(w.text) as Dictionary<string, object>;
				if(json.ContainsKey("error")){
					Debug.Log(json["error"].ToString());
				}else{				
					// Set before the pop-up opens, so the caller's action runs when the
					// initial-cash pop-up is closed.
					this.onDoneAlert = onButtonPress;

					ParticleExtension.PlayParticle(this, "Cash");
					AlertInititalMoCash(AskSteve.User.current.intialCash);
					// The local balance is replaced with the user's initial cash, not added to it.
					Game.Manager.MoCash = AskSteve.User.current.intialCash;
				}
			}else {
				Debug.Log(w.error);
			}
			
			isClaiming = false;
		});
	}

	/// <summary>
	/// Shows the plain message panel without a callback. It is refused while a tween runs, while
	/// the default panel is already up, or while any typed pop-up is active.
	/// </summary>
	public void Alert(string message) {
		
		if (this.inTransition || defaultMessagePanel.activeSelf) {
			return;
		}

		bool inState = false;
		foreach(TweenableObjectsController t in alertPopUp) {

			if(t.gameObject.activeSelf) {
				inState = true;
				break;
			}

		}

		if(inState) {
			return;
		}
			
		this.inTransition = true;
		alertType = AlertType.Default;

		this.alertMessageLabel.text = message;
		this.gameObject.SetActive(true);

		this.defaultMessagePanel.SetActive(true);
		this.PlaySequence(() => {
			this.EnableCanvasGroup(true);

			// The back handler is captured and replaced only after the show tween completes, so
			// pressing back during the tween leaves the old handler in place.
			this.onBackButtonCallback = UIController.Instance.GetOnBackButtonCallback();
			UIController.Instance.SetBackButtonToNull();

			UIController.Instance.SetBackButton(this.Close);
			this.inTransition = false;

		});
	}

	private Action alertNoCallback;

	/// <summary>
	/// The guards are checked before the no-callback is stored, so a refused call does not replace
	/// the one pending for an open yes/no panel.
	/// </summary>
	public void AlertYesNo(string message, Action callback, Action closeCallback, bool onstartCallback = false) {

		if (this.inTransition || defaultMessagePanel.activeSelf || yesNoMessagePanel.gameObject.activeSelf) {
			return;
		}

		this.alertNoCallback = closeCallback;

		AlertYesNo(message,callback,onstartCallback);
	}

	/// <summary>
	/// When true, TriggerYes runs the yes callback at once, before the hide tween; when false, it
	/// runs after the panel has hidden.
	/// </summary>
	private bool onstartCallback;

	public void AlertYesNo(string message, Action callback, bool onstartCallback = false) {

		if (this.inTransition || defaultMessagePanel.activeSelf || yesNoMessagePanel.gameObject.activeSelf) {
			return;
		}

		bool inState = false;
		foreach(TweenableObjectsController t in alertPopUp) {

			if(t.gameObject.activeSelf) {
				inState = true;
				break;
			}

		}

		if(inState) {
			return;
		}

		this.inTransition = true;

		alertType = AlertType.YesNo;

		this.onTriggerYes = callback;
		this.onstartCallback = onstartCallback;

		// Unlike Alert(string), this path captures and clears the back handler before the tween,
		// and installs Close only once the tween ends.
		this.onBackButtonCallback = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();

		this.yesOrNoalertMessageLabel.text = message;
		this.gameObject.SetActive(true);

		this.yesNoMessagePanel.gameObject.SetActive(true);

		this.yesNoMessagePanel.PlaySequence(() => {
			this.EnableCanvasGroup(true);

			this.inTransition = false;
			UIController.Instance.SetBackButton(this.Close);
		});
	}

	/// <summary>
	/// Hides the yes/no panel and runs the yes callback once. Both timing branches clear
	/// onTriggerYes and alertNoCallback, so a yes never also fires the no callback.
	/// </summary>
	public void TriggerYes ()
	{
		if (this.inTransition) {
			return;
		}

		this.inTransition = true;

		Action updateBackButton = () => {
			UIController.Instance.SetBackButton(this.onBackButtonCallback);
			this.onBackButtonCallback = null;
		};

		if(onstartCallback && onTriggerYes != null)
		{
			this.onTriggerYes();
			onTriggerYes = null;
			alertNoCallback = null;
		}

		yesNoMessagePanel.PlaySequenceReverse(()=>{
			EnableCanvasGroup(false);

			updateBackButton();

			inTransition= false;

			yesNoMessagePanel.gameObject.SetActive(false);

			this.gameObject.SetActive(false);

			// The !onstartCallback check stops a second run when the callback already fired at the
			// start.
			if(this.onTriggerYes != null && !onstartCallback) {
				this.onTriggerYes();
				this.onTriggerYes = null;
				alertNoCallback = null;
			}
		});

	}
	
	/// <summary>
	/// Depends on selectedQuestion and selectedCategory left by an earlier selection. Non-video
	/// questions show the cash cost, and video shows the store price tag unless the category has
	/// free uses left. A zero moCashRequired then overrides every case with freeCreateMessage.
	/// </summary>
	public void AlertQuestionCreated(QuestionModel question, Action action) {
		string msg = string.Empty;
		if(selectedQuestion != QuestionType.Video)
			msg = createdQuestionPopUpMessage.Replace("[Cash]", UnitsUtility.ConvertNumber(question.moCashRequired) + " CA$H");
		else{
			if(selectedCategory.isFree <= 0)
				msg = createdQuestionPopUpMessage.Replace("[Cash]", IAP.Manager.GetItem(selectedCategory.id, IAP.ItemType.Question).PriceTag);
			else
				msg = "isFree";
		}

		if(question.moCashRequired == 0) {
			msg = freeCreateMessage;
		}

		Alert(msg, action);
	}

	/// <summary>
	/// The [Topic] placeholder is replaced with the question's category name.
	/// </summary>
	public void AlertQuestionPendingApproval(QuestionModel question) {
		string msg = this.questionUnderReviewMessage.Replace("[Topic]", question.category.category);

		Alert(msg);
	}

	public void AlertCategory(string categoryName, int catgoryPrice, Sprite icon) {

		this.alertUnlockCategoryHeaderLabel.text = unlockHeader.Replace("[Category]", categoryName);

		// The [Category] placeholder in the unlock text is replaced with the given name.
		string msg = this.unloCkMessage.Replace("[Category]", categoryName);

		if (icon != null) {
			// Builds a new sprite over the whole texture, centred pivot, 80 pixels per unit, then
			// sizes the image to it; without an icon a new blank 120x120 texture is used.
			this.alertCategoryIcon.sprite = Sprite.Create(icon.texture, new Rect(0,0, icon.texture.width ,icon.texture.height), new Vector2(0.5f, 0.5f), 80);
			this.alertCategoryIcon.SetNativeSize();
		} else {
			var texture = new Texture2D(120, 120);
			this.alertCategoryIcon.sprite = Sprite.Create(texture, new Rect(0,0, texture.width ,texture.height), new Vector2(0.5f, 0.5f), 80);
			this.alertCategoryIcon.SetNativeSize();
		}

		this.Alert(msg, AlertType.UnlockCategory);

	}

	/// <summary>
	/// Fills both the normal and the ad-unlock pop-ups, then opens one of them. It stores the
	/// category and result callback for UnlockCategory or CategoryAdUnlock to use.
	/// </summary>
	public void AlertCategory(CategoryProperty categoryProperty, Action<bool, string> successCallback) {

		string txt = string.Empty;

		alertUnlockCategoryHeaderLabel.text = unlockHeader.Replace("[Category]", categoryProperty.category);

		// Coming from one of the four question-creation screens selects the ask-question lock
		// text; any other previous state selects the trending lock text.
		if (UIController.Instance.Previous == UIState.OnYourDilemma || UIController.Instance.Previous == UIState.OnTextQuestion || UIController.Instance.Previous == UIState.OnVideoQuestion || UIController.Instance.Previous == UIState.OnPhotoQuestion) {
			txt = categoryProperty.ask_question_lock_description;
		} else {
			txt = categoryProperty.whats_trending_lock_description;
		}
		// The temporary price and the expiry text go to both variants; the permanent price is
		// written only to the normal pop-up.
		alertUnlockCategoryTempLabel.text = UnitsUtility.ConvertNumber(categoryProperty.mocashToTempUnlock) + " CA$H";
		alertUnlockCategoryTempLabelAd.text = UnitsUtility.ConvertNumber(categoryProperty.mocashToTempUnlock) + " CA$H";
		alertUnlockCategoryPermLabel.text = UnitsUtility.ConvertNumber(categoryProperty.mocashToUnlock) + " CA$H";

		alertUnlockCategoryExpLabel.text = expiryLabel.Replace("[Expiration]", categoryProperty.temp_expiration);
		alertUnlockCategoryExpLabelAd.text = expiryLabel.Replace("[Expiration]", categoryProperty.temp_expiration);

		if (categoryProperty.sprite != null) {
			Debug.Log("has texture");

			alertCategoryIcon.sprite =  Sprite.Create(categoryProperty.sprite.texture, new Rect(0,0, categoryProperty.sprite.texture.width ,categoryProperty.sprite.texture.height), new Vector2(0.5f, 0.5f), 80);
			alertCategoryIcon.SetNativeSize();

			// The third icon shares the same sprite object rather than creating another.
			alertCategoryIcon3.sprite = alertCategoryIcon.sprite;
			alertCategoryIcon3.SetNativeSize();
		} else {
			Debug.Log("No texture");
			var texture = new Texture2D(120, 120);
			alertCategoryIcon.sprite =  Sprite.Create(texture, new Rect(0,0, texture.width ,texture.height), new Vector2(0.5f, 0.5f), 80);
			alertCategoryIcon.SetNativeSize();

			alertCategoryIcon3.sprite = alertCategoryIcon.sprite;
			alertCategoryIcon3.SetNativeSize();
		}

		categoryToUnlock = categoryProperty;
		onUnlockCategory = successCallback;

		// is_video_ads equal to 1 selects the ad pop-up; any other value selects the normal unlock
		// pop-up.
		if(categoryToUnlock.is_video_ads == 1)
			this.Alert(txt, AlertType.UnlockCategoryAds);
		else
			this.Alert(txt, AlertType.UnlockCategory);

	}

	/// <summary>
	/// Prepares the select-category pop-up. Create mode shows the cost and type for the chosen
	/// question type, and answer mode shows the answer details instead. It then opens the pop-up
	/// with the countdown.
	/// </summary>
	public void AlertSelectCategory(CategoryProperty categoryProperty, bool onAnswerQuestion, QuestionType questionType, Action callback) {

		// Stops any countdown already running, because Alert starts a new one for SelectCategory
		// and two would otherwise update the same label.
		StopCoroutine("OnRemainingTimeTimer");

		if(onAnswerQuestion == false) {
			switch (questionType) {
			case QuestionType.Text:
				selectedQuestion = QuestionType.Text;
				this.createQuestionCost.text = UnitsUtility.ConvertNumber(categoryProperty.mocashToCreateTextQuestions) + " CA$H";
				if(categoryProperty.mocashToCreateTextQuestions == 0)
					this.createQuestionCost.text = "Free";
				this.categoryType.text = questionTypeMessage.Replace("[questionType]", "Text");
				break;
			case QuestionType.Image:
				selectedQuestion = QuestionType.Image;
				this.createQuestionCost.text = UnitsUtility.ConvertNumber(categoryProperty.mocashToCreatePhotoQuestions) + " CA$H";
				if(categoryProperty.mocashToCreatePhotoQuestions == 0)
					this.createQuestionCost.text = "Free";
				this.categoryType.text = questionTypeMessage.Replace("[questionType]", "Image");
				
				break;
			case QuestionType.Video:
				selectedQuestion = QuestionType.Video;

				// The video cost is the price tag of the store question item whose Id equals the
				// category id; if none match, the label keeps its earlier text.
				foreach(IAPItems i in IAP.Manager.Question)
				{
					if(i.Id == categoryProperty.id)
					{
						this.createQuestionCost.text = i.PriceTag;
					}
				}

				// Either a zero cash cost or remaining free uses (isFree above 0) shows "Free".
				if(categoryProperty.mocashToCreateVideoQuestions == 0 || categoryProperty.isFree > 0 )
					this.createQuestionCost.text = "Free";
				this.categoryType.text = questionTypeMessage.Replace("[questionType]", "Video");
				break;
			}

			this.createDetails.SetActive(true);
			this.answerDetails.SetActive(false);
		} else {
			this.createDetails.SetActive(false);
			this.answerDetails.SetActive(true);
		}

		bool sameCategory = false;
		if(selectedCategory != null)
			sameCategory = selectedCategory.category == categoryProperty.category;

		this.categoryName.text = categoryProperty.category;

		// Fractional minutes are dropped, then split into hours and padded minutes: 125.9 minutes
		// gives totalMin 125 and "2:05".
		int totalMin = (int)categoryProperty.timeSpan.TotalMinutes;
		string hourMin = string.Format("{0}:{1:00}", totalMin / 60, totalMin % 60);
		this.categoryTimeRemaining.text = hourMin;

		timeSpan = categoryProperty.timeSpan;

		// Kept for the countdown, CreateQuestion, AlertCreateQuestion and AlertQuestionCreated,
		// which all read this field.
		selectedCategory = categoryProperty;

		string msg = string.Empty;

		if (UIController.Instance.Previous == UIState.OnYourDilemma || UIController.Instance.Previous == UIState.OnTextQuestion || UIController.Instance.Previous == UIState.OnVideoQuestion || UIController.Instance.Previous == UIState.OnPhotoQuestion) {
			msg = categoryProperty.ask_question_description;
		} else {
			msg = categoryProperty.whats_trending_description;
		}
	
		if(categoryProperty.sprite != null)
		{
			alertSelectedCategoryIcon.sprite =  Sprite.Create(categoryProperty.sprite.texture, new Rect(0,0, categoryProperty.sprite.texture.width ,categoryProperty.sprite.texture.height), new Vector2(0.5f, 0.5f), 80);
			alertSelectedCategoryIcon.SetNativeSize();
		}else{	
			var texture = new Texture2D(120, 120);
			alertSelectedCategoryIcon.sprite =  Sprite.Create(texture, new Rect(0,0, texture.width ,texture.height), new Vector2(0.5f, 0.5f), 80);
			alertSelectedCategoryIcon.SetNativeSize();
		}

		selectCategoryCallback = callback;

		Action onBack = UIController.Instance.GetOnBackButtonCallback();

		UIController.Instance.SetBackButtonToNull();

		UIController.Instance.SetBackButton(onBack);
		this.Alert(msg, AlertType.SelectCategory);

	}

	/// <summary>
	/// Once per second it re-reads the selected category's remaining minutes and redraws the label.
	/// When the count reaches zero while the pop-up is still active, it marks the category locked
	/// (isLocked = 1) and closes the pop-up. With no selected category the loop is skipped and it
	/// goes straight to that check.
	/// </summary>
	IEnumerator OnRemainingTimeTimer(){
		int totalMin = 0;
		if(selectedCategory != null)
			totalMin = (int)selectedCategory.timeSpan.TotalMinutes;
		while (totalMin > 0) {
			yield return new WaitForSeconds (1);
			if(selectedCategory != null)
			{
				totalMin = (int)selectedCategory.timeSpan.TotalMinutes;
				string hourMin = string.Format("{0}:{1:00}", totalMin / 60, totalMin % 60);
				this.categoryTimeRemaining.text = hourMin;
			}
			
		}

		// The activeSelf check stops a stale countdown from closing a different alert.
		if(totalMin <= 0 && alertPopUp[(int)alertType].gameObject.activeSelf)
		{
			if(selectedCategory != null)
				selectedCategory.isLocked = 1;
			Close();
			StopCoroutine("OnRemainingTimeTimer");
		}
	}

	/// <summary>
	/// Acts only when a typed pop-up is current. It restores the back handler, hides the pop-up,
	/// runs onDoneAlert, then sends the unlock request with transactionType passed through. The
	/// result callback is called only on error code 100 or a non-empty success message. Other
	/// errors are shown as a plain alert.
	/// </summary>
	public void UnlockCategory(int transactionType) {
		if (alertType != AlertType.Default) {

			if (this.inTransition) {
				return;
			}

			this.inTransition = true;


			UIController.Instance.SetBackButton(this.onBackButtonCallback);
			this.onBackButtonCallback = null;

			this.alertPopUp[(int)alertType].PlaySequenceReverse(() => {

				this.EnableCanvasGroup(false);

				if (this.onDoneAlert != null) {
					this.onDoneAlert();
					this.onDoneAlert = null;
				}

				this.inTransition = false;

				this.alertPopUp[(int)alertType].gameObject.SetActive(false);
				this.gameObject.SetActive(false);

				if (this.onUnlockCategory != null) {
					
					UIController.Instance.OnLoading();

					Categories.Manager.UnLockCategory(this.categoryToUnlock, (success, error) => {

						UIController.Instance.OffLoading();

						if (error != null) {
							if (error.code == 100) {
								// [value] is filled from the temporary unlock price and [Category]
								// from the category name.
								string msg = this.notEnoughMoCashToUnlock.Replace("[value]", UnitsUtility.ConvertNumber(this.categoryToUnlock.mocashToTempUnlock).ToString());
								msg = msg.Replace("[Category]", this.categoryToUnlock.category);

								// The second icon is built here from the category sprite, or a
								// blank 120x120 texture, so the caller's follow-up screen can show
								// it.
								if (categoryToUnlock.sprite != null) {
									alertCategoryIcon2.sprite = Sprite.Create(categoryToUnlock.sprite.texture , new Rect(0, 0, categoryToUnlock.sprite.texture.width, categoryToUnlock.sprite.texture.height), new Vector2(0.5f, 0.5f), 80);
									alertCategoryIcon2.SetNativeSize();
								} else {
									var texture = new Texture2D(120, 120);
									alertCategoryIcon2.sprite = Sprite.Create(texture , new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 80);
									alertCategoryIcon2.SetNativeSize();
								}

								this.onUnlockCategory(false, msg);
								this.onUnlockCategory = null;
							} else {
								this.Alert(error.message);		
							}
							
						} else if (!String.IsNullOrEmpty(success)) {
							
							this.onUnlockCategory(true, success);
							this.onUnlockCategory = null;

						}

					}, transactionType);
				}

			});
		}
	}

	/// <summary>
	/// Same hide-then-request flow as UnlockCategory, but the unlock goes through the ad manager.
	/// </summary>
	public void CategoryAdUnlock() {

		// Set before any guard, so the flag is set even when the call is refused.
		Categories.Manager.isadUnlock = true;

		if (alertType != AlertType.Default) {

			if (this.inTransition) {
				return;
			}

			this.inTransition = true;


			UIController.Instance.SetBackButton(this.onBackButtonCallback);
			this.onBackButtonCallback = null;

			this.alertPopUp[(int)alertType].PlaySequenceReverse(() => {

				this.EnableCanvasGroup(false);

				if (this.onDoneAlert != null) {
					this.onDoneAlert();
					this.onDoneAlert = null;
				}

				this.inTransition = false;

				this.alertPopUp[(int)alertType].gameObject.SetActive(false);
				this.gameObject.SetActive(false);

				if (this.onUnlockCategory != null) {
					
					UIController.Instance.OnLoading();

					AskSteveAds.Manager.AdUnlock(this.categoryToUnlock, (success, error) => {

						UIController.Instance.OffLoading();

						if (error != null) {
							if (error.code == 100) {
								string msg = this.notEnoughMoCashToUnlock.Replace("[value]", UnitsUtility.ConvertNumber(this.categoryToUnlock.mocashToTempUnlock).ToString());
								msg = msg.Replace("[Category]", this.categoryToUnlock.category);

								if (categoryToUnlock.sprite != null) {
									alertCategoryIcon2.sprite = Sprite.Create(categoryToUnlock.sprite.texture , new Rect(0, 0, categoryToUnlock.sprite.texture.width, categoryToUnlock.sprite.texture.height), new Vector2(0.5f, 0.5f), 80);
									alertCategoryIcon2.SetNativeSize();
								} else {
									var texture = new Texture2D(120, 120);
									alertCategoryIcon2.sprite = Sprite.Create(texture , new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 80);
									alertCategoryIcon2.SetNativeSize();
								}


								this.onUnlockCategory(false, msg);
								this.onUnlockCategory = null;
							} else {
								this.Alert(error.message);		
							}
							
						} else if (!String.IsNullOrEmpty(success)) {
							
							this.onUnlockCategory(true, success);
							this.onUnlockCategory = null;

						}

					});
				}

			});
		}
	}

	/// <summary>
	/// Hides the current pop-up and runs selectCategoryCallback once; unlike the other handlers it
	/// does not run onDoneAlert.
	/// </summary>
	public void SelectCategory() {

		if (this.inTransition) {
			return;
		}
		this.inTransition=  true;

		UIController.Instance.SetBackButton(this.onBackButtonCallback);
		this.onBackButtonCallback = null;

		alertPopUp[(int)alertType].PlaySequenceReverse (() => {

			this.EnableCanvasGroup(false);

			this.inTransition = false;

			alertPopUp[(int)alertType].gameObject.SetActive(false);
			this.gameObject.SetActive(false);

			if(this.selectCategoryCallback != null) {
				
				this.selectCategoryCallback();
				this.selectCategoryCallback = null;
			}
		});
	}

	/// <summary>
	/// After the pop-up hides and onDoneAlert runs, the shop screen is opened.
	/// </summary>
	public void BuyMoCash() {

		if (this.inTransition) {
			return;
		}

		this.inTransition = true;

		UIController.Instance.SetBackButton(this.onBackButtonCallback);
		this.onBackButtonCallback = null;

		alertPopUp[(int)alertType].PlaySequenceReverse (() => {
			
			this.EnableCanvasGroup(false);

			if (this.onDoneAlert != null) {
				this.onDoneAlert();
				this.onDoneAlert = null;
			}

			this.inTransition = false;

			alertPopUp[(int)alertType].gameObject.SetActive(false);
			this.gameObject.SetActive(false);

			UIController.Instance.OnShop();
		});
	}

	/// <summary>
	/// The amount is shown alone; the Reward branch of Alert adds a random headline.
	/// </summary>
	public void AlertRewardDailyMocash(int earnedMoCash) {
		
		string msg = UnitsUtility.ConvertNumber(earnedMoCash) + " CA$H";

		Alert(msg, AlertType.Reward);
	}

	public void AlertEarnMoCash(int earnedMoCash) {
		
		// The [value] placeholder is replaced with the formatted amount.
		string msg = this.earnMoCashMessage.Replace("[value]", UnitsUtility.ConvertNumber(earnedMoCash).ToString());

		Alert(msg, AlertType.EarnMoCash);
	}

	public void AlertInititalMoCash(int intialMocash) {
		
		string msg = UnitsUtility.ConvertNumber(intialMocash).ToString();

		Alert(msg, AlertType.InitialMoCash);
	}

	/// <summary>
	/// Same as the one-argument version, but the action runs when the pop-up is closed.
	/// </summary>
	public void AlertEarnMoCash(int earnedMoCash, Action onbuttonPress) {

		string msg = this.earnMoCashMessage.Replace("[value]", UnitsUtility.ConvertNumber(earnedMoCash).ToString());

		this.onDoneAlert= onbuttonPress;

		Alert(msg, AlertType.EarnMoCash);
	}

	public void AlertMoCashGift(int earnedMoCash, Action onbuttonPress) {
		
		// The placeholder here is the literal "[received CA$H]".
		string msg = this.mocashGiftMessage.Replace("[received CA$H]", UnitsUtility.ConvertNumber(earnedMoCash).ToString());

		this.onDoneAlert= onbuttonPress;

		Alert(msg, AlertType.Reward);
	}

	/// <summary>
	/// Uses the inspector's not-enough-cash-to-create text as the message.
	/// </summary>
	public void AlertNoMoCash() {

		Alert(this.notEnoughMoCashToCreate, AlertType.NoMoCash);
	}
	
	public void AlertNoMoCash(string errorMessage) {

		Alert(errorMessage, AlertType.NoMoCash);
	}

	/// <summary>
	/// The action runs when this pop-up is closed through Close.
	/// </summary>
	public void AlertNoMoCash(string errorMessage, Action onbuttonPress) {

		this.onDoneAlert= onbuttonPress;
		
		Alert(errorMessage, AlertType.NoMoCash);
	}

	/// <summary>
	/// Alert installs Close as the back handler; it is then replaced with CloseLogout, which clears
	/// onDoneAlert first, so back dismisses without running the logout action.
	/// </summary>
	public void AlertLogout(Action onbuttonPress)
	{
		this.onDoneAlert = onbuttonPress;
		this.Alert(string.Empty, AlertType.Logout);
		UIController.Instance.SetBackButton(this.CloseLogout);
	}

	/// <summary>
	/// Same pattern as AlertLogout: back goes to CloseExitPopup, which drops the exit action before
	/// closing.
	/// </summary>
	public void AlertExit(Action onbuttonPress)
	{
		this.onDoneAlert = onbuttonPress;
		this.Alert(string.Empty, AlertType.ExitApp);
		UIController.Instance.SetBackButton(this.CloseExitPopup);
	}

	/// <summary>
	/// Used by AlertQuestionCreated whenever the question's required cash is zero.
	/// </summary>
	public string freeCreateMessage;

	/// <summary>
	/// Closes the create pop-up first and then continues in the close callback. For video, one free
	/// use is consumed if any remain; otherwise the store purchase runs and createCallback fires
	/// only on success. Non-video questions run createCallback right after the pop-up hides.
	/// </summary>
	public void CreateQuestion() {

		if (selectedQuestion == QuestionType.Video) {
			Close(() => {

				if(selectedCategory.isFree > 0 ) {
					selectedCategory.isFree--;

					if (createCallback != null) {
						createCallback();
						createCallback = null;
					}

				}else {
					UIController.Instance.OnLoading();

					IAP.Manager.SelectItem(selectedCategory.id, (id, success, successMessage, errorMessage) => {
						UIController.Instance.OffLoading();
						
						if(!success) {
							// This runs after Close has finished, so inTransition is already false
							// and the error alert can open.
							Instance.Alert(errorMessage);
						} else if (success) {

							// The flag is set before createCallback runs, so the callback can read
							// it.
							IAP.Manager.isIAP = true;

							if (createCallback != null) {
								createCallback();
								createCallback = null;
							}
						}
					}, IAP.ItemType.Question);
				}
			});
		} else {
			Close(() => {
				if (createCallback != null) {
					createCallback();
					createCallback = null;
				}
			});
		}
	}

	private Action selectCategoryCallback;
	private TimeSpan timeSpan;
	private CategoryProperty selectedCategory;
	private QuestionType selectedQuestion;

	/// <summary>
	/// Formats the cost with "#,#": 12500 becomes "12,500 CA$H". For video, the store price tag is
	/// used, or "Free" while free uses remain. A zero mocash always ends as "Free", which also
	/// covers "#,#" giving an empty string for 0.
	/// </summary>
	public void AlertCreateQuestion(QuestionType questionType, int mocash, Action callback) {
		
		string msg = this.createQuestionMessage;
		string mocashValue = "[value] CA$H";
		mocashValue = mocashValue.Replace("[value]", mocash.ToString("#,#"));

		switch (questionType) {
		case QuestionType.Text:
			alertQuestionTypeIcon.sprite = textQuestion;
			
			msg = msg.Replace("[questionType]","Text");
			break;
		case QuestionType.Image:
			alertQuestionTypeIcon.sprite = imageQuestion;
			msg = msg.Replace("[questionType]","Image");
			break;
		case QuestionType.Video:
			alertQuestionTypeIcon.sprite = videoQuestion;
			msg = msg.Replace("[questionType]","Video");

			foreach(IAPItems i in IAP.Manager.Question)
			{
				if(i.Id == selectedCategory.id)
				{
					mocashValue = selectedCategory.isFree <= 0 ? i.PriceTag : "Free";
				}
			}

			break;
		}

		if(mocash == 0)
		{
			mocashValue = "Free";
		}

		alertQuestionTypeIcon.SetNativeSize();

		alertCreateAmount.text = mocashValue;

		createCallback = callback;

		Alert(msg, AlertType.CreateQuestion);
	}

	private Action createCallback;

	/// <summary>
	/// Opens a typed pop-up; the Default type is passed to the plain panel overload. The back
	/// handler is captured and Close installed at once, before the tween. Logout and ExitApp write
	/// no label.
	/// </summary>
	public void Alert(string message, AlertType alert) {

		if (alert != AlertType.Default) {

			if (this.inTransition) {
				return;
			}

			this.inTransition = true;

			this.alertType = alert;

			this.onBackButtonCallback = UIController.Instance.GetOnBackButtonCallback();
			UIController.Instance.SetBackButton(this.Close);

			this.EnableCanvasGroup(true);

			switch (alert) {
			case AlertType.UnlockCategoryAds:
				alertUnlockCategoryLabelAd.text = message;
				break;
			case AlertType.UnlockCategory:
				this.alertUnlockCategoryLabel.text = message;
				break;
			case AlertType.BuyMocash:
				this.alertBuyMocashLabel.text = message;
				break;
			case AlertType.EarnMoCash:
				this.alertEarnMoCashLabel.text = message;
				break;
			case AlertType.NoMoCash:
				this.alertNoMoCashLabel.text = message;
				break;
			case AlertType.CreateQuestion:
				this.alertCreateQuestionLabel.text = message;
				break;
			case AlertType.Reward:
				// Random.Range with int arguments excludes the upper bound, so the index runs from
				// 0 to Count - 1.
				int randomMessage = UnityEngine.Random.Range(0, initialMessages.Count);
				Debug.LogError(initialMessages.Count);
				Debug.LogError("random: " + randomMessage);
				this.alertRewardMessageLabel.text = initialMessages[randomMessage];
				this.alertRewardAmount.text = message;
				break;
			case AlertType.InitialMoCash:
				this.alertInititalCashAmount.text = message;
				break;
			case AlertType.SelectCategory:
				// The object is activated before StartCoroutine, because Unity cannot start a
				// coroutine on an inactive object.
				this.gameObject.SetActive(true);
				this.alertSelectCategoryMessage.text = message;
				StartCoroutine("OnRemainingTimeTimer");
				break;
			}

			if(!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			// The default panel is hidden so it cannot show behind the typed pop-up.
			this.defaultMessagePanel.SetActive(false);
			this.alertPopUp[(int)alert].gameObject.SetActive(true);

			this.alertPopUp[(int)alert].PlaySequence(() => {
				this.EnableCanvasGroup(true);

				this.inTransition = false;
			});

		} else {
			this.Alert(message);
		}

	}

	/// <summary>
	/// Shows the plain panel with an action to run on close. It checks only inTransition, not
	/// whether a panel is already open. The action is stored only when the show tween ends.
	/// </summary>
	public void Alert(string message, Action onbuttonPress) {

		if (this.inTransition) {
			Debug.Log("Alert in transition");
			return;
		}

		this.inTransition = true;
		this.onBackButtonCallback = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();

		this.alertMessageLabel.text = message;

		this.alertType = AlertType.Default;


		this.defaultMessagePanel.SetActive(true);
		this.gameObject.SetActive(true);
		this.PlaySequence(() => {
			UIController.Instance.SetBackButton(this.Close);
			this.onDoneAlert = onbuttonPress;
			this.inTransition = false;
			Debug.Log("inTransition:" + this.inTransition);
			this.EnableCanvasGroup(true);
		});

	}

	/// <summary>
	/// Hides whichever panel alertType names and restores the back handler. A typed pop-up runs
	/// onDoneAlert then closeCallback. The default panel runs onDoneAlert, and the yes/no panel
	/// runs alertNoCallback. In each case inTransition is cleared before the callbacks, so they can
	/// open another alert.
	/// </summary>
	public void Close(Action closeCallback) {

		if (this.inTransition) {
			return;
		}

		this.inTransition = true;

		Action updateBackButton = () => {
			UIController.Instance.SetBackButton(this.onBackButtonCallback);
			this.onBackButtonCallback = null;
		};

		if (alertType != AlertType.Default && alertType != AlertType.YesNo) {

			alertPopUp[(int)alertType].PlaySequenceReverse(() => {

				this.EnableCanvasGroup(false);

				updateBackButton();

				this.inTransition = false;

				alertPopUp[(int)alertType].gameObject.SetActive(false);
				this.gameObject.SetActive(false);

				if (this.onDoneAlert != null) {
					this.onDoneAlert();
					this.onDoneAlert = null;
				}

				if (closeCallback != null && closeCallback != null) {
					closeCallback();
					closeCallback = null;
				}
			});
		} else if(alertType == AlertType.Default) {

			PlaySequenceReverse(() => {

				this.EnableCanvasGroup(false);
				this.inTransition = false;


				if (this.onDoneAlert != null) {
					this.onDoneAlert();
					this.onDoneAlert = null;
				}

				updateBackButton();

				// The default panel is deactivated after the callback, so the callback sees the
				// overlay object still active.
				this.defaultMessagePanel.SetActive(false);

				this.gameObject.SetActive(false);
			});
		}else {	
			Debug.Log("Close");
			yesNoMessagePanel.PlaySequenceReverse(()=>{
				EnableCanvasGroup(false);
			
				updateBackButton();

				inTransition= false;

				yesNoMessagePanel.gameObject.SetActive(false);

				gameObject.SetActive(false);

				if(this.alertNoCallback != null) {	
					this.alertNoCallback();
					this.alertNoCallback = null;
				}

			});
		}

	}

	/// <summary>
	/// Hides the yes/no panel without running either stored callback and then invokes the given
	/// callback unconditionally, so it must not be null.
	/// </summary>
	public void CloseYesNoPanel(Action callback) {
		
		if (this.inTransition) {
			return;
		}

		this.inTransition = true;

		Action updateBackButton = () => {
			UIController.Instance.SetBackButton(this.onBackButtonCallback);
			this.onBackButtonCallback = null;
		};
		
		yesNoMessagePanel.PlaySequenceReverse(() => {

			this.EnableCanvasGroup(false);
			
			updateBackButton();

			inTransition = false;

			yesNoMessagePanel.gameObject.SetActive(false);

			gameObject.SetActive(false);

			callback();
		});
	}

	/// <summary>
	/// Signature without arguments, used as the back-button handler and by the button methods
	/// below.
	/// </summary>
	public void Close() {
		Close(null);
	}

	public void Exit() {
		Application.Quit();
	}

	/// <summary>
	/// A plain close, so onDoneAlert and the callbacks that Close picks for the current type still
	/// run.
	/// </summary>
	public void OnYes() {
		Close();
	}

	/// <summary>
	/// Clears the stored actions before closing, so dismissing the logout pop-up does not log out.
	/// </summary>
	public void CloseLogout()
	{
		this.onDoneAlert = null;
		this.onTriggerYes = null;

		Close();
	}

	/// <summary>
	/// Clears the stored actions before closing, so dismissing the exit pop-up does not run the
	/// exit action.
	/// </summary>
	public void CloseExitPopup()
	{
		this.onDoneAlert = null;
		this.onTriggerYes = null;
		
		Close();
	}
}
