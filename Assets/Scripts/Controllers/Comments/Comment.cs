/*
 * Serializable record of one comment on a question: its id, the question's id, the text and the
 * posting user.
 */
using UnityEngine;

[System.Serializable]
public class Comment {

	public string id;
	public string question_id;
	public string comment;
	public ASUserObject user;

	public Comment(string id = null, string question_id = null, string comment = "", ASUserObject user = null)
	{
		this.id = id;
		this.question_id = question_id;
		this.comment = comment;
		this.user = user;
	}
}
