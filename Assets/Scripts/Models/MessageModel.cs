/*
 * Holds one feed message. The base class keeps the fields every message shares, and
 * MessageModel<T> adds the typed param that MessageItemController casts back when the message is
 * tapped.
 */
using System;

/// <summary>
/// One feed message (FeedController); MessageModel&lt;T&gt; carries what tapping it opens.
/// </summary>
public class BaseMessageModel {
	public int id;
	public string senderId;
	public string receiverId;
	public string message;
	public ActivityType type;
	public UserModel user;
}

public class MessageModel<T> : BaseMessageModel {
	public T param;

	public MessageModel(string id, string senderId, string receiverId, string message, ActivityType type, T param, UserModel user) {
		// A non-numeric id throws FormatException. A null id becomes 0.
		this.id = Convert.ToInt32(id);
		this.senderId = senderId;
		this.receiverId = receiverId;
		this.message = message;
		this.type = type;
		this.param = param;
		this.user = user;
	}
}
