/*
 * Holds one comment with its author as a nested UserModel; the constructor sets every field to
 * zero or null.
 */
using UnityEngine;

public class CommentModel {
    public int id;
    public string comment;
    public UserModel user;
    public string createdAt;
    public string updatedAt;

    public CommentModel() {
        this.id = 0;
        this.comment = null;
        this.user = null;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
