/// <summary>
/// The screens of the app; each name is also the Animator trigger of the camera move into it.
/// </summary>
public enum UIState
{
    /// <summary>
    /// None is the default of an unset UIState field, and renaming any member also renames the
    /// Animator trigger it fires.
    /// </summary>
    None,
    Intro,
    Splash,
    LoadingSplash,
    LetsGetStarted,
    Login,
    SignUp,
    MenuOptions,
    Settings,
    OnFeed,
    OnProfile,
    OnOtherProfile,
    OnShop,
    OnStevesCategories,
    OnAskQuestion,
    OnAnswerQuestion,
    OnAnswerResults,
    OnAnsweredQuestion,
    OnCreatedQuestions,
    OnSavedQuestions,
    OnYourDilemma,
    OnTextQuestion,
    OnPhotoQuestion,
    OnVideoQuestion,
    OnShowDecision,
    OnShowDialogue,
    OnShowMultipleChoice,
    OnUserSearch,
    OnFollowers,
    OnFollowings,
    OnFriendsList
}
