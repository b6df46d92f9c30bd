using UnityEngine;
using System.Collections;

/// <summary>
/// Runs coroutines for static code on a hidden runner that survives scene loads.
/// </summary>
public static class CoroutineSurrogate {

	private class Runner : MonoBehaviour {}

	private static Runner runner;

	private static Runner Instance {
		get {
			// Uses Unity's object check, so a destroyed runner is built again.
			if(!runner){
				GameObject go = new GameObject("CoroutineSurrogate");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			return runner;
		}
	}

	public static Coroutine StartCoroutine(IEnumerator routine){
		return Instance.StartCoroutine(routine);
	}

	/// <summary>
	/// Stops the coroutine only when given the same enumerator instance that was started.
	/// </summary>
	public static void StopCoroutine(IEnumerator routine){
		Instance.StopCoroutine(routine);
	}
}
