/// <summary>
/// Lets a group switch its member objects on or off together.
/// </summary>
public interface ISelectableGroup
{
    void EnableObjects();

    void DisableObjects();
}
