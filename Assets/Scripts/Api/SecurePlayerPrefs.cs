/*
 * Thin pass-throughs to PlayerPrefs under the same keys. Bools are stored as ints, so they share
 * storage with GetInt and SetInt.
 */
using UnityEngine;

/// <summary>
/// The app's saved values (tokens, MoCash, profile cache), kept through PlayerPrefs so PlayerPrefs.Save() keeps them.
/// </summary>
public static class SecurePlayerPrefs {

	public static string[] keys;

	public static string GetString(string key, string defaultValue = ""){
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value){
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key, int defaultValue = 0){
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value){
		PlayerPrefs.SetInt(key, value);
	}

	/// <summary>
	/// True only for a stored 1; any other stored int, e.g. 2, reads as false. An absent key falls
	/// back to defaultValue.
	/// </summary>
	public static bool GetBool(string key, bool defaultValue = false){
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	public static void SetBool(string key, bool value){
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static bool HasKey(string key){
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key){
		PlayerPrefs.DeleteKey(key);
	}

	/// <summary>
	/// Clears every PlayerPrefs key, including ones not written through this class.
	/// </summary>
	public static void DeleteAll(){
		PlayerPrefs.DeleteAll();
	}
}
