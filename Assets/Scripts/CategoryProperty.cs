/*
 * Extends the category model with a sprite and a countdown Timer, and fills the inherited fields
 * in one of three ways: by copying an existing model, by resetting to zero and null defaults, or
 * by taking every value as an argument. Once InitTimer is called on an unlocked category, the
 * timer keeps timeSpan and remaining_time current on each tick. When the timer finishes, the
 * category marks itself locked, posts a lock request carrying the stored access token and its id,
 * and disposes the timer.
 */
using UnityEngine;
using System;
using JalsaLio.MiniJSON;

using WWW = UnityEngine.WWW;

[Serializable]
public class CategoryProperty : CategoryModel
{
    public Sprite sprite;
    public Timer timer;

    /// <summary>
    /// Copies the inherited fields one by one from the given model. The sprite and timer are left
    /// unset, so no countdown runs on the copy until InitTimer is called. A null model throws on
    /// the first assignment.
    /// </summary>
    public CategoryProperty (CategoryModel model)
    {
        id = model.id;
        category = model.category;
        typeId = model.typeId;
        status = model.status;
        isLocked = model.isLocked;
        mocashToUnlock = model.mocashToUnlock;
        imageURL = model.imageURL;
        createdAt = model.createdAt;
        updatedAt = model.updatedAt;

        mocashToCreateQuestions = model.mocashToCreateQuestions;

        mocashToTempUnlock = model.mocashToTempUnlock;
        temp_expiration = model.temp_expiration;
        remaining_time = model.remaining_time;

        mocashToCreateTextQuestions = model.mocashToCreateTextQuestions;
        mocashToCreatePhotoQuestions = model.mocashToCreatePhotoQuestions;
        mocashToCreateVideoQuestions = model.mocashToCreateVideoQuestions;

        description = model.description;
        expiration = model.expiration;
        whats_trending_description = model.whats_trending_description;
        whats_trending_lock_description = model.whats_trending_lock_description;
        ask_question_description = model.ask_question_description;
        ask_question_lock_description = model.ask_question_lock_description;

        isFree = model.isFree;
        is_video_ads = model.is_video_ads;
    }

    /// <summary>
    /// Only the listed fields are reset here. The other inherited fields keep whatever the base
    /// type starts them with.
    /// </summary>
    public CategoryProperty ()
    {
        id = 0;
        category = null;
        typeId = 0;
        status = 0;
        isLocked = 0;
        mocashToUnlock = 0;
        mocashToTempUnlock = 0;
        imageURL = null;
        createdAt = null;
        updatedAt = null;
        isFree = 0;
		is_video_ads = 0;
    }

    /// <summary>
    /// The is_ads_available argument is stored in is_video_ads. The optional arguments default to
    /// zero or empty strings, so a call with only the first eleven values gives a category with no
    /// temporary unlock, no question costs and empty descriptions.
    /// </summary>
    public CategoryProperty (int id, string category, int typeId, int status,
        int isLocked, int moCashToUnlock, string imageURL, string topbarImageURL, string shopImageURL,
        string createdAt, string updatedAt, int mocashToCreateQuestions = 0, int mocashToTempUnlock = 0,
        string temp_expiration = "", string remaining_time = "", int mocashToCreateTextQuestions = 0,
        int mocashToCreatePhotoQuestions = 0, int mocashToCreateVideoQuestions = 0, string description = "",
        string expiration = "", string whats_trending_description = "", string whats_trending_lock_description = "",
        string ask_question_description = "", string ask_question_lock_description = "", int isFree = 0
		, int is_ads_available = 0)
    {
        this.id = id;
        this.category = category;
        this.typeId = typeId;
        this.status = status;
        this.isLocked = isLocked;
        this.mocashToUnlock = moCashToUnlock;
        this.imageURL = imageURL;
        this.createdAt = createdAt;
        this.updatedAt = updatedAt;

        this.mocashToCreateQuestions = mocashToCreateQuestions;

        this.mocashToTempUnlock = mocashToTempUnlock;
        this.temp_expiration = temp_expiration;
        this.remaining_time = remaining_time;

        this.mocashToCreateTextQuestions = mocashToCreateTextQuestions;
        this.mocashToCreatePhotoQuestions = mocashToCreatePhotoQuestions;
        this.mocashToCreateVideoQuestions = mocashToCreateVideoQuestions;

        this.description = description;
        this.expiration = expiration;
        this.ask_question_description = ask_question_description;
        this.ask_question_lock_description = ask_question_lock_description;
        this.whats_trending_description = whats_trending_description;
        this.whats_trending_lock_description = whats_trending_lock_description;

        this.isFree = isFree;
        this.is_video_ads = is_ads_available;
    }

    static Action<WWW> aid;

    /// <summary>
    /// Does nothing when isLocked is non-zero, so a countdown is only started for a category that
    /// is currently open.
    /// </summary>
    public void InitTimer()
    {
        if (isLocked == 0)
        {
            // The tick callback stores the new span and also writes it as text to remaining_time,
            // so code that reads either field sees the same countdown.
            timer = new Timer(timeSpan, (newTimeSpan) =>
            {
                timeSpan = newTimeSpan;
                remaining_time = timeSpan.ToString();
            }, () =>
            {
                // The local flag flips before the server is asked, so the category reads as locked
                // even if the request below fails. The response or error is only logged.
                isLocked = 1;
                string apiRoute = Api.Instance.GetURLEndpoint("category/lock");
                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
                wwwForm.AddField("category_id", id.ToString());
                WWWExt wwwRequest = new WWWExt(apiRoute, wwwForm, (w) =>
                {
                    if(string.IsNullOrEmpty(w.error))
                    {
                        Debug.Log(w.text);
                    }
                    else
                    {
                        Debug.Log(w.error);
                    }
                });
                // The timer is disposed from its own completion callback right after the request
                // is created, without waiting for the server's reply.
                timer.Dispose();
            });
        }
    }
}
