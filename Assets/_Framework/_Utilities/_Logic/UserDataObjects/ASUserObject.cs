/*
 * Serializable user profile extending UserObject with contact and profile details and counts of
 * questions and follows. Most values sit in private [SerializeField] backing fields exposed by
 * virtual properties with protected setters, so subclasses such as ASFriendObject can override the
 * reads. status has only a getter and changes through the protected _status field.
 */
using System; 
using System.Collections.Generic;
using UnityEngine; 

[Serializable]
public class ASUserObject : UserObject, IUserObject
{
	[SerializeField]
	private string _email;
	/// <summary>
	/// Auto-properties like this one and the visibility flags are not fields, so Unity's serializer
	/// does not store them.
	/// </summary>
	public int intialCash { set; get; }
	public int hasSetPassword { set; get; }

	[SerializeField]
	private string _username;

	[SerializeField]
	private string _displayName;

	[SerializeField]
	private string _gender;

	[SerializeField]
	private string _birthday;

	[SerializeField]
	private string _picture;

	[SerializeField]
	private int _questionsAnswered;

	[SerializeField]
	private int _questionsCreated;

	[SerializeField]
	private int _following;

	[SerializeField]
	private int _follower;

	/// <summary>
	/// Protected so subclasses can set status directly, since the status property has no setter.
	/// </summary>
	[SerializeField]
	protected string _status;

	[SerializeField]
	public bool is_tutorial_done;

	public virtual string email
	{
		get
		{
			return _email;
		}
		protected set
		{
			_email = value;
		}
	}

	public virtual string username
	{
		get
		{
			return _username;
		}
		protected set
		{
			_username = value;
		}
	}

	public virtual string gender
	{
		get
		{
			return _gender;
		}
		set
		{
			_gender = value;
		}
	}
	public bool gender_visibility { set; get; }

	public virtual string birthday
	{
		get
		{
			return _birthday;
		}
		set
		{
			_birthday = value;
		}
	}
	public bool birthday_visibility { set; get; }
	public virtual string picture
	{
		get
		{
			return _picture;
		}
		protected set
		{
			_picture = value;
		}
	}

	public virtual int questionsAnswered
	{
		get
		{
			return _questionsAnswered;
		}
		protected set
		{
			_questionsAnswered = value;
		}
	}

	public virtual int questionsCreated
	{
		get
		{
			return _questionsCreated;
		}
		protected set
		{
			_questionsCreated = value;
		}
	}

	public virtual int following
	{
		get
		{
			return _following;
		}
		protected set
		{
			_following = value;
		}
	}

	public virtual int follower
	{
		get
		{
			return _follower;
		}
		protected set
		{
			_follower = value;
		}
	}

	public virtual string status
	{
		get
		{
			return _status;
		}
	}
	public bool display_name_visibility { set; get; }
	public virtual string displayName
	{
		get
		{
			return _displayName;
		}
		set
		{
			_displayName = value;
		}
	}

	/// <summary>
	/// Runs the parameterless UserObject constructor, then assigns _id directly and every other
	/// value through its property. A null social list becomes an empty one, so GetSocial starts
	/// from a list.
	/// </summary>
	public ASUserObject(string id = null, 
	string email = null, 
	string username = null, 
	string gender = null, 
	string birthday = null, 
	string picture = null, 
	int questionsAnswered = 0, 
	int questionsCreated = 0, 
	int following = 0, 
	int follower = 0, 
	List<SocialObject> social = null, 
	string status = null,
    string displayName = null
    )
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
		this._status = status;
		if (null != social)
			this._social = social;
		else
			this._social = new List<SocialObject>();

        this.displayName = displayName;
    }
}
