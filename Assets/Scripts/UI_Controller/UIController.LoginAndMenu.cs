/*
 * Drives the login (Twitter and email), logout and main-menu screen changes by chaining tweened UI
 * groups through completion callbacks, so each step starts only when the previous animation ends.
 * Groups are looked up by string name with TweenableManagerExtension.Group and cast to their
 * controller types. Shared state ties the chains together: inTransition blocks re-entry, onBack
 * holds the current back action, state and nextState drive the animator trigger, and
 * onCompleteTransition holds the work to run after that trigger. The usual pattern clears onBack,
 * disables the outgoing group's selectables, plays it out, plays the next group in, enables it,
 * and only then sets onBack again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;


using AskSteve;

/// <summary>
/// Handle GUI at main menu and categories state
/// </summary>
public partial class UIController : MonoBehaviour
{

	#region method

	#region login
	public void OnTwitter ()
	{
		// Twitter login is ignored until the Twitter wrapper reports it is initialized. On every
		// failure path below, the chain ends in OnCancelTwitter, which undoes the fade and camera
		// move and brings the login options back.
		if (!AskSteveTwitter.isInitialized) return;

		this.Log ();
		// onBack stays null for the whole chain; OnCancelTwitter sets it to OnCancelLogin once the
		// options are visible again.
		onBack = null;

		((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).DisableObjects);
		// The options group plays in reverse with its selectables disabled at sequence start. Only
		// after it finishes do the camera move, the group deactivate and the black fade begin.
		TweenableManagerExtension.Group (this, "LoginOptions").PlaySequenceReverse (() => {
			cameraMan.Play ();
			((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).gameObject.SetActive (false);

			fadeBlackBackground.gameObject.SetActive (true);
			fadeBlackBackground.Play (() => {
				OnLoading ();
				// The reachability check runs only after the fade has covered the screen and the
				// loading indicator is on.
				InternetConnectivity.CheckReachability ("https://twitter.com", (hasConnection) => {
					if (hasConnection) {
						AskSteveTwitter.showLoginDialog (false, (result) => {
							// A dialog result counts as success only if the result string is
							// non-empty and the wrapper also reports a logged-in session. Any
							// other outcome cancels silently.
							if (!String.IsNullOrEmpty (result) && AskSteveTwitter.isLoggedIn ()) {
								GetTwitterProfile ();
							} else {
								"OnTwitter:".DebugLog (this);
								OnCancelTwitter ();
							}
						}, (error) => {
							// A non-empty error is shown in an alert, and dismissing the alert
							// runs OnCancelTwitter. An empty error cancels with no alert.
							if (!String.IsNullOrEmpty (error)) {
								("OnTwitter:" + error).DebugLog (this);
								AlertController.Instance.Alert (error,OnCancelTwitter);
							} else {
								OnCancelTwitter ();
							}
						});
					} else {
						AlertController.Instance.Alert ("Twitter not reachable",OnCancelTwitter);
					}
				});
			}, "oncomplete");
		});
	}

	/// <summary>
	/// Logs into the game server with the Twitter profile fields. It then fetches the avatar if
	/// there is one, and finishes with GetAskSteveTwitterProfile. A null server response cancels
	/// the flow.
	/// </summary>
	void GetTwitterProfile() {
		string first = AskSteveTwitter.userProfile.FirstName;
		string last = AskSteveTwitter.userProfile.LastName;
		AskSteve.User.LoginWithTwitter (AskSteveTwitter.userProfile.ProfileId, AskSteveTwitter.userProfile.Username, first, last, (success) => {
			var response = success.Response();
			if(response!=null){
				if (!String.IsNullOrEmpty (AskSteveTwitter.userProfile.AvatarLink)) {
					// A download error alerts and cancels. A null texture with no error still
					// proceeds, just without saving a picture.
					AskSteve.User.DownloadProfilePic (AskSteveTwitter.userProfile.AvatarLink, (tex, error) => {
						if (!String.IsNullOrEmpty (error)) {
							AlertController.Instance.Alert (error,OnCancelTwitter);
						} else if (tex != null) {
							// The picture is saved under the Twitter ProfileId before the profile
							// is fetched.
							AskSteve.User.SaveProfilePic (tex, AskSteveTwitter.userProfile.ProfileId);
							GetAskSteveTwitterProfile ();
						} else {
							GetAskSteveTwitterProfile ();
						}
					});
				} else {
					GetAskSteveTwitterProfile ();
				}
			} else {
				OnCancelTwitter ();
			}

		}, (error) => {
			// Only a server error that carries a response is shown to the user. Otherwise the flow
			// cancels without a message.
			var response = error.Response();
			if(response!=null){
				AlertController.Instance.Alert (response.ToString(), OnCancelTwitter);
			} else {
				OnCancelTwitter ();
			}
		});
	}

	void GetAskSteveTwitterProfile ()
	{
		// The response is cast to ASUserObject and becomes AskSteve.User.current, then is
		// persisted with SaveProfile. This must happen before OnTwitterLoginSucceeded, which reads
		// the current user's id, username and email.
		AskSteve.User.GetProfile (null, (s) => {
			if (s.Response() != null) {
				AskSteve.User.current = (ASUserObject)s.Response();
				AskSteve.User.SaveProfile ();
				OffLoading ();
				OnTwitterLoginSucceeded ();
			} else {
				OnCancelTwitter ();
			}
		}, (error) => {
			var response = error.Response();
			if(response!=null){
				AlertController.Instance.Alert (response.ToString(), OnCancelTwitter);
			} else {
				OnCancelTwitter ();
			}
		});
	}

	/// <summary>
	/// Completes the Twitter flow. It reverses the fade, shows the LetsGetStarted screen, returns
	/// the camera, hides the fade object, and tells Game.Manager and AskSteveHelp that a login
	/// happened.
	/// </summary>
	public void OnTwitterLoginSucceeded ()
	{
		onBack = null;
		Audio.Manager.PlaySfx ("SFX/Twitter");
		fadeBlackBackground.PlayReverse (() => {
			Audio.Manager.PlaySfx ("SFX/Applause");
			OnLetsGetStarted ();
			cameraMan.PlayReverse ();
			fadeBlackBackground.gameObject.SetActive (false);

			Game.Manager.OnLogin (true);
			AskSteveHelp.Manager.Login (AskSteve.User.current.id, AskSteve.User.current.username,AskSteve.User.current.email);
		}, "oncomplete");
	}

	void OnCancelTwitter ()
	{
		// Shared exit for every Twitter failure. It turns off loading and reverses the fade. Only
		// after the LoginOptions sequence finishes does it re-enable the options and restore
		// onBack to OnCancelLogin.
		onBack = null;
		OffLoading ();
		fadeBlackBackground.PlayReverse (() => {
			((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).DisableObjects);
			TweenableManagerExtension.Group (this, "LoginOptions").PlaySequence (() => {
				fadeBlackBackground.gameObject.SetActive (false);
				((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).EnableObjects ();
				onBack = OnCancelLogin;
			});
			// Called right after PlaySequence starts, so the camera returns while the options
			// animate in, not after.
			cameraMan.PlayReverse ();
		}, "oncomplete");
	}

	public void OnEmail ()
	{
		// inTransition blocks repeated taps while the back button hides and the SignUpLogin popup
		// opens. The guard is released, and onBack set to CloseEmailPopup, only once the popup has
		// fully opened.
		if (inTransition)
			return;

		inTransition = true;

		this.Log ();
		onBack = null;

		backButton.PlayReverse (() => {
			((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).DisableObjects ();

			((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).OpenPopUp (() => {
				onBack = CloseEmailPopup;
				inTransition = false;
				((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).EnableObjects ();
			});

		},"oncomplete");
	}

	public void CloseEmailPopup ()
	{
		// Reverse of OnEmail, guarded the same way. The popup closes, the back button plays back
		// in, and then the LoginOptions selectables are enabled and the popup object is
		// deactivated. onBack returns to OnCancelLogin.
		if (inTransition)
			return;

		inTransition = true;
		((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).DisableObjects ();

		((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).ClosePopup (() => {
			backButton.Play (() => {
				onBack = OnCancelLogin;
				((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).EnableObjects ();
				((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).gameObject.SetActive (false);
				inTransition = false;
			},"oncomplete");
		});
	}

	public void OnEmailLogin ()
	{
		// Moves from the email popup to the login form. The popup closes, the options play out in
		// reverse, and the black fade comes in. The camera and the LoginForm sequence are
		// registered on the fade's "onstart" event, unlike the "oncomplete" event used by the
		// other fades here.
		if (inTransition)
			return;

		inTransition = true;
		onBack = null;

		((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).DisableObjects ();
		((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).ClosePopup (() => {
			((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).DisableObjects);
			TweenableManagerExtension.Group (this, "LoginOptions").PlaySequenceReverse (() => {
				fadeBlackBackground.gameObject.SetActive (true);
				fadeBlackBackground.Play (() => {
					cameraMan.Play ();
					((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).DisableObjects);
					TweenableManagerExtension.Group (this, "LoginForm").PlaySequence (() => {
						((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).EnableObjects ();
						// The hidden options and popup objects are deactivated only after the form
						// is interactive. The guard is cleared last.
						onBack = OnCancelEmailLogin;
						((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).gameObject.SetActive (false);
						((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).gameObject.SetActive (false);
						inTransition = false;
					});
				}, "onstart");
			});
		});
	}

	public void OnCancelEmailLogin ()
	{
		// Undoes OnEmailLogin and ends the same way OnEmail does, with the SignUpLogin popup open
		// and onBack set to CloseEmailPopup. It does not check inTransition, but it clears the
		// flag when the popup finishes opening.
		onBack = null;
		((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).DisableObjects);
		TweenableManagerExtension.Group (this, "LoginForm").PlaySequenceReverse (() => {
			fadeBlackBackground.PlayReverse (() => {
				((LoginOptionsController)TweenableManagerExtension.Group (this, "LoginOptions")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginOptions")).DisableObjects);
				TweenableManagerExtension.Group (this, "LoginOptions").PlaySequence (() => {
					fadeBlackBackground.gameObject.SetActive (false);
					((LoginFormController)TweenableManagerExtension.Group (this, "LoginForm")).gameObject.SetActive (false);

					backButton.PlayReverse (() => {
						((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).DisableObjects ();
						((SignUpLoginController)TweenableManagerExtension.Group (this, "SignUpLogin")).OpenPopUp (() => {
							onBack = CloseEmailPopup;
							inTransition = false;
							((SelectableGroup)TweenableManagerExtension.Group (this, "SignUpLogin")).EnableObjects ();
						});
					},"oncomplete");
				});
				// Starts alongside the LoginOptions sequence, not after it.
				cameraMan.PlayReverse ();
			}, "oncomplete");
		});
	}

	public void OnEmailLoginSucceeded ()
	{
		// Email counterpart of OnTwitterLoginSucceeded. It hides the login form, reverses the fade
		// and runs the same finishing steps. AskSteve.User.current must already hold the logged-in
		// user, because its id, username and email are passed on.
		onBack = null;
		((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).SetOnStartEvent (((SelectableGroup)TweenableManagerExtension.Group (this, "LoginForm")).DisableObjects);
		TweenableManagerExtension.Group (this, "LoginForm").PlaySequenceReverse (() => {
			Audio.Manager.PlaySfx ("SFX/Applause");
			fadeBlackBackground.PlayReverse (() => {
				Audio.Manager.PlaySfx ("SFX/Applause");

				OnLetsGetStarted ();
				fadeBlackBackground.gameObject.SetActive (false);
				cameraMan.PlayReverse ();

				Game.Manager.OnLogin (true);
				AskSteveHelp.Manager.Login (AskSteve.User.current.id, AskSteve.User.current.username,AskSteve.User.current.email);
			},"oncomplete");
		});
	}
	#endregion

	#region Logout
	public void OnLogout ()
	{
		// Logout does nothing unless a user is logged in and has finished the tutorial, so it
		// cannot interrupt the first-run tutorial.
		if (!Game.Manager.isLoggedIn)
			return;

		if (!AskSteve.User.current.is_tutorial_done)
			return;

		// Everything below runs only after the user confirms the logout alert. The cached
		// categories and every follower, following and question list are cleared so that the next
		// account starts empty.
		AlertController.Instance.AlertLogout (() => {
			Game.Manager.OnLogout ();
			AskSteve.AskSteveFacebook.Logout ();
			
			Audio.Manager.PlaySfx ("SFX/LogOut");
			((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).DeleteCategories ();
			((FollowerPanelController)TweenableManagerExtension.Group (this, "Followers")).ClearList ();
			((FollowingPanelController)TweenableManagerExtension.Group (this, "Followings")).ClearList ();
			((AnsweredQuestionsController)TweenableManagerExtension.Group (this, "AnsweredQuestions")).ClearList ();
			((CreatedQuestionsController)TweenableManagerExtension.Group (this, "CreatedQuestions")).ClearList ();
			((SavedQuestionController)TweenableManagerExtension.Group (this, "SavedQuestion")).ClearList ();


			// Only the LetsGetStarted screen is sent back to the intro. Other screens are left as
			// they are.
			if (state == UIState.LetsGetStarted) {
				OnIntro ();
			}
		});
	}
	#endregion

	#region MenuOptions
	// transition from "LetsGetStarted" to "MenuOptions" 
	public void OnMenuOptions ()
	{
		// nextState is set before the helpers run, because LetGetStartedToMenuOptions fires the
		// animator trigger named after it. Each Close helper returns unless state matches its own
		// screen, and those screens are all different, so at most one of the five helpers acts.
		if (inTransition || state == UIState.MenuOptions)
			return;

		nextState = UIState.MenuOptions;
		inTransition = true;
		onBack = null;
		((MenuOptionsController)TweenableManagerExtension.Group (this, "MenuOptions")).gameObject.SetActive (true);

		LetGetStartedToMenuOptions ();
		
		CloseSteveCategories ();
		CloseUserProfile ();
		CloseYourDilemma ();
		CloseSavedQuestions ();

		"OnMenuOptions".DebugLog (this);
	}

	void LetGetStartedToMenuOptions ()
	{
		// Leaves LetsGetStarted for MenuOptions. The back button swaps to backBTNSprite at its
		// native size, and the MenuOptions entry is stored in onCompleteTransition before the
		// animator trigger is set.
		if (state != UIState.LetsGetStarted)
			return;

		((SelectableGroup)TweenableManagerExtension.Group (this, "LetsGetStarted")).DisableObjects ();
		Action toMenuOptions = () => {
			Audio.Manager.PlaySfx ("SFX/Applause");

			avatarController.PlayReverse (0, () => {
				Audio.Manager.PlaySfx ("SFX/Let's Go To Ask Steve");
				TweenableManagerExtension.Group (this, "LetsGetStarted").PlayAtOnceReverse (() => {
					backBTNImage.sprite = backBTNSprite;
					backBTNImage.SetNativeSize ();

					// The menu fade-in, the hiding of the askSteveController and the tutorial
					// handling wait in this action. None of them runs directly in this method.
					onCompleteTransition = () => {
						askSteveController.PlayAtOnce (() => {
							askSteveController.gameObject.SetActive (false);	
						}, false);
						((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
						TweenableManagerExtension.Group (this, "MenuOptions").PlaySequence (() => {
							UpdateStateCallback ();
							((LetsGetStartedController)TweenableManagerExtension.Group (this, "LetsGetStarted")).gameObject.SetActive (false);
							// During the tutorial the back button is turned off. At tutorial index
							// 1, only menu button 0 is enabled and FTUE-Tutorial1 is played. At
							// any other index the menu selectables stay disabled.
							if (!AskSteve.User.current.is_tutorial_done) {
								backButton.GetComponent<Button>().interactable = false;

								if(FTUETutorial.ftue_tutorialIndex == 1){
									((MenuOptionsController)TweenableManagerExtension.Group (this, "MenuOptions")).EnableButton (0);
									TweenableManagerExtension.Group (this, "FTUE-Tutorial1").PlaySequence (()=>{
										((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
										backButton.GetComponent<Button>().interactable = false;
									});
								}
							} else {
								((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
								backButton.GetComponent<Button>().interactable = true;
								onBack = OnLetsGetStarted;
							}
						});
					};
					anim.SetTrigger (nextState.ToString ());
				}, false);
			});
		};

		// While the tutorial is unfinished, the screen moves only at index 1, after the
		// start-tutorial overlay plays out and the dim is removed. At any other index nothing
		// happens.
		if (!AskSteve.User.current.is_tutorial_done) {
			if(FTUETutorial.ftue_tutorialIndex == 1){
				TweenableManagerExtension.Group (this, "FTUE-StartTutorial").PlaySequenceReverse (()=>{
					((LetsGetStartedController)TweenableManagerExtension.Group (this, "LetsGetStarted")).DisableDim();
					toMenuOptions ();
				});
			}
		} else {
			toMenuOptions ();
		}
	}

	void CloseSteveCategories ()
	{
		// Skips the screen change and logs the current state when the categories screen is not the
		// one showing.
		if (state != UIState.OnStevesCategories) {
			state.DebugLog (this, "CloseSteveCategories");
			return;
		}

		((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).DisableObjects ();
		((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).EnableScrolling (false);
		((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).groupCanvas.PlayReverse (() => {
			// The back button hides and the categories reset and deactivate while the MenuOptions
			// sequence plays in. Both are started from the category canvas's "onstart" callback.
			backButton.PlayReverse (()=>{
				((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).ResetTweeners();
				((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).gameObject.SetActive (false);
			},"oncomplete");
			((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
			TweenableManagerExtension.Group (this, "MenuOptions").PlaySequence (() => {

				UpdateStateCallback ();
				// With the tutorial unfinished, only menu button 1 is enabled. At index 2,
				// FTUE-Tutorial5 plays with an empty callback.
				if(!AskSteve.User.current.is_tutorial_done){
					backButton.GetComponent<Button>().interactable = false;
					((MenuOptionsController)TweenableManagerExtension.Group (this, "MenuOptions")).EnableButton (1);
					if(FTUETutorial.ftue_tutorialIndex == 2){
						((FTUETutorial)TweenableManagerExtension.Group (this, "FTUE-Tutorial5")).SetCallback(()=> {

						});
						TweenableManagerExtension.Group (this, "FTUE-Tutorial5").PlaySequence (()=>{
							((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
							backButton.GetComponent<Button>().interactable = false;
						});
					}
				}else if( FTUETutorial.ftue_tutorialIndex == 3){
					((FTUETutorial)TweenableManagerExtension.Group (this, "FTUE-Tutorial7")).SetCallback(()=> {
						// Reached only when is_tutorial_done is already true and the index is 3.
						// The callback re-enables the menu and back button and moves the index to
						// 4, so later calls fall through to the plain else branch.
						AskSteve.User.current.is_tutorial_done = true;
						((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
						backButton.GetComponent<Button>().interactable = true;
						FTUETutorial.ftue_tutorialIndex = 4;
						onBack = OnLetsGetStarted;
					});
					// When Tutorial7 finishes, the dim is removed, the menu and back button are
					// locked, and the categories are deleted. Unlocking is left to the callback
					// set above.
					TweenableManagerExtension.Group (this, "FTUE-Tutorial7").PlaySequence (()=>{
						((MenuOptionsController)TweenableManagerExtension.Group (this, "MenuOptions")).DisableDim();
						((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
						((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).DeleteCategories ();
						backButton.GetComponent<Button>().interactable = false;
					});
				}else{
					((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
					backButton.GetComponent<Button>().interactable = true;
					onBack = OnLetsGetStarted;
				}
			});
		},"onstart");
	}

	void CloseUserProfile ()
	{
		// Runs only from the profile screen. The profile plays out, then the back button hides and
		// the profile deactivates while MenuOptions plays in. State is updated and onBack set to
		// OnLetsGetStarted when the menu is ready.
		if (state != UIState.OnProfile)
			return;

		((SelectableGroup)TweenableManagerExtension.Group (this, "UserProfile")).DisableObjects ();
		((SelectableGroup)TweenableManagerExtension.Group (this, "UserProfile")).PlaySequenceReverse (()=>{
			backButton.PlayReverse (()=>{
				((UserProfileController)TweenableManagerExtension.Group (this, "UserProfile")).gameObject.SetActive (false);
			});
			((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
			TweenableManagerExtension.Group (this, "MenuOptions").PlaySequence (()=>{
				((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
				UpdateStateCallback();
				onBack = OnLetsGetStarted;
			});
		});
	}

	void CloseYourDilemma ()
	{
		// Same sequence as CloseUserProfile, applied to the YourDilemma group.
		if (state != UIState.OnYourDilemma)
			return;

		((SelectableGroup)TweenableManagerExtension.Group (this, "YourDilemma")).DisableObjects ();
		TweenableManagerExtension.Group (this, "YourDilemma").PlaySequenceReverse (()=>{
			backButton.PlayReverse (()=>{
				((YourDilemmaController)TweenableManagerExtension.Group (this, "YourDilemma")).gameObject.SetActive (false);
			},"oncomplete");
			((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
			TweenableManagerExtension.Group (this, "MenuOptions").PlaySequence (()=>{
				((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
				UpdateStateCallback();
				onBack = OnLetsGetStarted;
			});
		});
	}

	void CloseSavedQuestions ()
	{
		// Unlike the other Close helpers, this one hides the back button first. It then reverses
		// the avatar head and the saved-question panel, and deactivates that panel only once
		// MenuOptions is fully in.
		if (state != UIState.OnSavedQuestions)
			return;
		
		((SelectableGroup)TweenableManagerExtension.Group (this, "SavedQuestion")).DisableObjects ();

		backButton.PlayReverse (()=>{
			avatarController.PlayReverse ((int)AvatarAnimation.Head, () => {
				TweenableManagerExtension.Group (this, "SavedQuestion").PlaySequenceReverse (()=>{
					((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).DisableObjects ();
					TweenableManagerExtension.Group (this, "MenuOptions").PlaySequence (()=>{
						((SavedQuestionController)TweenableManagerExtension.Group (this, "SavedQuestion")).gameObject.SetActive (false);
						((SelectableGroup)TweenableManagerExtension.Group (this, "MenuOptions")).EnableObjects ();
						UpdateStateCallback();
						onBack = OnLetsGetStarted;
					});
				});
			});
		},"oncomplete");
	}
	#endregion

	#region CategoriesState
	public void OnStevesCategories ()
	{
		// From MenuOptions or YourDilemma, the categories must be loaded before the screen can
		// change, so a loading indicator is shown and CheckCategory decides. From any other state,
		// the change starts at once.
		if (inTransition || state == UIState.OnStevesCategories)
			return;
		inTransition = true;
		if (state == UIState.MenuOptions || state == UIState.OnYourDilemma) {
			OnLoading ();
			Action CheckCategory = () => {
				Categories.Manager.CheckIfStillLoading ((categoryError, isLoading) => {
					// A callback that still reports loading does nothing. The indicator and the
					// inTransition flag are left as they are.
					if (isLoading )
						return;
					
					// An error is reported only when it carries a response. An error with a null
					// response falls through to the connectivity check.
					if (categoryError != null && categoryError.Response() != null) {
						AlertController.Instance.Alert (categoryError.Response().ToString ());
						inTransition = false;
						OffLoading ();
					} else {
						// Even with cached categories, no network connection blocks the change and
						// releases the guard.
						if(Application.internetReachability == NetworkReachability.NotReachable){
							AlertController.Instance.Alert ("No internet connection");
							inTransition = false;
							OffLoading ();
							return;
						}else{
							OffLoading ();

							nextState = UIState.OnStevesCategories;
							onBack = null;

							MenuOptionToSteveCategories ();
							CloseAskQuestion ();
							CloseAnswerQuestion ();
							CloseAnswerResult ();
							YourDilemaToCategories ();
						}
					}
				});
			};

			// A refresh is needed when the list is marked stale or holds no categories, as on the
			// first visit. The category UI is deleted first so old entries are not shown. A load
			// already under way is simply waited on.
			if (!Categories.Manager.isLoadingCategories) {
				if (Categories.Manager.needsUpdating || Categories.Manager.categories.Count==0) {
					((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).DeleteCategories ();
					Categories.Manager.UpdateList (CheckCategory);
				} else {
					CheckCategory ();
				}
			}else{
				CheckCategory ();
			}
		} else {
			// Screens other than the menu and YourDilemma go straight back without a loading
			// check. Each close call below may apply to the current screen.
			nextState = UIState.OnStevesCategories;
			onBack = null;

			CloseAskQuestion ();
			CloseAnswerQuestion ();
			CloseAnswerResult ();

			YourDilemaToCategories ();
			CreateQuestionToCategories ();
			ShopToCategories ();
		}
	}
	#endregion

	#region AnswerResultState
	public void ResultToMainMenu ()
	{
		// Runs only from the answer-results screen, and targets the categories. The avatar head
		// and question panel play out, then the category return waits in onCompleteTransition
		// until the animator trigger is set.
		if (state != UIState.OnAnswerResults)
			return;
		
		nextState = UIState.OnStevesCategories;
		inTransition = true;
		avatarController.PlayReverse ((int)AvatarAnimation.Head, () => {
			((QuestionController)TweenableManagerExtension.Group (this, "Question")).BackToCategory (() => {
				onCompleteTransition = () => {
					((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).DisableObjects ();
					((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).EnableScrolling (false);
					((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).OnBackToCategorySeletion (() => {
						backButton.Play (()=>{
							((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).EnableObjects ();
							((CategoryMenuController)TweenableManagerExtension.Group (this, "Categories")).EnableScrolling (true);
							((QuestionController)TweenableManagerExtension.Group (this, "Question")).gameObject.SetActive (false);
							UpdateStateCallback();
							// onBack is set and called at once, so after the categories return the
							// flow continues straight on to the menu options.
							onBack = OnMenuOptions;
							onBack();
						},"oncomplete");
					});
				};
				anim.SetTrigger (nextState.ToString ());
			});
		});
	}
	#endregion

	#endregion
}
