/*
 * Holds one category record, with its lock and unlock prices, question-creation costs, expiry text
 * and descriptions. Each JSONableField attribute gives the JSON key in quotes for the field below
 * it. The key must match the payload, not the field name. Flags such as isLocked and isFree are
 * kept as ints, and dates and remaining time as plain strings, with no parsing in this class. The
 * parameterless constructor leaves text fields null, while the long constructor defaults omitted
 * ones to empty strings.
 */
using System;
using UnityEngine;
using JalsaLio;

[System.Serializable]
public class CategoryModel {
	[JSONableField ("id")]
	public int id;
	[JSONableField ("category")]
	public string category;
	[JSONableField ("type")]
	public int typeId;
	/// <summary>
	/// The blank line below does not detach this attribute, so it still maps the status key onto
	/// status.
	/// </summary>
	[JSONableField ("status")]

	public int status;

	[JSONableField ("mocash_to_unlock")]
	public int mocashToUnlock;

	[JSONableField ("mocash_temp_to_unlock")]
	public int mocashToTempUnlock;

	[JSONableField ("spend_create_a_question")]
	public int mocashToCreateQuestions;
	[JSONableField ("create_text_cost")]
	public int mocashToCreateTextQuestions;
	[JSONableField ("create_photo_cost")]
	public int mocashToCreatePhotoQuestions;
	[JSONableField ("create_video_cost")]
	public int mocashToCreateVideoQuestions;

	/// <summary>
	/// Expiry and remaining time stay as raw strings; nothing here converts them to dates or
	/// durations.
	/// </summary>
	[JSONableField ("temp_expiration")]
	public string temp_expiration; 

	[JSONableField ("remaining_time")]
	public string remaining_time; 

	[JSONableField ("expiration")]
	public string expiration;

	[JSONableField ("description")]
	public string description;

	[JSONableField ("description_whats_trending")]
	public string whats_trending_description;
	[JSONableField ("lock_description_whats_trending")]
	public string whats_trending_lock_description;

	[JSONableField ("description_ask_question")]
	public string ask_question_description;
	[JSONableField ("lock_description_ask_question")]
	public string ask_question_lock_description;

	[JSONableField ("is_locked")]
	public int isLocked;
	[JSONableField ("image")]
	public string imageURL;
	[JSONableField ("created_at")]
	public string createdAt;
    [JSONableField("updated_at")]
    public string updatedAt;

    [JSONableField("is_free")]
    public int isFree;

    [JSONableField("is_video_ads")]
    public int is_video_ads;


    /// <summary>
    /// This field and isTrending have no JSONableField attribute, so no JSON key is mapped to them.
    /// </summary>
    public TimeSpan timeSpan;

    public bool isTrending;

    /// <summary>
    /// Only some fields are set here; the description, expiration and create-cost fields keep their
    /// defaults of null and 0.
    /// </summary>
    public CategoryModel() {
        this.id = 0;
        this.category = null;
		this.typeId = 0;
		this.status = 0;
		this.mocashToUnlock = 0;
		this.mocashToTempUnlock = 0;
		this.isLocked = 0;
        this.imageURL = null;
        this.createdAt = null;
        this.updatedAt = null;
        this.isFree = 0;
        this.is_video_ads = 0;
    }

	/// <summary>
	/// Only the first nine arguments are required. Omitted string arguments become empty strings
	/// rather than null, so a null check gives different results for objects built by the two
	/// constructors.
	/// </summary>
	public CategoryModel(int id, string category, int typeId, int status, int mocashToUnlock, int isLocked, string imageURL, string createdAt, string updatedAt, int mocashToCreateQuestions = 0, int mocashToTempUnlock = 0, 
		string temp_expiration = "", string remaining_time = "", int mocashToCreateTextQuestions = 0, int mocashToCreatePhotoQuestions = 0, int mocashToCreateVideoQuestions = 0, string description = "", 
		string expiration = "", string whats_trending_description = "", string whats_trending_lock_description = "", string ask_question_description = "", string ask_question_lock_description = "", int isFree = 0, int is_ads_available = 0 ) {
		this.id = id;
		this.category = category;
		this.typeId = typeId;
		this.status = status;
		this.mocashToUnlock = mocashToUnlock;
		this.isLocked = isLocked;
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
        // The is_ads_available argument is what fills is_video_ads.
        is_video_ads = is_ads_available;
    }
}
