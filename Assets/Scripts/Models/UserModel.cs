/*
 * Holds a user's profile fields, list of social entries, answered and created question counts,
 * follow counts and flags, invite and tutorial flags, and MoCash balance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalsaLio;

[System.Serializable]
public class UserModel {
    public int id;
    public string email;
	public string username;
    public string displayName;

    public string firstName;
    public string lastName;

    public string gender;
    public string birthday;

	public string defaultProfileImage;

    public List<SocialModel> collectionSocialModel;

    public int questionsAnsweredCount;
    public int questionsCreatedCount;
    
    public int followingCount;
    public int followerCount;
    public bool isFollowing;

    public bool isInvitable;

    public bool is_tutorial_done;

    public int mocash;

    public string createdAt;
    public string updatedAt;

    /// <summary>
    /// displayName, isInvitable and is_tutorial_done are not set here and keep their defaults of
    /// null and false. collectionSocialModel starts null, so the list must be created before any
    /// entry can be added to it.
    /// </summary>
    public UserModel() {
        this.id = 0;
        this.email = null;
		this.username = null;
        this.firstName = null;
        this.lastName = null;
        this.gender = null;
        this.birthday = null;

		this.defaultProfileImage = null;

        this.collectionSocialModel = null;

        this.questionsAnsweredCount = 0;
        this.questionsCreatedCount = 0;

        this.followingCount = 0;
        this.followerCount = 0;

        this.isFollowing = false;

        this.mocash = 0;

        this.createdAt = null;
        this.updatedAt = null;
    }
}
