/*
 * Holds one activity entry that ties a user and a question to activity text, a flag, a read state
 * and a link.
 */
using UnityEngine;

using JalsaLio;

public class UserActivityModel {
    public int id;
    public int flag;
    public UserModel user;
    public string activity;
    public QuestionModel question;
    public string createdAt;
    public string updatedAt;
    public bool hasRead;
    public string link;

    /// <summary>
    /// hasRead is not set here, so it starts false.
    /// </summary>
    public UserActivityModel() {
        this.id = 0;
        this.flag = 0;
        this.user = null;
        this.activity = null;
        this.question = null;
        this.createdAt = null;
        this.updatedAt = null;
        this.link = null;
    }
}
