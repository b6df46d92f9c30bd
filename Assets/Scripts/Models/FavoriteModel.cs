/*
 * Records one favorite by linking a question id to a user id; the constructor zeroes the ids and
 * nulls the timestamps.
 */
using System;
using UnityEngine;
using JalsaLio;

[System.Serializable]
public class FavoriteModel {
	public int id;
	public int questionId;
	public int userId;
	public string createdAt;
	public string updatedAt;

	public FavoriteModel()
	{
		this.id = 0;
		this.questionId = 0;
		this.userId = 0;
		this.createdAt = null;
		this.updatedAt = null;
	}
}
