/*
 * Records one vote by linking a comment id to a user id; every field starts at zero or null.
 */
using UnityEngine;

public class VoteModel {
    public int id;
    public int commentId;
    public int userId;
    public string createdAt;
    public string updatedAt;

    public VoteModel() {
        this.id = 0;
        this.commentId = 0;
        this.userId = 0;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
