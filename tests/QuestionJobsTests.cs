/*
 * Exercises question creation and the created, saved and answered lists, checking each against the
 * server. Every test starts a fresh phone, turns a signed-up user into a ready asker by editing
 * the store, then moves through the screens with App.Press and direct calls on list controllers.
 * Helpers find carousel tiles and list rows by their text and invoke their methods, read labels by
 * reflection, and look up questions and users in the shared store under its lock. Assertions
 * compare the app's state, alert labels and local CA$H with the server records, which are live
 * objects in the static store.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J25-J31: asking text, photo and video questions; the saved, created and answered lists.</summary>
public class QuestionJobsTests
{
    /// <summary>A user past the tutorial with the given CA$H and today's gift taken, on the home screen.</summary>
    static ApiServer.User Asker(string username, int mocash = 100)
    {
        // Signs up through the screens first, so the phone holds a valid log-in for this account.
        string email = LaunchJobsTests.SignUpAndLogIn(username);
        var user = App.ServerUser(email);
        // Set straight in the store: the tutorial is done, the balance is the given one, and the
        // last gift is today's date in yyyy-MM-dd. The restart therefore shows neither the
        // tutorial nor a daily gift.
        lock (App.Server.Store.Sync) { user.TutorialDone = true; user.Mocash = mocash; user.LastDailyGift = System.DateTime.UtcNow.ToString("yyyy-MM-dd"); }
        // Restart makes the app load the changed profile. The returned object is the live server
        // record, so later reads under the lock see what the server has done.
        App.Restart();
        Assert.Equal(UIState.LetsGetStarted, App.State);
        return user;
    }

    /// <summary>Home → menu → Your Dilemma → question type → the named topic's tile → its pop-up's button.</summary>
    static void ChooseTypeAndTopic(int type, string topic)
    {
        // The type index picks the creator: 0 for text, 1 for photo and 2 for video, as the state
        // checks in J25, J27 and J28 show.
        App.Press("UIController.OnMenuOptions", "UIController.OnYourDilemma", "UIController.SelectQuestionType " + type);
        PressTile(topic);
        App.Press("AlertController.SelectCategory");
    }

    /// <summary>Presses the tile of the named topic in the category carousel.</summary>
    static void PressTile(string topic)
    {
        // Starts from any tile and goes up two parents to the carousel's page container. Every
        // child of every page must carry a CategoryItemController, or the lookup meets null. First
        // throws when no tile has the topic.
        var pages = Object.FindObjectOfType<CategoryItemController>().transform.parent.parent;
        pages.Cast<Transform>().SelectMany(page => page.Cast<Transform>()).Select(t => t.GetComponent<CategoryItemController>())
            .First(t => t.categoryProperties.category == topic).SelectCategory();
        // SelectCategory is called directly, not through App.Press, so the UI has to be settled
        // here.
        Program.Settle();
    }

    /// <summary>Types the question and its answers into the creator and submits it.</summary>
    static void Fill(params string[] texts)
    {
        // Field i receives texts[i]: field 0 gets the question, then the answers in order. With
        // fewer texts, the remaining fields are left as they are; three texts leave the fourth
        // field empty in J25's refusal test.
        for (int i = 0; i < texts.Length; i++)
            App.Press("QuestionCreatorController.OnSelect " + i, "QuestionCreatorController.UpdateField " + texts[i]);
        App.Press("QuestionCreatorController.Submit");
    }

    /// <summary>The question rows a list panel shows.</summary>
    static QuestionItemController[] Rows(string panel) =>
        ((MonoBehaviour)UIController.Instance.Group(panel)).GetComponentsInChildren<QuestionItemController>();

    /// <summary>
    /// Single throws when no row or more than one row has this text, so the questions in one list
    /// need distinct texts. Rows uses GetComponentsInChildren, which skips inactive rows.
    /// </summary>
    static QuestionItemController Row(string panel, string question) => Rows(panel).Single(r => r.questionLabel.text == question);

    static void Press(QuestionItemController row, string method)
    {
        // Finds a public method by name and calls it with no arguments, so only public methods
        // without parameters work. The UI is then settled, as App.Press does.
        typeof(QuestionItemController).GetMethod(method).Invoke(row, null);
        Program.Settle();
    }

    /// <summary>
    /// Reads a text label of the question screen, public or not, by reflection.
    /// </summary>
    static string Shown(string field) =>
        ((Text)typeof(QuestionController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(UIController.Instance.Group<QuestionController>("Question"))).text;

    /// <summary>
    /// Only non-public fields of AlertController are searched, so the name of a public label gives
    /// null and the call throws.
    /// </summary>
    static string Label(string field) =>
        ((Text)typeof(AlertController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AlertController.Instance)).text;

    static ApiServer.Question ServerQuestion(string text)
    {
        // Questions flagged Deleted are skipped, so a deleted question reads as null. If texts
        // repeat, the first match wins.
        lock (App.Server.Store.Sync) return App.Server.Store.Questions.FirstOrDefault(q => q.Text == text && !q.Deleted);
    }

    [Fact]
    public void J25_J26_ChoosingTextAndTopicOpensTheCreatorAndSubmittingCreatesThePaidQuestion()
    {
        App.Launch();
        var me = Asker("texter");

        // Checks each screen change along the route that ChooseTypeAndTopic takes without checks.
        App.Press("UIController.OnMenuOptions", "UIController.OnYourDilemma");
        Assert.Equal(UIState.OnYourDilemma, App.State);
        App.Press("UIController.SelectQuestionType 0");
        Assert.Equal(UIState.OnStevesCategories, App.State);
        PressTile("Love & Dating");
        App.Press("AlertController.SelectCategory");
        Assert.Equal(UIState.OnTextQuestion, App.State);

        Fill("Text back on the first day?", "Yes", "No", "Wait a day");
        // A text question in Love & Dating costs 5 CA$H: 100 - 5 = 95, checked here on the phone
        // and below on the server.
        App.Press("AlertController.CreateQuestion");
        Assert.Equal("Your question is in! It cost you 5 CA$H.", Label("alertMessageLabel"));
        App.Press("AlertController.Close");
        // After the alert closes, the app goes back to the categories, not the creator.
        Assert.Equal(UIState.OnStevesCategories, App.State);
        Assert.Equal(95, Game.Manager.MoCash);

        var q = ServerQuestion("Text back on the first day?");
        Assert.NotNull(q);
        lock (App.Server.Store.Sync)
        {
            Assert.Equal(me.Id, q.CreatorId);
            // The category is checked by its name, looked up in the store's category list.
            Assert.Equal("Love & Dating", App.Server.Store.Categories.First(c => c.Id == q.CategoryId).Name);
            Assert.Equal(new[] { "Yes", "No", "Wait a day" }, q.Answers.Select(a => a.Text));
            // A text question carries no image.
            Assert.Null(q.Image);
            Assert.Equal(95, me.Mocash);
        }
    }

    [Fact]
    public void J25_J26_TooLittleCashForTheTopicAndAMissingAnswerAreRefusedWithoutAQuestion()
    {
        App.Launch();
        // 3 CA$H is below the 5 that a Love & Dating text question costs in the previous test.
        Asker("broke", mocash: 3);
        int questions;
        // The count is taken before any attempt, so a question made by either refused attempt
        // would raise it.
        lock (App.Server.Store.Sync) questions = App.Server.Store.Questions.Count;

        ChooseTypeAndTopic(0, "Love & Dating");
        Assert.Equal("You don't have enough CA$H to create text questions for this topic.", Label("alertNoMoCashLabel"));
        App.Press("AlertController.Close");
        Assert.Equal(UIState.OnStevesCategories, App.State);

        // What's Trending lets the same user into the creator with only 3 CA$H.
        PressTile("What's Trending");
        App.Press("AlertController.SelectCategory");
        Assert.Equal(UIState.OnTextQuestion, App.State);
        // Three texts leave the last answer field empty, so the submit is refused.
        Fill("Tea or coffee?", "Tea", "Coffee");
        Assert.Equal("Fill all fields", Label("alertMessageLabel"));
        lock (App.Server.Store.Sync) Assert.Equal(questions, App.Server.Store.Questions.Count);
    }

    [Fact]
    public void J27_APickedPhotoIsUploadedWithItsQuestionAndTheScreenStaysThePhotoQuestions()
    {
        App.Launch();
        Asker("photographer");
        string png = Path.Combine(Path.GetTempPath(), "j27-" + System.Guid.NewGuid().ToString("N") + ".png");
        // The store's placeholder PNG goes into a unique temp file, so the upload can be compared
        // with it byte for byte.
        byte[] bytes = ApiServer.Store.PlaceholderPng;
        File.WriteAllBytes(png, bytes);

        ChooseTypeAndTopic(1, "Love & Dating");
        Assert.Equal(UIState.OnPhotoQuestion, App.State);
        // The picker returns this path on its next pick, so OpenCamera needs no camera.
        ElicitIce.ImagePicker.NextPickedFile = png;
        App.Press("UIController.OpenCamera");
        Assert.True(UIController.Instance.Group<QuestionCreatorController>("Question Creator").gameObject.activeSelf);
        Fill("Sunset or sunrise?", "Sunset", "Sunrise", "Both");
        App.Press("AlertController.CreateQuestion");
        // Right after creating, the state is still the photo question. The app returns to the
        // categories only once the alert closes.
        Assert.Equal(UIState.OnPhotoQuestion, App.State);
        Assert.Equal("Your question is in! It cost you 10 CA$H.", Label("alertMessageLabel"));
        App.Press("AlertController.Close");
        Assert.Equal(UIState.OnStevesCategories, App.State);
        Assert.False(UIController.Instance.Group<MediaUploadController>("MediaUploader").gameObject.activeSelf);
        Assert.False(UIController.Instance.Group<QuestionCreatorController>("Question Creator").gameObject.activeSelf);

        var q = ServerQuestion("Sunset or sunrise?");
        lock (App.Server.Store.Sync)
        {
            // Single requires exactly one stored media file at the question's image path, and its
            // bytes must equal those written to the file.
            var media = App.Server.Store.MediaFiles.Single(m => q.Image == m.Path);
            Assert.Equal(bytes, media.Bytes);
            // A photo question costs 10, so the server balance is 100 - 10 = 90.
            Assert.Equal(90, App.Server.Store.Users.First(u => u.Id == q.CreatorId).Mocash);
        }
    }

    [Fact]
    public void J28_AVideoQuestionIsFreeOnceThenNeedsAPurchaseThatOnlyAPaidBillingCompletes()
    {
        App.Launch();
        var me = Asker("filmmaker");
        string clip = Path.Combine(Path.GetTempPath(), "j28-" + System.Guid.NewGuid().ToString("N") + ".mp4");
        // A short file for the picker to hand over as the clip.
        File.WriteAllBytes(clip, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });

        // What's Trending gives one free video question
        ChooseTypeAndTopic(2, "What's Trending");
        Assert.Equal(UIState.OnVideoQuestion, App.State);
        ElicitIce.ImagePicker.NextPickedFile = clip;
        App.Press("UIController.OpenCamera");
        Fill("Best dance move?", "The robot", "The worm", "The floss");
        App.Press("AlertController.CreateQuestion");
        Assert.Equal(UIState.OnVideoQuestion, App.State);
        // The free creation shows the alert controller's free message and takes no CA$H, so both
        // balances stay at 100.
        Assert.Equal(AlertController.Instance.freeCreateMessage, Label("alertMessageLabel"));
        App.Press("AlertController.Close");
        Assert.NotNull(ServerQuestion("Best dance move?").Video);
        lock (App.Server.Store.Sync) Assert.Equal(100, me.Mocash);
        Assert.Equal(100, Game.Manager.MoCash);

        // Love & Dating has none: the billing stand-in answers unpaid and no question is made
        PressTile("Love & Dating");
        App.Press("AlertController.SelectCategory");
        ElicitIce.ImagePicker.NextPickedFile = clip;
        App.Press("UIController.OpenCamera");
        Fill("Dance on a first date?", "Yes", "No", "Only slow");
        App.Press("AlertController.CreateQuestion");
        // The alert text comes from the billing class, and the lookup below confirms that no
        // question with this text was made.
        Assert.Equal(Prime31.GoogleIAB.NotPaidMessage, Label("alertMessageLabel"));
        Assert.Null(ServerQuestion("Dance on a first date?"));
        App.Press("AlertController.Close");

        // bought: the question is made and no CA$H is taken for it
        int cash = Game.Manager.MoCash;
        Prime31.GoogleIAB.TestPaid = true;
        // The form keeps its texts and file after the refusal, so submitting again is enough. The
        // finally block resets TestPaid, so later billing answers unpaid again.
        try { App.Press("QuestionCreatorController.Submit", "AlertController.CreateQuestion"); }
        finally { Prime31.GoogleIAB.TestPaid = false; }
        Assert.NotNull(ServerQuestion("Dance on a first date?").Video);
        Assert.Equal(cash, Game.Manager.MoCash);
        lock (App.Server.Store.Sync) Assert.Equal(cash, me.Mocash);

        // the free one is used up: opened again, the app shows What's Trending's video question with its price
        App.Restart();
        App.Press("UIController.OnMenuOptions", "UIController.OnYourDilemma", "UIController.SelectQuestionType 2");
        PressTile("What's Trending");
        // Pressing the tile alone opens its pop-up, whose cost label now shows the price of IAP
        // item 1 for questions.
        Assert.Equal(IAP.Manager.GetItem(1, IAP.ItemType.Question).PriceTag, Label("createQuestionCost"));
    }

    [Fact]
    public void J30_MyCreatedListOpensApprovedQuestionsAlertsPendingOnesDeletesMineAndShowsAnotherUsersWithoutDelete()
    {
        App.Launch();
        var me = Asker("lister");
        ApiServer.Question approved, pending;
        lock (App.Server.Store.Sync)
        {
            // Both questions are added straight to the store in category 1, which the pending
            // alert below names What's Trending, and both belong to this user.
            approved = App.Server.Store.AddQuestion(1, me.Id, "Pizza for breakfast?", null, new[] { ("Yes", 10), ("No", 10), ("Cold only", 10) }, false, null, null);
            pending = App.Server.Store.AddQuestion(1, me.Id, "Socks with sandals?", null, new[] { ("Yes", 10), ("No", 10), ("At home", 10) }, false, null, null);
            // Only the second question is held back from approval.
            pending.Approved = false;
        }

        App.Press("UIController.OnMenuOptions", "UIController.OnUserProfile", "UIController.OnCreatedQuestions");
        Assert.Equal(UIState.OnCreatedQuestions, App.State);
        Assert.Equal("These questions are great, keep them coming!", UIController.Instance.Group<CreatedQuestionsController>("CreatedQuestions").header.text);
        // The question added later is listed first.
        Assert.Equal(new[] { "Socks with sandals?", "Pizza for breakfast?" }, Rows("CreatedQuestions").Select(r => r.questionLabel.text));

        Press(Row("CreatedQuestions", "Socks with sandals?"), "Select");
        // A pending question opens no screen, only an alert that names its category.
        Assert.Equal("Your question in What's Trending is still being reviewed.", Label("alertMessageLabel"));
        App.Press("AlertController.Close");
        Press(Row("CreatedQuestions", "Pizza for breakfast?"), "Select");
        Assert.Equal(UIState.OnAskQuestion, App.State);
        Assert.Equal("Pizza for breakfast?", Shown("questionLabel"));
        // Escape returns to the list the question was opened from.
        App.Press("Escape");
        Assert.Equal(UIState.OnCreatedQuestions, App.State);

        // Delete asks first and TriggerYes confirms it. The row then goes and the server record is
        // flagged Deleted.
        Press(Row("CreatedQuestions", "Pizza for breakfast?"), "Delete");
        App.Press("AlertController.TriggerYes");
        Assert.Equal(new[] { "Socks with sandals?" }, Rows("CreatedQuestions").Select(r => r.questionLabel.text));
        lock (App.Server.Store.Sync) Assert.True(approved.Deleted);

        // Steve's list, reached through the user search and his profile: his questions, none deletable by me
        App.Press("UIController.OnUserProfile", "UIController.OnUserSearch", "SearchPanelController.OnInputTextChange steve",
            "SearchPanelController.SearchUsers", "UserItemController.Select", "OtherUserProfile.OnCreatedQuestions");
        Assert.Equal(UIState.OnCreatedQuestions, App.State);
        Assert.Equal("Questions Created", UIController.Instance.Group<CreatedQuestionsController>("CreatedQuestions").header.text);
        string[] steves;
        lock (App.Server.Store.Sync)
            steves = App.Server.Store.Questions.Where(q => q.CreatorId == App.Server.Store.UserByLogin("steve").Id).Select(q => q.Text).ToArray();
        Assert.Equal(steves.OrderBy(t => t), Rows("CreatedQuestions").Select(r => r.questionLabel.text).OrderBy(t => t));
        // In another user's list, no row shows a delete button.
        Assert.All(Rows("CreatedQuestions"), r => Assert.False(r.deleteButton.activeSelf));
    }

    [Fact]
    public void J29_ASavedQuestionIsListedOpensAndIsDeletedFromTheServer()
    {
        App.Launch();
        var me = Asker("bookmarker");
        lock (App.Server.Store.Sync)
            App.Server.Store.AddQuestion(2, me.Id, "Flowers on a first date?", null, new[] { ("Yes", 10), ("No", 10), ("Chocolate", 10) }, false, null, null);

        // saved from the question screen, opened from my created list
        App.Press("UIController.OnMenuOptions", "UIController.OnUserProfile", "UIController.OnCreatedQuestions");
        Press(Row("CreatedQuestions", "Flowers on a first date?"), "Select");
        // Saving shows an alert, and three Escapes then walk back to the menu.
        App.Press("QuestionController.OnFavotite", "AlertController.Close", "Escape", "Escape", "Escape");
        Assert.Equal(UIState.MenuOptions, App.State);

        App.Press("UIController.OnSavedQuestions");
        Assert.Equal(UIState.OnSavedQuestions, App.State);
        // loaded again, as it is or cleared, the list shows its question and no loading overlay
        var saved = UIController.Instance.Group<SavedQuestionController>("SavedQuestion");
        // The loading overlay is a private field of UIController.
        var loading = ((Component)typeof(UIController).GetField("loadingController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIController.Instance)).gameObject;
        // The list is loaded twice, once over its existing rows and once after ClearList. Each
        // load must end with the overlay hidden.
        saved.LoadAllSavedQuestions();
        Program.Settle();
        Assert.False(loading.activeSelf);
        saved.ClearList();
        saved.LoadAllSavedQuestions();
        Program.Settle();
        Assert.False(loading.activeSelf);
        Press(Row("SavedQuestion", "Flowers on a first date?"), "Select");
        Assert.Equal(UIState.OnAskQuestion, App.State);
        Assert.Equal("Flowers on a first date?", Shown("questionLabel"));
        App.Press("Escape");
        Assert.Equal(UIState.OnSavedQuestions, App.State);

        Press(Row("SavedQuestion", "Flowers on a first date?"), "Delete");
        App.Press("AlertController.TriggerYes");
        Assert.Empty(Rows("SavedQuestion"));
        // After the delete, no favourite of this user is left on the server.
        lock (App.Server.Store.Sync) Assert.DoesNotContain(App.Server.Store.Favorites, f => f.UserId == me.Id);

        // an expired token lists nothing: the request reports its error, not an empty list
        ExpireToken();
        string outcome = "";
        // A request component on a new object calls the list directly with the expired token.
        // outcome collects every callback, so error alone means one error report and no success.
        new GameObject("request").AddComponent<RequestUserFavoriteQuestionListController>().List("10", "1", s => outcome += "success", e => outcome += "error");
        Program.Settle();
        Assert.Equal("error", outcome);
    }

    static void ExpireToken()
    {
        // Moves only the access expiry of the phone's saved token into the past, leaving the
        // refresh expiry as it is. Find returns null, and this line throws, if the saved token is
        // not in the store.
        lock (App.Server.Store.Sync) App.Server.Store.Tokens.Find(t => t.Access == SecurePlayerPrefs.GetString("access_token")).AccessExpires = System.DateTime.UtcNow.AddMinutes(-1);
    }

    /// <summary>The result bars on show: "A Yes 33%".</summary>
    static string[] Bars() => ((MonoBehaviour)UIController.Instance.Group("QAResult")).GetComponentsInChildren<StatController>()
        .Select(b => string.Join(" ", new[] { "letter", "answer", "percent" }.Select(f =>
            ((Text)typeof(StatController).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(b)).text))).ToArray();

    [Fact]
    public void J31_AnAnsweredQuestionShowsItsStoredResultFromTheAnsweredList()
    {
        App.Launch();
        var me = Asker("answerer");
        // answered through the categories (J18): What's Trending's first question, answer A
        App.Press("UIController.OnMenuOptions", "UIController.OnStevesCategories");
        PressTile("What's Trending");
        // Answers the first question of What's Trending with A, which lands on the results screen.
        App.Press("AlertController.SelectCategory", "QuestionController.Answer", "AnswerController.Choose");
        Assert.Equal(UIState.OnAnswerResults, App.State);
        // A won-CA$H alert may or may not appear, so it is closed only when it is up.
        if (AlertController.Instance.gameObject.activeSelf) App.Press("AlertController.Close");
        App.Press("Escape", "UIController.OnMenuOptions", "UIController.OnUserProfile", "UIController.OnAnsweredQuestions");
        Assert.Equal(UIState.OnAnsweredQuestion, App.State);

        // more people answered since: now each answer has a third (33% three times, not 100 in all)
        var q = ServerQuestion("Is a hot dog a sandwich?");
        lock (App.Server.Store.Sync)
        {
            var store = App.Server.Store;
            // Counts each answer's votes, takes the highest count, then adds votes to the others
            // until they all match. Counts of 1, 0, 0 give most = 1 and two added votes, making 1,
            // 1, 1, so each bar shows 33%. Fake user ids are 100000 plus the list size, so each
            // added vote gets a different id.
            int most = q.Answers.Max(a => store.UserAnswers.Count(x => x.QuestionId == q.Id && x.AnswerId == a.Id));
            foreach (var a in q.Answers)
                while (store.UserAnswers.Count(x => x.QuestionId == q.Id && x.AnswerId == a.Id) < most)
                    store.Add(store.UserAnswers, new ApiServer.UserAnswer { UserId = 100000 + store.UserAnswers.Count, QuestionId = q.Id, AnswerId = a.Id });
        }

        // Opened from the answered list, the result shows the server's current counts, not the
        // ones seen when answering.
        Press(Row("AnsweredQuestions", "Is a hot dog a sandwich?"), "Select");
        Assert.Equal(UIState.OnAnswerResults, App.State);
        Assert.Equal(new[] { "A Yes 33%", "B No 33%", "C It's its own thing 33%" }, Bars());
        App.Press("Escape");
        Assert.Equal(UIState.OnAnsweredQuestion, App.State);

        // ten more answered: the second page, then the list cleared loads again from the first
        lock (App.Server.Store.Sync)
            for (int i = 0; i < 10; i++)
            {
                // Ten more questions, each answered by this user with its first answer, make 11
                // answered questions in all.
                var extra = App.Server.Store.AddQuestion(1, me.Id, "Extra " + i + "?", null, new[] { ("Yes", 10), ("No", 10), ("Maybe", 10) }, false, null, null);
                App.Server.Store.Add(App.Server.Store.UserAnswers, new ApiServer.UserAnswer { UserId = me.Id, QuestionId = extra.Id, AnswerId = extra.Answers[0].Id });
            }
        var answered = UIController.Instance.Group<AnsweredQuestionsController>("AnsweredQuestions");
        answered.ClearList();
        // The first page after a clear holds 10 rows. A scroll value past the bottom then loads
        // the next page, bringing all 11.
        answered.LoadList();
        Program.Settle();
        answered.OnValueChange(new Vector2(0, -1));
        Program.Settle();
        Assert.Equal(11, Rows("AnsweredQuestions").Length);
        // Clearing and loading again starts from the first page, so only 10 rows show.
        answered.ClearList();
        answered.LoadList();
        Program.Settle();
        Assert.Equal(10, Rows("AnsweredQuestions").Length);

        // an expired token lists nothing: the request reports its error, not an empty list
        ExpireToken();
        string outcome = "";
        // Same check as in J29: with the access token expired, the answered list reports one error
        // and no success.
        new GameObject("request").AddComponent<RequestUserAnsweredQuestionListController>().List("10", "1", "", s => outcome += "success", e => outcome += "error");
        Program.Settle();
        Assert.Equal("error", outcome);
    }
}
