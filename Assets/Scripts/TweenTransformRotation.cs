/*
 * Turns a Transform's local Euler angles through the shared Tweenable play logic, optionally
 * starting in Awake once the Transform is cached.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
public class TweenTransformRotation : Tweenable<Vector3, Transform> {
	
    [SerializeField]
    private bool playOnStart;

	protected virtual void Awake () {
        component = GetComponent<Transform>();
        if (playOnStart)
        {
            Play();
        }
    }

    [ContextMenu("Play")]
    public override void Play (){
        base.Play();
	}

    [ContextMenu("PlayReverse")]
    public override void PlayReverse()
    {
        base.PlayReverse();
    }

    protected override void UpdateValue(Vector3 value)
    {
        // All three angles are written as plain numbers, so z going 350 to 10 turns back through
        // 180 instead of 20 degrees forward.
        component.localEulerAngles = value;
    }

    public override void SetFrom(Vector3 value)
    {
        from = value;
    }

    public override void SetTo(Vector3 value)
    {
        to = value;
    }
}
