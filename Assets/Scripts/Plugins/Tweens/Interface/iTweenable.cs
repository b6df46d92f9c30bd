/// <summary>
/// Declares enums for rotation-axis combinations and position spaces (local, world, anchored), and
/// the iTweenable contract. That contract covers a duration, start and complete callbacks, forward
/// and reverse play with optional typed callbacks, and stop and reset.
/// </summary>
public enum RotationAxis
{
    x,
    y,
    z,
    xy,
    xz,
    yz,
    xyz
}

public enum PositionType
{
    local,
    world,
    anchored
}

public interface iTweenable
{
    float Duration { get; }

    TweenCallback OnStartEventCallback { get; set; }

    TweenCallback OnCompleteEventCallback { get; set; }

    UnityEngine.MonoBehaviour tweenBehavior { get; }

    void Play();

    void PlayReverse();

    void Play(System.Action callback, string callbackType);

    void PlayReverse(System.Action callback, string callbackType);

    void ResetTweener();

    void StopTween();

    void ResetCallbacks();
}
