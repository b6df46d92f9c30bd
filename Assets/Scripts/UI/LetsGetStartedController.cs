/// <summary>
/// The home screen (key "LetsGetStarted"). During the tutorial a dim covers it and only one button is lifted above the dim, as on the main menu.
/// </summary>
public class LetsGetStartedController : MenuOptionsController
{
}
