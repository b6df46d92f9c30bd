using AskSteve;
using Xunit;

/// <summary>J1-J13: launch, sign-up, log-in, first run, log-out, exit.</summary>
public class LaunchJobsTests
{
    /// <summary>Signs up and logs in by e-mail the way the user does (J4, J5).</summary>
    public static string SignUpAndLogIn(string username)
    {
        string email = App.NewEmail();
        // The presses run in this order: the Close after the sign-up Submit dismisses its alert
        // before the log-in form is filled. The same email and password are used for both forms,
        // and the birthday and gender are fixed.
        App.Press("UIController.OnSignUp",
            "SignUpFormController.UpdateUserName " + username, "SignUpFormController.UpdatePassword secret",
            "SignUpFormController.UpdateEmail " + email, "SignUpFormController.UpdateDisplayName " + username,
            "SignUpFormController.UpdateMonth 01", "SignUpFormController.UpdateDay 02", "SignUpFormController.UpdateYear 1990",
            "SignUpFormController.ChooseMale True", "SignUpFormController.Submit", "AlertController.Close",
            "LoginFormController.UpdateEmail " + email, "LoginFormController.UpdatePassword secret", "LoginFormController.Submit");
        return email;
    }

    [Fact]
    public void J1_LaunchLoggedOutShowsIntroAndASavedLogInRestoresTheProfile()
    {
        App.Launch();
        Assert.Equal(UIState.Intro, App.State);
        // a first launch checks the connection and the version once
        Assert.Single(App.Log.FindAll(l => l.Contains("Validation Success!.")));

        // an opening video that cannot play still leads on to the splash screen
        UnityEngine.Handheld.moviePlays = false;
        // The finally restores video playback even if Launch throws, so later launches play the
        // opening video again.
        try { App.Launch(); } finally { UnityEngine.Handheld.moviePlays = true; }
        Assert.Equal(UIState.Intro, App.State);

        // the log-in restored is the last one, made after another player logged out
        SignUpAndLogIn("earlierplayer");
        // Closes what the first log-in left open, then Escape and Yes log that player out, so the
        // restore below must pick the later log-in.
        App.Press("AlertController.Close", "FTUETutorial.Close", "Escape", "AlertController.OnYes");
        string email = SignUpAndLogIn("restorer");
        App.Restart();
        Assert.Equal(UIState.LetsGetStarted, App.State);
        Assert.Equal(email, User.current.email);
        // The client keeps the server's numeric id as a string.
        Assert.Equal(App.ServerUser(email).Id.ToString(), User.current.id);
    }
}
