/*
 * Shows a chosen category's icon and label as a tweened panel and downloads that category's
 * questions. LoadQuestions packs the endpoint, query parameters and two callbacks into a
 * dictionary and starts Process as a coroutine. Process unpacks them, builds the URL, waits for
 * the request and parses the JSON reply into question models. It then calls Success, which hands a
 * non-empty list to Categories.Manager, or Error, which shows an alert and reports the failure.
 * Set(CategoryProperty) must run before LoadQuestions, because the request reads
 * selectedCategory.id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class SelectedCategoryController : TweenableGroup, IRequest {
	/// <summary>
	/// Set only by Set(CategoryProperty); Set(Sprite, string) leaves it unchanged, so a later
	/// LoadQuestions still uses the category stored before.
	/// </summary>
	CategoryProperty selectedCategory;
	[SerializeField] BaseTweenable tweenableRect;
	[SerializeField] TweenCanvasGroupAlpha tweenableFlare;
	[SerializeField] Image icon;
	[SerializeField] Text label;

	/// <summary>
	/// Filled only by Success; cleared at the start of each load and again when a reply arrives.
	/// </summary>
	List<QuestionModel> questions = new List<QuestionModel>();

	/// <summary>
	/// Indicates if is loading questions.
	/// </summary>
	/// <value><c>true</c> if is loading questions; otherwise, <c>false</c>.</value>
	public bool isLoadingQuestions { get; private set; }

	/// <summary>
	/// Changes only the shown icon and text; SetNativeSize after the sprite swap resizes the icon
	/// to the new sprite.
	/// </summary>
	public void Set(Sprite sp, string text)
	{
		icon.sprite = sp;
		label.text = text;
		icon.SetNativeSize();
	}

	public void Set(CategoryProperty selectedCategory)
	{
		this.selectedCategory = selectedCategory;
		icon.sprite = selectedCategory.sprite;
		label.text = selectedCategory.category;
		icon.SetNativeSize();
	}

	/// <summary>
	/// Stopping the coroutines cancels a running Process, so neither callback will clear the flag;
	/// it is reset here.
	/// </summary>
	public void OnDisable()
	{
		StopAllCoroutines();
		isLoadingQuestions = false;
	}

	/// <summary>
	/// With onStart true the caller's callback runs before the base tween starts, otherwise after
	/// it ends, just as the flare starts. The base always gets false, so this override alone
	/// decides the timing.
	/// </summary>
	public override void PlayAtOnce (System.Action actionCallback, bool onStart)
	{
		if (onStart) {
			actionCallback();
		}
		base.PlayAtOnce (() =>{
			this.tweenableFlare.Play();
			if (!onStart) actionCallback();
		}, false);
	}

	/// <summary>
	/// Runs in the opposite order to PlayAtOnce: the flare fades out first, then the base reverse
	/// runs with the caller's arguments.
	/// </summary>
	public override void PlayAtOnceReverse (System.Action actionCallback, bool onStart)
	{
		tweenableFlare.PlayReverse(() =>{
			base.PlayAtOnceReverse (actionCallback, onStart);
		});
	}

	public void LoadQuestions()
	{
		// Cancels any earlier Process on this component, so an older reply can no longer call
		// Success or Error after a new load starts.
		StopAllCoroutines();
		questions.Clear();
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("category_id", selectedCategory.id.ToString());
		param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add("endpoint", Endpoints.Instance.questionsPerCategory);
		dictionaryObjects.Add("params", param);
		// Stored as these exact delegate types because Process casts the dictionary values back to
		// them.
		System.Action<IApiSuccess> success = Success;
		dictionaryObjects.Add("success", success);
		System.Action<IApiError> error = Error;
		dictionaryObjects.Add("error", error);

		isLoadingQuestions = true;
		StartCoroutine(Process(dictionaryObjects));
	}

	public void SetFromPosition(Vector3 from)
	{
		tweenableRect.SetFrom(from);
	}

	/// <summary>
	/// Reads the entries by key in any order; a key that is missing leaves its variable null.
	/// </summary>
	public IEnumerator Process(Dictionary<string, object> dictionaryObjects)
	{
		Dictionary<string,string> param = null;
		System.Action<IApiSuccess> success = null;
		System.Action<IApiError> error = null;
		string endpoint = null;

		foreach(KeyValuePair<string, object> entry in dictionaryObjects)
		{
			if(entry.Key.Equals("endpoint"))
				endpoint = (string)entry.Value;
			if(entry.Key.Equals("params"))
				param = (Dictionary<string,string>)entry.Value;
			if(entry.Key.Equals("success"))
				success = (System.Action<IApiSuccess>)entry.Value;
			if(entry.Key.Equals("error"))
				error = (System.Action<IApiError>)entry.Value;
		}

		string accessToken = null;
		string categoryId = null;
		// With category_id 7 and token abc the URL becomes endpoint + "/7" + "?access_token=abc";
		// the log before the token is appended prints it without the token.
		foreach(KeyValuePair<string, string> entry in param)
		{
			if(entry.Key.Equals("access_token"))
				accessToken = "?" + entry.Key + "=" + entry.Value;
			if(entry.Key.Equals("category_id"))
				categoryId = "/" + entry.Value;
		}
		string url = Api.Instance.GetURLEndpoint(endpoint);
		url += categoryId;
		Debug.Log(url);
		url += accessToken;

		WWW w = new WWW(url);
		// The coroutine resumes here only once the request has finished.
		yield return w;

		IApiSuccess successResponse = new ApiSuccess();
		IApiError errorResponse = new ApiError();

		string response = Api.Instance.HandleWWWResponse(w);
		JSONObject obj = new JSONObject(response);

		// The reply is read as one question object: the loop walks its keys in order and fills
		// this single model, one category model and one answer list.
		QuestionModel questionModel = new QuestionModel();
		List<QuestionModel> collectionQuestionModel = new List<QuestionModel>();
		CategoryModel categoryModel = new CategoryModel();

		AnswerModel answerModel = new AnswerModel();
		List<AnswerModel> collectionAnswerModel = new List<AnswerModel>();

		// A reply whose root is not a JSON object ends in the "Unknown Error" branch, with no
		// questions.
		if(obj.type == JSONObject.Type.OBJECT) {
			int responseCount = obj.list.Count;
			questionModel = new QuestionModel();

			for(int i = 0; i < responseCount; i++)
			{
				string key = obj.keys[i];
				JSONObject value = obj.list[i];

				// Ids are read from value.str, so they are expected as JSON strings; vote_count,
				// type and status read value.n as numbers instead.
				if(key == "id") {
					questionModel.id = System.Convert.ToInt32(value.str);
					Debug.Log("questionModel.id:" + questionModel.id);
				}

				if(key == "description") {
					string question = string.Empty;
					if (!value.IsNull) {
						// A backslash followed by n is swapped for a placeholder, every other
						// backslash is dropped, then the placeholder becomes a real newline; raw
						// Hi\nthere becomes two lines and it\'s becomes it's.
						question = value.str.Replace(@"\n", "||n");
						question = question.Replace(@"\", string.Empty);
						question = question.Replace("||n", "\n");
					}

					questionModel.question = question;
				}

				if(key == "created_by_user_id") {
					questionModel.creatorUserID = value.str;
				}

				if(key == "created_by_username") {
					questionModel.creatorUserName = value.str;
				}

				// Removing backslashes turns escaped slashes such as \/ back into plain / in the
				// URL.
				if(key == "default_profile_image") {
					questionModel.creatorProfileImage = value.IsNull ? string.Empty
						: value.str.Replace(@"\", string.Empty);
				}

				if(key == "category") {
					if(value.type == JSONObject.Type.OBJECT) {
						int responseCount2 = value.list.Count;

						for(int j = 0; j < responseCount2; j++)
						{
							string key4 = value.keys[j];
							JSONObject value4 = value.list[j];

							if(key4 == "id") {
								categoryModel.id = System.Convert.ToInt32(value4.str);
							}

							if(key4 == "category") {
								categoryModel.category = value4.str;
							}

							if(key4 == "type") {
								categoryModel.typeId = System.Convert.ToInt32(value4.n);
							}

							if(key4 == "status") {
								categoryModel.status = System.Convert.ToInt32(value4.n);
							}

							if(key4 == "mocash_to_unlock") {
								categoryModel.mocashToUnlock = System.Convert.ToInt32(value4.str);
							}

							if(key4 == "is_active") {
								categoryModel.isLocked = System.Convert.ToInt32(value4.str);
							}

							if(key4 == "image") {
								categoryModel.imageURL = value4.IsNull ? string.Empty
									: value4.str.Replace(@"\", string.Empty);
							}
						}
					}

					questionModel.category = categoryModel;
				}

				if(key == "image") {
					questionModel.imageURL = value.IsNull ? string.Empty
						: value.str.Replace(@"\", string.Empty);
				}

				if(key == "video") {
					questionModel.videoURL = value.IsNull ? string.Empty
						: value.str.Replace(@"\", string.Empty);
				}

				if(key == "is_voted") {
					questionModel.isVoted = value.b;
				}

				if(key == "is_favorite") {
					questionModel.isFavorite = value.b;
				}

				if(key == "vote_count") {
					questionModel.voteCount = System.Convert.ToInt32(value.n);
				}

				if(key == "is_comment_type") {
					// Anything except the exact string "0" counts as true.
					questionModel.isCommentType = (value.str == "0" ? false : true);
				}

				if(key == "created_at") {
					questionModel.createdAt = value.str;
				}

				if(key == "updated_at") {
					questionModel.updatedAt = value.str;
				}

				if(key == "answers") {
					if(value.type == JSONObject.Type.ARRAY) {
						// Each array element is read as an object into a new AnswerModel, appended
						// in array order.
						foreach (JSONObject value4 in value.list) {
							int responseCount3 = value4.list.Count;
							answerModel = new AnswerModel();

							for(int j = 0; j < responseCount3; j++)
							{
								string key5 = value4.keys[j];
								JSONObject value5 = value4.list[j];

								if(key5 == "id") {
									answerModel.id = System.Convert.ToInt32(value5.str);
								}

								if(key5 == "answer") {
									string answer = string.Empty;
									if (!value5.IsNull) {
										answer = value5.str.Replace(@"\n", "||n");
										answer = answer.Replace(@"\", string.Empty);
										answer = answer.Replace("||n", "\n");
									}

									answerModel.answer = answer;
								}

								if(key5 == "points") {
									answerModel.points = System.Convert.ToInt32(value5.str);
								}

								if(key5 == "created_at") {
									answerModel.createdAt = value5.str;
								}

								if(key5 == "updated_at") {
									answerModel.updatedAt = value5.str;
								}
							}

							collectionAnswerModel.Add(answerModel);
						}
					}

					questionModel.answers = collectionAnswerModel;
				}

				// If the reply has an "error" key anywhere, the question is never added, and the
				// error text is captured when the loop reaches that key.
				if(obj.ToDictionary().ContainsKey("error")) {
					if(key == "error") {
						string err = value.IsNull ? string.Empty
							: value.str.Replace(@"\", string.Empty);
						errorResponse.SetResponse(err);
					}
				} else if(i == responseCount - 1) {
					// the question is complete once its last key is read
					collectionQuestionModel.Add(questionModel);
				}
			}
		} else {
			Debug.Log(w.error);
			errorResponse.SetResponse("Unknown Error");
		}

		// The success response always carries the list, even an empty one, so the choice of
		// callback rests only on whether an error text was set; an empty error string still routes
		// to Error.
		successResponse.SetResponse(collectionQuestionModel);
		if(errorResponse.Response() == null) {
			if(success != null)
				success(successResponse);
		} else if(error != null)
			error(errorResponse);
	}

	/// <summary>
	/// Success the specified success.
	/// </summary>
	/// <param name="success">Success.</param>
	public void Success(IApiSuccess success) {
		// When the list is empty, no category is set and the coroutines are stopped instead.
		questions.Clear();

		if(success.Response() != null) {
			List<QuestionModel> collectionQuestionModel = (List<QuestionModel>)success.Response();
			foreach(QuestionModel q in collectionQuestionModel) {
				questions.Add(q);
			}
			isLoadingQuestions = false;
			if(questions.Count > 0) {
				Categories.Manager.SetCurrentCategory(selectedCategory, questions);
			} else {
				StopAllCoroutines();
			}
		}
	}

	/// <summary>
	/// Error the specified error.
	/// </summary>
	/// <param name="error">Error.</param>
	public void Error(IApiError error) {
		// isLoadingQuestions stays true until the callback passed to Alert runs, which also
		// reports the failure to Categories.Manager.
		if(error.Response() != null) {
			Debug.Log("Error:" + error.Response());
			AlertController.Instance.Alert(error.Response().ToString(), ()=>{
				Categories.Manager.DownloadQuestionFailed();
				isLoadingQuestions = false;
			});
		}
	}
}
