/*
 * Records one report against a comment, with the reporting user's id and message; every field
 * starts at zero or null.
 */
using UnityEngine;

public class ReportCommentModel {
    public int id;
    public int userId;
    public int commentId;
    public string message;
    public string createdAt;
    public string updatedAt;

    public ReportCommentModel() {
        this.id = 0;
        this.userId = 0;
        this.commentId = 0;
        this.message = null;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
