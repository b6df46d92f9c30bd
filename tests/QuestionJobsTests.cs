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
        string email = LaunchJobsTests.SignUpAndLogIn(username);
        var user = App.ServerUser(email);
        lock (App.Server.Store.Sync) { user.TutorialDone = true; user.Mocash = mocash; user.LastDailyGift = System.DateTime.UtcNow.ToString("yyyy-MM-dd"); }
        App.Restart();
        Assert.Equal(UIState.LetsGetStarted, App.State);
        return user;
    }

    /// <summary>Home → menu → Your Dilemma → question type → the named topic's tile → its pop-up's button.</summary>
    static void ChooseTypeAndTopic(int type, string topic)
    {
        App.Press("UIController.OnMenuOptions", "UIController.OnYourDilemma", "UIController.SelectQuestionType " + type);
        PressTile(topic);
        App.Press("AlertController.SelectCategory");
    }

    /// <summary>Presses the tile of the named topic in the category carousel.</summary>
    static void PressTile(string topic)
    {
        var pages = Object.FindObjectOfType<CategoryItemController>().transform.parent.parent;
        pages.Cast<Transform>().SelectMany(page => page.Cast<Transform>()).Select(t => t.GetComponent<CategoryItemController>())
            .First(t => t.categoryProperties.category == topic).SelectCategory();
        Program.Settle();
    }

    /// <summary>Types the question and its answers into the creator and submits it.</summary>
    static void Fill(params string[] texts)
    {
        for (int i = 0; i < texts.Length; i++)
            App.Press("QuestionCreatorController.OnSelect " + i, "QuestionCreatorController.UpdateField " + texts[i]);
        App.Press("QuestionCreatorController.Submit");
    }

    static string Label(string field) =>
        ((Text)typeof(AlertController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AlertController.Instance)).text;

    static ApiServer.Question ServerQuestion(string text)
    {
        lock (App.Server.Store.Sync) return App.Server.Store.Questions.FirstOrDefault(q => q.Text == text && !q.Deleted);
    }

    [Fact]
    public void J25_J26_ChoosingTextAndTopicOpensTheCreatorAndSubmittingCreatesThePaidQuestion()
    {
        App.Launch();
        var me = Asker("texter");

        App.Press("UIController.OnMenuOptions", "UIController.OnYourDilemma");
        Assert.Equal(UIState.OnYourDilemma, App.State);
        App.Press("UIController.SelectQuestionType 0");
        Assert.Equal(UIState.OnStevesCategories, App.State);
        PressTile("Love & Dating");
        App.Press("AlertController.SelectCategory");
        Assert.Equal(UIState.OnTextQuestion, App.State);

        Fill("Text back on the first day?", "Yes", "No", "Wait a day");
        App.Press("AlertController.CreateQuestion");
        Assert.Equal("Your question is in! It cost you 5 CA$H.", Label("alertMessageLabel"));
        App.Press("AlertController.Close");
        Assert.Equal(UIState.OnStevesCategories, App.State);
        Assert.Equal(95, Game.Manager.MoCash);

        var q = ServerQuestion("Text back on the first day?");
        Assert.NotNull(q);
        lock (App.Server.Store.Sync)
        {
            Assert.Equal(me.Id, q.CreatorId);
            Assert.Equal("Love & Dating", App.Server.Store.Categories.First(c => c.Id == q.CategoryId).Name);
            Assert.Equal(new[] { "Yes", "No", "Wait a day" }, q.Answers.Select(a => a.Text));
            Assert.Null(q.Image);
            Assert.Equal(95, me.Mocash);
        }
    }
}
