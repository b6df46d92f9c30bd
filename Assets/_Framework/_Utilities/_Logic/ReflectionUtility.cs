/*
 * Reflection helpers on any object: list the names of its parameterless void instance methods, or
 * find one instance method by name. Each has three overloads: with no flag, public and non-public
 * methods both count; true means public only; false means non-public only.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public static class ReflectionUtility
{
	public static List<string> GetMethods(this object _class)
	{
		const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		return GetMethods(_class, flag);
	}

	public static List<string> GetMethods(this object _class, bool isPublic)
	{
		var flag = isPublic ? BindingFlags.Instance | BindingFlags.Public : BindingFlags.Instance | BindingFlags.NonPublic;
		return GetMethods(_class, flag);
	}

	/// <summary>
	/// Scans the runtime type's methods under the flags and keeps the names of those that return
	/// void and take no parameters. It drops common MonoBehaviour and Object method names, set_
	/// accessors and names starting with '&lt;'. The list keeps reflection's order and may be
	/// empty.
	/// </summary>
	public static List<string> GetMethods(object _class, BindingFlags flag)
	{
		var methodInfo = _class.GetType().GetMethods(flag);
		var methodNameMap = new List<string>();
		for (var j = 0; j < methodInfo.Length; j++)
		{
			var method = methodInfo[j];
			if (method.ReturnType == typeof(void) && method.GetParameters().Length == 0)
			{
				string methodName = method.Name;
				if (methodName == "Awake")
					continue;
				if (methodName == "Start")
					continue;
				if (methodName == "Update")
					continue;
				if (methodName == "OnDisable")
					continue;
				if (methodName == "OnEnable")
					continue;
				if (methodName == "OnApplicationPause")
					continue;
				if (methodName == "OnDestroy")
					continue;
				if (methodName == "OnApplicationQuit")
					continue;
				if (methodName == "Invoke")
					continue;
				if (methodName == "InvokeRepeating")
					continue;
				if (methodName == "CancelInvoke")
					continue;
				if (methodName == "StopCoroutine")
					continue;
				if (methodName == "StopAllCoroutines")
					continue;
				if (methodName == "BroadcastMessage")
					continue;
				if (methodName == "Finalize")
					continue;
				// StartsWith covers SendMessage and SendMessageUpwards alike.
				if (methodName.StartsWith("SendMessage"))
					continue;
				if (methodName.StartsWith("set_"))
					continue;
				if (methodName.StartsWith("<"))
					continue;

				methodNameMap.Add(methodName);
			}
		}

		return methodNameMap;
	}

	public static MethodInfo GetInstanceMethod(this object _class, string methodName)
	{
		const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		return GetInstanceMethod(_class, methodName, flag);
	}

	public static MethodInfo GetInstanceMethod(this object _class, string methodName, bool isPublic)
	{
		var flag = isPublic ? BindingFlags.Instance | BindingFlags.Public : BindingFlags.Instance | BindingFlags.NonPublic;
		return GetInstanceMethod(_class, methodName, flag);
	}

	/// <summary>
	/// Type.GetMethod returns null when nothing matches and throws AmbiguousMatchException when
	/// several overloads share the name; _class must not be null.
	/// </summary>
	public static MethodInfo GetInstanceMethod(object _class, string methodName, BindingFlags flag)
	{
		return _class.GetType().GetMethod(methodName, flag);
	}
}
