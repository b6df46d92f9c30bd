using UnityEngine;
using System;
using UnityEngine.Advertisements;

/// <summary>
/// Shows the Unity Ads placements. A rewarded video watched to the end raises OnConfirmed;
/// OnShown tells when an ad starts and ends (the game mutes its sound meanwhile).
/// </summary>
public class AskSteveAds : MonoBehaviour
{
    static AskSteveAds instance;

    public delegate void AdConfirmed();
    public delegate void AdShown(bool shown);

    public event AdConfirmed OnConfirmed;
    public event AdShown OnShown;

    /// <summary>
    /// Uses an instance already in the scene if there is one; only otherwise creates one that
    /// survives scene loads.
    /// </summary>
    public static AskSteveAds Manager
    {
        get
        {
            if (!instance)
            {
                instance = (AskSteveAds)FindObjectOfType(typeof(AskSteveAds));
            }
            if (!instance)
            {
                instance = new GameObject("AskSteveAdsManager").AddComponent<AskSteveAds>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public bool IsAdPlacementReady(string placementId, bool isRewarded = true)
    {
        return Advertisement.IsReady(placementId);
    }

    public void ShowAdPlacement(string placementId, bool isRewarded = true)
    {
        Show(placementId, (result) =>
        {
            // OnConfirmed fires only for a rewarded placement watched to the end; skipped or
            // failed results raise nothing.
            if (isRewarded && result == ShowResult.Finished && OnConfirmed != null)
                OnConfirmed();
        });
    }

    /// <summary>
    /// Plays a rewarded video; when it is watched to the end the category is unlocked for a while for free.
    /// </summary>
    public void AdUnlock(CategoryProperty category, Action<string, ErrorModel> callback)
    {
        Show("rewardedVideo", (result) =>
        {
            if (result == ShowResult.Finished)
                Categories.Manager.UnLockCategory(category, callback, 0, true);
            else
            {
                // Cleared here only when the video was not finished; after a finished video,
                // UnLockCategory clears it on error.
                Categories.Manager.isadUnlock = false;
                if (callback != null)
                    callback(null, new ErrorModel(0, "Watch the whole video to unlock " + category.category + "."));
            }
        });
    }

    void Show(string placementId, Action<ShowResult> onResult)
    {
        // OnShown(true) is raised before the ad, and OnShown(false) in the result callback before
        // the caller's handler.
        if (OnShown != null)
            OnShown(true);

        ShowOptions options = new ShowOptions();
        options.resultCallback = (result) =>
        {
            NorviviaDebugger.DebugLog("Ad " + placementId + ": " + result, this);
            if (OnShown != null)
                OnShown(false);
            onResult(result);
        };
        Advertisement.Show(placementId, options);
    }
}
