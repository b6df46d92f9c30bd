/*
 * Runs the animated screen-to-screen transitions for question creation, the user's own profile,
 * the shop and the created-question list, plus a few link and help handlers. Most transitions
 * follow one chain: disable input on the leaving group, play its reverse sequence, play the
 * entering group's sequence, run the back button's forward animation, then re-enable input, call
 * UpdateStateCallback and set onBack for the next back press. The chains share the partial class's
 * fields state, nextState, inTransition, onBack and onCompleteTransition. Some transitions do not
 * finish in place: they store their last steps in onCompleteTransition and set an animator trigger
 * named after the target state.
 */
using UnityEngine;
using System;
using AskSteve;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour {

	#region Menu
	/// <summary>
	/// Leaves the category menu for the text question creator. The creator's entrance is not run
	/// here: it is stored in onCompleteTransition once the back button's reverse ends, and the
	/// animator is then triggered with nextState's name.
	/// </summary>
	private void OnTextQuestion()
	{
		// Category input goes off before anything animates, so taps during the move cannot start a
		// second transition.
		this.Group<CategoryMenuController>("Categories").DisableObjects();
		CheckCategoryIfOnAIR();
		backButton.PlayReverse( () => {
			onCompleteTransition = () => {
				this.Group<QuestionCreatorController>("Question Creator").DisableObjects();
				this.Group<QuestionCreatorController>("Question Creator").PlaySequence(() => {
					this.Group<QuestionCreatorController>("Question Creator").EnableObjects();
					UpdateStateCallback();
					// onBack is set only once the tutorial is done; before that it keeps whatever
					// value it already had.
					if(User.current.is_tutorial_done) onBack = OnStevesCategories;
				});
			};
			anim.SetTrigger(nextState.ToString());
		}, "oncomplete");
	}
	/// <summary>
	/// Same route as OnTextQuestion but into the media uploader. Here the back button's forward
	/// animation runs before the state update, and onBack is always set to OnStevesCategories.
	/// </summary>
	private void OnMediaQuestion()
	{
		this.Group<CategoryMenuController>("Categories").DisableObjects();
		CheckCategoryIfOnAIR();
		backButton.PlayReverse( () => {
			onCompleteTransition = () => {
				this.Group<MediaUploadController>("MediaUploader").DisableObjects();
				this.Group<MediaUploadController>("MediaUploader").PlaySequence(() => {
					this.Group<MediaUploadController>("MediaUploader").EnableObjects();
					backButton.Play(() => {
						UpdateStateCallback();
						onBack = OnStevesCategories;
					}, "oncomplete");
				});
			};
			anim.SetTrigger(nextState.ToString());
		}, "oncomplete");
	}

	/// <summary>
	/// Passes the question creator's current questionType to the uploader's camera, so that type
	/// must already be set when this runs.
	/// </summary>
	public void OpenCamera()
	{
		this.Group<MediaUploadController>("MediaUploader").OpenCamera(this.Group<QuestionCreatorController>("Question Creator").questionType);
	}
	#endregion

	#region U/I
	/// <summary>
	/// Entry point to the user's own profile. It returns at once while another transition runs or
	/// when the profile is already shown. Otherwise it records the target state, flags the
	/// transition and dispatches on the current state. For a state not matched in the switch,
	/// nothing more happens here.
	/// </summary>
	public void OnUserProfile()
	{
		if (inTransition || state == UIState.OnProfile) return;
		nextState = UIState.OnProfile;
		inTransition = true;
		// Activated before the switch so that every branch can play its sequence on a live object.
		this.Group<UserProfileController>("UserProfile").gameObject.SetActive(true);
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		switch(state)
		{
			case UIState.OnShop:
				ShopToProfile();
				break;
			case UIState.MenuOptions:
				MenuToProfile();
				break;
			case UIState.OnCreatedQuestions:
				CreatedQuestionsToProfile();
				break;
			case UIState.OnAnsweredQuestion:
				AnsweredQuestionsToProfile();
				break;
			case UIState.OnUserSearch:
				SearchToProfile();
				break;
			case UIState.OnFollowings:
				FollowingToProfile();
				break;
			case UIState.OnFollowers:
				FollowersToProfile();
				break;
			case UIState.OnOtherProfile:
				OtherProfileToMyProfile();
				break;
		}
	}
	/// <summary>
	/// The menu's reverse sequence and the profile's entrance start together rather than one after
	/// the other. The menu object is deactivated only when its own reverse ends. Input comes back
	/// only after the back button finishes.
	/// </summary>
	private void MenuToProfile()
	{
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<MenuOptionsController>("MenuOptions").PlaySequenceReverse(() => {
			this.Group<MenuOptionsController>("MenuOptions").gameObject.SetActive(false);
		});
		this.Group<UserProfileController>("UserProfile").PlaySequence(() => {
			backButton.Play(() => {
				this.Group<UserProfileController>("UserProfile").EnableObjects();
				this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
				UpdateStateCallback();
				onBack = OnMenuOptions;
			}, "oncomplete");
		});
	}
	/// <summary>
	/// Unlike MenuToProfile, the own profile waits until the other profile has fully left and been
	/// deactivated before it enters.
	/// </summary>
	private void OtherProfileToMyProfile()
	{
		this.Group<OtherUserProfile>("OtherProfile").DisableObjects();
		this.Group<OtherUserProfile>("OtherProfile").PlaySequenceReverse(() => {
			this.Group<OtherUserProfile>("OtherProfile").gameObject.SetActive(false);
			this.Group<UserProfileController>("UserProfile").PlaySequence(() => {
				backButton.Play(() => {
					this.Group<UserProfileController>("UserProfile").EnableObjects();
					this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
					UpdateStateCallback();
					onBack = OnMenuOptions;
				}, "oncomplete");
			});
		});
	}
	/// <summary>
	/// The back button's reverse runs first. Then the shop's exit and the profile's entrance play
	/// at the same time, and the shop is deactivated when its reverse ends.
	/// </summary>
	private void ShopToProfile()
	{
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<ShopController>("Shop").EnableObjects();
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		backButton.PlayReverse( () => {
			this.Group<ShopController>("Shop").PlaySequenceReverse(() => {
				this.Group<ShopController>("Shop").gameObject.SetActive(false);
			});
			this.Group<UserProfileController>("UserProfile").PlaySequence(() => {
				backButton.Play(() => {
					this.Group<UserProfileController>("UserProfile").EnableObjects();
					this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
					UpdateStateCallback();
					onBack = OnMenuOptions;
				}, "oncomplete");
			});
		}, "oncomplete");
	}
	/// <summary>
	/// Fully serial chain: back button out, avatar head animation reversed, list out, profile in,
	/// back button in. The list panel stays active until the very last step.
	/// </summary>
	private void CreatedQuestionsToProfile()
	{
		this.Group<CreatedQuestionsController>("CreatedQuestions").DisableObjects();
		backButton.PlayReverse(() => {
			avatarController.PlayReverse((int)AvatarAnimation.Head, () => {
				this.Group<CreatedQuestionsController>("CreatedQuestions").PlaySequenceReverse(() => {
					this.Group<UserProfileController>("UserProfile").PlaySequence(() => {
						backButton.Play(() => {
							this.Group<CreatedQuestionsController>("CreatedQuestions").gameObject.SetActive(false);
							this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
							this.Group<UserProfileController>("UserProfile").EnableObjects();
							UpdateStateCallback();
							onBack = OnMenuOptions;
							
						}, "oncomplete");
					});
				});
			});
		}, "oncomplete");
	}
	/// <summary>
	/// Same serial chain as CreatedQuestionsToProfile, applied to the answered-questions panel.
	/// </summary>
	private void AnsweredQuestionsToProfile()
	{
		this.Group<AnsweredQuestionsController>("AnsweredQuestions").DisableObjects();
		backButton.PlayReverse(() => {
			avatarController.PlayReverse((int)AvatarAnimation.Head, () => {
				this.Group<AnsweredQuestionsController>("AnsweredQuestions").PlaySequenceReverse(() => {
					this.Group<UserProfileController>("UserProfile").PlaySequence(() => {
						backButton.Play(() => {
							this.Group<AnsweredQuestionsController>("AnsweredQuestions").gameObject.SetActive(false);
							this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
							this.Group<UserProfileController>("UserProfile").EnableObjects();
							UpdateStateCallback();
							onBack = OnMenuOptions;
							
						}, "oncomplete");
					});
				});
			});
		}, "oncomplete");
	}
	/// <summary>
	/// Input goes off on the search panel, the menu and the profile together. In this transition
	/// and the two following ones, onBack is assigned before UpdateStateCallback rather than after
	/// it.
	/// </summary>
	private void SearchToProfile()
	{
		this.Group<SearchPanelController>("SearchPanel").DisableObjects();
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		backButton.PlayReverse( () => {
			this.Group<SearchPanelController>("SearchPanel").PlaySequenceReverse( () => {
				this.Group<UserProfileController>("UserProfile").PlaySequence( () => {
					backButton.Play( () => {
						this.Group<SearchPanelController>("SearchPanel").gameObject.SetActive(false);
						this.Group<UserProfileController>("UserProfile").EnableObjects();
						this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
						onBack = OnMenuOptions;
						UpdateStateCallback();
					}, "oncomplete" );
				});
			});
		}, "oncomplete" );
	}
	/// <summary>
	/// Same pattern as SearchToProfile, for the followings panel.
	/// </summary>
	private void FollowingToProfile()
	{
		this.Group<FollowingPanelController>("Followings").DisableObjects();
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		backButton.PlayReverse( () => {
			this.Group<FollowingPanelController>("Followings").PlaySequenceReverse( () => {
				this.Group<UserProfileController>("UserProfile").PlaySequence( () => {
					backButton.Play( () => {
						this.Group<FollowingPanelController>("Followings").gameObject.SetActive(false);
						this.Group<UserProfileController>("UserProfile").EnableObjects();
						this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
						onBack = OnMenuOptions;
						UpdateStateCallback();
					}, "oncomplete" );
				});
			});
		}, "oncomplete" );
	}
	/// <summary>
	/// Same pattern as SearchToProfile, for the followers panel.
	/// </summary>
	private void FollowersToProfile()
	{
		this.Group<FollowerPanelController>("Followers").DisableObjects();
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		backButton.PlayReverse( () => {
			this.Group<FollowerPanelController>("Followers").PlaySequenceReverse( () => {
				this.Group<UserProfileController>("UserProfile").PlaySequence( () => {
					backButton.Play( () => {
						this.Group<FollowerPanelController>("Followers").gameObject.SetActive(false);
						this.Group<UserProfileController>("UserProfile").EnableObjects();
						this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
						onBack = OnMenuOptions;
						UpdateStateCallback();
					}, "oncomplete" );
				});
			});
		}, "oncomplete" );
	}
	/// <summary>
	/// Opens the shop from the current state, with no inTransition check. For category-related
	/// states, the shop's Open callback refreshes the MoCash display on the category menu. A state
	/// matched neither by the switch nor by the following if opens nothing; OnShop and
	/// OnOtherProfile are among these.
	/// </summary>
	public void OnShop()
	{
		switch(state)
		{
			case UIState.OnProfile: case UIState.MenuOptions: case UIState.LetsGetStarted: case UIState.OnFeed:
			case UIState.OnCreatedQuestions: case UIState.OnAnsweredQuestion: case UIState.OnUserSearch:
			case UIState.OnFollowings: case UIState.OnFollowers: case UIState.OnFriendsList:
				this.Group<ShopController>("Shop").Open();
				break;
			case UIState.OnStevesCategories: case UIState.OnAskQuestion: case UIState.OnAnswerQuestion: case UIState.OnSavedQuestions:
				this.Group<ShopController>("Shop").Open(()=>{
					this.Group<CategoryMenuController>("Categories").UpdateMoCashDisplay();
				});
				break;
			case UIState.OnAnswerResults:
				this.Group<ShopController>("Shop").Open(()=>{
					this.Group<CategoryMenuController>("Categories").UpdateMoCashDisplay();
				});
				break;
		}
		// The three question-creator states run the back button's forward animation before opening
		// the shop, and its reverse in the shop's callback.
		if(state == UIState.OnPhotoQuestion || state == UIState.OnTextQuestion || state == UIState.OnVideoQuestion)
		{
			backButton.Play(()=>{
				this.Group<ShopController>("Shop").Open(()=>{
					backButton.PlayReverse();
				});
			}, "oncomplete");	
		}
	}
	/// <summary>
	/// Works only from the profile. The profile finishes leaving before the shop enters, and the
	/// profile is deactivated only at the end. A back press then returns to the profile.
	/// </summary>
	private void ProfileToShop()
	{
		if (state != UIState.OnProfile) return;
		this.Group<UserProfileController>("UserProfile").DisableObjects();
		this.Group<UserProfileController>("UserProfile").PlaySequenceReverse(()=>{
			this.Group<ShopController>("Shop").DisableObjects();
			this.Group<ShopController>("Shop").PlaySequence(()=>{
				backButton.Play(()=>{
					this.Group<ShopController>("Shop").EnableObjects();
					this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
					UpdateStateCallback();
					onBack = OnUserProfile;
					this.Group<UserProfileController>("UserProfile").gameObject.SetActive(false);
				}, "oncomplete");
			});
		});
	}
	/// <summary>
	/// Works only from the category screen. Scrolling is turned off so the list cannot move while
	/// its canvas reverses. The canvas call passes "onstart" instead of "oncomplete", so the shop
	/// steps are tied to a different event of that animation than in the other chains.
	/// </summary>
	private void CategoriesToShop()
	{
		if (state != UIState.OnStevesCategories) return;
		this.Group<CategoryMenuController>("Categories").DisableObjects();
		this.Group<CategoryMenuController>("Categories").EnableScrolling(false);
		this.Group<CategoryMenuController>("Categories").groupCanvas.PlayReverse(() => {
			// onBack is cleared for the length of the switch and set again only when the shop is
			// ready.
			onBack = null;
			backButton.PlayReverse(() => {
				// Tweeners are reset before the menu is deactivated, so it starts clean when it is
				// shown again.
				this.Group<CategoryMenuController>("Categories").ResetTweeners();
				this.Group<CategoryMenuController>("Categories").gameObject.SetActive(false);
			}, "oncomplete");
			this.Group<ShopController>("Shop").DisableObjects();
			this.Group<ShopController>("Shop").PlaySequence(()=>{
				backButton.Play(()=>{
					this.Group<ShopController>("Shop").EnableObjects();
					this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
					UpdateStateCallback();
					onBack = OnStevesCategories;
				}, "oncomplete");
			});
		}, "onstart");
	}
	/// <summary>
	/// Two stages: the creator reverses, then the category-to-shop steps are stored in
	/// onCompleteTransition and the animator is triggered with OnStevesCategories' name. At the end
	/// both the creator and YourDilemma are deactivated, and onBack points to ShopToQuestionCreator
	/// so that back returns to the creator.
	/// </summary>
	private void QuestionCreatorToShop()
	{
		if (state != UIState.OnPhotoQuestion && state != UIState.OnTextQuestion && state != UIState.OnVideoQuestion) return;
		this.Group<QuestionCreatorController>("Question Creator").DisableObjects();
		this.Group<QuestionCreatorController>("Question Creator").PlaySequenceReverse(()=>{
			onCompleteTransition = () => {
				this.Group<CategoryMenuController>("Categories").DisableObjects();
				this.Group<CategoryMenuController>("Categories").EnableScrolling(false);
				this.Group<CategoryMenuController>("Categories").groupCanvas.PlayReverse(() => {
					onBack = null;
					backButton.PlayReverse(() => {
						this.Group<CategoryMenuController>("Categories").gameObject.SetActive(false);
					}, "oncomplete");
					this.Group<ShopController>("Shop").DisableObjects();
					this.Group<ShopController>("Shop").PlaySequence(()=>{
						backButton.Play(()=>{
							this.Group<ShopController>("Shop").EnableObjects();
							this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
							UpdateStateCallback();
							this.Group<QuestionCreatorController>("Question Creator").gameObject.SetActive(false);
							this.Group<YourDilemmaController>("YourDilemma").gameObject.SetActive(false);
							onBack = ShopToQuestionCreator;
						}, "oncomplete");
					});
				}, "onstart");
			};
			anim.SetTrigger(UIState.OnStevesCategories.ToString());
		});
	}
	/// <summary>
	/// Reverses QuestionCreatorToShop. It picks nextState and a back handler from the creator's
	/// questionType; for example, Image gives OnPhotoQuestion with a back press cancelling the
	/// media uploader. The handler is held in storedBack and assigned only at the end, so onBack
	/// stays null during the move. A type outside the three cases leaves nextState unchanged and
	/// storedBack null.
	/// </summary>
	private void ShopToQuestionCreator()
	{
		if (state != UIState.OnShop) return;
		onBack = null;
		Action storedBack = null;
		this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
		this.Group<ShopController>("Shop").DisableObjects();
		switch(this.Group<QuestionCreatorController>("Question Creator").questionType)
		{
			case QuestionType.Text: 
				nextState = UIState.OnTextQuestion;
				storedBack = OnStevesCategories;
				break;
			case QuestionType.Image: 
				nextState = UIState.OnPhotoQuestion;
				storedBack = this.Group<MediaUploadController>("MediaUploader").Cancel;
				break;
			case QuestionType.Video: 
				nextState = UIState.OnVideoQuestion;
				storedBack = this.Group<MediaUploadController>("MediaUploader").Cancel;
				break;
		}
		backButton.PlayReverse(()=>{
			this.Group<ShopController>("Shop").PlaySequenceReverse(()=>{
				this.Group<ShopController>("Shop").gameObject.SetActive(false);
			});
			// The category menu is reactivated here because the route into the shop deactivated
			// it.
			this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);
			this.Group<CategoryMenuController>("Categories").DisableObjects();
			this.Group<CategoryMenuController>("Categories").EnableScrolling(false);
			this.Group<CategoryMenuController>("Categories").groupCanvas.Play(()=>{
				this.Group<QuestionCreatorController>("Question Creator").DisableObjects();
				onCompleteTransition = () => {
			    	this.Group<QuestionCreatorController>("Question Creator").PlaySequence(()=>{
						this.Group<QuestionCreatorController>("Question Creator").EnableObjects();
						this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
						UpdateStateCallback();
						onBack = storedBack;
					});
				};
				anim.SetTrigger(nextState.ToString());
			}, "onstart");
		}, "oncomplete");

	}
	#endregion

	/// <summary>
	/// Continues as a guest by calling OnLoading with false.
	/// </summary>
	public void OnBeAGuest() {
		OnLoading(false);
	}
	/// <summary>
	/// These three open fixed external pages through OnLink.
	/// </summary>
	public void OnRadio() {
		OnLink("http://radio.example/onair/show/");
	}
	public void OnTV() {
		OnLink("http://tv.example/");
	}
	public void OnWeb() {
		OnLink("https://www.youtube.com/results?q=Ask+Steve");
	}
	/// <summary>
	/// Application.OpenURL hands the link to the platform, which opens it outside the app.
	/// </summary>
	public void OnLink(string link) {
		Application.OpenURL(link);
	}

	/// <summary>
	/// Hands the request to the help manager's FAQ display.
	/// </summary>
	public void ShowFAQ() {
		AskSteveHelp.Manager.ShowFAQ();
	}

	/// <summary>
	/// Opens a created-question list. A null or empty id means the user's own list, reached from
	/// their profile; any other id means another user's list, reached from OtherProfile. The list
	/// is cleared only when ViewerId differs from id, so returning to the same viewer keeps the
	/// entries already loaded.
	/// </summary>
	public void OnCreatedQuestions(string id) {
		if (inTransition || state == UIState.OnCreatedQuestions) return;
		nextState = UIState.OnCreatedQuestions;
		inTransition = true;
		onBack = null;
		SelectableGroup selectablePanel = null;
		if (String.IsNullOrEmpty(id)) {
			selectablePanel = this.Group<UserProfileController>("UserProfile");
			this.Group<CreatedQuestionsController>("CreatedQuestions").header.text = "These questions are great, keep them coming!";
	        if (this.Group<CreatedQuestionsController>("CreatedQuestions").ViewerId != id) this.Group<CreatedQuestionsController>("CreatedQuestions").ClearList();
		} else {
	        selectablePanel = this.Group<OtherUserProfile>("OtherProfile");
			this.Group<CreatedQuestionsController>("CreatedQuestions").header.text = "Questions Created";
	        if (this.Group<CreatedQuestionsController>("CreatedQuestions").ViewerId != id) this.Group<CreatedQuestionsController>("CreatedQuestions").ClearList();
		}
		selectablePanel.DisableObjects();
	    // The animation is built here but runs only after the category check in go passes.
	    // LoadList is called once the panel is fully in, and the onBack closure keeps id so a back
	    // press returns to the same other profile.
	    Action animate = () => {
			backButton.PlayReverse(() => {
				selectablePanel.PlaySequenceReverse(() => {
					this.Group<CreatedQuestionsController>("CreatedQuestions").PlaySequence(() => {
						avatarController.Play((int)AvatarAnimation.Head, ()=> {
							backButton.Play(()=> {
								this.Group<CreatedQuestionsController>("CreatedQuestions").EnableObjects();
								this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
								selectablePanel.gameObject.SetActive(false);
								this.Group<CreatedQuestionsController>("CreatedQuestions").LoadList(id);
								UpdateStateCallback();
								if (String.IsNullOrEmpty(id)) {
									onBack = OnUserProfile;
								} else {
									onBack = () => OnOtherUserProfile(id);
								}
							}, "oncomplete");
						});
					});
				});
			}, "oncomplete");
	    };
	    // Waits on the category manager. While it is still loading, the callback returns without
	    // acting. An error carrying a response shows an alert, hides loading, restores input on
	    // the originating panel, clears inTransition and points onBack at the menu options.
	    Action go = () => {
	        Categories.Manager.CheckIfStillLoading((categoryError, isLoading) => {
	            if (isLoading) return;
	            if (categoryError != null && categoryError.Response() != null) {
	            	onBack = OnMenuOptions;
	                inTransition = false;
	                AlertController.Instance.Alert(categoryError.Response().ToString());
	                OffLoading();
	                selectablePanel.EnableObjects();
	            } else {
	                animate();
	            }
	        });
	    };
	    // With no categories and no load in progress, the menu's categories are cleared and the
	    // list is refreshed, with go run after. For example, a first visit with an empty list
	    // takes this branch. In every other case go runs at once.
	    if (!Categories.Manager.isLoadingCategories && Categories.Manager.categories.Count == 0) {
            this.Group<CategoryMenuController>("Categories").DeleteCategories();
	    	Categories.Manager.UpdateList(go);
	    } else {
	    	go();
	    }
	}
}
