/// <summary>
/// Contract for one user info entry, a settable key paired with a string value.
/// </summary>
public interface IUserInfo
{
    string key { get; set; }
    string value { get; set; }
}
