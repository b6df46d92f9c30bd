/*
 * Gives one shared instance holding the backend's base address and the relative path of each
 * route, which Api.GetURLEndpoint joins into full request URLs.
 */
using System;

/// <summary>
/// The backend's address and the path of each route. The address comes from the ASKSTEVE_API_URL setting.
/// </summary>
public class Endpoints {

	private static Endpoints instance;

	/// <summary>
	/// Created on first use, so baseURL reads the environment setting only then.
	/// </summary>
	public static Endpoints Instance {
		get {
			if(instance == null){
				instance = new Endpoints();
			}
			return instance;
		}
	}

	public string baseURL = (Environment.GetEnvironmentVariable("ASKSTEVE_API_URL") ?? "http://localhost:5080/").TrimEnd('/') + "/";

	/// <summary>
	/// Routes carry no leading slash and are plain public fields, so code holding the instance can
	/// change them at run time.
	/// </summary>
	public string register = "register";
	public string login = "login";
	public string facebook = "facebook";
	public string twitter = "twitter";
	public string oauthAccessToken = "oauth/access_token";
	public string userProfile = "user";
	public string userUpdateProfile = "user/edit/profile";
	public string userDefaultProfileImage = "user/edit/default-profile-image";
	public string userFacebookFriends = "user/facebook/friends";
	public string userFollow = "user/follow";
	public string userUnfollow = "user/unfollow";
	public string listFollowers = "user/followers";
	public string listFollowing = "user/following";
	public string userRandomSearch = "user/search";
	public string listUserRandom = "user/random";
	public string userMocash = "user/mocash";
	public string userUnlockCategory = "user/unlock/category";
	public string questionsPerCategory = "question/category";
	public string questionAnswer = "question/answer";
	public string userQuestions = "user/questions";
	public string userQuestionCreated = "user/question/created";
	public string userQuestionAnswered = "user/question/answered";
	public string userFavoriteQuestion = "user/favorite-question";
	public string userLikeQuestion = "user/vote/question";
	public string userVoteComment = "user/vote/comment";
	public string userCommentQuestion = "user/question/comment";
	public string userReportQuestion = "user/report/question";
	public string userReportComment = "user/report/comment";
	public string userDeleteQuestion = "user/delete/question";
	public string userAddQuestion = "user/add/question";
	public string userAddQuestionImage = "user/add/question/image";
	public string userAddQuestionVideo = "user/add/question/video";
	public string userAddQuestionForComments = "user/add/question/comment";
	public string userUpdateQuestion = "user/edit/question";
	public string userUpdatedQuestionCommentType = "user/edit/question/comment-type";
	public string userUpdateQuestionAnswer = "user/edit/question/answer";
}
