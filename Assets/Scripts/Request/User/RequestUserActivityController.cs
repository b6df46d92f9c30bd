/*
 * Fetches one page of the signed-in user's activity feed with a GET request and builds an Activity
 * holding pagination data and one UserActivityModel per entry. The file also declares plain data
 * models for answers and answer statistics. List stores the endpoint, the query values and the
 * caller's callbacks in a dictionary and starts Process. Process sends the request, flattens JSON
 * objects with ToDictionary, converts numeric fields through ToInt and finally calls one callback.
 * The component destroys itself after the callbacks, so each List call needs its own instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using JalsaLio;

//Model
[Serializable]
public class AnswerModel{
	public int id;
	public string answer;
	public int points;
	public string createdAt;
	public string updatedAt;
	/// <summary>
	/// Fields start at 0 or null. The question update request fills them from string values and
	/// leaves any missing keys at these defaults.
	/// </summary>
	public AnswerModel(){
		id = 0;
		answer = null;
		points = 0;
		createdAt = null;
		updatedAt = null;
	}
}


/// <summary>
/// Groups answer results for one question: a total, per-answer statistics, a single
/// AnswerUserHasAnsweredModel and a bonus value. The references start as null.
/// </summary>
public class AnswerResponseModel{

	public int questionId;
	public int total;
	public List<AnswerStatisticsModel> statistics;
	public AnswerUserHasAnsweredModel userHasAnswered;
	public int mocashBonus;
	public AnswerResponseModel(){
		questionId = 0;
		total = 0;
		statistics = null;	
		userHasAnswered = null;
		mocashBonus = 0;
	}
}


public class AnswerStatisticsModel{

	public int answerId;
	public string answer;
	public int points;
	public int total;
	public float percent;
	public AnswerStatisticsModel(){
		answerId = 0;
		answer = null;
		points = 0;
		total = 0;
		percent = 0.0f;
	}

	/// <summary>
	/// Sets every field in one call. The parameterless constructor above zeroes them instead.
	/// </summary>
	public AnswerStatisticsModel(int answerId,string answer, int points, int total, float percent){
		this.answerId=answerId;
		this.answer=answer;
		this.points = points;
		this.total = total;
		this.percent = percent;
	}
}

/// <summary>
/// Has the same field set and defaults as AnswerStatisticsModel, but it is a separate type with
/// only a parameterless constructor.
/// </summary>
public class AnswerUserHasAnsweredModel{
	public int answerId;
	public string answer;
	public int points;
	public int total;
	public float percent;
	public AnswerUserHasAnsweredModel(){
		answerId = 0;
		answer = null;
		points = 0;
		total = 0;
		percent = 0.0f;
	}

}

public class RequestUserActivityController : MonoBehaviour, IRequest {

	/***
	 * One page of the user's activity feed
	 **/
	public void List(string perPage, string page, Action<IApiSuccess> success, Action<IApiError> error){

		// Only access_token and page are sent as query values. perPage goes into the endpoint path
		// instead.
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));
		param.Add ("page", page);

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		// For example, perPage "10" gives the endpoint "user/activity/10".
		dictionaryObjects.Add ("endpoint", "user/activity/" + perPage);
		dictionaryObjects.Add ("params", param);
		// The callbacks are stored exactly as given. Null callbacks are allowed and are skipped at
		// the end.
		dictionaryObjects.Add ("success", success);
		dictionaryObjects.Add ("error", error);

		StartCoroutine (Process (dictionaryObjects));
	}

	public IEnumerator Process(Dictionary<string, object> dictionaryObjects){
		// The dictionary is indexed directly, so all four entries must be present or a
		// KeyNotFoundException is thrown.
		Dictionary<string, string> param = (Dictionary<string, string>)dictionaryObjects["params"];
		Action<IApiSuccess> success = (Action<IApiSuccess>)dictionaryObjects["success"];
		Action<IApiError> error = (Action<IApiError>)dictionaryObjects["error"];

		// No form is attached, so WWW sends a GET. For page "2" the URL ends with "?access_token="
		// plus the token, then "&page=2".
		string url = Api.Instance.GetURLEndpoint ((string)dictionaryObjects["endpoint"]) + "?access_token=" + param["access_token"] + "&page=" + param["page"];
		WWW w = new WWW (url);
		yield return w;

		IApiSuccess successResponse = new ApiSuccess ();
		IApiError errorResponse = new ApiError ();
		JSONObject obj = new JSONObject (Api.Instance.HandleWWWResponse (w));
		Dictionary<string, string> fields = obj.ToDictionary ();

		if (obj.type != JSONObject.Type.OBJECT || fields.ContainsKey ("error")) {
			errorResponse.SetResponse (fields.ContainsKey ("error") ? fields["error"] : w.error);
		} else {
			Activity activity = new Activity ();
			activity.paginate = new Paginate ();
			// Pagination values come from the flattened top-level fields. ToInt turns a missing
			// key into 0.
			activity.paginate.total = ToInt (fields, "total");
			activity.paginate.perPage = ToInt (fields, "per_page");
			activity.paginate.currentPage = ToInt (fields, "current_page");
			activity.paginate.lastPage = ToInt (fields, "last_page");
			activity.paginate.from = ToInt (fields, "from");
			activity.paginate.to = ToInt (fields, "to");
			activity.listActivityModel = new List<UserActivityModel> ();

			// Entries are read from the array stored under the data key of the parsed tree.
			foreach (JSONObject item in obj.list[obj.keys.IndexOf ("data")].list) {
				UserActivityModel model = new UserActivityModel ();
				Dictionary<string, string> itemFields = item.ToDictionary ();
				model.id = ToInt (itemFields, "id");
				model.flag = ToInt (itemFields, "flag");
				// activity, created_at and updated_at must be present in every entry. link is
				// optional and becomes null when absent.
				model.activity = itemFields["activity"];
				model.link = itemFields.ContainsKey ("link") ? itemFields["link"] : null;
				model.hasRead = ToInt (itemFields, "has_read") == 1;
				model.createdAt = itemFields["created_at"];
				model.updatedAt = itemFields["updated_at"];
				// Each child of the entry is flattened in turn, but only the user and question
				// children are used.
				for (int i = 0; i < item.keys.Count; i++) {
					Dictionary<string, string> inner = item.list[i].ToDictionary ();
					if (item.keys[i] == "user") {
						model.user = new UserModel ();
						model.user.id = ToInt (inner, "id");
						model.user.username = inner["username"];
						model.user.displayName = inner.ContainsKey ("display_name") ? inner["display_name"] : null;
						model.user.defaultProfileImage = inner.ContainsKey ("default_profile_image") ? inner["default_profile_image"] : null;
					}
					if (item.keys[i] == "question" && item.list[i].type == JSONObject.Type.OBJECT) {
						model.question = new QuestionModel ();
						model.question.id = ToInt (inner, "id");
						model.question.question = inner["question"];
						model.question.description = inner["description"];
						model.question.creatorUserID = inner["created_by_user_id"];
						model.question.creatorUserName = inner["created_by_username"];
						model.question.imageURL = inner.ContainsKey ("image") ? inner["image"] : null;
						model.question.videoURL = inner.ContainsKey ("video") ? inner["video"] : null;
						// is_comment_type is compared as the exact text "1", so "0" or any other
						// value gives false.
						model.question.isCommentType = inner["is_comment_type"] == "1";
						int categoryIndex = item.list[i].keys.IndexOf ("category");
						// The category node is turned back into JSON text and converted to a
						// CategoryModel by the JSONToObject extension. A question without a
						// category key keeps its default.
						if (categoryIndex >= 0) model.question.category = item.list[i].list[categoryIndex].ToString ().JSONToObject<CategoryModel> ();
					}
				}
				activity.listActivityModel.Add (model);
			}
			successResponse.SetResponse (activity);
		}

		if (errorResponse.Response () == null) {
			if (success != null) {
				success (successResponse);
			}
		} else if (error != null) {
			error (errorResponse);
		}
		// The component removes itself once the callback has run.
		Destroy (this);
	}

	/// <summary>
	/// Returns 0 for a missing key or a null value. A present value must be integer text:
	/// Convert.ToInt32 throws FormatException on "3.5" or "".
	/// </summary>
	private static int ToInt(Dictionary<string, string> fields, string key){
		return fields.ContainsKey (key) ? Convert.ToInt32 (fields[key]) : 0;
	}

	/// <summary>
	/// These are logging handlers only. List calls the callbacks its caller passes in.
	/// </summary>
	public void Success(IApiSuccess success){
		Debug.Log ("Success:" + success.Response ());
	}

	public void Error(IApiError error){
		Debug.Log ("Error:" + error.Response ());
	}
}
