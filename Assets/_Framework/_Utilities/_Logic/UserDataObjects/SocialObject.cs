using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Social object.
/// </summary>
[Serializable]
public class SocialObject : ISocialObject
{
	/// <summary>
	/// The key.
	/// </summary>
	[SerializeField]
	private string _key;
	/// <summary>
	/// The info.
	/// </summary>
	[SerializeField]
	private List<UserInfo> _info = new List<UserInfo>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SocialObject"/> class.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="info">Info.</param>
    public SocialObject(string key, List<UserInfo> info)
    {
        _key = key;
        // The list is stored as given. A null info replaces the empty default, and later changes
        // to the caller's list show here.
        _info = info;
    }

	/// <summary>
	/// Gets the social media key.
	/// </summary>
	/// <value>The key.</value>
	public string key { get { return _key; } }

	/// <summary>
	/// Gets the info.
	/// </summary>
	/// <value>The info.</value>
	public List<UserInfo> info { get { return _info; } }

	/// <summary>
	/// Gets the info by key.
	/// </summary>
	/// <returns>The info.</returns>
	/// <param name="key">Key.</param>
	public string GetInfo(string key)
	{
		if (null == info)
			return null;

		if (info.Count == 0)
			return null;

		// Only the first entry with a matching key counts. A missing key gives null.
		var user = info.Find(obj => obj.key == key);
		if (null != user)
			return user.value;

		return null;
	}

	/// <summary>
	/// Updates the info.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public void Update(string key, string value)
	{
		if (null == info)
			return;

		if (info.Count == 0)
			return;

		var user = info.Find(obj => obj.key == key);
		if (null != user)
			user.value = value;
	}
}
