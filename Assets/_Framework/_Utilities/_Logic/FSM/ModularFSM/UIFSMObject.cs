/*
 * Module type for UIFSM with a MonoBehaviour target and int states.
 */
using UnityEngine;
using System;

[Serializable]
public class UIFSMObject : ModularFSMObject<MonoBehaviour, int>
{
	public override void Invoke()
	{
		base.Invoke();
	}
}
