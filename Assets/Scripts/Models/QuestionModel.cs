/*
 * Holds one question with its creator details, category, image and video links, answer list,
 * MoCash amounts and vote count. It also carries flags for comment type, favorite, voted and
 * approved state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class QuestionModel {
	public int id;
	public string creatorUserID;
	public string creatorUserName;
	public string creatorProfileImage;
	public string question;
	public string description;
	public CategoryModel category;
	public string imageURL;

	public string videoURL;
	public bool isCommentType;
	public bool isFavorite;
	public bool isVoted;

    public bool isApproved;

	public List<AnswerModel> answers;

	public int userMoCash;
	public int moCashRequired;
    public int voteCount;

    public string createdAt;
    public string updatedAt;

    /// <summary>
    /// Creator fields, isVoted, isApproved and voteCount are not set here, so they keep their
    /// defaults of null, false and 0.
    /// </summary>
    public QuestionModel() {
        this.id = 0;
        this.question = null;
		this.description = null;
		this.category = null;
        this.imageURL = null;
        this.videoURL = null;
        this.isCommentType = false;
        this.answers = null;
        this.userMoCash = 0;
        this.moCashRequired = 0;
        this.createdAt = null;
        this.updatedAt = null;
		this.isFavorite = false;
    }
}
