/*
 * Shows the answer-statistics screen after a question is answered. SetStatistic builds one bar per
 * answer option from the server response and nudges one rounded percentage so the displayed values
 * sum to 100. PlaySequence then animates the panel, bars and buttons in a fixed chain and turns
 * input back on only at its end. PlaySequenceReverse undoes that chain and destroys the bars,
 * while OpenResult and CloseResult show and hide the panel without touching them. The save and
 * like handlers call the server, suspend the back-button callback and hold a loading overlay until
 * the resulting alert is dismissed; all of them share the stored response and the question model
 * of the "Question" group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AskSteve;
using UnityEngine.UI;

public class QAResultController : SelectableGroup, ITweenableGroup
{
	/// <summary>
	/// Set by SetStatistic and cleared by PlaySequenceReverse; OnFavotite and OnVote read its
	/// questionId, so they need a SetStatistic call since the last reverse.
	/// </summary>
	AnswerResponseModel response;
	[SerializeField] UnityEngine.UI.GridLayoutGroup grid;
	[SerializeField] GameObject statControllerPrefab;
	[SerializeField] TweenRectPosition resultPanel;
	[SerializeField] TweenRectPosition plaAgainButton;
	[SerializeField] TweenRectScale saveButton;
	[SerializeField] TweenRectScale shareButton;
	[SerializeField] TweenRectScale commentButton;
	[SerializeField] TweenRectScale voteButton;
	[SerializeField] TweenRectPosition moCashBTN;
	[SerializeField] TweenRectPosition follwerButton;
	[SerializeField] TweenRectPosition displayName;
	[SerializeField] TweenRectPosition backButton;
	[SerializeField] Text saveQuestionLabel;
	[SerializeField] Text voteQuestionLabel;

	/// <summary>
	/// Guards OnFavotite against a second request while one is in flight; it resets after the
	/// reply's alert is dismissed, or at once when the reply carries id 0.
	/// </summary>
	bool isSavingQuestion = false;
	public CanvasGroup canvasGroup;
	/// <summary>
	/// Back-button callback saved by OnFavotite while the button is cleared for the request, and
	/// restored on each reply path.
	/// </summary>
	Action currentBack;

	/// <summary>
	/// Bars created by SetStatistic; they accumulate across calls and are destroyed only in
	/// PlaySequenceReverse.
	/// </summary>
	List<StatController> statControllers  = new List<StatController>();

	/// <summary>
	/// Base of the shared link; PostToFeed appends "?data=" with the question id and a hash code.
	/// </summary>
	public string facebookShareLink = "http://askshow.example";
	
	public void SetStatistic(AnswerResponseModel response)
	{
		this.response = response;
		int statCount = response.statistics.Count;

		// At most four bars are animated by the base sequence. At least one slot exists, so a
		// response with no statistics still yields a one-element array, and AssignSelectableItems
		// skips its null entry.
		tweenable = new BaseTweenable[Mathf.Clamp(statCount, 1, 4)];

		// Add the alphabet
		char[] alphabets = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

		float totalPercentage = 0;
		float additionalPercentage = 0f;

		// Sums the rounded percentages to measure rounding drift: 33.3, 33.3 and 33.3 round to 33
		// each and total 99.
		for(int i = 0; i < statCount; i++)
		{
			totalPercentage += Mathf.RoundToInt(response.statistics[i].percent);
		}

		string selectedAnswer = string.Empty; 
		int selectedAnswerId = 0;
		// The player's chosen answer is read only when the rounded values miss 100, so that bar
		// can absorb the difference; in the example above, additionalPercentage is 1.
		if(totalPercentage != 100)
		{
			additionalPercentage = Mathf.Abs(100 - totalPercentage);
			selectedAnswer = Categories.Manager.selectedAnswer;
			selectedAnswerId = Convert.ToInt32(selectedAnswer);
		}

		Categories.Manager.selectedAnswer = null; // unset, as before any answer (Convert.ToInt32 above reads null as 0, "" throws)

		for(int x = 0; x < statCount; x++)
		{
			GameObject statGo = Instantiate(statControllerPrefab);
			StatController sc = statGo.GetComponent<StatController>();
			statGo.transform.SetParent(grid.transform);
			statGo.transform.localScale = Vector3.one;
			statGo.transform.localPosition = Vector3.zero;
			float totalAnswered = response.statistics[x].total;
			float percent = response.statistics[x].percent;
			int percentInt = Mathf.RoundToInt(percent);
			// The first bar whose answerId matches the chosen answer takes the drift: 33.3 + 1
			// rounds to 34, making 100; with a total of 101, one is subtracted instead. Clearing
			// selectedAnswer keeps any later bar from being adjusted.
			if(!string.IsNullOrEmpty(selectedAnswer) && response.statistics[x].answerId == selectedAnswerId)
			{
				percentInt = totalPercentage < 100 ? Mathf.RoundToInt(percent + additionalPercentage) : Mathf.RoundToInt(percent - additionalPercentage); 
				selectedAnswer = string.Empty;
			}

			sc.AssignAnswer(response.statistics[x].answer); 
			// The first four bars start from 0 and are handed to the base sequence to animate;
			// later bars get totalAnswered in both value slots and stay out of the tween list.
			if(x < tweenable.Length)
			{
				sc.InitSlider(0, response.total, 0, totalAnswered, alphabets[x].ToString(), percentInt);
				tweenable[x] = sc.slider;
			} else {
				sc.InitSlider(0, response.total, totalAnswered, totalAnswered, alphabets[x].ToString(), percentInt);
			}

			sc.slider.ResetTweener();

			statControllers.Add(sc);
		}

	}

	/// <summary>
	/// Collects every Selectable under the animated bars, then the moCashBTN button last, into
	/// selectableObjects, and sets objectCount to match.
	/// </summary>
	public override void AssignSelectableItems ()
	{
		List<UnityEngine.UI.Selectable> tmpSelectables = new List<UnityEngine.UI.Selectable>();

		foreach(var b in tweenable)
		{
			if(b != null)
			{
				UnityEngine.UI.Selectable[] all = b.GetComponentsInChildren<UnityEngine.UI.Selectable>();

				if(all.Length > 0)
				{
					for(int i = 0; i < all.Length; i++)
					{
						tmpSelectables.Add(all[i]);
					}
				}
			}
		}

		tmpSelectables.Add(moCashBTN.GetComponent<UnityEngine.UI.Selectable>());

		selectableObjects = tmpSelectables.ToArray();
		objectCount = selectableObjects.Length;
	}

	public override void EnableObjects ()
	{
		base.EnableObjects ();

		// The moCashBTN button stays non-interactive until the user has completed the tutorial.
		if (!User.current.is_tutorial_done) {
			moCashBTN.GetComponent<UnityEngine.UI.Button> ().interactable = false;
		} else {
			moCashBTN.GetComponent<UnityEngine.UI.Button> ().interactable = true;
		}
	}

	public override void PlaySequence(Action actionCallback)
	{
		// Input is disabled for the whole animation chain and re-enabled only in the innermost
		// callback.
		DisableObjects();

		// Labels are set before the tweens start, so the panel appears with the current saved and
		// liked state; a liked question shows its formatted vote count instead of "Like".
		if(this.Group<QuestionController>("Question").question.isFavorite == false)
		{
			saveQuestionLabel.text = "Save Question";
		} else {
			saveQuestionLabel.text = "Saved";
		}

		if(this.Group<QuestionController>("Question").question.isVoted == false)
		{
			voteQuestionLabel.text = "Like";
		} else {
			voteQuestionLabel.text = UnitsUtility.ConvertNumber(this.Group<QuestionController>("Question").question.voteCount);
		}

		resultPanel.Play(()=> {
			// These three scale tweens start together and are not waited on; the chain continues
			// through base.PlaySequence.
			shareButton.Play();
			commentButton.Play();
			voteButton.Play();

			base.PlaySequence(()=> {
				displayName.Play(()=> {
					moCashBTN.Play(()=> {
						follwerButton.Play(()=> {
							plaAgainButton.Play(()=> {
								backButton.Play(()=> {
									// EnableObjects runs first, so the interactable states set
									// below for the save and like buttons are the final ones: a
									// question already saved or liked leaves that button disabled.
									EnableObjects();

									if(this.Group<QuestionController>("Question").question.isFavorite == false)
									{
										saveButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
									} else {
										saveButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
									}

									if(this.Group<QuestionController>("Question").question.isVoted == false)
									{
										voteButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
									} else {
										voteButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
									}

									// The caller's callback fires only after every tween in the
									// chain has finished.
									actionCallback();
								});
							});
						});
					});
				});
			});
		});

	}

	public override void PlaySequenceReverse(Action actionCallback)
	{
		DisableObjects();
		// Reverse mirrors the forward chain. The bars are destroyed and the response dropped only
		// after the last tween, so SetStatistic must run again before the next PlaySequence.
		shareButton.PlayReverse();
		commentButton.PlayReverse();
		voteButton.PlayReverse();

		resultPanel.PlayReverse(()=> {
			plaAgainButton.PlayReverse(()=> {
					displayName.PlayReverse(()=> {
						moCashBTN.PlayReverse(()=> {
							follwerButton.PlayReverse(()=> {
							backButton.PlayReverse(()=> {
								foreach(var sc in statControllers)
								{
									Destroy(sc.gameObject);
								}
								statControllers.Clear();
								response = null;
								actionCallback();
							});
						});
					});
				});
			});
		});
	}

	/// <summary>
	/// Shows the panel and buttons in a different order from PlaySequence, without the bar
	/// animation or the share, comment and like tweens; the bars and response are left as they are.
	/// </summary>
	public void OpenResult(Action actionCallback)
	{
		 DisableObjects();

		if(this.Group<QuestionController>("Question").question.isFavorite == false)
		{
			saveQuestionLabel.text = "Save Question";
		} else {
			saveQuestionLabel.text = "Saved";
		}

		if(this.Group<QuestionController>("Question").question.isVoted == false)
		{
			voteQuestionLabel.text = "Like";
		} else {
			voteQuestionLabel.text = UnitsUtility.ConvertNumber(this.Group<QuestionController>("Question").question.voteCount);
		}

		displayName.Play(()=> {
			moCashBTN.Play(()=> {
				follwerButton.Play(()=> {
					resultPanel.Play(()=> {
						plaAgainButton.Play(()=> {
							backButton.Play(()=> {
								EnableObjects();

								if(this.Group<QuestionController>("Question").question.isFavorite == false)
								{
									saveButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
								} else {
									saveButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
								}

								if(this.Group<QuestionController>("Question").question.isVoted == false)
								{
									voteButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
								} else {
									voteButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
								}

								actionCallback();
							});
						});
					});
				});
			});
		});
	}

	/// <summary>
	/// Hides the same elements OpenResult shows but keeps the bars and response, unlike
	/// PlaySequenceReverse.
	/// </summary>
	public void CloseResult(Action actionCallback)
	{
		DisableObjects();
		resultPanel.PlayReverse(()=> {
			plaAgainButton.PlayReverse(()=> {
				displayName.PlayReverse(()=> {
					moCashBTN.PlayReverse(()=> {
						follwerButton.PlayReverse(()=> {
							backButton.PlayReverse(()=> {
								actionCallback();
							});
						});
					});
				});
			});
		});
	}

	public void OnResult(AnswerResponseModel response)
	{
	}

	public void OnFavotite()
	{
		if(isSavingQuestion)
			return;
		
		isSavingQuestion = true;
		// The back button's callback is removed for the request and put back on each reply path
		// below, before any alert.
		currentBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		UIController.Instance.OnLoading();
		RequestUserFavoriteQuestionController request = gameObject.AddComponent<RequestUserFavoriteQuestionController>();
		request.Favorite(response.questionId.ToString(), (IApiSuccess success)=>{
			if(success.Response() != null)
			{
				Debug.Log("Success:" + success.Response());
				FavoriteModel fModel = (FavoriteModel)success.Response();
				// A reply with id 0 counts as not saved: the question state is left alone and no
				// alert is shown.
				if(fModel.id != 0)
				{
					Debug.Log(fModel.id);
					saveButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
					this.Group<QuestionController>("Question").question.isFavorite = true;
					saveQuestionLabel.text = "Saved";

					UIController.Instance.SetBackButton(currentBack);
					// The flag and loading overlay are released only when the alert is dismissed,
					// so further taps stay blocked until then.
					AlertController.Instance.Alert("Question is now saved.", ()=>{
						isSavingQuestion = false;
						UIController.Instance.OffLoading();
					});
				}
				else
				{
					UIController.Instance.SetBackButton(currentBack);
					isSavingQuestion = false;
					UIController.Instance.OffLoading();
				}
			}
		}, (IApiError error)=>{
			// Shows the server's error message; the flag resets once the alert is dismissed.
			if(error.Response() != null)
			{
				ErrorModel errorModel = (ErrorModel)error.Response();
				UIController.Instance.SetBackButton(currentBack);
				AlertController.Instance.Alert(errorModel.message, ()=>{
					isSavingQuestion = false;
					UIController.Instance.OffLoading();
				});
			}
		});

	}

	public void OnVote()
	{
		// This local shadows the currentBack field, so OnVote and OnFavotite do not overwrite each
		// other's saved callback.
		Action currentBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		UIController.Instance.OnLoading();
		string endPoint = Api.Instance.GetURLEndpoint("user/vote/question");
		WWWForm form = new WWWForm();
		// The request sends the stored access token and the question id from the stored response
		// as form fields.
		form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
		form.AddField("question_id", response.questionId.ToString());



		Debug.Log(endPoint);
		new WWWExt(endPoint, form, (WWW w) => {
			// A transport error is shown as it is. Each exit restores the back button and removes
			// the loading overlay only when its alert closes.
			if(!string.IsNullOrEmpty(w.error))
			{
				UIController.Instance.SetBackButton(currentBack);
				AlertController.Instance.Alert(w.error, () => {
					UIController.Instance.OffLoading();
				});
				return;
			}

			Debug.Log(w.text);

			string message = w.text;

			Dictionary<string, object> result = new Dictionary<string, object>();

			result = JalsaLio.MiniJSON.Json.Deserialize(w.text) as Dictionary<string, object>;

			// A JSON object with "error" shows that text, and one with "message" counts as a
			// successful like. Anything else, including a reply that is not an object, falls
			// through and shows the raw response text.
			if(result != null)
			{
				if(result.ContainsKey("error"))
				{
					message = result["error"].ToString();
					UIController.Instance.SetBackButton(currentBack);
					AlertController.Instance.Alert(message, () => {
						UIController.Instance.OffLoading();
					});
					return;

				} else if(result.ContainsKey("message")){
					message = "You successfully Liked a Question! Get your Likes, Ask a Question!";

					this.Group<QuestionController>("Question").question.isVoted = true;
					// The count is raised locally rather than reloaded: 9 becomes 10, and the
					// label shows ConvertNumber(10).
					this.Group<QuestionController>("Question").question.voteCount ++;
					voteQuestionLabel.text = UnitsUtility.ConvertNumber(this.Group<QuestionController>("Question").question.voteCount);
					voteButton.GetComponent<UnityEngine.UI.Button>().interactable = false;

					UIController.Instance.SetBackButton(currentBack);

					// Cash is credited only when the reply includes a "cash" value.
					if(result.ContainsKey("cash"))
					{
						int cash = int.Parse(result["cash"].ToString());
						Game.Manager.AddUserMocash(cash);
					}

					AlertController.Instance.Alert(message, () => {
						UIController.Instance.OffLoading();
					});

					return;
				}
			}

			UIController.Instance.SetBackButton(currentBack);
			AlertController.Instance.Alert(message, () => {
				UIController.Instance.OffLoading();
			});
		});
	}

	[ContextMenu("PostToFeed")]
	public void PostToFeed()
	{
		Audio.Manager.PlaySfx("SFX/Facebook");
		string mediaSource = string.Empty;
		string pictureSource = string.Empty;
		QuestionModel qm = this.Group<QuestionController>("Question").question;
		// Backslashes are stripped from the category image URL, so "a\/b" becomes "a/b".
		pictureSource = qm.category.imageURL.Replace("\\", string.Empty);

		Dictionary<string,string[]> FeedProperties = new Dictionary<string, string[]>();
		char[] characters = qm.category.category.ToCharArray(); 

		string topic = string.Empty;
		// The topic is the category name with spaces removed: "Pop Culture" becomes "PopCulture",
		// which is passed to Feed upper-cased after "Topic:" and also as it is.
		for(int i = 0; i < characters.Length; i ++)
		{
			if(characters[i] != ' ')
				topic += characters[i];
		}

		FeedProperties.Add("question", new string[]{ qm.question });

		// Awards 50 on each share reported as successful, then refreshes the display of the
		// "Categories" group when the server replies with success.
		Action addCash = () => {
			Game.Manager.AddUserMocash(50, (IApiSuccess s)=>{
				if(s.Response() != null)
				{
					Debug.Log(s.Response().ToString());
				}
				this.Group<CategoryMenuController>("Categories").UpdateMoCashDisplay();
			}, (IApiError e)=>{
				if(e.Response() != null)
				{
					Debug.Log(e.Response().ToString());
				}
			});
		};

		// Without a Facebook session, login runs first and the post is made inside its callback;
		// the return keeps the direct post below from also running.
		if(AskSteveFacebook.IsLoggedIn == false)
		{
			AskSteveFacebook.Login(Game.Manager.facebookReadPermissions, delegate(AskSteveFBResult result) {
				// Handle login result
				if(!string.IsNullOrEmpty(result.Error))
				{
					Debug.Log(result.Text);
					Debug.Log(result.Error);
					AlertController.Instance.Alert("oops..something went wrong!",()=>{
					});

				} else if(AskSteveFacebook.IsLoggedIn)
				{
					UIController.Instance.OnLoading();
					// The link carries the question id and the hash code of a new object after
					// "?data=", separated by a comma.
					Uri linkSource = new Uri(facebookShareLink + "?data=" + qm.id + "," + new System.Object().GetHashCode());
					Uri linkPicture = new Uri(pictureSource);	

					AskSteveFacebook.Feed(string.Empty, linkSource, "Ask Steve", "Topic:" + topic.ToUpper(), qm.question, linkPicture, mediaSource, string.Empty, string.Empty, topic, 
						FeedProperties,  (bool success, string message)=>
						{
							Debug.Log("success:" + success + "\n" + message);
							UIController.Instance.OffLoading();
							
							// A failed or empty result only hides the loading overlay and shows no
							// alert.
							if(success && !string.IsNullOrEmpty(message))
							{
								Dictionary<string, object> result = new Dictionary<string, object>();
								result = JalsaLio.MiniJSON.Json.Deserialize(message) as Dictionary<string, object>;
								
								if(result != null)
								{
									// An explicit "cancelled" flag decides the outcome. Otherwise
									// an error code with a message shows that message with '+'
									// replaced by spaces, a bare "error" shows a generic alert,
									// and any other object counts as success and awards cash.
									if(result.ContainsKey("cancelled"))
									{
										if((bool)result["cancelled"])
										{
											AlertController.Instance.Alert("User canceled the Dialog flow");
										}
										else
										{
											AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
											addCash();
										}
									}
									else if(result.ContainsKey("error_code") && result.ContainsKey("error_message"))
									{
										Debug.Log(result["error_code"].ToString() + ":" + result["error_message"].ToString());
										AlertController.Instance.Alert(result["error_message"].ToString().Replace("+", " "));
									}
									else if(result.ContainsKey("error"))
									{
										AlertController.Instance.Alert("Oops something went wrong..Please try again");
									}
									else
									{
										AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
										addCash();
									}
								}								
							}							
						});
				}
			});
			return;
		}

		// The same post and result handling as in the login branch, for a user who is already
		// logged in.
		UIController.Instance.OnLoading();
		Uri linkSource2 = new Uri(facebookShareLink + "?data=" + qm.id + "," + new System.Object().GetHashCode());
		Uri linkPicture2 = new Uri(pictureSource);
		AskSteveFacebook.Feed(string.Empty, linkSource2, "Ask Steve", "Topic:" + topic.ToUpper(), qm.question, linkPicture2, mediaSource, string.Empty, string.Empty, topic, 
			FeedProperties,  (bool success, string message)=>
			{
				UIController.Instance.OffLoading();
				Debug.Log("success:" + success + "\n" + message);
				if(success && !string.IsNullOrEmpty(message))
				{
					Dictionary<string, object> result = new Dictionary<string, object>();
					result = JalsaLio.MiniJSON.Json.Deserialize(message) as Dictionary<string, object>;

					if(result != null)
					{
						if(result.ContainsKey("cancelled"))
						{
							if((bool)result["cancelled"])
							{
								AlertController.Instance.Alert("User canceled the Dialog flow");
							}
							else
							{
								AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
								addCash();
							}
						}
						else if(result.ContainsKey("error_code") && result.ContainsKey("error_message"))
						{
							Debug.Log(result["error_code"].ToString() + ":" + result["error_message"].ToString());
							AlertController.Instance.Alert(result["error_message"].ToString().Replace("+", " "));
						}
						else if(result.ContainsKey("error"))
						{
							AlertController.Instance.Alert("Oops something went wrong..Please try again");
						}
						else
						{
							AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
							addCash();
						}
					}								
				}							
			});
	}

	public void OnShop()
	{
		// Opens the shop group with no completion callback.
		this.Group<ShopController>("Shop").Open(null);
	}
}
