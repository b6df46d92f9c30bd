/// <summary>
/// The kinds of activity in the feed (the server's "flag").
/// </summary>
public enum ActivityType
{
    /// <summary>
    /// The declaration order fixes the values 0 to 5; inserting a member shifts the later ones.
    /// </summary>
    QuestionCreated,
    Vote,
    Follow,
    Comment,
    Admin,
    Link
}
