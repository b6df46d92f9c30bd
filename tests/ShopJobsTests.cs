/*
 * Runs the shop, free-MoCash, settings, help link, shared-link and promotion journeys through the
 * app UI with App.Press. Each test checks screen labels, the app state and balances in the server
 * store. Player signs up, marks the server user past the first-run steps, then restarts the app so
 * it starts from that state. Label reads a panel's Text field by reflection, including non-public
 * fields. Static switches such as GoogleIAB.TestPaid, AskSteveFacebook.Deeplink and S.Promotions
 * are reset in finally blocks so they do not carry into other tests.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using AskSteve;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J42-J47: shop, free MoCash, settings, help and links, deep link, promotions.</summary>
public class ShopJobsTests
{
    /// <summary>
    /// Re-read on every access, so it follows the server App currently holds.
    /// </summary>
    static ApiServer.Store S => App.Server.Store;

    /// <summary>A player past the first run (tutorial done, welcome CA$H and today's gift claimed), back on the home screen.</summary>
    static ApiServer.User Player(string username)
    {
        App.Launch();
        var user = App.ServerUser(LaunchJobsTests.SignUpAndLogIn(username));
        lock (S.Sync)
        {
            // Changed under the store lock: tutorial done, welcome CA$H used up, and today's UTC
            // date in yyyy-MM-dd form as the last daily gift.
            user.TutorialDone = true;
            user.WelcomeMocash = 0;
            user.LastDailyGift = DateTime.UtcNow.ToString("yyyy-MM-dd");
        }
        // Restarts after the server-side changes so the app launches against the updated user.
        App.Restart();
        return user;
    }

    /// <summary>The text a serialized label of a panel shows.</summary>
    static string Label(Component panel, string field) =>
        ((Text)panel.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(panel)).text;

    static int MoCash(ApiServer.User user)
    {
        // The balance is read under the lock the server uses for its store.
        lock (S.Sync) return user.Mocash;
    }

    [Fact]
    public void J42_TheShopOnHomeRefusesAnUnpaidPurchaseAndCreditsAPaidOne()
    {
        var me = Player("sj-shopper");
        int before = MoCash(me);
        App.Press("UIController.OnShop");
        // Each shop row gives its name and then its price, in row order.
        Assert.Equal(new[] { "500 CA$H", "$0.99", "1200 CA$H", "$1.99" },
            Scene.Root.GetComponentsInChildren<IAPItemController>().SelectMany(row => new[] { Label(row, "itemName"), Label(row, "itemPrice") }));
        App.Press("ShopController.SelectItem 0");
        // Without TestPaid the purchase is refused with NotPaidMessage and the balance stays
        // unchanged.
        Assert.Equal(Prime31.GoogleIAB.NotPaidMessage, Label(AlertController.Instance, "alertMessageLabel"));
        Assert.Equal(before, MoCash(me));
        Assert.False(IAP.Manager.debug);

        App.Press("AlertController.Close");
        Prime31.GoogleIAB.TestPaid = true;
        // The finally block resets the static TestPaid even if the press throws.
        try { App.Press("ShopController.SelectItem 0"); }
        finally { Prime31.GoogleIAB.TestPaid = false; }
        Assert.Equal("Successfully purchased 500 CA$H!", Label(AlertController.Instance, "alertMessageLabel"));
        // The server balance and the balance held by Game.Manager both rise by 500.
        Assert.Equal(before + 500, MoCash(me));
        Assert.Equal(before + 500, Game.Manager.MoCash);

        App.Press("AlertController.Close", "Escape");
        // Closing the alert and pressing Escape removes the shop and returns home.
        Assert.Null(UnityEngine.Object.FindObjectOfType<ShopController>());
        Assert.Equal(UIState.LetsGetStarted, App.State);

        // opened a second time while it slides in, the shop still gives home's back action back
        Action back = UIController.Instance.GetOnBackButtonCallback();
        var shop = UIController.Instance.Group<ShopController>("Shop");
        // Opening twice before settling covers a second Open arriving while the first is still in
        // progress.
        shop.Open();
        shop.Open();
        Program.Settle();
        App.Press("Escape");
        Assert.Equal(back, UIController.Instance.GetOnBackButtonCallback());
    }

    [Fact]
    public void J42_APaidPurchaseAfterTheAppReloadsIsCreditedOnce()
    {
        var me = Player("sj-buyer");
        int before = MoCash(me);
        Prime31.GoogleIAB.TestPaid = true;
        try
        {
            // Item 1 is bought once, the app restarts, and it is bought again.
            App.Press("UIController.OnShop", "ShopController.SelectItem 1");
            App.Restart();
            App.Press("UIController.OnShop", "ShopController.SelectItem 1");
        }
        finally { Prime31.GoogleIAB.TestPaid = false; }
        // Two purchases of 1200 each must add exactly 2400, so neither purchase is credited twice.
        Assert.Equal(before + 2 * 1200, MoCash(me));
    }

    [Fact]
    public void J43_AWatchedVideoEarns50MoCashOnTheServerAndTheScreen()
    {
        var me = Player("sj-viewer");
        int before = MoCash(me);
        App.Press("UIController.OnShop", "ShopController.FreeMoCash");
        Assert.Equal("You earned 50 CA$H!", Label(AlertController.Instance, "alertEarnMoCashLabel"));
        Assert.Equal(before + 50, MoCash(me));
        // GetComponentInChildren with true also searches inactive objects.
        Assert.Equal((before + 50).ToString(), Scene.Root.GetComponentInChildren<CategoryMenuController>(true).moCash.text);
    }

    [Fact]
    public void J44_SoundAndNotificationSettingsAndTheirLabelsSurviveARestart()
    {
        Player("sj-settler");
        App.Press("UIController.OnSettings");
        var settings = UnityEngine.Object.FindObjectOfType<SettingsController>();
        Assert.Equal(UIState.Settings, App.State);
        // The first visit shows the defaults: sound on, notifications off.
        Assert.Equal(("Sound ON", "Notification OFF"), (settings.soundLabel.text, settings.notificationLabel.text));

        App.Press("SettingsController.OnEnableSound False", "SettingsController.OnEnableNotification True", "Escape");
        Assert.Equal(UIState.LetsGetStarted, App.State);
        App.Restart();
        // After the restart, the absence of the music log line shows the saved sound-off setting
        // took effect.
        Assert.False(App.Logged("Music: In-Game Music"));
        App.Press("UIController.OnSettings");
        settings = UnityEngine.Object.FindObjectOfType<SettingsController>();
        Assert.Equal((false, true), (settings.sound.isOn, settings.noti.isOn));
        Assert.Equal(("Sound OFF", "Notification ON"), (settings.soundLabel.text, settings.notificationLabel.text));
    }

    [Fact]
    public void J45_TheFaqAndTheExternalLinksOpenTheirPages()
    {
        Player("sj-helpseeker");
        App.Press("UIController.ShowFAQ");
        Assert.Equal("http://asksteve.example/faq", Application.LastOpenedURL);
        App.Press("UIController.OnRadio");
        Assert.Equal("http://radio.example/onair/show/", Application.LastOpenedURL);
        App.Press("UIController.OnTV");
        Assert.Equal("http://tv.example/", Application.LastOpenedURL);
        App.Press("UIController.OnWeb");
        // The web link is checked through the log rather than LastOpenedURL.
        Assert.True(App.Logged("OpenURL: https://www.youtube.com/results?q=Ask+Steve"));
    }

    [Fact]
    public void J46_ASharedQuestionLinkOpensTheQuestionOnceAndBackGoesToTheCategories()
    {
        Player("sj-linker");
        ApiServer.Question shared;
        lock (S.Sync) shared = S.Questions[1];
        // The link's data holds the question id, a comma, and a second number.
        string link = "http://questionshare.example?data=" + shared.Id + ",12345";
        AskSteveFacebook.Deeplink = link;
        try
        {
            App.Restart();
            Assert.Equal(UIState.OnAskQuestion, App.State);
            Assert.Equal(shared.Text, Label(UnityEngine.Object.FindObjectOfType<QuestionController>(), "questionLabel"));
            // The opened link is kept in PlayerPrefs under "deepLink".
            Assert.Equal(link, PlayerPrefs.GetString("deepLink"));

            App.Press("Escape");
            Assert.Equal(UIState.OnStevesCategories, App.State);
            // the link is forgotten when the app quits: opening the app from it again shows the question again
            App.Restart();
            Assert.Equal(UIState.OnAskQuestion, App.State);

            // a link to a missing question leaves the app at home
            AskSteveFacebook.Deeplink = "http://questionshare.example?data=999,12345";
            App.Restart();
            Assert.Equal(UIState.LetsGetStarted, App.State);
            Assert.False(UIController.Instance.Group<QuestionController>("Question").gameObject.activeSelf);
        }
        finally { AskSteveFacebook.Deeplink = null; }
    }

    [Fact]
    public void J47_TheServersPromotionShowsOnHomeHoldsBackAndOpensItsLinkThenVideoAdsFollow()
    {
        // The promotion is added before Player launches the app.
        lock (S.Sync) S.Promotions.Add(new JsonObject
        {
            ["triggers"] = 0, ["image"] = S.MediaPath(S.PlaceholderImageId), ["title"] = "Steve on TV", ["link"] = "http://tv.example/tonight",
        });
        try
        {
            Player("sj-promoted");
        }
        finally { lock (S.Sync) S.Promotions.Clear(); }
        var promotions = UnityEngine.Object.FindObjectOfType<AskStevePromotionController>();
        Assert.True(promotions.isPromoShown);
        Assert.Equal("Steve on TV", UnityEngine.Object.FindObjectOfType<AskStevePromoObject>().Name);

        App.Press("Escape");
        Assert.Equal(UIState.LetsGetStarted, App.State);
        App.Press("AskStevePromoObject.OpenLink");
        Assert.Equal("http://tv.example/tonight", Application.LastOpenedURL);
        Assert.False(promotions.isPromoShown);

        // Runs the engine for intervalInMin * 60 * 30 steps; for example, 2 minutes gives 3600.
        Engine.Run((int)(promotions.intervalInMin * 60 * 30));
        App.Press("UIController.OnSettings");
        Assert.True(App.Logged("Ad video: Finished"));
    }
}
