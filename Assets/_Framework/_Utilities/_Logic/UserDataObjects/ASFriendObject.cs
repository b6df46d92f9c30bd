/*
 * Extends the user record with an isFollowing flag. When its own picture or username is empty, it
 * falls back to the values stored under the facebook social entry. The constructor and Update both
 * write through the properties, so the overridden setters store into the base fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ASFriendObject : ASUserObject, IUserObject
{
	public bool isFollowing;

	public override string picture
	{
		get
		{
			// An empty own picture gives the facebook entry's picture info instead. That info is
			// null if the entry lacks the key, so an empty picture can come back as null rather
			// than the empty string.
			if(string.IsNullOrEmpty(base.picture))
			{
				var social = GetSocial("facebook");
				if(null != social)
					return social.GetInfo("picture");
				else
					return base.picture;
			}else
			{
				return base.picture;
			}
		}
		protected set
		{
			base.picture = value;
		}
	}

	public override string username
	{
		get
		{
			// Same fallback as picture, using the facebook entry's name info.
			if(string.IsNullOrEmpty(base.username))
			{
				var social = GetSocial("facebook");
				if(null != social)
					return social.GetInfo("name");
				else
					return base.username;
			}else
			{
				return base.username;
			}
		}
		protected set
		{
			base.username = value;
		}
	}

    /// <summary>
    /// Passes all-null values to the base constructor, then assigns every argument itself; a null
    /// social list becomes an empty one.
    /// </summary>
    public ASFriendObject(string id = null, 
	string email = null, 
	string username = null, 
	string gender = null, 
	string birthday = null, 
	string picture = null, 
	int questionsAnswered = 0, 
	int questionsCreated = 0, 
	int following = 0, 
	int follower = 0, 
	bool isFollowing = false, 
	List<SocialObject> social = null, 
	string status = null,
    string displayName = null
    ) : base(null, null, null, null, null, null, 0, 0, 0, 0, null, null, null)
    {
		this._id = id;
		this.email = email;
		this.username = username;
		this.gender = gender;
		this.birthday = birthday;
		this.picture = picture;
		this.questionsAnswered = questionsAnswered;
		this.questionsCreated = questionsCreated;
		this.following = following;
		this.follower = follower;
		this.isFollowing = isFollowing;
		this._status = status;
		if (null != social)
			this._social = social;
		else
			this._social = new List<SocialObject>();

        this.displayName = displayName;
    }

	/// <summary>
	/// Copies profile values from another friend through its getters, so a facebook fallback
	/// picture or name is stored here as this object's own value. The social list is not copied,
	/// and refASFriend must not be null.
	/// </summary>
	public void Update(ASFriendObject refASFriend)
	{
		this._id = refASFriend.id;
		this.email =refASFriend.email;
		this.username = refASFriend.username;
		this.gender = refASFriend.gender;
		this.birthday = refASFriend.birthday;
		this.picture = refASFriend.picture;
		this.questionsAnswered = refASFriend.questionsAnswered;
		this.questionsCreated = refASFriend.questionsCreated;
		this.following = refASFriend.following;
		this.follower = refASFriend.follower;
		this.isFollowing = refASFriend.isFollowing;
		this._status = refASFriend.status;
        this.displayName = refASFriend.displayName;
    }
}
