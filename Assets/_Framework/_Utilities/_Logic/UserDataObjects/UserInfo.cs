using System;

[Serializable]
public class UserInfo : IUserInfo
{
	public string key { get; set; }
	public string value { get; set; }

	public UserInfo(string key, string value)
	{
		this.key = key;
		this.value = value;
	}
}
