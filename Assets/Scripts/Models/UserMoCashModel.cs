/*
 * Records one MoCash amount for a user against a transaction id; the constructor sets every field
 * to zero or null.
 */
using UnityEngine;
using JalsaLio;

	public class UserMoCashModel {
		public int id;
		public int transactionId;
        public int userId;
		public int mocash;
		public string createdAt;
		public string updatedAt;

		public UserMoCashModel() {
			this.id = 0;
			this.transactionId = 0;
			this.userId = 0;
			this.mocash = 0;
			this.createdAt = null;
			this.updatedAt = null ;
		}
	}
