/*
 * Starts WWW requests as coroutines and passes the finished WWW to a callback. WWWExt runs its
 * coroutine on the CoroutineSurrogate runner, and the extension methods run theirs on the given
 * MonoBehaviour. A null form means GET; otherwise the form is POSTed.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// A request that starts itself and hands the finished WWW to its callback (GET when the form is null).
/// </summary>
public class WWWExt : IDisposable {

	private WWW www;

	public WWWExt(string url, WWWForm form, Action<WWW> onDone){
		www = form == null ? new WWW(url) : new WWW(url, form);
		// Runs on the surrogate runner, so the wait does not depend on any scene object staying
		// active.
		CoroutineSurrogate.StartCoroutine(WWWExtensions.Wait(www, onDone));
	}

	public bool isDone { get { return www.isDone; } }

	public float progress { get { return www.progress; } }

	public float uploadProgress { get { return www.uploadProgress; } }

	public void Dispose(){
		www.Dispose();
	}
}

public static class WWWExtensions {

	public static Coroutine LoadUrl(this MonoBehaviour mono, string url, WWWForm form, Action<WWW> onDone){
		return mono.StartCoroutine(Wait(form == null ? new WWW(url) : new WWW(url, form), onDone));
	}

	public static Coroutine LoadUrl(this GameObject gameObject, string url, WWWForm form, Action<WWW> onDone){
		// Uses the first MonoBehaviour on the object, so the object needs at least one.
		return gameObject.GetComponent<MonoBehaviour>().LoadUrl(url, form, onDone);
	}

	/***
	 * Waits a frame before the request starts
	 **/
	public static Coroutine LazyLoadUrl(this MonoBehaviour mono, string url, WWWForm form, Action<WWW> onDone){
		return mono.StartCoroutine(Lazy(url, form, onDone));
	}

	private static IEnumerator Lazy(string url, WWWForm form, Action<WWW> onDone){
		// Skips one frame, so the WWW is created and sent on the next frame.
		yield return null;
		yield return Wait(form == null ? new WWW(url) : new WWW(url, form), onDone);
	}

	internal static IEnumerator Wait(WWW www, Action<WWW> onDone){
		yield return www;
		if(onDone != null){
			onDone(www);
		}
	}
}
