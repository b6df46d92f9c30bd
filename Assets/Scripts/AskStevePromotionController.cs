/*
 * Runs a sponsored-promo overlay and interstitial pacing on top of the game's UI. Once the game
 * manager reports login and initialization, a timer coroutine counts seconds. The Show* entry
 * points compare that count against minute-based thresholds and reset it after each display. Ads
 * are fetched as JSON plus an image into the promo in slot 0, and the load callback can
 * immediately call back into the matching Show method. The flags isLoadingAd, isAdAvailable,
 * inTransition and currentPromoShown are shared by all paths and ensure at most one promo is on
 * screen and one fetch is running.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using JalsaLio.MiniJSON;
using AskSteve;

public class AskStevePromotionController : MonoBehaviour {

    #region Variables

    /// <summary>
    /// Non-null while a promo is open; every Show overload refuses to open another until Close
    /// clears it.
    /// </summary>
    private AskStevePromoObject currentPromoShown;

    /// <summary>
    /// Index 0 is the slot that the ad loaders overwrite and that the parameterless Show displays;
    /// the other entries are looked up by Name.
    /// </summary>
    [SerializeField]
    private List<AskStevePromoObject> promos = new List<AskStevePromoObject>();
    
    /// <summary>
    /// Written by Show(string) only; nothing in this class reads it back.
    /// </summary>
    private string previousPromo = string.Empty;

    /// <summary>
    /// True while a promo's show or close animation runs; it is cleared from the animation's
    /// completion callback.
    /// </summary>
    private bool inTransition;

    /// <summary>
    /// Seconds accumulated by Timer, shared by all three minute thresholds and reset to zero after
    /// each display.
    /// </summary>
    [SerializeField]
    private float time;

    /// <summary>
    /// Threshold for ShowAskSteveAds; the default 6 means 6 × 60 = 360 seconds of accumulated time.
    /// </summary>
    public float intervalInMin = 6f;
    /// <summary>
    /// Threshold for ShowRandomInterstitial, in minutes and compared as 60 × value seconds.
    /// </summary>
    public float interstitialInMin;
    /// <summary>
    /// Threshold for ShowInterstitial, in minutes.
    /// </summary>
    public float triggerInMin;
    /// <summary>
    /// Selects trigger 2 instead of 0 in LoadAd and suppresses the automatic show after loading;
    /// ShowRandomInterstitial sets it once an ad has been shown.
    /// </summary>
    [HideInInspector]
    public bool isLogin;

    /// <summary>
    /// Set only after the image download succeeds, so an ad without an image never counts as
    /// available.
    /// </summary>
    private bool isAdAvailable;
    private bool isLoadingAd;
    
    #endregion

    #region Coroutines

    /// <summary>
    /// Polls once per frame, so the timer only starts counting after both login and initialization
    /// are done.
    /// </summary>
    IEnumerator Start() {
        while(!Game.Manager.isLoggedIn || !Game.Manager.isInitialized) {
            yield return new WaitForEndOfFrame();
        }
    
        // The timer coroutine is started by name, so it can also be stopped by name.
        StartCoroutine("Timer");
    }

    IEnumerator Timer() {
        while(true) {
            // Adds the frame's delta time, so time holds real seconds elapsed and not a frame
            // count.
            time += 1f * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    #endregion

    #region VideoLoader

    /// <summary>
    /// Fetches an ad for the generic interstitial path; returns at once if a fetch is running or an
    /// ad is already waiting.
    /// </summary>
    public void LoadAd() {
        if(isLoadingAd || isAdAvailable) return;

        isLoadingAd = true;

        var url = Api.Instance.GetURLEndpoint("ads-image");

        var fields = new WWWForm();

        fields.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
        // Trigger 2 is sent once isLogin is set, otherwise 0.
        var trigger = isLogin ? 2 : 0;
        fields.AddField("triggers", trigger);

        // Every exit of the nested callbacks clears isLoadingAd, so a failed request does not
        // block later loads.
        new WWWExt(url, fields, w => {
            if(string.IsNullOrEmpty(w.error)) {
                NorviviaDebugger.DebugLog(w.text, this, "LoadAd");
                var data = Json.Deserialize(w.text) as Dictionary<string, object>;

                // A server-side error arrives as a successful HTTP response carrying an "error"
                // key.
                if(data.ContainsKey("error")) {
                    isLoadingAd = false;
                    NorviviaDebugger.DebugLog(data["error"].ToString(), this, "LoadAd");
                }
                else {
                    if(!string.IsNullOrEmpty(data["image"].ToString())) {
                        new WWWExt(data["image"].ToString(), null, imageWWW => {
                            if(string.IsNullOrEmpty(imageWWW.error)) {
                                // Builds a full-texture sprite with a centered pivot at 100 pixels
                                // per unit.
                                var newTexture = Sprite.Create(imageWWW.texture,
                                    new Rect(0f, 0f, imageWWW.texture.width, imageWWW.texture.height), 
                                    new Vector2(0.5f, 0.5f), 100f);

                                promos[0].Initialize(data["title"].ToString(), data["link"].ToString(), string.Empty, newTexture);

                                isLoadingAd = false;
                                isAdAvailable = true;

                                // Before the first interstitial, a finished load goes straight
                                // into the show path, which rechecks all gates including the
                                // timer.
                                if(!isLogin) ShowRandomInterstitial();

                            }
                            else {
                                isLoadingAd = false;
                            }
                        });
                    }
                    else {
                        // Without an image the promo still gets its title and link, but
                        // isAdAvailable stays false, so the next show attempt fetches again.
                        promos[0].Initialize(data["title"].ToString(), data["link"].ToString(), string.Empty, null);
                        isLoadingAd = false;
                    }
                }
            }
            else {
                isLoadingAd = false;
                NorviviaDebugger.DebugLog(w.error, this, "LoadAd");
            }
        });
    }

    /// <summary>
    /// Same fetch as LoadAd, except the caller supplies the trigger and a successful load always
    /// proceeds to ShowInterstitial with that trigger.
    /// </summary>
    public void LoadInterstitialAd(int trigger) {
        if(isLoadingAd || isAdAvailable) return;
        
        isLoadingAd = true;
        
        var url = Api.Instance.GetURLEndpoint("ads-image");
        
        var fields = new WWWForm();

        fields.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
        fields.AddField("triggers", trigger);

        new WWWExt(url, fields, w => {
            if(string.IsNullOrEmpty(w.error)) {
                NorviviaDebugger.DebugLog(w.text, this, "LoadAd");
                var data = Json.Deserialize(w.text) as Dictionary<string, object>;
                
                if(data.ContainsKey("error")) {
                    isLoadingAd = false;
                    NorviviaDebugger.DebugLog(data["error"].ToString(), this, "LoadAd");
                }
                else {
                    if(!string.IsNullOrEmpty(data["image"].ToString())) {
                        new WWWExt(data["image"].ToString(), null, imageWWW => {
                            if(string.IsNullOrEmpty(imageWWW.error)) {
                                var newTexture = Sprite.Create(imageWWW.texture,
                                                               new Rect(0f, 0f, imageWWW.texture.width, imageWWW.texture.height), 
                                                               new Vector2(0.5f, 0.5f), 100f);
                                
                                promos[0].Initialize(data["title"].ToString(), data["link"].ToString(), string.Empty, newTexture);
                                
                                isLoadingAd = false;
                                isAdAvailable = true;

                                ShowInterstitial(trigger);
                            }
                            else {
                                isLoadingAd = false;
                            }
                        });
                    }
                    else {
                        promos[0].Initialize(data["title"].ToString(), data["link"].ToString(), string.Empty, null);
                        isLoadingAd = false;
                    }
                }
            }
            else {
                isLoadingAd = false;
                NorviviaDebugger.DebugLog(w.error, this, "LoadAd");
            }
        });
    }

    #endregion
    
    #region ShowAd

    /// <summary>
    /// Shows nothing while there is no user, during the tutorial or tutorial step 3, while an alert
    /// is up or animating, or on the answer, ask or results screens.
    /// </summary>
    public void ShowRandomInterstitial() {
        if(User.current == null) return;
        if(User.current.is_tutorial_done == false || FTUETutorial.ftue_tutorialIndex == 3) return;
        if(AlertController.Instance.inTransition || AlertController.Instance.isActiveAndEnabled) return;
        if(UIController.Instance.CurrentState == UIState.OnAnswerQuestion ||
           UIController.Instance.CurrentState == UIState.OnAskQuestion ||
           UIController.Instance.CurrentState == UIState.OnAnswerResults) return;
            
        // With interstitialInMin = 2, nothing happens until time reaches 120 seconds.
        if(time < 60f * interstitialInMin) return;

        // When no ad is ready, this only starts a load; the load's callback re-enters here while
        // isLogin is still false.
        if(!isAdAvailable && !isLoadingAd) LoadAd();
        else {
            // This branch also runs while a load is in flight; Show then returns without
            // displaying, but the lines below still reset time and isAdAvailable.
            Show();
            time = 0f;
            isAdAvailable = false;
            // After the first interstitial, later LoadAd calls request trigger 2 and no longer
            // show on arrival.
            isLogin = true;
        }
    }

    /// <summary>
    /// Same gates as ShowRandomInterstitial, but timed by triggerInMin and loading with the
    /// caller's trigger; isLogin is left unchanged.
    /// </summary>
    public void ShowInterstitial(int trigger) {
        if(User.current == null) return;
        if(User.current.is_tutorial_done == false || FTUETutorial.ftue_tutorialIndex == 3) return;
        if(AlertController.Instance.inTransition || AlertController.Instance.isActiveAndEnabled) return;
        if(UIController.Instance.CurrentState == UIState.OnAnswerQuestion ||
           UIController.Instance.CurrentState == UIState.OnAskQuestion ||
           UIController.Instance.CurrentState == UIState.OnAnswerResults) return;
            
        if(time < 60f * triggerInMin) return;

        if(!isAdAvailable && !isLoadingAd) LoadInterstitialAd(trigger);
        else {
            Show();
            time = 0f;
            isAdAvailable = false;
        }
    }

    public void ShowAskSteveAds() {
        if(User.current.is_tutorial_done == false || FTUETutorial.ftue_tutorialIndex == 3) return;
        // Unlike the interstitial paths, this does not check User.current for null or look at
        // alert or screen state.
        if(time < 60f * intervalInMin) return;

        // Hands the display to the external ad manager's "video" placement; the promo flags are
        // not touched.
        AskSteveAds.Manager.ShowAdPlacement("video", false);
        time = 0f;
    }
    
    #endregion
    
    #region AskStevePromo

    /// <summary>
    /// The reminder alert is only raised when no promo is open and neither the promo, the UI nor an
    /// alert is busy.
    /// </summary>
    public void NotifyToWatch() {
        if(!inTransition && currentPromoShown == null && !UIController.Instance.inTransition && !AlertController.Instance.isShown()) {
            AlertController.Instance.Alert(string.Format("Don't forget to find out what channel and time \n{0}SyteTra{0}airs in your area", '"'));
        }
    }

    public void ShowRandomPromo() {
        if(!inTransition && currentPromoShown == null && !UIController.Instance.inTransition && !AlertController.Instance.isShown()) {
            // Random.Range with ints excludes the upper bound, so any list index can be picked;
            // Show(string) then applies that promo's own probability.
            Show(promos[Random.Range(0, promos.Count)].Name);
        }
    }

    /// <summary>
    /// Requires both a current promo and an active GameObject, so it is false during the short time
    /// before activation or after deactivation.
    /// </summary>
    public bool isPromoShown {
        get {
            bool value = false;
            
            if(currentPromoShown != null && currentPromoShown.gameObject.activeSelf)
                value = true;
            
            return value;
        }
    }

    public void Show() {
        if(currentPromoShown != null) return;
        if(inTransition || UIController.Instance.inTransition) return;
        if(AlertController.Instance.isShown()) return;

        // Blocks showing slot 0 while it may be overwritten by an in-flight load.
        if(isLoadingAd) return;
        
        var p = promos[0];
        
        if(p != null) {
            inTransition = true;
            p.gameObject.SetActive(true);
            currentPromoShown = p;
            // The completion callback releases inTransition; until it fires, Close and every Show
            // overload return early.
            p.Show(new System.Action(() => {
				inTransition = false;
			}));
        }
    }

    /// <summary>
    /// Opens a named promo with a chance set by its randomValue.
    /// </summary>
    public void Show(string promoName) {
        if(currentPromoShown != null) return;
        if(inTransition || UIController.Instance.inTransition) return;
        if(AlertController.Instance.isShown()) return;
        
        var promo = promos.Find(obj => obj.Name == promoName);
        
        if(promo != null) {
            var random = Random.Range(0f, 1f);

            // Random.Range(0f, 1f) is compared to randomValue: with 0.3, draws above 0.3 return,
            // so the promo shows about 30% of the time.
            if(random > promo.randomValue) return;
            
            previousPromo = promoName;
            
            inTransition = true;

            promo.gameObject.SetActive(true);
            currentPromoShown = promo;
            promo.Show(new System.Action(() => {
				inTransition = false;
			}));
        }
    }
    
    /// <summary>
    /// Opens a named promo with no probability roll and runs the caller's callback after the show
    /// animation.
    /// </summary>
    public void Show(string promoName, System.Action callback) {
        if(currentPromoShown != null) return;
        if(inTransition || UIController.Instance.inTransition) return;
        if(AlertController.Instance.isShown()) return;
        
        var promo = promos.Find(obj => obj.Name == promoName);
        
        if(promo != null) {

            inTransition = true;
            
            promo.gameObject.SetActive(true);
            currentPromoShown = promo;

            promo.Show(new System.Action(() => {
				inTransition = false;
                callback();
			}));
        }
    }

    /// <summary>
    /// Ignored during any animation; after the close animation it deactivates the promo, clears
    /// currentPromoShown and preloads an ad if none is ready or loading.
    /// </summary>
    public void Close() {
        if(inTransition) return;
        
        if(currentPromoShown != null) {
            inTransition = true;

            // currentPromoShown is read inside the callback, so it must not be cleared before the
            // close animation finishes.
            currentPromoShown.Close(new System.Action(() => {
                inTransition = false;
                currentPromoShown.gameObject.SetActive(false);
                currentPromoShown = null;
                
                if(!isAdAvailable && !isLoadingAd) LoadAd();
            }));
        }
    }

    /// <summary>
    /// The caller's callback runs after the promo is cleared and before the preload starts.
    /// </summary>
    public void Close(System.Action callback) {
        if(inTransition) return;
        
        if(currentPromoShown != null) {
            inTransition = true;

            currentPromoShown.Close(new System.Action(() => {
                inTransition = false;
                currentPromoShown.gameObject.SetActive(false);
                currentPromoShown = null;

                callback();

                if(!isAdAvailable && !isLoadingAd) LoadAd();
            }));
        }
    }

    /// <summary>
    /// Passes the link to the UI controller to open.
    /// </summary>
    public void OpenLink(string link) {
        UIController.Instance.OnLink(link);
    }

    #endregion

}
