/*
 * Records one like by linking a question id to a user id; every field starts at zero or null.
 */
using UnityEngine;
using JalsaLio;

public class LikeModel {
    public int id;
    public int questionId;
    public int userId;
    public string createdAt;
    public string updatedAt;

    public LikeModel() {
        this.id = 0;
        this.questionId = 0;
        this.userId = 0;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
