/// <summary>
/// OnBack takes no arguments, so implementers must keep any state it needs.
/// </summary>
public interface IBackable
{
    void OnBack();
}
