using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// User object.
/// </summary>
[Serializable]
public class UserObject : IUserObject
{
	/// <summary>
	/// The identifier.
	/// </summary>
	[SerializeField]
	protected string _id;

	/// <summary>
	/// The social.
	/// </summary>
	[SerializeField]
	protected List<SocialObject> _social = new List<SocialObject>();

	/// <summary>
	/// Leaves id null and social as an empty list.
	/// </summary>
	public UserObject()
	{
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="UserObject"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public UserObject(string id)
	{
		_id = id;
	}

	/// <summary>
	/// Gets the identifier.
	/// </summary>
	/// <value>The identifier.</value>
	public string id { get { return _id; } }

	/// <summary>
	/// Gets the social.
	/// </summary>
	/// <value>The social.</value>
	public List<SocialObject> social { get { return _social; } }

	/// <summary>
	/// Gets the social.
	/// </summary>
	/// <returns>The social.</returns>
	/// <param name="key">Key.</param>
	public SocialObject GetSocial(string key)
	{
		if (null == _social)
			return null;

		if (_social.Count == 0)
			return null;

		// Returns the first entry whose key matches. The result is null when the list is null, is
		// empty or has no match.
		var user = _social.Find(obj => obj.key == key);
		if (null != user)
			return user;

		return null;
	}
}
