/*
 * Drives the account flows end to end. Each test launches the app on a fresh phone through App,
 * presses buttons by name, then checks the screen state, alert texts and saved tokens against the
 * users and tokens in the in-process server's store. Private fields of the UI singletons are read
 * by reflection through Field, so the assertions depend on those field names. The server and its
 * store are static and outlive every test, so tests make unique e-mails and social ids instead of
 * relying on an empty store. Environment variables and server settings that a test changes are put
 * back in finally blocks, so later tests see the defaults.
 */
using System;
using System.Reflection;
using AskSteve;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J2-J13: forced update, token refresh, sign-up, log-in (e-mail, Facebook, Twitter), first run, log-out, exit.</summary>
public class AccountJobsTests
{
    /// <summary>
    /// Reads an instance field by name, public or not, by reflection on the runtime type. GetField
    /// returns null for a name that does not exist, so a wrong name throws NullReferenceException
    /// here.
    /// </summary>
    static object Field(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

    /// <summary>The text of an alert label ("alertMessageLabel" is the plain alert's message).</summary>
    static string AlertText(string label = "alertMessageLabel") => ((Text)Field(AlertController.Instance, label)).text;

    /// <summary>
    /// True only when the alert controller's own object is active and so is the pop-up at the
    /// enum's position. The cast turns AlertType's numeric values into indexes into alertPopUp, so
    /// the enum and the array must stay in the same order.
    /// </summary>
    static bool PopUpShown(AlertType type) =>
        AlertController.Instance.gameObject.activeSelf && ((TweenableObjectsController[])Field(AlertController.Instance, "alertPopUp"))[(int)type].gameObject.activeSelf;

    /// <summary>
    /// Reports the group's own active flag (activeSelf), so a group whose parent is hidden still
    /// counts as shown.
    /// </summary>
    static bool Shown(string key) => UIController.Instance.Group<MonoBehaviour>(key).gameObject.activeSelf;

    /// <summary>
    /// Searches the server's users under the store's lock. List.Find returns null when nothing
    /// matches, so a later property read on the result throws.
    /// </summary>
    static ApiServer.User ServerUser(Predicate<ApiServer.User> match)
    {
        lock (App.Server.Store.Sync) return App.Server.Store.Users.Find(match);
    }

    /// <summary>An account made on the server (as a sign-up leaves it), not yet logged in on the phone.</summary>
    static string Account()
    {
        // The account is made straight in the store rather than through the sign-up screens, so
        // the phone holds no token for it and the test starts logged out.
        string email = App.NewEmail();
        lock (App.Server.Store.Sync)
        {
            // The user name is the part of the address before the at sign.
            var user = App.Server.Store.NewUser(email, email.Split('@')[0], "", "", "Account");
            // This matches LogIn's default password, so LogIn(email) succeeds and any other
            // password is refused, as J5 relies on.
            App.Server.Store.SetPassword(user, "secret");
        }
        return email;
    }

    /// <summary>From Intro through "Log in" and "E-mail" to the e-mail log-in form, then logs in (J5's route).</summary>
    static void LogIn(string email, string password = "secret") =>
        App.Press("UIController.OnLogin", "UIController.OnEmail", "SignUpLoginController.OnLogin",
            "LoginFormController.UpdateEmail " + email, "LoginFormController.UpdatePassword " + password, "LoginFormController.Submit");

    [Fact]
    public void J2_AnAppOlderThanTheServerAcceptsAsksForTheUpdateAndOpensTheStorePage()
    {
        // Only this test raises the server's minimum. The finally block clears it and the version
        // override so that later launches are not asked to update.
        App.Server.MinAppVersion = "1.9";
        try
        {
            // the version the scene gives the app is the one it sends
            Environment.SetEnvironmentVariable("ASKSTEVE_APP_VERSION", "1.10.0");
            // 1.10.0 against a minimum of 1.9 must pass. Compared as plain text, 1.10.0 would sort
            // before 1.9, so reaching Intro shows the app treats 10 as above 9 in the second part.
            App.Launch();
            Assert.Equal(UIState.Intro, App.State);

            Environment.SetEnvironmentVariable("ASKSTEVE_APP_VERSION", "1.8.5");
            // The second Launch starts on a new data path, and 1.8.5 is below 1.9, so the update
            // alert is shown instead of the intro.
            App.Launch();
            Assert.Equal("Please update your app!", AlertText());
            Assert.NotEqual(UIState.Intro, App.State);

            // Closing the alert counts as accepting the update, and the assertion ties the store
            // link to the running app's identifier.
            App.Press("AlertController.Close");
            Assert.Equal("market://details?id=" + Application.identifier, Application.LastOpenedURL);
        }
        finally { App.Server.MinAppVersion = ""; Environment.SetEnvironmentVariable("ASKSTEVE_APP_VERSION", null); }
    }

    [Fact]
    public void J3_AnExpiredAccessTokenIsRefreshedSilentlyAtLaunch()
    {
        App.Launch();
        string email = LaunchJobsTests.SignUpAndLogIn("expiring");
        string expired = SecurePlayerPrefs.GetString("access_token");
        // Only the access expiry is moved into the past, so the refresh token is still good for a
        // silent renewal. Find returns null, and this line throws, if the saved token is not in
        // the store.
        lock (App.Server.Store.Sync) App.Server.Store.Tokens.Find(t => t.Access == expired).AccessExpires = DateTime.UtcNow.AddMinutes(-1);

        // Restart keeps the data path from Launch, so the saved tokens are read back on start.
        App.Restart();
        Assert.Equal(UIState.LetsGetStarted, App.State);
        string renewed = SecurePlayerPrefs.GetString("access_token");
        Assert.NotEqual(expired, renewed);
        // The renewed token has to resolve to this same server user object, not merely to some
        // valid account.
        lock (App.Server.Store.Sync) Assert.Same(App.ServerUser(email), App.Server.Store.UserByAccessToken(renewed));

        // User.RefreshToken keeps the new pair and reports its success alone
        string outcome = "";
        // Appending instead of assigning makes a double report visible: a second success gives
        // successsuccess and a success plus an error gives successerror. Equality with success
        // therefore proves exactly one success call.
        User.RefreshToken(s => outcome += "success", e => outcome += "error");
        Program.Settle();
        Assert.Equal("success", outcome);
        lock (App.Server.Store.Sync) Assert.Same(App.ServerUser(email), App.Server.Store.UserByAccessToken(SecurePlayerPrefs.GetString("access_token")));
    }

    [Fact]
    public void J3_ATokenThatCannotBeRefreshedEndsAtIntroWithTheTokenGone()
    {
        App.Launch();
        LaunchJobsTests.SignUpAndLogIn("lapsed");
        string expired = SecurePlayerPrefs.GetString("access_token");
        lock (App.Server.Store.Sync)
        {
            var token = App.Server.Store.Tokens.Find(t => t.Access == expired);
            // Both expiries are in the past, so there is nothing to renew with, unlike the
            // previous test where only the access token had lapsed.
            token.AccessExpires = token.RefreshExpires = DateTime.UtcNow.AddMinutes(-1);
        }

        App.Restart();
        Assert.Equal(UIState.Intro, App.State);
        // A failed renewal must also delete the saved access token, not just land on Intro.
        Assert.False(SecurePlayerPrefs.HasKey("access_token"));
    }

    [Fact]
    public void J4_SignUpByEmailShowsTheServerMessageThenTheLogInForm()
    {
        App.Launch();
        string email = App.NewEmail();
        // Only the user name is filled in, so the submit stops at the missing password before any
        // other field is checked.
        App.Press("UIController.OnSignUp", "SignUpFormController.UpdateUserName " + email.Split('@')[0], "SignUpFormController.Submit");
        Assert.Equal("Fill the password field", AlertText());

        // The form keeps its values across the alert, so only the missing fields are typed. The
        // birthday is picked in the calendar rather than typed.
        App.Press("AlertController.Close", "SignUpFormController.UpdatePassword secret", "SignUpFormController.UpdateEmail " + email,
            "SignUpFormController.UpdateDisplayName Signy", "SignUpFormController.OpenCalendar", "CalendarController.Select 3/15/1990",
            "SignUpFormController.Submit");
        Assert.Equal("Registration successful! You can now log in.", AlertText());

        App.Press("AlertController.Close");
        Assert.Equal(UIState.Login, App.State);
        Assert.True(Shown("LoginForm"));
        var user = App.ServerUser(email);
        Assert.Equal("Signy", user.DisplayName);
        // The calendar's 3/15/1990 reaches the server as 03/15/1990: month first, with the month
        // and day padded to two digits.
        Assert.Equal("03/15/1990", user.Birthday);
    }

    [Fact]
    public void J5_LogInByEmailShowsTheServerErrorForAWrongPasswordThenGoesHome()
    {
        string email = Account();
        App.Launch();
        // The wrong password is refused by the server, and its message is shown unchanged.
        LogIn(email, "wrong");
        Assert.Equal("Invalid email or password.", AlertText());
        Assert.Equal(UIState.Login, App.State);

        // The form keeps the e-mail after the alert, so only the password is typed again before
        // the second submit.
        App.Press("AlertController.Close", "LoginFormController.UpdatePassword secret", "LoginFormController.Submit");
        Assert.Equal(UIState.LetsGetStarted, App.State);
        // The profile's id is the server's numeric id written as a string.
        Assert.Equal(App.ServerUser(email).Id.ToString(), User.current.id);
        lock (App.Server.Store.Sync) Assert.Same(App.ServerUser(email), App.Server.Store.UserByAccessToken(SecurePlayerPrefs.GetString("access_token")));
    }

    [Fact]
    public void J6_ForgotPasswordShowsTheServerMessageAndReturnsToTheLogInForm()
    {
        App.Launch();
        // Follows the same route as LogIn as far as the form, then takes the forgot-password link
        // instead of submitting.
        App.Press("UIController.OnLogin", "UIController.OnEmail", "SignUpLoginController.OnLogin", "LoginFormController.OnForgotPassword");
        Assert.True(Shown("ForgotPassword"));

        // offline: after the alert nothing is left loading
        Application.internetReachability = NetworkReachability.NotReachable;
        // Account() runs as its argument is built, before any press, so this user exists on the
        // server while the phone is offline. The offline alert is closed in the same call.
        App.Press("ForgotPassword.UpdateUserEmail " + Account(), "ForgotPassword.Submit", "AlertController.Close");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Reachability is restored first. The check is that closing the offline alert also hid the
        // loading overlay.
        Assert.False(((Component)Field(UIController.Instance, "loadingController")).gameObject.activeSelf);

        // A second account, this time online, gets the server's success message.
        App.Press("ForgotPassword.UpdateUserEmail " + Account(), "ForgotPassword.Submit");
        Assert.Equal("Great! We've sent the instructions to your email. Go check it!", AlertText());

        App.Press("AlertController.Close");
        // Closing the success alert leaves the forgot-password panel and goes back to the log-in
        // form.
        Assert.False(Shown("ForgotPassword"));
        Assert.True(Shown("LoginForm"));
    }

    [Fact]
    public void J7_LogInWithFacebookCreatesTheAccountAndUploadsThePicture()
    {
        // The tick count keeps the Facebook id unique, because the static store is shared by every
        // test in the process.
        string email = App.NewEmail(), facebookId = "1000" + DateTime.UtcNow.Ticks;
        // The fake Facebook identity is id|display name|e-mail, as the assertions below read the
        // parts back.
        Environment.SetEnvironmentVariable("ASKSTEVE_FACEBOOK_USER", facebookId + "|Fay Book|" + email);
        try
        {
            App.Launch();
            // A single press from the log-in options creates the server account and logs in, with
            // no form to fill.
            App.Press("UIController.OnLogin", "UIController.OnFacebook");
            Assert.Equal(UIState.LetsGetStarted, App.State);
            var user = App.ServerUser(email);
            Assert.Equal(facebookId, user.SocialId("facebook"));
            Assert.Equal("Fay Book", user.DisplayName);
            Assert.Equal(user.Id.ToString(), User.current.id);
            // Only that a picture path was stored is checked, not what it holds.
            Assert.False(string.IsNullOrEmpty(user.Picture));
        }
        finally { Environment.SetEnvironmentVariable("ASKSTEVE_FACEBOOK_USER", null); }
    }

    [Fact]
    public void J8_LogInWithTwitterGoesHomeAndAServerErrorEndsAsAnError()
    {
        string twitterId = "2000" + DateTime.UtcNow.Ticks;
        try
        {
            // the server refuses a log-in without a Twitter id: the error, back to the log-in options, no profile asked for
            Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", "|nobody|No Body");
            App.Launch();
            App.Press("UIController.OnLogin");
            // Clearing the log here, under the same lock the log handler takes, limits the 401
            // check below to this one Twitter attempt.
            lock (App.Log) App.Log.Clear();
            App.Press("UIController.OnTwitter");
            Assert.Equal("twitter id is required.", AlertText());
            App.Press("AlertController.Close");
            Assert.Equal(UIState.Login, App.State);
            Assert.True(Shown("LoginOptions"));
            Assert.False(App.Logged("401 Unauthorized"));

            // a log-in dialog closed without a user: back to the log-in options
            Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", twitterId + "||");
            App.Press("UIController.OnTwitter");
            Assert.True(Shown("LoginOptions"));
            // A cancelled dialog must not leave the loading overlay up.
            Assert.False(((Component)Field(UIController.Instance, "loadingController")).gameObject.activeSelf);

            // The second part becomes the user name, as the assertion on User.current.username
            // shows. It includes the id so it stays unique across runs.
            Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", twitterId + "|tweety" + twitterId + "|Tweety Bird");
            App.Press("UIController.OnTwitter");
            Assert.Equal(UIState.LetsGetStarted, App.State);
            // The account is found by its Twitter id, because no e-mail is given.
            var user = ServerUser(u => u.SocialId("twitter") == twitterId);
            Assert.Equal(user.Id.ToString(), User.current.id);
            Assert.Equal("tweety" + twitterId, User.current.username);

            // a profile saved without social links after one with them loads none
            Assert.NotEmpty(User.current.social);
            // The copy keeps the current id, e-mail and user name, so the save goes to the same
            // account. Only the social list changes, and it is now empty.
            User.current = new ASUserObject(User.current.id, User.current.email, User.current.username, null, "", "", 0, 0, 0, 0, new System.Collections.Generic.List<SocialObject>(), "", "Tweety");
            User.SaveProfile();
            User.LoadUserData();
            Assert.Empty(User.current.social);
        }
        finally { Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", null); }
    }

    [Fact]
    public void J9_AFirstLogInWithoutADisplayNameAsksForOneAndShowsItAfterwards()
    {
        // a Twitter identity with no name signs up without a display name
        string twitterId = "2001" + DateTime.UtcNow.Ticks;
        Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", twitterId + "|tweety|");
        try
        {
            App.Launch();
            App.Press("UIController.OnLogin", "UIController.OnTwitter");
        }
        finally { Environment.SetEnvironmentVariable("ASKSTEVE_TWITTER_USER", null); }
        // This is the live server record, so its DisplayName later shows the change without
        // another lookup.
        var user = ServerUser(u => u.SocialId("twitter") == twitterId);
        Assert.Equal("", user.DisplayName);
        Assert.True(Shown("FTUE-ChooseDisplayName"));

        // offline: after the alert nothing is left loading
        Application.internetReachability = NetworkReachability.NotReachable;
        // The offline submit with a name ends in an alert. The last press has no argument and
        // empties the field, so the next online submit tests an empty name.
        App.Press("FTUEDisplayName.UpdateDisplayName Chosen", "FTUEDisplayName.Submit", "AlertController.Close", "FTUEDisplayName.UpdateDisplayName");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(((Component)Field(UIController.Instance, "loadingController")).gameObject.activeSelf);

        App.Press("FTUEDisplayName.Submit");
        Assert.Equal("Display name is empty! Choose your display name to continue.", AlertText());

        App.Press("AlertController.Close", "FTUEDisplayName.UpdateDisplayName Chosen", "FTUEDisplayName.Submit");
        Assert.Equal(UIState.LetsGetStarted, App.State);
        // Read from the record fetched before the change, so this shows the server updated that
        // same object.
        Assert.Equal("Chosen", user.DisplayName);
        Assert.Equal("Chosen", User.current.displayName);
    }

    [Fact]
    public void J10_TheTutorialOverlayAndVideoThenClosingItFinishesTheTutorialOnTheServer()
    {
        App.Launch();
        string email = LaunchJobsTests.SignUpAndLogIn("learner");
        // The alert closed here is the welcome CA$H pop-up that a new account gets, as J11 checks.
        App.Press("AlertController.Close");
        Assert.True(Shown("FTUE-StartTutorial"));
        // A null back-button callback means the back key does nothing while the tutorial prompt is
        // up.
        Assert.Null(UIController.Instance.GetOnBackButtonCallback());

        // Playing the tutorial and then closing it marks it done on both sides and brings the back
        // key back.
        App.Press("UIController.PlayTutorial", "FTUETutorial.Close");
        Assert.Equal(UIState.LetsGetStarted, App.State);
        Assert.False(Shown("FTUE-StartTutorial"));
        Assert.True(App.ServerUser(email).TutorialDone);
        Assert.True(User.current.is_tutorial_done);
        Assert.NotNull(UIController.Instance.GetOnBackButtonCallback());
    }

    [Fact]
    public void J10_TheGuidedTutorialLeadsThroughAnAnswerAndAQuestionToDoneOnTheServerWithTheBackKeyOff()
    {
        FTUETutorial.ftue_tutorialIndex = 1;   // as a fresh app process starts (the static outlives App.Launch)
        App.Launch();
        string email = LaunchJobsTests.SignUpAndLogIn("guided");
        // The menu press is what brings up the first guided step.
        App.Press("AlertController.Close", "UIController.OnMenuOptions");
        Assert.True(Shown("FTUE-Tutorial1"));
        Assert.Null(UIController.Instance.GetOnBackButtonCallback());

        // index 1: the categories; unlocking Food & Drink (the 4th tile) shows FTUE-Tutorial3; its first answer FTUE-Tutorial4
        App.Press("UIController.OnStevesCategories", "CategoryItemController#4.SelectCategory", "AlertController.UnlockCategory 0", "AlertController.Close");
        Assert.True(Shown("FTUE-Tutorial3"));
        App.Press("FTUETutorial.Close", "CategoryItemController#4.SelectCategory", "AlertController.SelectCategory", "QuestionController.Answer", "AnswerController#1.Choose");
        if (AlertController.Instance.gameObject.activeSelf) App.Press("AlertController.Close");   // the CA$H it won, if it won
        Assert.True(Shown("FTUE-Tutorial4"));
        // After the first guided answer, the server records step 1 in Ftue.
        Assert.Equal(1, App.ServerUser(email).Ftue);

        // index 2: back at the menu, FTUE-Tutorial5 points at Your Dilemma, FTUE-Tutorial6 at a text question
        App.Press("FTUETutorial.Close");
        Assert.Equal(UIState.MenuOptions, App.State);
        Assert.True(Shown("FTUE-Tutorial5"));
        App.Press("UIController.OnYourDilemma");
        Assert.True(Shown("FTUE-Tutorial6"));
        // Type 0 with the second tile makes a text question. Field 0 holds the question and fields
        // 1 to 3 hold the answers.
        App.Press("UIController.SelectQuestionType 0", "CategoryItemController#2.SelectCategory", "AlertController.SelectCategory",
            "QuestionCreatorController.OnSelect 0", "QuestionCreatorController.UpdateField Should I learn to cook?",
            "QuestionCreatorController.OnSelect 1", "QuestionCreatorController.UpdateField Yes",
            "QuestionCreatorController.OnSelect 2", "QuestionCreatorController.UpdateField No",
            "QuestionCreatorController.OnSelect 3", "QuestionCreatorController.UpdateField Order in",
            "QuestionCreatorController.Submit", "AlertController.CreateQuestion", "AlertController.Close");

        // index 3: done on the server; back at the menu FTUE-Tutorial7 ends it on the phone and the back key works again
        Assert.Equal(UIState.MenuOptions, App.State);
        // Creating this question is what finishes the tutorial on the server.
        Assert.True(App.ServerUser(email).TutorialDone);
        Assert.True(Shown("FTUE-Tutorial7"));
        App.Press("FTUETutorial.Close", "Escape");
        // The last Close moves the index from 3 to 4. Escape then works again and leads home.
        Assert.Equal(4, FTUETutorial.ftue_tutorialIndex);
        Assert.True(User.current.is_tutorial_done);
        Assert.Equal(UIState.LetsGetStarted, App.State);
    }

    [Fact]
    public void J11_TheWelcomeClaimAndTheDailyGiftAgreeWithTheServer()
    {
        App.Launch();
        string email = LaunchJobsTests.SignUpAndLogIn("claimer");
        Assert.True(PopUpShown(AlertType.InitialMoCash));
        // The welcome amount is read from its own label. The server and local balances both start
        // at 100.
        Assert.Equal("100", AlertText("alertInititalCashAmount"));
        Assert.Equal(100, App.ServerUser(email).Mocash);
        Assert.Equal(100, Game.Manager.MoCash);

        App.Press("AlertController.Close", "FTUETutorial.Close");
        // Restarting right after sign-up brings the daily gift: 100 + 50 = 150, checked on the
        // server, in the game manager and on the categories screen.
        App.Restart();
        Assert.True(PopUpShown(AlertType.Reward));
        Assert.Equal("50 CA$H", AlertText("alertRewardAmount"));
        Assert.Equal(150, App.ServerUser(email).Mocash);
        Assert.Equal(150, Game.Manager.MoCash);
        Assert.Equal("150", UIController.Instance.Group<CategoryMenuController>("Categories").moCash.text);
    }

    [Fact]
    public void J12_LogOutForgetsTheTokensAndTheProfileAndShowsIntro()
    {
        App.Launch();
        LaunchJobsTests.SignUpAndLogIn("leaver");
        // The welcome and tutorial pop-ups are closed first, so Escape on the home screen reaches
        // the log-out question.
        App.Press("AlertController.Close", "FTUETutorial.Close", "Escape");
        Assert.True(PopUpShown(AlertType.Logout));

        App.Press("AlertController.OnYes");
        Assert.Equal(UIState.Intro, App.State);
        Assert.False(SecurePlayerPrefs.HasKey("access_token"));
        Assert.False(SecurePlayerPrefs.HasKey("refresh_token"));
        // All three saved keys must be gone: both tokens and the saved profile id.
        Assert.False(SecurePlayerPrefs.HasKey("current.id"));
    }

    [Fact]
    public void J13_TheBackKeyOnIntroAsksThenQuits()
    {
        App.Launch();
        App.Press("Escape");
        Assert.True(PopUpShown(AlertType.ExitApp));
        // Dismissing the exit pop-up must not quit.
        App.Press("AlertController.CloseExitPopup");
        Assert.False(Engine.QuitRequested);

        // Escape has to be pressed again because the pop-up was closed.
        App.Press("Escape", "AlertController.Exit");
        Assert.True(Engine.QuitRequested);
    }
}
