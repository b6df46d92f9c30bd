/*
 * Records one report against a question, with the reporting user's id and message; every field
 * starts at zero or null.
 */
using UnityEngine;

public class ReportQuestionModel {
    public int id;
    public int userId;
    public int questionId;
    public string message;
    public string createdAt;
    public string updatedAt;

    public ReportQuestionModel() {
        this.id = 0;
        this.userId = 0;
        this.questionId = 0;
        this.message = null;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
