/// <summary>
/// The kinds of alert; the order indexes AlertController.alertPopUp.
/// </summary>
public enum AlertType
{
    /// <summary>
    /// The order matters: each value's position selects its popup, so inserting one shifts the
    /// rest.
    /// </summary>
    Default,
    YesNo,
    UnlockCategory,
    UnlockCategoryAds,
    BuyMocash,
    EarnMoCash,
    NoMoCash,
    CreateQuestion,
    Reward,
    InitialMoCash,
    SelectCategory,
    Logout,
    ExitApp
}
