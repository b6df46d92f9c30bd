/*
 * UI state machine with a MonoBehaviour target and int states. It checks the target in Awake only
 * when requireTarget is set, and in Start it binds each module to the target.
 */
using UnityEngine;
using System;

public class UIFSM : ModularFSM<MonoBehaviour, UIFSMObject, int>
{
    protected override void Awake()
    {
        if (requireTarget)
            base.Awake();
    }

    protected override void Start()
    {
        Init();
    }

    public override Type Type()
    {
        return this.GetType();
    }

    public override void Init()
    {
        if (target != null)
        {
            foreach (var obj in modules)
            {
                obj.Init(target);
            }
        }
    }
}
