/*
 * Drives each request component against the in-process server. Each test signs up a made-up player
 * through the app and seeds questions or comments straight into the server store while holding
 * S.Sync. It then adds the request component with its fields set, lets the program settle, and
 * checks both the app's log and the store. Send clears the log first, so the Success:/Error:
 * checks see only that one request's outcome. Several tests then replace the saved access token
 * with "unknown" and expect the same request to be refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AskSteve;
using UnityEngine;
using Xunit;
using Store = ApiServer.Store;

/// <summary>The request classes no screen calls ("Not offered"): each completes against the server from made-up input.</summary>
public class RequestTests
{
    /// <summary>
    /// Re-read from App.Server.Store on every access, so it follows whichever server App currently
    /// holds rather than caching an earlier one.
    /// </summary>
    static Store S => App.Server.Store;

    /// <summary>A made-up player signed up and logged in through the app: the requests send its saved access token.</summary>
    static ApiServer.User LoggedIn(string username)
    {
        // The app is launched before signing up, since the sign-up and log-in run through the app
        // itself.
        App.Launch();
        // Turns what SignUpAndLogIn returns into the server's own user record, whose fields the
        // tests later read and change under S.Sync.
        return App.ServerUser(LaunchJobsTests.SignUpAndLogIn(username));
    }

    /// <summary>Adds the request component to a GameObject as the code does; its Start sends the request with the fields set.
    /// Only its success is reported, or, for a request the server refuses, only its error.</summary>
    static void Send<T>(Action<T> set, bool refused = false) where T : Component
    {
        // Clearing the shared log under its own lock means the Success:/Error: checks below see
        // only lines written by this request, not by earlier requests in the same test.
        lock (App.Log) App.Log.Clear();
        set(new GameObject(typeof(T).Name).AddComponent<T>());
        // The component's Start sends the request, so the program is settled before any check
        // reads the log or the store.
        Program.Settle();
        // Together with the next check this demands exactly one outcome: a success with no error
        // line, or, when refused is true, an error with no success line.
        Assert.Equal(!refused, App.Logged("Success:"));
        Assert.Equal(refused, App.Logged("Error:"));
    }

    /// <summary>A file:// URL of a new temporary file holding the bytes.</summary>
    static string FileUrl(byte[] bytes, string ext)
    {
        // A Guid in "N" format gives each temporary file a unique name, and ext keeps the
        // extension the caller asked for.
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        System.IO.File.WriteAllBytes(path, bytes);
        return new Uri(path).AbsoluteUri;
    }

    /// <summary>
    /// A small byte array used as the video content; tests compare the stored media bytes against
    /// it.
    /// </summary>
    static readonly byte[] Clip = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'m', (byte)'p', (byte)'4', (byte)'2', 1, 2, 3, 4 };

    static ApiServer.Question QuestionBy(ApiServer.User creator)
    {
        // Adds a question in category 1 with two answers worth 10 points each. Tests read the
        // returned object's fields after a request to see the server's changes.
        lock (S.Sync) return S.AddQuestion(1, creator.Id, "Made-up question?", "", new[] { ("Yes", 10), ("No", 10) }, false, null, null);
    }

    static ApiServer.Comment CommentOn(ApiServer.Question q, string text)
    {
        // The comment is written by user id 1, not by the logged-in player; ListTheComments
        // expects that author's username, steve, in the log.
        lock (S.Sync) return S.Add(S.Comments, new ApiServer.Comment { QuestionId = q.Id, UserId = 1, Text = text });
    }

    [Fact]
    public void VoteOnAComment()
    {
        var me = LoggedIn("rqcommentvoter");
        var comment = CommentOn(QuestionBy(me), "Nice one");
        Send<RequestUserVoteCommentController>(r => r.commentId = comment.Id.ToString());
        // A single vote must leave exactly one CommentVotes row for this comment and player.
        lock (S.Sync) Assert.Single(S.CommentVotes, v => v.CommentId == comment.Id && v.UserId == me.Id);
    }

    [Fact]
    public void ReportAComment()
    {
        var me = LoggedIn("rqcommentreporter");
        var comment = CommentOn(QuestionBy(me), "Rude words");
        Send<RequestUserReportCommentController>(r => { r.commentId = comment.Id.ToString(); r.message = "Offensive"; });
        Assert.True(App.Logged("Offensive"));
        // The report is stored with kind "comment", the target comment, the reporter and the
        // message.
        lock (S.Sync) Assert.Single(S.Reports, x => x.Kind == "comment" && x.TargetId == comment.Id && x.UserId == me.Id && x.Message == "Offensive");
    }

    [Fact]
    public void EditAQuestion()
    {
        var q = QuestionBy(LoggedIn("rqquestioneditor"));
        Send<RequestUserUpdateQuestionController>(r =>
        {
            // Empty image and video URLs, so this first edit checks only the text fields.
            r.questionId = q.Id.ToString(); r.question = "Tea or coffee?"; r.description = "Mornings"; r.categoryId = "2"; r.imageURL = ""; r.videoURL = "";
        });
        Assert.True(App.Logged("question:Tea or coffee?") && App.Logged("category id:2"));
        // The category sent as the string "2" must end up as the integer 2 on the stored question.
        lock (S.Sync) Assert.Equal(("Tea or coffee?", "Mornings", 2), (q.Text, q.Description, q.CategoryId));

        // a picture and a video are each sent under their own name
        Send<RequestUserUpdateQuestionController>(r =>
        {
            r.questionId = q.Id.ToString(); r.question = "Tea or coffee?"; r.description = ""; r.categoryId = "2";
            r.imageURL = FileUrl(Store.PlaceholderPng, ".png"); r.videoURL = FileUrl(Clip, ".mp4");
        });
        // Single proves the question's Image path and Video path each match exactly one stored
        // file, and that each holds the bytes sent under that name.
        lock (S.Sync) Assert.True(S.MediaFiles.Single(m => q.Image == m.Path).Bytes.SequenceEqual(Store.PlaceholderPng) && S.MediaFiles.Single(m => q.Video == m.Path).Bytes.SequenceEqual(Clip));
    }

    [Fact]
    public void EditAnAnswer()
    {
        var q = QuestionBy(LoggedIn("rqanswereditor"));
        // Index 1 is the second answer QuestionBy creates, ("No", 10).
        var answer = q.Answers[1];
        Send<RequestUserQuestionAnswerUpdateController>(r =>
        {
            r.questionId = q.Id.ToString(); r.answerId = answer.Id.ToString(); r.answer = "Maybe"; r.points = "20";
        });
        Assert.True(App.Logged("answer answer:Maybe") && App.Logged("answer points:20"));
        // Both fields change, from ("No", 10) to ("Maybe", 20).
        lock (S.Sync) Assert.Equal(("Maybe", 20), (answer.Text, answer.Points));
        // An answer id that is not in the store is refused.
        Send<RequestUserQuestionAnswerUpdateController>(r => { r.questionId = q.Id.ToString(); r.answerId = "999999"; r.answer = "Never"; r.points = "1"; }, refused: true);
    }

    [Fact]
    public void EditTheCommentType()
    {
        var q = QuestionBy(LoggedIn("rqcommenttypeeditor"));
        Send<RequestUserUpdateQuestionCommentTypeController>(r =>
        {
            r.questionId = q.Id.ToString(); r.question = "What do you think?"; r.description = ""; r.categoryId = "1"; r.imageURL = ""; r.videoURL = "";
        });
        Assert.True(App.Logged("isCommentType:True"));
        // After the comment-type edit, the stored question must be flagged CommentType and carry
        // the new text.
        lock (S.Sync) Assert.True(q.CommentType && q.Text == "What do you think?");

        // a picture and a video are each sent under their own name
        Send<RequestUserUpdateQuestionCommentTypeController>(r =>
        {
            r.questionId = q.Id.ToString(); r.question = "What do you think?"; r.description = ""; r.categoryId = "1";
            r.imageURL = FileUrl(Store.PlaceholderPng, ".png"); r.videoURL = FileUrl(Clip, ".mp4");
        });
        lock (S.Sync) Assert.True(S.MediaFiles.Single(m => q.Image == m.Path).Bytes.SequenceEqual(Store.PlaceholderPng) && S.MediaFiles.Single(m => q.Video == m.Path).Bytes.SequenceEqual(Clip));
    }

    [Fact]
    public void AddAQuestionForComments()
    {
        var me = LoggedIn("rqcommentasker");
        Send<RequestUserAddQuestionForCommentController>(r =>
        {
            r.question = "Tell me your best joke"; r.description = ""; r.categoryId = "1"; r.imageURL = ""; r.videoURL = "";
        });
        Assert.True(App.Logged("isCommentType:True"));
        // Single also proves that exactly one such comment-type question now exists for this
        // player.
        lock (S.Sync) Assert.Single(S.Questions, x => x.CreatorId == me.Id && x.Text == "Tell me your best joke" && x.CommentType);
    }

    [Fact]
    public void ListMyQuestions()
    {
        var q = QuestionBy(LoggedIn("rqquestionlister"));
        // Renames the player's question so its text can be found in the log.
        lock (S.Sync) q.Text = "Only mine?";
        Send<RequestUserQuestionController>(r => { });
        Assert.True(App.Logged("Only mine?"));
        Assert.False(App.Logged("Is a hot dog a sandwich?"));
        // With an access token the server does not know, the same list request must be refused.
        SecurePlayerPrefs.SetString("access_token", "unknown");
        Send<RequestUserQuestionController>(r => { }, refused: true);
    }

    [Fact]
    public void ListTheQuestionsOfACategory()
    {
        LoggedIn("rqcategoryplayer");
        Send<RequestQuestionsPerCategoryController>(r => r.categoryId = "1");
        // The expected text is that of the first question in store order that is in category 1,
        // approved, not deleted and not comment-type.
        lock (S.Sync) Assert.True(App.Logged(S.Questions.First(q => q.CategoryId == 1 && q.Approved && !q.Deleted && !q.CommentType).Text));
    }

    [Fact]
    public void ListRandomUsers()
    {
        var me = LoggedIn("rqrandomlister");
        Send<RequestUserRandomListController>(r => { r.perPage = "10"; r.page = "1"; });
        // The logged total must count every enabled user except the caller.
        lock (S.Sync) Assert.True(App.Logged("randomUser.paginate.total:" + S.Users.Count(u => u.Id != me.Id && !u.Disabled)));
        Assert.False(App.Logged(me.Email));
        SecurePlayerPrefs.SetString("access_token", "unknown");
        Send<RequestUserRandomListController>(r => { r.perPage = "10"; r.page = "1"; }, refused: true);
    }

    [Fact]
    public void AddAnImageQuestion()
    {
        var me = LoggedIn("rqimageasker");
        // The player is credited 100 before asking. The reply's userMoCash is then compared with
        // the server balance read after the request.
        lock (S.Sync) S.Credit(me, 100, "made-up");
        QuestionModel created = null;
        // Submit is called directly with the image bytes and file name instead of going through
        // Send; the success callback keeps the returned QuestionModel.
        new GameObject("request").AddComponent<RequestUserAddQuestionImageController>().Submit("Nice hat?", "", "1", Store.PlaceholderPng, "hat.png",
            success => created = (QuestionModel)success.Response(), error => Assert.Null(error.Response()));
        Program.Settle();
        lock (S.Sync)
        {
            // Single proves this player now has exactly one question, the one just created.
            var q = S.Questions.Single(x => x.CreatorId == me.Id);
            Assert.Equal((q.Id, "Nice hat?", me.Mocash), (created.id, created.question, created.userMoCash));
            Assert.Equal(Store.PlaceholderPng, S.MediaFiles.Single(m => q.Image == m.Path).Bytes);
        }
    }

    [Fact]
    public void AddAVideoQuestion()
    {
        var me = LoggedIn("rqvideoasker");
        lock (S.Sync) S.Credit(me, 100, "made-up");
        byte[] clip = Clip;
        QuestionModel created = null;
        new GameObject("request").AddComponent<RequestUserAddQuestionVideoController>().Submit("Nice dance?", "", "1", clip, "dance.mp4",
            success => created = (QuestionModel)success.Response(), error => Assert.Null(error.Response()));
        Program.Settle();
        lock (S.Sync)
        {
            var q = S.Questions.Single(x => x.CreatorId == me.Id);
            Assert.Equal((q.Id, "Nice dance?"), (created.id, created.question));
            Assert.Equal(clip, S.MediaFiles.Single(m => q.Video == m.Path).Bytes);
        }
        string outcome = "";
        // Category "999" must fail. Because outcome is built by concatenation, "error" shows that
        // only the error callback ran, and ran once.
        new GameObject("request").AddComponent<RequestUserAddQuestionVideoController>().Submit("Nice dance?", "", "999", clip, "dance.mp4",
            success => outcome += "success", error => outcome += "error");
        Program.Settle();
        Assert.Equal("error", outcome);
    }

    [Fact]
    public void Register()
    {
        App.Launch();
        string email = App.NewEmail();
        Send<RequestRegisterController>(r =>
        {
            // Substring(1, 6) takes six characters of the new email starting at index 1, so each
            // run gets its own username.
            r.email = email; r.username = "registered" + email.Substring(1, 6); r.password = "secret"; r.gender = "Female"; r.birthday = "03/04/1995";
        });
        Assert.True(App.Logged("tokenType:Bearer"));
        var user = App.ServerUser(email);
        // The password is checked through the store, not compared as text.
        lock (S.Sync) Assert.True(S.CheckPassword(user, "secret") && user.Gender == "Female");

        // a refused sign-up keeps the tokens already held
        string token = SecurePlayerPrefs.GetString("access_token");
        // Reusing the same email makes this second sign-up refused.
        Send<RequestRegisterController>(r => { r.email = email; r.username = "other" + email.Substring(1, 6); r.password = "secret"; r.gender = "Female"; r.birthday = "03/04/1995"; }, refused: true);
        Assert.Equal(token, SecurePlayerPrefs.GetString("access_token"));
    }

    [Fact]
    public void ShowAProfile()
    {
        var me = LoggedIn("rqprofileviewer");
        QuestionBy(me);
        Send<RequestUserProfileController>(r => r.id = me.Id.ToString());
        // The count is 1 because QuestionBy ran once for this new player.
        Assert.True(App.Logged("email:" + me.Email) && App.Logged("questionsCreatedCount:1"));
    }

    [Fact]
    public void ListTheComments()
    {
        var q = QuestionBy(LoggedIn("rqcommentlister"));
        CommentOn(q, "First!");
        Send<RequestQuestionCommentListController>(r => r.questionId = q.Id.ToString());
        Assert.True(App.Logged("First!") && App.Logged("user username:steve"));
    }

    [Fact]
    public void CommentOnAQuestion()
    {
        var me = LoggedIn("rqcommenter");
        var q = QuestionBy(me);
        Send<RequestUserCommentQuestionController>(r => { r.questionId = q.Id.ToString(); r.comment = "Love it"; });
        Assert.True(App.Logged("comment comment:Love it") && App.Logged("user username:" + me.Username));
        lock (S.Sync) Assert.Single(S.Comments, c => c.QuestionId == q.Id && c.UserId == me.Id && c.Text == "Love it");
        // A comment of a single space is refused.
        Send<RequestUserCommentQuestionController>(r => { r.questionId = q.Id.ToString(); r.comment = " "; }, refused: true);
    }

    [Fact]
    public void LikeAQuestion()
    {
        var me = LoggedIn("rqliker");
        Send<RequestUserLikeQuestionController>(r => r.questionId = "1");
        // Liking question 1 must leave exactly one Likes row for it and this player.
        lock (S.Sync) Assert.Single(S.Likes, l => l.QuestionId == 1 && l.UserId == me.Id);
    }

    [Fact]
    public void DeleteAQuestion()
    {
        var q = QuestionBy(LoggedIn("rqdeleter"));
        Send<RequestUserDeleteQuestionController>(r => r.questionId = q.Id.ToString());
        // Deleting sets the Deleted flag on the stored question object, which the test still
        // holds.
        lock (S.Sync) Assert.True(q.Deleted);
    }

    /// <summary>A request the server refuses reports only its error, not an empty success as well, and one it answers only its success.</summary>
    [Fact]
    public void RequestsReportOnlyTheirOutcome()
    {
        var comment = CommentOn(QuestionBy(LoggedIn("rqrefused")), "Once");
        // The first vote succeeds; the identical second vote on the next line must be refused.
        Send<RequestUserVoteCommentController>(r => r.commentId = comment.Id.ToString());
        Send<RequestUserVoteCommentController>(r => r.commentId = comment.Id.ToString(), refused: true);
        // Ids of 999999 are not in the store, so each request in this group must report only an
        // error.
        Send<RequestUserReportCommentController>(r => { r.commentId = "999999"; r.message = "Offensive"; }, refused: true);
        Send<RequestUserLikeQuestionController>(r => r.questionId = "999999", refused: true);
        Send<RequestUserProfileController>(r => r.id = "999999", refused: true);
        Send<RequestQuestionCommentListController>(r => r.questionId = "999999", refused: true);
        Send<RequestQuestionsPerCategoryController>(r => r.categoryId = "3", refused: true);
        Send<RequestUserFollowController>(r => r.Follow("999999"), refused: true);
        Send<RequestUserUnFollowController>(r => r.UnFollow("999999"), refused: true);
        Send<RequestUserReportQuestionController>(r => r.Report("999999", "Spam"), refused: true);
        // RequestUserActivityController is given its own Success and Error callbacks; with a valid
        // token only the success is logged.
        Send<RequestUserActivityController>(r => r.List("10", "1", r.Success, r.Error));
        // From here the token is unknown, so requests that need it are refused.
        SecurePlayerPrefs.SetString("access_token", "unknown");
        Send<RequestUserFacebookFriendsController>(r => r.collectionId = new List<string> { "555000111" }, refused: true);
        Send<RequestUserActivityController>(r => r.List("10", "1", r.Success, r.Error), refused: true);
    }

    [Fact]
    public void ListFacebookFriends()
    {
        LoggedIn("rqfbfriend");
        lock (S.Sync)
        {
            // A second user whose Facebook id is the one the request asks for.
            var friend = S.NewUser(App.NewEmail(), "fbpal", "Male", "01/01/1990", "Pal");
            friend.Social["facebook"] = new Dictionary<string, string> { ["id"] = "555000111" };
        }
        // Of the two ids sent, only 555000111 belongs to a user, so only fbpal should be listed
        // and steve must not appear.
        Send<RequestUserFacebookFriendsController>(r => r.collectionId = new List<string> { "555000111", "999" });
        Assert.True(App.Logged("username:fbpal"));
        Assert.False(App.Logged("username:steve"));
    }
}
