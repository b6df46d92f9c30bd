/*
 * Drives the app's screen flow: one scene-wide controller moves a UIState machine from the opening
 * video and splash through intro, sign-up, login, settings and the let's-get-started screen,
 * chaining tweens, named panel groups and animator triggers. Start prepares all SelectableGroup
 * panels, waits for the game manager to report initialization, then plays the opening video and
 * the splash, which branches on whether a user is already logged in. Each public On* transition
 * checks inTransition and the current state, records nextState, sets inTransition, and nests
 * completion callbacks so panels appear in order. Many of them store their final step in
 * onCompleteTransition before setting the animator trigger named after the target state. Finished
 * transitions also install the onBack handler that Escape and the back button call, and pause and
 * resume events save the last-played time and re-check deep links.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Holds a deep link carried over through PlayerPrefs from an earlier part of the session.
    /// </summary>
    private string deepLink = string.Empty;

    private static UIController instance;
    /// <summary>
    /// Lazily resolved singleton. `!instance` uses Unity's object truth test, so a destroyed
    /// controller also counts as missing and triggers a fresh FindObjectOfType. If the scene has no
    /// UIController, the property returns null.
    /// </summary>
    public static UIController Instance
    {
        get
        {
            if (!instance)
            {
                instance = (UIController)FindObjectOfType(typeof(UIController));
            }

            return instance;
        }
    }

    /// <summary>
    /// Set only through the Game.Manager.OnInitialize event. Start polls it every frame before the
    /// opening video, and the resume-time deep link handling requires it.
    /// </summary>
    private bool isGameInitialized;

    /// <summary>
    /// Screen currently shown. Transition methods read it to choose which panels to tween out, and
    /// SplashScreen sets it directly and uses its name as the animator trigger.
    /// </summary>
    [SerializeField]
    private UIState state;

    [SerializeField]
    private UIState previousState;

    /// <summary>
    /// Target screen of the transition in progress. It is set before inTransition, and most
    /// transitions use its name as the animator trigger.
    /// </summary>
    [SerializeField]
    private UIState nextState;

    [SerializeField]
    private Animator anim;

    [SerializeField]
    private TweenCanvasGroupAlpha shBrandingOnScreen;
    [SerializeField]
    private AskSteveController askSteveController;

    [SerializeField]
    private TweenGraphicColor asbrandingOnScreen;

    [SerializeField]
    private TweenGraphicColor fadeBlackBackground;

    [SerializeField]
    private TweenCanvasGroupAlpha splashScreen;

    [SerializeField]
    private BaseTweenable backButton;

    [SerializeField]
    private LoadingController loadingController;

    [SerializeField]
    private SteveAvatarController avatarController;

    [SerializeField]
    private ReportPanel reportPanel;

    [SerializeField]
    private TweenRectRotation loading;

    [SerializeField]
    private TweenTransformPosition cameraMan;

    [SerializeField]
    private TweenTransformPosition producerImage;

    [SerializeField]
    private AskStevePromotionController promoController;

    List<string> viewedProfile = new List<string>();

    /// <summary>
    /// Guards every transition and the back handler: while it is true, the On* methods and OnBack
    /// return at once. Several continuations clear it explicitly right before chaining into another
    /// transition that checks it.
    /// </summary>
    public bool inTransition { get; private set; }

    /// <summary>
    /// Continuation of an animator-driven transition. Methods assign it first and only then set the
    /// trigger, so the continuation is already in place when the triggered animation begins.
    /// </summary>
    private System.Action onCompleteTransition;

    /// <summary>
    /// Handler for Escape and the back button. It is replaced at the end of a transition with the
    /// way back out of the new screen, for example OnCancelSignUp once the sign-up form is shown
    /// and OnLetsGetStarted once settings are shown.
    /// </summary>
    private System.Action onBack;

    #region Stack

    List<UIState> previousStates =
        new List<UIState>();

    public UIState CurrentState
    {
        get
        {
            return state;
        }
    }
    #endregion Stack

    /// <summary>
    /// Put on backBTNImage when leaving let's-get-started for intro or settings, applied with
    /// SetNativeSize so the image takes that sprite's pixel size.
    /// </summary>
    public Sprite backBTNSprite;
    public Sprite backArrowSprite;
    public Image backBTNImage;

    #region MonoBehaviour Callbacks

    /// <summary>
    /// Subscribes to game, login and rewarded-ad events. The same four handlers are removed in
    /// OnApplicationQuit, so the two lists must be kept in step when a handler is added.
    /// </summary>
    private void Awake()
    {
        if (!instance )
        {
            instance = (UIController)FindObjectOfType(typeof(UIController));
        }

        Game.Manager.OnInitialize += OnGameInitialize;
        Game.Manager.OnPause += OnGamePause;
        Game.Manager.OnLoggingIn += OnLoggingIn;
        AskSteveAds.Manager.OnConfirmed += OnVideoRewardConfirmed;

        // PlayerPrefs.GetString returns its second argument when the key is absent, so deepLink
        // keeps its empty initial value.
        this.deepLink = PlayerPrefs.GetString("deepLink", deepLink);


    }

    private void OnApplicationQuit()
    {
        Game.Manager.OnInitialize -= OnGameInitialize;
        Game.Manager.OnPause -= OnGamePause;
        Game.Manager.OnLoggingIn -= OnLoggingIn;
        AskSteveAds.Manager.OnConfirmed -= OnVideoRewardConfirmed;

        // The stored link is removed on quit so the next launch does not read it again in Awake.
        if (PlayerPrefs.HasKey("deepLink"))
        {
            PlayerPrefs.DeleteKey("deepLink");
        }
    }

    /// <summary>
    /// Every SelectableGroup, inactive ones included because of the true argument, is switched on
    /// so AssignSelectableItems runs on a live object. After one end-of-frame wait, the groups not
    /// flagged dontDisableOnInit are switched off again. The opening video coroutine is started by
    /// name so it can later be stopped with the same string.
    /// </summary>
    IEnumerator Start()
    {
		SelectableGroup[] children =
            GetComponentsInChildren<SelectableGroup>(true);

        foreach(SelectableGroup s in children)
        {
            s._gameObject.SetActive(true);
            s.AssignSelectableItems();
        }

        yield return new WaitForEndOfFrame();

        foreach (SelectableGroup s in children)
        {
            if(!s.dontDisableOnInit)
            {
				s._gameObject.SetActive(false);
            }
        }
  

        // Set after the group setup so no transition or back press acts during the video and
        // splash. The splash continuation clears it.
        inTransition = true;

        while (!isGameInitialized)
        {
            yield return null;
        }

        StartCoroutine("PlayOpeningVideo");
    }

    /// <summary>
    /// Escape on the intro screen with no alert open asks to exit instead of going back, but only
    /// when no transition is running. In every other case, including intro with an alert already
    /// open, the press goes to OnBack, which itself ignores presses during transitions.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if(state == UIState.Intro && !AlertController.Instance.gameObject.activeSelf)
            {
                if(!inTransition)
                {
                    AlertController.Instance.AlertExit(() => 
                        NorviviaDebugger.DebugLog("exit", this));
                }
            }
            else
            {
                OnBack();
            }
        }
        
    }
    #endregion MonoBehaviour Callbacks

    #region Events

    private void OnGameInitialize(bool isInitialized)
    {
        isGameInitialized = isInitialized;
    }

    bool isPause;

    /// <summary>
    /// Handles both pause and resume. The parameter shadows the field: the parameter is the new
    /// state, while this.isPause remembers that a pause was seen. As a result, the deep link check
    /// runs only on a resume that follows a recorded pause.
    /// </summary>
    private void OnGamePause(bool isPause)
    {
        // On resume outside the listed intro, splash, login and question-flow screens, a
        // welcome-back sound plays if the last saved pause is over 30 minutes old. For example, a
        // pause 45 minutes ago gives TotalMinutes 45 > 30 and the sound plays, while 20 minutes
        // does not.
        if (!isPause && (state != UIState.Intro && state != UIState.Splash && state != UIState.LoadingSplash && state != UIState.OnAskQuestion && state != UIState.OnAnswerQuestion && state != UIState.OnAnswerResults && state != UIState.Login))
        {
            if(PlayerPrefs.HasKey("LastPlayed"))
            {

                try
                {
                    // The time is written with DateTime.Now.ToString() and read back with
                    // DateTime.Parse, both using the current culture. A value that no longer
                    // parses lands in the catch and is only logged.
                    DateTime lastplayed = DateTime.Parse(PlayerPrefs.GetString("LastPlayed"));

                    TimeSpan elapsed;

                    elapsed = DateTime.Now.Subtract(lastplayed);

                    if(elapsed.TotalMinutes > 30)
                    {
                        Audio.Manager.PlaySfx("SFX/Welcome Back Everybody");
                    }
                }
                catch
                {
                    NorviviaDebugger.DebugLog("something not good happened while loading time", this);
                }
            }

        }

        if (!isPause && this.isPause)
        {
            if(Game.Manager.isLoggedIn)
            {
                // Outside the let's-get-started screen, a pending deep link reloads scene 0 so the
                // app restarts through the normal flow. On that screen, the link is passed to
                // OnDeeplinkedQuestion without a reload. Both need a finished initialization and
                // no running transition; otherwise the link is not checked on this resume.
                if (!inTransition && state != UIState.LetsGetStarted && isGameInitialized)
                {
                    Deeplink.Manager.Get((isLink, message) =>
                    {
                        if (isLink)
                        {
                            Application.LoadLevel(0);
                        }
                    }, true);
                }
                else if(!inTransition && state == UIState.LetsGetStarted && isGameInitialized)
                {
                    Deeplink.Manager.Get((isLink, message) =>
                    {
                        if(isLink)
                        {
                            OnDeeplinkedQuestion(message);
                        }
                    }, false);
                }
            }

            this.isPause = false;
        }
        else if(isPause)
        {
            // Records the pause and its time for the elapsed-time check on the next resume.
            this.isPause = true;

            try
            {
                PlayerPrefs.SetString("LastPlayed", DateTime.Now.ToString());
            }
            catch
            {
                NorviviaDebugger.DebugLog("something not good happened while saving time", this);
            }
        }
    }

	/// <summary>
	/// Mirrors the login progress flag onto the loading overlay: true calls OnLoading and false
	/// calls OffLoading.
	/// </summary>
	void OnLoggingIn(bool status)
    {
        if(status)
        {
            OnLoading();
        }
        else
        {
            OffLoading();
        }
    }

	#endregion Events

	#region Methods


	/// <summary>
	/// Entered from the opening video coroutine. A logged-in user goes on to let's-get-started and
	/// anyone else to the intro. In both branches the SplashScreen group sequence finishes first,
	/// then the continuation is stored and the "Splash" trigger is set. The in-game music starts
	/// straight away without waiting for either.
	/// </summary>
	void SplashScreen()
	{
        state = UIState.Splash;

        if (Game.Manager.isLoggedIn)
        {
            askSteveController.gameObject.SetActive(true);
            askSteveController.PlayAtOnceReverse(() => {
            
                shBrandingOnScreen.gameObject.SetActive(false);
            }, false);

            Audio.Manager.PlaySfx("SFX/Applause");

            this.Group("SplashScreen").PlaySequence(() =>
            {
                onCompleteTransition = () =>
                {
                    // Cleared before OnLetsGetStarted because that method returns at once while
                    // inTransition is true. State is still Splash, one of the states it accepts.
                    inTransition = false;
                    
                    OnLetsGetStarted();

                    Audio.Manager.PlaySfx("SFX/Welcome Back Everybody");
                };

                anim.SetTrigger(this.state.ToString());
            });
        }
        else
        {
            this.Group("SplashScreen").PlaySequence(() =>
            {
                onCompleteTransition = () =>
                {
                    // Likewise cleared before OnIntro, whose Splash case then plays the avatar and
                    // the sign-up/login panels.
                    inTransition = false;
                    OnIntro();

                    Audio.Manager.PlaySfx("SFX/Applause");
                };

                anim.SetTrigger(this.state.ToString());
            });
        }

        Audio.Manager.PlayTrack("In-Game Music");
	}

    const string OPENING_VIDEO = "OpeningVideo.mp4";

    /// <summary>
    /// Waits two seconds, then plays the opening movie with CancelOnInput so a touch skips it. On
    /// handheld platforms Unity halts while a full-screen movie plays, so SplashScreen runs after
    /// the movie ends or is skipped. When the call returns false, one end-of-frame wait is made
    /// before going on.
    /// </summary>
    IEnumerator PlayOpeningVideo()
    {
        bool hasPlayedVideo = false;

        if(!hasPlayedVideo)
        {
            yield return new WaitForSeconds(2f);
            bool isPlayingVideo = Handheld.PlayFullScreenMovie(OPENING_VIDEO, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);

            if (!isPlayingVideo)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        SplashScreen();

        StopCoroutine("PlayOpeningVideo");
    }

    #region Let's get started
    /// <summary>
    /// Starts the coroutine by name so PlayTutorialVideo can stop itself with StopCoroutine using
    /// the same string.
    /// </summary>
    public void PlayTutorial()
    {
        StartCoroutine("PlayTutorialVideo");
    }

    const string TUTORIAL_VIDEO = "tutorial.mp4";
    /// <summary>
    /// Plays the tutorial movie full screen and lets input skip it. No state or transition flag is
    /// touched.
    /// </summary>
    IEnumerator PlayTutorialVideo()
    {
        bool hasPlayedVideo = false;

        if (!hasPlayedVideo)
        {
            bool isPlayingVideo = Handheld.PlayFullScreenMovie(TUTORIAL_VIDEO, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);

            if (!isPlayingVideo)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        StopCoroutine("PlayTutorialVideo");
    }
    #endregion Let's get started

    /// <summary>
    /// Single entry for Escape and the back button. It is ignored during a transition or while a
    /// promotion is shown, and it does nothing when no handler is set, as happens after OnSettings
    /// clears onBack.
    /// </summary>
    public void OnBack()
    {
        if (inTransition) return;

        if (promoController.isPromoShown) return;

        if (onBack != null)
            onBack();
    }

    /// <summary>
    /// Shows the sign-up/login intro. Only Login, Splash, SignUp and LetsGetStarted have a path
    /// here.
    /// </summary>
    public void OnIntro()
    {
        if (this.inTransition || state == UIState.Intro)
            return;

        this.nextState = UIState.Intro;
        this.inTransition = true;
        switch (this.state)
        {
            case UIState.Login:
            case UIState.Splash:
            case UIState.SignUp:
                // From Login, Splash or SignUp, the avatar plays, then the SignUpLogin group
                // plays. Its objects are disabled at start and re-enabled at the end so its
                // buttons cannot be pressed mid-tween. The splash, login options and sign-up form
                // are hidden only once it has finished.
                this.avatarController.Play(0, () => {
                    this.Group("SignUpLogin").SetOnStartEvent(this.Group("SignUpLogin").DisableObjects);
                    this.Group("SignUpLogin").PlaySequence(() =>
                    {
                        this.Group("SignUpLogin").EnableObjects();
                        this.UpdateStateCallback();
                        this.splashScreen.gameObject.SetActive(false);
                        this.Group("SplashScreen").gameObject.SetActive(false);
                        this.Group<LoginOptionsController>("LoginOptions").gameObject.SetActive(false);
                        this.Group<SignUpFormController>("SignUpForm").gameObject.SetActive(false);

                    });
                });
                break;
            case UIState.LetsGetStarted:
                // From let's-get-started, the branding overlay is shown and reversed, and
                // askSteveController is hidden at its end. In parallel, the LetsGetStarted group
                // plays in reverse and the back button gets backBTNSprite at native size; only
                // then does the SignUpLogin group play in.
                this.askSteveController.PlayAtOnce(() => {
                    this.shBrandingOnScreen.gameObject.SetActive(true);

                    this.shBrandingOnScreen.PlayReverse(() => {
                        this.askSteveController.gameObject.SetActive(false);
                    }, "oncomplete");
                }, false);
                
                this.Group("LetsGetStarted").SetOnStartEvent(this.Group("SignUpLogin").DisableObjects);
                this.Group("LetsGetStarted").PlayAtOnceReverse(() => {

                    backBTNImage.sprite = backBTNSprite;
                    backBTNImage.SetNativeSize();

                    this.Group("SignUpLogin").SetOnStartEvent(this.Group("SignUpLogin").DisableObjects);
                    this.Group("SignUpLogin").PlaySequence(() =>
                    {
                        this.Group("SignUpLogin").EnableObjects();
                        this.UpdateStateCallback();
                        this.Group<LetsGetStartedController>("LetsGetStarted").gameObject.SetActive(false);
                        this.Group<LoginOptionsController>("LoginOptions").gameObject.SetActive(false);
                    });
                }, false);
                break;
        }
    }

    /// <summary>
    /// Moves to the sign-up form from any state but SignUp, and ContextMenu lets it be run from the
    /// component's Inspector menu. Every path ends the same way: the black fade is shown, the
    /// camera-man tween plays, and its completion callback plays the SignUpForm group, after which
    /// onBack becomes OnCancelSignUp. The paths differ in what is tweened out first and whether the
    /// animator trigger is used.
    /// </summary>
    [ContextMenu("SignUp")]
    public void OnSignUp()
    {
        if (this.inTransition || this.state == UIState.SignUp)
            return;

        this.nextState = UIState.SignUp;
        this.inTransition = true;



        switch (this.state)
        {
            case UIState.Intro:
            case UIState.LetsGetStarted:
                // From intro or let's-get-started, the avatar and SignUpLogin reverse first, then
                // the continuation is stored and the "SignUp" trigger is set.
                this.avatarController.PlayReverse(0, () => {
                    this.Group("SignUpLogin").PlaySequenceReverse(() =>
                    {                      
                        onCompleteTransition = () =>
                        {
                            this.fadeBlackBackground.gameObject.SetActive(true);
                            this.fadeBlackBackground.Play(() =>
                            {
                                // TweenCallback is declared without new and filled field by field,
                                // which C# only allows for a struct, so all three fields must be
                                // set before it is assigned to the camera tween. The callback is
                                // installed before cameraMan.Play so it is registered before the
                                // tween can complete.
                                TweenCallback callback;
                                callback.eventReceiver = this.cameraMan.gameObject;
                                callback.callback = "OnCompleteCallback";
                                callback.actionCallback = () =>
                                {
                                    this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);
                                    this.Group("SignUpForm").PlaySequence(() =>
                                    {
                                        this.Group("SignUpForm").EnableObjects();
                                        this.UpdateStateCallback();


                                        this.onBack = this.OnCancelSignUp;

                                        this.Group<SignUpLoginController>("SignUpLogin").gameObject.SetActive(false);
                                        
                                        
                                    });
                                };

                                this.cameraMan.OnCompleteEventCallback = callback;

                                this.cameraMan.Play();
                            }, "onstart");

                        };

                        this.anim.SetTrigger(this.nextState.ToString());
                    });
                });
                break;
            // From login, the SignUpLogin objects are disabled, its popup is closed and the login
            // options are reversed. The fade and camera sequence then runs directly, with no
            // animator trigger.
            case UIState.Login:
                this.Group("SignUpLogin").DisableObjects();

                this.Group<SignUpLoginController>("SignUpLogin").ClosePopup(() => {

                    this.Group("LoginOptions").PlaySequenceReverse(() =>
                    {
                        this.fadeBlackBackground.gameObject.SetActive(true);
                        this.fadeBlackBackground.Play(() =>
                        {
                            TweenCallback callback;
                            callback.eventReceiver = this.cameraMan.gameObject;
                            callback.callback = "OnCompleteCallback";
                            callback.actionCallback = () =>
                            {
                                this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);
                                this.Group("SignUpForm").PlaySequence(() =>
                                {
                                    this.Group("SignUpForm").EnableObjects();
                                    this.UpdateStateCallback();


                                    this.onBack = this.OnCancelSignUp;

                                    this.Group<SignUpLoginController>("SignUpLogin").gameObject.SetActive(false);
                                  
                                    
                                });
                            };
                            
                            this.cameraMan.OnCompleteEventCallback = callback;

                            this.cameraMan.Play();
                        }, "onstart");
                    });
                });

                break;
            default:
                // In any other state nothing is tweened out; the same fade and camera sequence is
                // stored as the continuation of the "SignUp" trigger. Here the callback is built
                // with the constructor, taking the same receiver, method name and action as the
                // field-by-field form.
                onCompleteTransition = () =>
                {
                    this.fadeBlackBackground.gameObject.SetActive(true);
                    this.fadeBlackBackground.Play(() =>
                    {
                        TweenCallback callback = new TweenCallback(cameraMan.gameObject, "OnCompleteCallback", () =>
                        {
                            this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);
                            this.Group("SignUpForm").PlaySequence(() =>
                            {
                                this.Group("SignUpForm").EnableObjects();
                                this.UpdateStateCallback();


                                this.onBack = this.OnCancelSignUp;


                            });
                        });


                        this.cameraMan.OnCompleteEventCallback = callback;

                        this.cameraMan.Play();
                    }, "onstart");

                };

                this.anim.SetTrigger(this.nextState.ToString());
                break;
        }
    }

    /// <summary>
    /// Back handler for the sign-up form, allowed only in SignUp. The steps run strictly nested:
    /// the form reverses, the camera-man tween reverses, the black fade reverses and is hidden, the
    /// login options play in, the back button tweens out, and finally the email popup opens.
    /// inTransition is cleared only inside the popup's callback, so input stays blocked until the
    /// popup is open, and onBack then becomes CloseEmailPopup.
    /// </summary>
    public void OnCancelSignUp()
    {
        if (this.inTransition || this.state != UIState.SignUp)
            return;

        this.nextState = UIState.Login;
        this.inTransition = true;

        this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);
        this.Group("SignUpForm").PlaySequenceReverse(() =>
        {
            TweenCallback callback;
            callback.eventReceiver = this.cameraMan.gameObject;
            callback.callback = "OnCompleteCallback";
            callback.actionCallback = () =>
            {
                this.fadeBlackBackground.PlayReverse(() =>
                {
                    this.fadeBlackBackground.gameObject.SetActive(false);
                    this.Group<LoginOptionsController>("LoginOptions").SetOnStartEvent(this.Group("LoginOptions").DisableObjects);
                    this.Group("LoginOptions").PlaySequence(() =>
                    {
                        this.UpdateStateCallback();

                        this.Group<SignUpLoginController>("SignUpLogin").gameObject.SetActive(false);
                        this.backButton.PlayReverse(() =>
                        {
                            this.Group("SignUpLogin").DisableObjects();
                            this.Group<SignUpLoginController>("SignUpLogin").OpenPopUp(() => {
                                this.onBack = this.CloseEmailPopup;

                                this.inTransition = false;

                                this.Group("SignUpLogin").EnableObjects();


                                    this.Group<MonoBehaviour>("SignUpForm").gameObject.SetActive(false);
                            });
                        }, "oncomplete");

                    });
                }, "oncomplete");
            };

            // The callback is installed before PlayReverse so it fires when the reversed camera
            // tween finishes.
            this.cameraMan.OnCompleteEventCallback = callback;
            this.cameraMan.PlayReverse();
        });
    }

    /// <summary>
    /// Leaves the sign-up form straight for the email login form, skipping the camera and fade
    /// tweens that OnCancelSignUp uses. Once the form is in, the login options and SignUpLogin
    /// panels are hidden and onBack becomes OnCancelEmailLogin. inTransition is cleared last, after
    /// UpdateStateCallback.
    /// </summary>
    public void OnCloseSignup()
    {
        if (this.inTransition || this.state != UIState.SignUp)
            return;

        this.nextState = UIState.Login;
        this.inTransition = true;

        this.Group("SignUpForm").SetOnStartEvent(this.Group("SignUpForm").DisableObjects);
        this.Group("SignUpForm").PlaySequenceReverse(() =>
        {
            
                this.Group("LoginForm").SetOnStartEvent(this.Group("LoginForm").DisableObjects);
                this.Group("LoginForm").PlaySequence(() =>
                {
                    this.Group("LoginForm").EnableObjects();
                    this.onBack = this.OnCancelEmailLogin;

                    this.Group<LoginOptionsController>("LoginOptions").gameObject.SetActive(false);
                    this.Group<SignUpLoginController>("SignUpLogin").gameObject.SetActive(false);

                    this.UpdateStateCallback();

                    this.inTransition = false;
                });
            
            
            
        });
    }

    /// <summary>
    /// Back handler for the login options. nextState is None, so the animator receives the "None"
    /// trigger after the options reverse.
    /// </summary>
    public void OnCancelLogin()
    {
        if (this.inTransition || this.state != UIState.Login)
            return;

        this.nextState = UIState.None;
        this.inTransition = true;

        this.Group<LoginOptionsController>("LoginOptions").SetOnStartEvent(this.Group("LoginOptions").DisableObjects);
        this.Group("LoginOptions").PlaySequenceReverse(() =>
        {
            onCompleteTransition = () =>
            {
                // Cleared before calling OnIntro, which would otherwise return at once because of
                // its inTransition guard.
                this.inTransition = false;
                this.OnIntro();
            };

            this.anim.SetTrigger(this.nextState.ToString());
        });
    }

    /// <summary>
    /// Shows the login options from any state except Login. From intro, the avatar and SignUpLogin
    /// reverse first and SignUpLogin is hidden at the end; any other state just stores the
    /// continuation and sets the trigger. Both paths disable the options' objects while they tween
    /// in and set onBack to OnCancelLogin.
    /// </summary>
    [ContextMenu("Login")]
    public void OnLogin()
    {
        if (this.inTransition || this.state == UIState.Login)
            return;

        this.nextState = UIState.Login;
        this.inTransition = true;
        switch (this.state)
        {
            case UIState.Intro:
                this.avatarController.PlayReverse(0, () => {
                    this.Group("SignUpLogin").PlaySequenceReverse(() =>
                    {
                        onCompleteTransition = () =>
                        {
                            this.Group<LoginOptionsController>("LoginOptions").SetOnStartEvent(this.Group<LoginOptionsController>("LoginOptions").DisableObjects);
                            this.Group("LoginOptions").PlaySequence(() =>
                            {
                                this.Group("LoginOptions").EnableObjects();
                                this.UpdateStateCallback();



                                this.onBack = this.OnCancelLogin;
                                this.Group<SignUpLoginController>("SignUpLogin").gameObject.SetActive(false);
                                
                            });
                        };

                        this.anim.SetTrigger(this.nextState.ToString());
                    });
                });
                break;
            default:
                onCompleteTransition = () =>
                {
                    this.Group<LoginOptionsController>("LoginOptions").SetOnStartEvent(this.Group("LoginOptions").DisableObjects);
                    this.Group("LoginOptions").PlaySequence(() =>
                    {
                        this.Group("LoginOptions").EnableObjects();
                        
                        this.UpdateStateCallback();


                        this.onBack = this.OnCancelLogin;

                    });
                };

                this.anim.SetTrigger(this.nextState.ToString());
                break;
        }
    }

    [ContextMenu("OnSettings")]
    public void OnSettings()
    {
        if (this.inTransition || this.state == UIState.Settings)
            return;

        this.nextState = UIState.Settings;
        this.inTransition = true;

        // Cleared at the start so the handler of the screen being left cannot run while settings
        // open.
        this.onBack = null;

        switch(this.state)
        {
            // Only let's-get-started has a tweened path. The Settings object is activated before
            // anything tweens, and the LetsGetStarted objects are disabled so they cannot be
            // pressed while the avatar and panel reverse.
            case UIState.LetsGetStarted:
                //  ✓ hide "Let's get started"
                this.Group<SettingsController>("Settings").gameObject.SetActive(true);
                this.Group("LetsGetStarted").DisableObjects();
                this.avatarController.PlayReverse(0, () => {
                    this.Group("LetsGetStarted").PlaySequenceReverse(() =>
                    {
                        this.backBTNImage.sprite = backBTNSprite;
                        this.backBTNImage.SetNativeSize();

                        onCompleteTransition = () =>
                        {

                            // Runs inside the continuation of the "Settings" trigger. The
                            // askSteveController panel plays out and is hidden, and the Settings
                            // group plays with its objects disabled until it ends. onBack then
                            // becomes OnLetsGetStarted, so back returns to the screen just left.
                            this.askSteveController.PlayAtOnce(() => {
                                this.askSteveController.gameObject.SetActive(false);
                            }, false);

                            this.Group("Settings").DisableObjects();
                            this.Group("Settings").PlaySequence(() =>
                            {
                                this.UpdateStateCallback();

                                this.onBack = this.OnLetsGetStarted;
                                this.Group("Settings").EnableObjects();


                                this.Group<LetsGetStartedController>("LetsGetStarted").gameObject.SetActive(false);
                            });
                        };

                        this.anim.SetTrigger(this.nextState.ToString());
                    });
                });
                break;
            default:
                // From any other state, the Settings object is only activated; nothing is tweened
                // and onBack stays cleared.
                this.Group<SettingsController>("Settings").gameObject.SetActive(true);

                break;
        }
    }

    [ContextMenu("OnLetsGetStarted")]
    public void OnLetsGetStarted()
    {
        // Accepted only from SignUp, Login, Splash, Settings, MenuOptions or OnFeed, and never
        // during a transition or when already there. For example, from Splash (SplashScreen's
        // logged-in continuation) the guard passes, while from Intro it returns without changing
        // anything.
        if (this.inTransition || this.state == UIState.LetsGetStarted ||
            (this.state != UIState.SignUp 
            && this.state != UIState.Login 
            && this.state != UIState.Splash 
            && this.state != UIState.Settings 
            && this.state != UIState.MenuOptions
            && this.state != UIState.OnFeed))
            return;

        this.nextState = UIState.LetsGetStarted;
        this.inTransition = true;

        // All six closing routines are called in this fixed order, and the current state is not
        // passed to them, so any choice of which one actually tweens is made inside them.
        CloseSignUp();
        CloseLogin();
        SplashToLetsGetStarted();
        CloseSettings();
        CloseMenuOptions();
        CloseFeed();
    }

    #endregion Methods
}
