/*
 * Holds one key and value entry with an invite token and timestamps; UserModel keeps a list of
 * these. The constructor sets every field to zero or null.
 */
using System;
using UnityEngine;
using JalsaLio;

[System.Serializable]
public class SocialModel {
    public int id;
    public string inviteToken;
    public string key;
    public string value;
    public string createdAt;
    public string updatedAt;

    public SocialModel() {
        this.id = 0;
        this.inviteToken = null;
        this.key = null;
        this.value = null;
        this.createdAt = null;
        this.updatedAt = null;
    }
}
