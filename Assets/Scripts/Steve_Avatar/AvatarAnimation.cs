/// <summary>
/// Which of Steve's avatar tweens to play.
/// </summary>
public enum AvatarAnimation
{
    /// <summary>
    /// Starts at 1, so default(AvatarAnimation) is 0 and names neither member.
    /// </summary>
    Avatar = 1,
    Head = 2
}
