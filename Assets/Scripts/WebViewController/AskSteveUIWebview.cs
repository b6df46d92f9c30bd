/// <summary>
/// The screen size the web view and the question layout are laid out for (portrait, 1080 wide).
/// </summary>
public static class AskSteveUIWebview
{
    /// <summary>
    /// Public and not readonly, so any code can reassign these at runtime.
    /// </summary>
    public static int screenWidth = 1080;
    public static int screenHeight = 1920;
}
