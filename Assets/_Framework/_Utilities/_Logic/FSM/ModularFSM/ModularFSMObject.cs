/*
 * Serializable description of one state-machine action: a method name, a target and from and to
 * states. Invoke looks the method up by name on the target through ReflectionUtility and calls it
 * with no arguments, doing nothing if no such method exists.
 */
using UnityEngine;
using System;

[Serializable]
public abstract class BaseModularFSMObject
{
	[SerializeField]
	protected string method;

	public string Method
	{
		get
		{
			return method;
		}
	}

	public abstract void Invoke();
}
 
 /// <summary>
     /// T - Target type
     /// T1 - state type
     /// </summary>
[Serializable]
public class ModularFSMObject<T, T1> : BaseModularFSMObject
{
	[SerializeField]
	private T target;

	[SerializeField]
	private T1 fromState;

	[SerializeField]
	private T1 toState;

	public T1 From
	{
		get
		{
			return fromState;
		}
	}

	public T1 To
	{
		get
		{
			return toState;
		}
	}

	public T Target
	{
		get
		{
			return target;
		}
	}

	/// <summary>
	/// Casts the given object to T; an object of another type throws InvalidCastException.
	/// </summary>
	public void Init(object _target)
	{
		target = (T)_target;
	}

	public override void Invoke()
	{
		var methodInfo = target.GetInstanceMethod(method);
		if (null != methodInfo)
			methodInfo.Invoke(target, null);
	}
}
