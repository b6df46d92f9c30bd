/*
 * Generic state-machine base for components, where T is the target, T1 the module type kept in a
 * serialized list and T2 the state value. BaseModularFSM gives a non-generic handle to Init, Type
 * and RequireTarget. ModularFSM<T, T1, T2> records previous, current and next state as UpdateFSM
 * reports transitions.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

//==================================================
//ModularFSM
//
//	public abstract class BaseModularFSM : MonoBehaviour
//	public class ModularFSM<T, T1, T2> : BaseModularFSM
//==================================================

public abstract class BaseModularFSM : MonoBehaviour
{
    [SerializeField]
    protected bool requireTarget = false;

    protected abstract void Awake();

    protected abstract void Start();

    public abstract void Init();
    public abstract Type Type();
    public abstract bool RequireTarget { get; }
}

public class ModularFSM<T, T1, T2> : BaseModularFSM
{
    [SerializeField]
    protected T target;

    [SerializeField]
    protected T2 previousState;

    [SerializeField]
    protected T2 currentState;

    [SerializeField]
    protected T2 nextState;

    [SerializeField]
    protected List<T1> modules = new List<T1>();

    /// <summary>
    /// Only logs when the target is unset; the component keeps running.
    /// </summary>
    protected override void Awake()
    {
        if (target == null)
            Debug.LogError("target is null");
    }

    protected override void Start()
    {
    }

    public override void Init()
    {
    }

    public override Type Type()
    {
        return this.GetType();
    }

    public T Target
    {
        get
        {
            return target;
        }
    }

    /// <summary>
    /// Records a transition; both current and next become toState.
    /// </summary>
    public virtual void UpdateFSM(T2 fromState, T2 toState)
    {
        previousState = fromState;
        currentState = toState;
        nextState = toState;

    }

    /// <summary>
    /// Goes back by treating current as the origin. With previous 1 and current 2, the call leaves
    /// previous 2 and current and next 1, so a second call toggles back again.
    /// </summary>
    public virtual void ReturnToPrevious()
    {
        UpdateFSM(currentState, previousState);
    }

    public override bool RequireTarget
    {
        get
        {
            return requireTarget;
        }
    }
}
