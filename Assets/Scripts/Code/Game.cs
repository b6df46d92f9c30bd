/*
 * Acts as the app-wide manager that brings a session up. Start wipes secure prefs on a fresh
 * install, checks reachability, validates the app version, initialises the social SDKs and then
 * calls Init, which leads to VerifySession. VerifySession infers login from the stored access
 * token and loads the profile. On specific errors it drops the token, retries after an alert, or
 * refreshes the token and tries again. Outcomes that settle the login state raise OnInitialize and
 * then OnLogin. MoCash keeps the cached balance in step with secure prefs and raises
 * OnMoCashUpdate on each write.
 */
using UnityEngine;
using System.Collections.Generic;
using AskSteve;
using System;
using JalsaLio.MiniJSON;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Set by Manager or Awake. On first access it comes from a scene search or, failing that, from
    /// a spawned copy of a resource.
    /// </summary>
    static Game instance;

    public delegate void GameState(bool status);
    public delegate void LogOut();
    public delegate void DeepLink(string data);
    public delegate void MoCashUpdate();

    /// <summary>
    /// Each delegate receives the matching flag: OnInitialize gets isInitialized, OnLoggedIn the
    /// login result, OnLoggingIn the in-progress flag and OnPause the pause state.
    /// </summary>
    public GameState OnInitialize, OnLoggedIn, OnLoggingIn, OnPause;
    public LogOut OnLoggedout;
    public DeepLink OnDeepLink;

    public bool isInitialized { get; private set; }
    public bool isLoggedIn { get; private set; }
    public bool isLoggingIn { get; private set; }
    public bool isSessionValid { get; private set; }
    /// <summary>
    /// Stored as 1 or 0 under "OnNotify" in plain PlayerPrefs, not in the secure store, and reads
    /// as off when the key is missing.
    /// </summary>
    public bool notificationsEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("OnNotify", 0) == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("OnNotify", value ? 1 : 0);
        }
    }

    [SerializeField]
    private int targetFPS;

    /// <summary>
    /// Cache of the balance. A direct write to this field is overwritten by the next MoCash read
    /// whenever the "mocash" key exists. While the key is absent it survives, because the field is
    /// then used as the default.
    /// </summary>
    public int moCash;
    public List<string> facebookReadPermissions = new List<string>()
        {
            "user_birthday",
            "user_friends",
            "email",
            "public_profile"
        };
    public List<string> facebookPublishPermissions = new List<string>()
        {
            "publish_actions"
        };

    public string consumerKey;
    public string consumerSecret;

    public static string deepLink;
    [SerializeField]
    private string androidAppVersion = "";
    [SerializeField]
    private string iosAppVersion = "";

    /// <summary>
    /// Returns the iOS string only on the iPhone player. Every other platform, the editor included,
    /// gets the Android string.
    /// </summary>
    public string appVersion
    {
        get
        {
            return Application.platform == RuntimePlatform.IPhonePlayer ? iosAppVersion : androidAppVersion;
        }
    }

    public static event MoCashUpdate OnMoCashUpdate;

    /// <summary>
    /// Lookup order is the cached instance, then any Game in the loaded scenes, then a copy of the
    /// "System/GameManager" resource.
    /// </summary>
    public static Game Manager
    {
        get
        {
            if (!instance)
            {
                instance = (Game)FindObjectOfType(typeof(Game));
            }
            if (!instance)
            {
                // The loaded prefab only serves as a template. The next line replaces instance
                // with the spawned copy, which is then renamed.
                instance = Resources.Load<Game>("System/GameManager");
                instance = Instantiate(instance.gameObject).GetComponent<Game>();
                instance.gameObject.name = "GameManager";
            }
            return instance;
        }
    }

    void Awake()
    {
        // Filled at the top of Awake so the keys are in place before Start and MoCash read secure
        // prefs.
        SecurePlayerPrefs.keys = new string[5];
        SecurePlayerPrefs.keys[0] = "KEY_PLACEHOLDER_0";
        SecurePlayerPrefs.keys[1] = "KEY_PLACEHOLDER_1";
        SecurePlayerPrefs.keys[2] = "KEY_PLACEHOLDER_2";
        SecurePlayerPrefs.keys[3] = "KEY_PLACEHOLDER_3";
        SecurePlayerPrefs.keys[4] = "KEY_PLACEHOLDER_4";
        if (!instance)
        {
            instance = (Game)FindObjectOfType(typeof(Game));
        }

        // Ties ad visibility to HandleOnShown, so audio follows ad display for as long as this
        // object lives.
        AskSteveAds.Manager.OnShown += HandleOnShown;
    }

    /// <summary>
    /// Editor context-menu action that sets both the music and effects volume to zero.
    /// </summary>
    [ContextMenu("UpdateVolume")]
    public void UpdateVolume()
    {
        Audio.Manager.UpdateBgmVolume(0);
        Audio.Manager.UpdateSfxVolume(0);
    }

    /// <summary>
    /// Passes 0 to both audio channels while an ad is shown and 1 once it is hidden.
    /// </summary>
    void HandleOnShown(bool shown)
    {
        if(shown)
        {
            Audio.Manager.UpdateBgmVolume(0);
            Audio.Manager.UpdateSfxVolume(0);
        }
        else
        {
            Audio.Manager.UpdateBgmVolume(1);
            Audio.Manager.UpdateSfxVolume(1);
        }
    }

    /// <summary>
    /// Reads go to secure prefs with the cached field as the fallback. Each write stores the value
    /// and then notifies OnMoCashUpdate listeners. For example, AddUserMocash(5) with 20 stored
    /// reads 20, writes 25 and fires the event once.
    /// </summary>
    public int MoCash
    {
        get
        {
            moCash = SecurePlayerPrefs.GetInt("mocash", moCash);
            return moCash;
        }
        set
        {
            moCash = value;
            SecurePlayerPrefs.SetInt("mocash", moCash);
            if (OnMoCashUpdate != null)
                OnMoCashUpdate();
        }
    }

    /// <summary>
    /// When the "isReset" marker is missing, all secure prefs are wiped, the marker is written and
    /// Start runs again, this time skipping the wipe. OnLogout rewrites the marker, so only a fresh
    /// install or an externally cleared store causes this wipe.
    /// </summary>
    void Start()
    {
        if (!SecurePlayerPrefs.HasKey("isReset"))
        {
            SecurePlayerPrefs.DeleteAll();
            SecurePlayerPrefs.SetInt("isReset", 0);
            Start();
            return;
        }
        Application.targetFrameRate = targetFPS;

        NorviviaDebugger.DebugLog("Checking facebook reachability..", this);
        // Without a connection the version check and SDK setup are skipped and Init runs directly,
        // so login state is still decided from the stored token.
        InternetConnectivity.CheckReachability("https://facebook.com", (hasConnection) =>
        {
            if (hasConnection)
            {
                ValidateAppVersion((s) =>
                {
                    Debug.Log("Validation Success!.");

                    NorviviaDebugger.DebugLog("facebook is reachable..", this);
                    NorviviaDebugger.DebugLog("Initializing facebook..", this);
                    // Init is called only from this SDK's ready callback, so on the connected path
                    // session verification waits for it. The second SDK's setup below starts right
                    // after this request, not after it completes.
                    AskSteveFacebook.Init(() =>
                    {
                        NorviviaDebugger.DebugLog("Done initializing..", this);

                        NorviviaDebugger.DebugLog("is facebook initialized:" + AskSteveFacebook.IsInitialized, this);
                        NorviviaDebugger.DebugLog("user IsLoggedIn:" + AskSteveFacebook.IsLoggedIn, this);

                        Init();
                    }, (isUnityShown) =>
                    {
                        NorviviaDebugger.DebugLog("isUnityShown:" + isUnityShown, this);
                    });

                    AskSteveTwitter.Init(consumerKey, consumerSecret, "askSteveTwitter");
                }, (e) =>
                {
                    // A failed validation stops start-up behind an alert. Closing the alert opens
                    // the store page for this app id and runs Start again, which repeats every
                    // check.
                    AlertController.Instance.Alert("Please update your app!", () =>
                    {
                        Application.OpenURL("market://details?id=" + Application.identifier);
                        Start();
                    });
                });
            }
            else
            {
                Init();
            }
        });
    }

    /// <summary>
    /// Changes the local balance only; nothing is sent to the server.
    /// </summary>
    public void AddUserMocash(int i)
    {
        MoCash += i;
    }

    public void UpdateUserMoCash(int i)
    {
        MoCash = i;
    }

    /// <summary>
    /// The local balance changes at once. The server's result only reaches the given callbacks and
    /// does not touch the balance.
    /// </summary>
    public void AddUserMocash(int i, Action<IApiSuccess> success, Action<IApiError> error)
    {
        MoCash += i;
        User.AddMocash(this, i, success, error);
    }

    /// <summary>
    /// Forwards to VerifySession through a local delegate.
    /// </summary>
    void Init()
    {
        Action checkVersion = () =>
        {
            VerifySession();
        };
        checkVersion();
    }

    /// <summary>
    /// Login is inferred from the presence of an access token alone. isInitialized is set true
    /// before any network result, so OnInitialize listeners always receive true.
    /// </summary>
    public void VerifySession()
    {
        isLoggedIn = SecurePlayerPrefs.HasKey("access_token");
        isInitialized = true;
        if (isLoggedIn)
        {
            User.InitProfile((error) =>
            {
                // Errors are routed as follows. A 401 or "access_denied" drops the token and
                // reports logged out. An unresolved host shows an alert whose close reruns the
                // whole check. Any other error tries the stored refresh token, and reports logged
                // out when none is stored.
                if (!string.IsNullOrEmpty(error))
                {
                    NorviviaDebugger.DebugLog(error, this);
                    if (error.Contains("401 Unauthorized"))
                    {
                        isLoggedIn = false;
                        SecurePlayerPrefs.DeleteKey("access_token");
                        if (OnInitialize != null)
                            OnInitialize(isInitialized);
                        OnLogin(isLoggedIn);
                    }
                    else if (error == "access_denied")
                    {
                        isLoggedIn = false;
                        SecurePlayerPrefs.DeleteKey("access_token");
                        if (OnInitialize != null)
                            OnInitialize(isInitialized);
                        OnLogin(isLoggedIn);
                    }
                    else if (error.Contains("Couldn't resolve host"))
                    {
                        AlertController.Instance.Alert("Server cannot be reached.\nClose this message to try again.", () =>
                        {
                            VerifySession();
                        });
                    }
                    else
                    {
                        string refreshToken = SecurePlayerPrefs.GetString("refresh_token", string.Empty);
                        if (string.IsNullOrEmpty(refreshToken))
                        {
                            isLoggedIn = false;
                            SecurePlayerPrefs.DeleteKey("access_token");

                            if (OnInitialize != null)
                                OnInitialize(isInitialized);
                            OnLogin(isLoggedIn);
                        }
                        else
                        {
                            // After a successful refresh, VerifySession restarts with the new
                            // token. A success or failure whose Response is null ends the flow
                            // without raising any event.
                            GetComponent<RequestRefreshTokenController>().RefreshToken((IApiSuccess success) =>
                            {
                                if (success.Response() != null)
                                {
                                    VerifySession();
                                }

                            }, (IApiError fail) =>
                            {
                                if (fail.Response() != null)
                                {
                                    if (fail.Response().ToString().Contains("Couldn't resolve host"))
                                    {
                                        AlertController.Instance.Alert("Server cannot be reached.\nClose this message to try again.", () =>
                                        {
                                            VerifySession();
                                        });
                                    }
                                    else
                                    {
                                        isLoggedIn = false;
                                        SecurePlayerPrefs.DeleteKey("access_token");

                                        if (OnInitialize != null)
                                            OnInitialize(isInitialized);
                                        OnLogin(isLoggedIn);
                                    }
                                }
                            });
                        }
                    }
                }
                else
                {
                    // For a user with an unfinished tutorial, the tutorial is reset on the server
                    // and the profile reloaded before help login and the events. Listeners
                    // therefore see the post-reset profile. The error argument of the reload is
                    // ignored.
                    if (!User.current.is_tutorial_done)
                    {
                        string resetRoute = Api.Instance.GetURLEndpoint("tutorial/reset");
                        WWWForm wwwForm = new WWWForm();
                        wwwForm.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
                        new WWWExt(resetRoute, wwwForm, (w) =>
                        {
                            NorviviaDebugger.DebugLog(w.text, this);
                            User.InitProfile((er) =>
                            {
                                AskSteveHelp.Manager.Login(User.current.id, User.current.username, User.current.email);
                                moCash = SecurePlayerPrefs.GetInt("mocash", moCash);

                                if (OnInitialize != null)
                                    OnInitialize(isInitialized);
                                OnLogin(isLoggedIn);
                            });
                        });
                    }
                    else
                    {
                        AskSteveHelp.Manager.Login(User.current.id, User.current.username, User.current.email);
                        moCash = SecurePlayerPrefs.GetInt("mocash", moCash);

                        if (OnInitialize != null)
                            OnInitialize(isInitialized);
                        OnLogin(isLoggedIn);
                    }
                }
            });
            string apiRoute = Api.Instance.GetURLEndpoint("user") + "?access_token=" + SecurePlayerPrefs.GetString("access_token");
            NorviviaDebugger.DebugLog(Api.Instance.GetURLEndpoint("user"), this);
            WWWExtensions.LazyLoadUrl(this, apiRoute, null, (w) =>
            {
            });
        }
        else
        {
            NorviviaDebugger.DebugLog("User not logged in", this);
            if (OnInitialize != null)
                OnInitialize(isInitialized);
            OnLogin(isLoggedIn);
        }
    }

    /// <summary>
    /// Passes Unity's pause and resume notification on to OnPause subscribers.
    /// </summary>
    void OnApplicationPause(bool isPause)
    {
        if (OnPause != null)
            OnPause(isPause);
    }

    public void UpdateLoginStatus(bool loggingIn)
    {
        isLoggingIn = loggingIn;
        if (OnLoggingIn != null)
            OnLoggingIn(isLoggingIn);
    }

    /// <summary>
    /// VerifySession calls this after raising OnInitialize, so OnLoggedIn listeners hear about
    /// initialisation first.
    /// </summary>
    public void OnLogin(bool success)
    {
        isLoggedIn = success;
        if (OnLoggedIn != null)
            OnLoggedIn(isLoggedIn);
    }

    /// <summary>
    /// Parses the JSON reply. When "awarded_mocash" is present, both it and "updated_mocash" are
    /// parsed, so {"awarded_mocash":10,"updated_mocash":110} gives success(10, 110). When "error"
    /// is present, the error callback runs. The local balance is not changed here, and a network
    /// error is only logged, without calling error.
    /// </summary>
    public void GetDailyGift(Action<int, int> success, Action error = null)
    {
        string apiRoute = Api.Instance.GetURLEndpoint("daily/gift") + "?access_token=" + SecurePlayerPrefs.GetString("access_token");
        WWWExtensions.LazyLoadUrl(this, apiRoute, null, (w) =>
        {
            if (string.IsNullOrEmpty(w.error))
            {
                var dict = Json.Deserialize(w.text) as Dictionary<string, object>;
                if (dict.ContainsKey("awarded_mocash"))
                {
                    if (success != null)
                    {
                        int awarded_mocash = int.Parse(dict["awarded_mocash"].ToString());
                        int updated_mocash = int.Parse(dict["updated_mocash"].ToString());
                        success(awarded_mocash, updated_mocash);
                    }
                }
                else if (dict.ContainsKey("error"))
                {
                    if (error != null)
                    {
                        error();
                    }
                    NorviviaDebugger.DebugLog(dict["error"].ToString(), this);
                }
            }
            else
            {
                NorviviaDebugger.DebugLog(w.error, this);
            }
        });
    }

    /// <summary>
    /// Clears secure prefs and then rewrites "isReset", so the next Start does not treat the device
    /// as a fresh install. After that it signs out of linked services, notifies listeners, resets
    /// the tutorial index to 1 and reinitialises the event handler.
    /// </summary>
    public void OnLogout()
    {
        isLoggedIn = false;
        SecurePlayerPrefs.DeleteAll();
        SecurePlayerPrefs.SetInt("isReset", 0);

        if (AskSteveFacebook.IsLoggedIn)
            AskSteveFacebook.Logout();
        if (AskSteveTwitter.isLoggedIn())
            AskSteveTwitter.logout();

        if (OnLoggedout != null)
            OnLoggedout();

        AskSteveHelp.Manager.Logout();

        FTUETutorial.ftue_tutorialIndex = 1;

        DeltaDnaHandler.Instance.Init();
    }

    /// <summary>
    /// Editor menu action that clears plain PlayerPrefs, which includes the notification flag.
    /// </summary>
    [ContextMenu("ClearPlayerPrefs")]
    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Each call adds another RequestApplicationValidation component to this object and sends it
    /// the version string chosen by appVersion.
    /// </summary>
    public void ValidateAppVersion(Action<IApiSuccess> success, Action<IApiError> error)
    {
        RequestApplicationValidation validation = gameObject.AddComponent<RequestApplicationValidation>();
        validation.VersionValidation(Manager.appVersion, User.platform(), success, error);
    }
}
