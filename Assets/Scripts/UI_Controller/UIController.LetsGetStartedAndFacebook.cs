/*
 * Moves the UI back to the "LetsGetStarted" home screen from the sign-up, login, splash, settings,
 * feed and menu screens, and runs the Facebook login chain and deep-linked questions. Most close
 * methods first check `state`, play reverse tweens, then store a continuation in
 * `onCompleteTransition` before firing the animator trigger named after `nextState`, so the avatar
 * and home group play only once that continuation is invoked. `onBack` is cleared during
 * transitions and set to `OnLogout` once the home screen is up. Facebook login runs OnFacebook →
 * GetFacebookProfile → GetAskSteveFBProfile → OnFacebookLoginSucceeded, and any failure routes to
 * OnCancelFacebook, which restores the login options.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;
using System.Text.RegularExpressions;
using System.Text;
using JalsaLio.MiniJSON;
using System;

/// <summary>
/// This is our primary game controller. It moves the game between states and showes the correct animations.
/// </summary>
public partial class UIController : MonoBehaviour 
{
	/// <summary>
	/// Leaves sign-up: the branding and AskSteve animations run alongside the form's reverse
	/// sequence, and the camera, black fade, animator trigger and home group then follow strictly
	/// in order through nested callbacks.
	/// </summary>
	void CloseSignUp()
	{
		// A call made in any other state does nothing, so no second set of tweens can start.
		if(state != UIState.SignUp) return;

		shBrandingOnScreen.Play(()=>{
			askSteveController.gameObject.SetActive(true);
			askSteveController.PlayAtOnceReverse(()=>{
				shBrandingOnScreen.gameObject.SetActive(false);
			});
		}, "onstart");

		// resets
		this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);

		// Everything after the form's reverse sequence waits for it to finish, so the camera only
		// moves once the form is gone.
		this.Group("SignUpForm").PlaySequenceReverse(()=>{
			// once animation is finished
			TweenCallback callback = new TweenCallback(cameraMan.gameObject, "OnCompleteCallback", ()=>{
				// Runs from the camera's completion callback, so the black fade reverses only
				// after the camera has finished.
				fadeBlackBackground.PlayReverse(()=>{

					// Stored before the trigger on the animator is fired, so the continuation is
					// already in place when the animator transition completes.
					this.onCompleteTransition = ()=>{

						avatarController.Play(0, ()=>{

							backBTNImage.sprite = backArrowSprite;
							backBTNImage.SetNativeSize();

							this.Group("LetsGetStarted").PlayAtOnce(()=>{
								UpdateStateCallback();

								// On the home screen, back means log out.
								onBack = OnLogout;
								fadeBlackBackground.gameObject.SetActive(false);

								//finallyhide sign up form
								((SignUpFormController)this.Group("SignUpForm")).gameObject.SetActive(false);
							}, false);
						});
					};
					anim.SetTrigger(nextState.ToString());

				}, "onstart");
			});
			// The callback is attached before PlayReverse starts, so the camera's completion is
			// not missed.
			cameraMan.OnCompleteEventCallback = callback;
			cameraMan.PlayReverse();
		});
	}

	/// <summary>
	/// Leaves login in the same way as sign-up, but may first route through display-name selection
	/// and then decides which reward or tutorial flow to show.
	/// </summary>
	void CloseLogin()
	{
		if(state != UIState.Login) return;
		NorviviaDebugger.DebugLog("CloseLogin", this);

		shBrandingOnScreen.Play(()=>{
			askSteveController.gameObject.SetActive(true);
			askSteveController.PlayAtOnceReverse(()=>{
				shBrandingOnScreen.gameObject.SetActive(false);
			});
		}, "onstart");

		// Wrapped in a delegate so it can either run at once or be handed to the display-name
		// screen.
		System.Action toLetsGetStarted = ()=> {

			this.onCompleteTransition = ()=>{


				avatarController.Play(0, ()=>{
					// Disables the home group's objects when its animation starts; they are
					// enabled again in the completion callback.
					this.Group("LetsGetStarted").SetOnStartEvent(this.Group("LetsGetStarted").DisableObjects);
					backBTNImage.sprite = backArrowSprite;
					backBTNImage.SetNativeSize();

					this.Group("LetsGetStarted").PlayAtOnce(()=>{
						UpdateStateCallback();
						((LetsGetStartedController)this.Group("LetsGetStarted")).EnableObjects();
						((LoginFormController)this.Group("LoginForm")).gameObject.SetActive(false);

						onBack = OnLogout;

						Debug.Log("intialCash:" + User.current.intialCash + " User.current.is_tutorial_done:" + User.current.is_tutorial_done);

						// Initial cash takes priority: claiming it leads into StartTutorial, which
						// itself does nothing if the tutorial is done. With intialCash 0 and
						// is_tutorial_done true, the daily gift is requested instead.
						if(User.current.intialCash > 0){
							AlertController.Instance.ClaimMoCash(()=>{
								StartTutorial();
							});
						}else if(!User.current.is_tutorial_done)
						{
							StartTutorial();
						}else{
							// The gift callback plays the cash particles, shows the amount and
							// applies the server's updated balance.
							Game.Manager.GetDailyGift((int amount, int updatedmocash)=>{
								this.PlayParticle("Cash");
								AlertController.Instance.AlertRewardDailyMocash(amount);
								Game.Manager.UpdateUserMoCash(updatedmocash);
							});
						}
					}, false);
				});
			};

			anim.SetTrigger(nextState.ToString());

		};

		NorviviaDebugger.DebugLog(User.current.displayName, this);
		// A user with no display name first plays the FTUE display-name sequence; the continuation
		// is given to that group's callback field once the sequence has played, rather than run
		// here.
		if(string.IsNullOrEmpty(User.current.displayName)){
				this.Group("FTUE-ChooseDisplayName").PlaySequence(()=>{ 
					((FTUEDisplayName)this.Group("FTUE-ChooseDisplayName")).callback = toLetsGetStarted;
				});
			}else{
				toLetsGetStarted();
			}
	}

	/// <summary>
	/// Sets up the two-step tutorial request chain only when the tutorial is not done; otherwise
	/// the only effect is clearing `onBack`.
	/// </summary>
	public void StartTutorial(){
		
		// Back is disabled while the tutorial is shown and restored to OnLogout once the profile
		// has been reloaded.
		onBack = null;
		Debug.Log("is_tutorial_done:" + User.current.is_tutorial_done);
		if(!User.current.is_tutorial_done){
			

			((FTUETutorial)this.Group("FTUE-StartTutorial")).SetCallback(()=>{
				// Runs when the tutorial group invokes its callback: posts ftue=1, then from that
				// response posts ftue=2, then reloads the profile.
				OnLoading();
				string ftueUrl = Api.Instance.GetURLEndpoint("tutorial");
				WWWForm form = new WWWForm();
				form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
				form.AddField("ftue", 1);
				WWWExt _wwwExt = new WWWExt(ftueUrl, form, (WWW w)=>{	
					// A new form is built for the second request, with the same token and stage 2.
					form = new WWWForm();
					form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
					form.AddField("ftue", 2);
					WWWExt _wwwExt2 = new WWWExt(ftueUrl, form, (WWW w2)=>{
						
						
						// After both stages, the profile is reinitialised before the home screen
						// is undimmed and the loading indicator hidden.
						User.InitProfile((string error)=>{
							((LetsGetStartedController)this.Group("LetsGetStarted")).DisableDim();
							onBack = OnLogout;
							OffLoading();
						});
					});
				});
			});

			((LetsGetStartedController)this.Group("LetsGetStarted")).EnableButton(0);
			// The sequence gets an empty completion; the flow continues through the callback
			// registered above.
			this.Group("FTUE-StartTutorial").PlaySequence(()=>{ });

		}
	}

	/// <summary>
	/// Splash-to-home path. Unlike CloseLogin, it checks is_tutorial_done before falling back to
	/// the tutorial, and it loads an interstitial ad whether or not the daily gift succeeds.
	/// </summary>
	void SplashToLetsGetStarted()
	{
		if(state != UIState.Splash) return;
		avatarController.Play(0, ()=>{
			backBTNImage.sprite = backArrowSprite;
			backBTNImage.SetNativeSize();
			System.Action toLetsGetStarted = ()=> {
				this.Group("LetsGetStarted").PlayAtOnce(()=>{
					UpdateStateCallback();

					onBack = OnLogout;
					splashScreen.gameObject.SetActive(false);
					((TweenableGroup)this.Group("SplashScreen")).gameObject.SetActive(false);
					NorviviaDebugger.DebugLog("User.current.intialCash:" + User.current.intialCash, this);
					// With intialCash > 0, the claim comes first; otherwise a finished tutorial
					// leads to the daily gift, and an unfinished one to StartTutorial.
					if(User.current.intialCash > 0){
						AlertController.Instance.ClaimMoCash(()=>{
							StartTutorial();
						});
					}else if(User.current.is_tutorial_done){
						Game.Manager.GetDailyGift((int amount, int updatedmocash)=>{
							this.PlayParticle("Cash");
							AlertController.Instance.AlertRewardDailyMocash(amount);
							Game.Manager.UpdateUserMoCash(updatedmocash);
							promoController.LoadInterstitialAd(1);
						}, ()=>{ 
							promoController.LoadInterstitialAd(1);
						});
					}else{
						StartTutorial();
					}
					// Deep links are checked only for users who have finished the tutorial; this
					// runs right after the reward branch has started, without waiting for it.
					if(User.current.is_tutorial_done)
					{
						Deeplink.Manager.Get((bool isLink, string message)=>{
							if(isLink)
							{
								NorviviaDebugger.DebugLog(message, this, "SplashToLetsGetStarted");
								OnDeeplinkedQuestion(message);
							}
						}, false);

						
					}
				}, false);
			};
			if(string.IsNullOrEmpty(User.current.displayName)){
				Debug.Log("User.current.intialCash:" + User.current.intialCash);
				this.Group("FTUE-ChooseDisplayName").PlaySequence(()=>{ 
					((FTUEDisplayName)this.Group("FTUE-ChooseDisplayName")).callback = toLetsGetStarted;
				});
			}
			else{
				toLetsGetStarted();
			}
		});

	}


	/// <summary>
	/// Appears in the component's context menu in the Unity editor, so the deep-link path can be
	/// run by hand.
	/// </summary>
	[ContextMenu("TestDeepLinkQuestion")]
	public void TestDeepLinkQuestion(){
		// The sample link resolves to question id "155".
		OnDeeplinkedQuestion("http://dfdf=155,32343");
	}

	void OnDeeplinkedQuestion(string link){
		string[] questionIDARR = link.Split('=');
		string[] questionID = questionIDARR[1].Split(',');
		string url = Endpoints.Instance.baseURL + "/question";
		WWWForm form = new WWWForm();
		string accessToken = SecurePlayerPrefs.GetString("access_token");
		form.AddField("access_token", accessToken);
		form.AddField("id", questionID[0]);
		// Only the id is sent; any further comma-separated values are not used.
		this.LoadUrl(url, form, (w)=>{
			if(string.IsNullOrEmpty(w.error))
			{
				QuestionModel newData = new QuestionModel();
				newData.answers = new List<AnswerModel>();
				NorviviaDebugger.DebugLog(w.text, this, "OnDeeplinkedQuestion");
				var dict = new Dictionary<string, object>();
				// The response is expected to be a JSON object; each key below is matched
				// independently, so key order does not matter and unknown keys are ignored.
				dict = Json.Deserialize(w.text) as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in dict)
				{
					NorviviaDebugger.DebugLog(pair.Key + "=>" + pair.Value, this, "OnDeeplinkedQuestion");
					if(pair.Key == "id")
					{
						// Numbers are parsed through ToString, so this accepts whatever numeric
						// type the deserializer produced.
						newData.id = int.Parse(pair.Value.ToString());
					}
					
					if(pair.Key == "description")
					{
						newData.description = (string)pair.Value;
						// The description also fills the question text.
						newData.question = newData.description;
					}
					
					if(pair.Key == "image")
					{
						// A JSON null leaves the URL null instead of throwing on ToString.
						newData.imageURL = pair.Value != null ? pair.Value.ToString() : null;
					}

					if(pair.Key == "video")
					{
						newData.videoURL = pair.Value != null ? pair.Value.ToString() : null;
					}

					if(pair.Key == "is_favorite")
					{
						// Only a value of 1 counts as favourite; any other number gives false.
						newData.isFavorite = int.Parse(pair.Value.ToString()) == 1 ? true : false;
					}

					// The category is a nested object mapped field by field into a new
					// CategoryModel.
					if(pair.Key == "category")
					{
						CategoryModel _category = new CategoryModel();

						var dict1 = new Dictionary<string, object>();
						dict1 = pair.Value as Dictionary<string, object>;
						foreach (KeyValuePair<string, object> pair1 in dict1)
						{
							NorviviaDebugger.DebugLog(pair1.Key + "=>" + pair1.Value, this, "OnDeeplinkedQuestion");
							if(pair1.Key == "id")
							{
								_category.id = int.Parse(pair1.Value.ToString());
							}

							if(pair1.Key == "category")
							{
								_category.category = (string)pair1.Value;
							}
							if(pair1.Key == "type")
							{
								_category.typeId = int.Parse(pair1.Value.ToString());
							}
							if(pair1.Key == "status")
							{
								_category.status = int.Parse(pair1.Value.ToString());
							}
							if(pair1.Key == "mocash_to_unlock")
							{
								_category.mocashToUnlock = int.Parse(pair1.Value.ToString());
							}
							if(pair1.Key == "image")
							{
								_category.imageURL = pair1.Value != null ? pair1.Value.ToString() : null;
							}
						}
						newData.category = _category;
					}

					// Answers arrive as a list of objects, each mapped into an AnswerModel and
					// appended in list order.
					if(pair.Key == "answers")
					{
						
						List<System.Object> list = new List<System.Object>();
						list = pair.Value as List<System.Object>;
						for(int i = 0; i < list.Count; i++)
						{
							AnswerModel _answerModel = new AnswerModel();
							var dict2 = new Dictionary<string, object>();
							dict2 = list[i] as Dictionary<string, object>;
							foreach (KeyValuePair<string, object> pair2 in dict2)
							{
								NorviviaDebugger.DebugLog(pair2.Key + "=>" + pair2.Value, this, "OnDeeplinkedQuestion");
								if(pair2.Key == "id")
								{
									_answerModel.id = int.Parse(pair2.Value.ToString());
								}
								if(pair2.Key == "answer")
								{
									_answerModel.answer = (string)pair2.Value;
								}
								if(pair2.Key == "points")
								{
									_answerModel.points = int.Parse(pair2.Value.ToString());
								}
							}
							newData.answers.Add(_answerModel);
						}
					}
				}
				OnLetsGetStartedToQuestion(newData);
			}else{
				NorviviaDebugger.DebugLog(w.error, this, "OnDeeplinkedQuestion");
			}
		});
	}

	/// <summary>
	/// Switches from home to a specific question. Unlike the close methods, it fires no animator
	/// trigger; it sets `nextState` and `inTransition` and drives the avatar and groups directly.
	/// </summary>
	void OnLetsGetStartedToQuestion(QuestionModel questionModel)
	{
		// Returns early if a question is already being shown.
		if(state == UIState.OnAskQuestion) return;
		nextState = UIState.OnAskQuestion;


		this.Group("LetsGetStarted").DisableObjects();

		this.onBack = null;
		inTransition = true;
		avatarController.PlayReverse(0, ()=>{
				this.Group("LetsGetStarted").PlayAtOnce(()=>{
					UpdateStateCallback();
					// From the question, back leads to the categories.
					onBack = OnStevesCategories;
					this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);

					((QuestionController)this.Group("Question")).SetQuestion(questionModel);
					((TweenableGroup)this.Group("LetsGetStarted")).gameObject.SetActive(false);
				}, false);

		});
	}

	/// <summary>
	/// Leaves settings: the panel fades out and its tweeners are reset before the animator trigger,
	/// so the panel starts from its initial pose next time.
	/// </summary>
	void CloseSettings()
	{
		if(state != UIState.Settings) return;

		askSteveController.gameObject.SetActive(true);
		askSteveController.PlayAtOnceReverse();
		this.Group("Settings").DisableObjects();
		((SettingsController)this.Group("Settings")).FadeOut(()=>{
			this.Group("Settings").ResetTweeners();
			this.onCompleteTransition = ()=>{

				avatarController.Play(0, ()=>{
					this.Group("LetsGetStarted").DisableObjects();
					backBTNImage.sprite = backArrowSprite;
					backBTNImage.SetNativeSize();

					// Uses PlaySequence here, where the other close paths use PlayAtOnce.
					this.Group("LetsGetStarted").PlaySequence(()=>{
					UpdateStateCallback();

					onBack = OnLogout;
					this.Group("LetsGetStarted").EnableObjects();
					((TweenableGroup)this.Group("Settings")).gameObject.SetActive(false);
					((SettingsController)this.Group("Settings")).canvasGroup.ResetTweener();

					});
				});
			};

			anim.SetTrigger(nextState.ToString());

		});
	}

	/// <summary>
	/// Leaves the feed: the back button animates out first (on "oncomplete"), and only then does
	/// the feed panel reverse and the animator trigger fire.
	/// </summary>
	void CloseFeed()
	{
		if(state != UIState.OnFeed) return;
		this.Group("FeedPanel").DisableObjects();

		// Back stays disabled until the home group finishes and sets OnLogout.
		onBack = null;

		backButton.PlayReverse(()=>{
			askSteveController.gameObject.SetActive(true);
			askSteveController.PlayAtOnceReverse();
			this.Group("FeedPanel").PlaySequenceReverse(()=>{
				this.onCompleteTransition = ()=>{

					avatarController.Play(0, ()=>{
						this.Group("LetsGetStarted").DisableObjects();
						backBTNImage.sprite = backArrowSprite;
						backBTNImage.SetNativeSize();

						this.Group("LetsGetStarted").PlayAtOnce(()=>{
							UpdateStateCallback();

							onBack = OnLogout;
							this.Group("LetsGetStarted").EnableObjects();
							((TweenableGroup)this.Group("FeedPanel")).gameObject.SetActive(false);
						}, false);
					});
				};

				anim.SetTrigger(nextState.ToString());

			});
		}, "oncomplete");
	}

	/// <summary>
	/// Leaves the menu options screen following the same reverse, trigger, avatar and home-group
	/// order as CloseFeed.
	/// </summary>
	void CloseMenuOptions()
	{
		if(state != UIState.MenuOptions) return;

		askSteveController.gameObject.SetActive(true);
		askSteveController.PlayAtOnceReverse();
		((MenuOptionsController)this.Group("MenuOptions")).DisableObjects();
		((MenuOptionsController)this.Group("MenuOptions")).PlaySequenceReverse(()=>{
			this.onCompleteTransition = ()=>{

				avatarController.Play(0, ()=>{
					this.Group("LetsGetStarted").DisableObjects();
					backBTNImage.sprite = backArrowSprite;
					backBTNImage.SetNativeSize();

					this.Group("LetsGetStarted").PlayAtOnce(()=>{
						UpdateStateCallback();

						onBack = OnLogout;
						this.Group("LetsGetStarted").EnableObjects();
						((TweenableGroup)this.Group("MenuOptions")).gameObject.SetActive(false);
					}, false);
				});
			};

			anim.SetTrigger(nextState.ToString());

		});
	}

	/// <summary>
	/// Starts Facebook login: hides the login options, moves the camera, fades to black, then
	/// checks reachability before calling the Facebook login with read and publish permissions.
	/// </summary>
	public void OnFacebook()
	{
		this.Log("OnFacebook", true);
		onBack = null;
		((LoginOptionsController)this.Group("LoginOptions")).SetOnStartEvent(this.Group("LoginOptions").DisableObjects);
		this.Group("LoginOptions").PlaySequenceReverse(()=>{
			cameraMan.Play();
			((LoginOptionsController)this.Group("LoginOptions")).gameObject.SetActive(false);
			fadeBlackBackground.gameObject.SetActive(true);
			fadeBlackBackground.Play(()=>{

				{
					OnLoading();
					NorviviaDebugger.DebugLog("Checking facebook reachability..", this, "OnFacebook");
					// If the site is unreachable, the user is alerted and returned through
					// OnCancelFacebook without trying to log in.
					InternetConnectivity.CheckReachability("https://facebook.com", (hasConnection)=>{
						if(hasConnection){
							NorviviaDebugger.DebugLog("facebook is reachable..", this, "OnFacebook");
							NorviviaDebugger.DebugLog("Logging user in..", this, "OnFacebook");
							AskSteveFacebook.Login(Game.Manager.facebookReadPermissions , (AskSteveFBResult result)=>{
								
								// Three outcomes: an error string, a logged-in session (which goes
								// on to fetch the profile), or neither, which is treated as the
								// user cancelling.
								if(!string.IsNullOrEmpty(result.Error)){
									NorviviaDebugger.DebugLog("login error:" + result.Error, this, "OnFacebook");
									NorviviaDebugger.DebugLog(result.Error, this, "OnFacebook");
									AlertController.Instance.Alert("oops..something went wrong!", OnCancelFacebook);
								}else if(AskSteveFacebook.IsLoggedIn){
									NorviviaDebugger.DebugLog("AskSteveFacebook.IsLoggedIn:" + AskSteveFacebook.IsLoggedIn, this, "OnFacebook");
									GetFacebookProfile();
								}else{
									if(result != null)
										NorviviaDebugger.DebugLog(result.ToString(), this, "OnFacebook");
									if(!string.IsNullOrEmpty(result.Text))
										NorviviaDebugger.DebugLog(result.Text, this, "OnFacebook");

									NorviviaDebugger.DebugLog("AskSteveFacebook.IsLoggedIn:" + AskSteveFacebook.IsLoggedIn, this, "OnFacebook");

									AlertController.Instance.Alert("You have canceled facebook login", OnCancelFacebook);
								}
							}, Game.Manager.facebookPublishPermissions );

						}else{
							NorviviaDebugger.DebugLog("Facebook not reachable", this, "OnFacebook");
							AlertController.Instance.Alert("Facebook not reachable", OnCancelFacebook);
						}
					});
				}
			}, "oncomplete");
		});

	}

	/// <summary>
	/// Reads the Facebook profile and registers or logs in the user on the server. The email
	/// doubles as the username, and first_name and last_name are read without a key check.
	/// </summary>
	void GetFacebookProfile()
	{
		AskSteveFacebook.GetMe((data)=>{
			
			string firstname = data["first_name"].ToString();
			string lastname = data["last_name"].ToString();
			string email = data.ContainsKey("email") ? data["email"].ToString() : string.Empty;
			string gender = data.ContainsKey("gender") ? data["gender"].ToString() : string.Empty;
			string birthday = data.ContainsKey("birthday") ? data["birthday"].ToString() : string.Empty;
			string username = email;
			User.facebookID = data.ContainsKey("id") ? data["id"].ToString() : string.Empty;
			// Without an email the flow stops: all PlayerPrefs are wiped and isReset is set to 0
			// after the alert is raised.
			if(string.IsNullOrEmpty(email)){
				AlertController.Instance.Alert("You must grant the email \npermission to continue.", OnCancelFacebook);

				PlayerPrefs.DeleteAll();
				SecurePlayerPrefs.SetInt("isReset", 0);
			}else{


			User.LoginWithFacebook(string.Empty, User.facebookID, username, email,firstname, lastname, birthday, gender, (IApiSuccess success)=>{
				
				// A success callback with a null response is treated as a failure and cancels.
				if(success.Response() != null){
					GetAskSteveFBProfile();
				}else{
					OnCancelFacebook();
				}
			}, (IApiError error)=>{
				if(error.Response() != null){
					NorviviaDebugger.DebugLog(error.Response().ToString(), this, "GetFacebookProfile");
					AlertController.Instance.Alert(error.Response().ToString(), OnCancelFacebook);
				}else{
					OnCancelFacebook();
				}
			}
			);
			}
		});

	}

	/// <summary>
	/// Loads the server profile, then the 200×200 Facebook picture. `User.current` is replaced and
	/// saved only when both succeed.
	/// </summary>
	void GetAskSteveFBProfile()
	{
		User.GetProfile(null, (IApiSuccess s)=>{

			if(s.Response() != null){

				AskSteveFacebook.GetProfilePic(200, 200, (Texture2D tex, string error)=>{
					if(string.IsNullOrEmpty(error) && tex != null)
					{
						User.current = (ASUserObject)s.Response();
						User.SaveProfile();
						User.SaveProfilePic(tex, User.facebookID);


						// If the server profile has no picture, the Facebook picture is uploaded
						// as PNG through a component added to this object. The upload result does
						// not block the success path below.
						if(string.IsNullOrEmpty(User.current.picture))
						{
							RequestUserDefaultImageUploadController _uploader = this.gameObject.AddComponent<RequestUserDefaultImageUploadController>();
							_uploader.UploadImage(tex.EncodeToPNG(), "picture.png", (IApiSuccess uploadSuccess)=> {

								if(uploadSuccess.Response() != null)
								{
									// A successful upload saves a second local copy keyed by the
									// user id.
									User.SaveProfilePic(tex, "user_picture_" + User.current.id.ToString());
								}

							},(IApiError upLoaderror)=> {
								if(upLoaderror.Response() != null)
								{
									NorviviaDebugger.DebugLog(upLoaderror.Response().ToString(), this, "GetAskSteveFBProfile");
								}
							});
						}

						OffLoading();
						OnFacebookLoginSucceeded();
						

					}else{
						AlertController.Instance.Alert(error, OnCancelFacebook);
					}
				});
			}else{
				OnCancelFacebook();
			}
		}, (IApiError error)=>{
			if(error.Response() != null)
			{
				NorviviaDebugger.DebugLog(error.Response().ToString(), this, "GetAskSteveFBProfile");
				AlertController.Instance.Alert(error.Response().ToString(), OnCancelFacebook);
			}else{
				OnCancelFacebook();
			}
		});
	}

	/// <summary>
	/// Undoes OnFacebook: clears back and loading, reverses the black fade, replays the login
	/// options while the camera moves back, and re-enables back as OnCancelLogin once the options
	/// are shown.
	/// </summary>
	void OnCancelFacebook()
	{
		this.onBack = null;

		OffLoading();
		fadeBlackBackground.PlayReverse(()=>{
			((LoginOptionsController)this.Group("LoginOptions")).SetOnStartEvent(this.Group("LoginOptions").DisableObjects);
			this.Group("LoginOptions").PlaySequence(()=>{
				fadeBlackBackground.gameObject.SetActive(false);
				((LoginOptionsController)this.Group("LoginOptions")).EnableObjects();
				this.onBack = OnCancelLogin;
			});
			cameraMan.PlayReverse();
		}, "oncomplete");

	}

	/// <summary>
	/// Finishes a Facebook login once the black fade has reversed: plays the two sounds, starts
	/// OnLetsGetStarted, moves the camera back, marks the game as logged in and signs in to
	/// AskSteveHelp with the current user's id, username and email.
	/// </summary>
	public void OnFacebookLoginSucceeded()
	{
		this.onBack = null;
		fadeBlackBackground.PlayReverse( ()=>{

			Audio.Manager.PlaySfx("SFX/Facebook");
			Audio.Manager.PlaySfx("SFX/Applause");
			OnLetsGetStarted();
			cameraMan.PlayReverse();
			fadeBlackBackground.gameObject.SetActive(false);
			Game.Manager.OnLogin(true);

			AskSteveHelp.Manager.Login(User.current.id, User.current.username, User.current.email);
		}, "oncomplete");
	}
}
