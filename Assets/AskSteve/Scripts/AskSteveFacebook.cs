using System;
using System.Collections.Generic;
using UnityEngine;
using JalsaLio.MiniJSON;

namespace AskSteve
{
	/// <summary>
	/// The app's Facebook wrapper. No Facebook SDK exists here: a log-in succeeds as the local identity named by
	/// the setting ASKSTEVE_FACEBOOK_USER ("id|name|email[|birthday|gender]"), and the friends are the ones named by
	/// ASKSTEVE_FACEBOOK_FRIENDS ("id|name;id|name", none by default).
	/// </summary>
	public static class AskSteveFacebook
	{
		/// <summary>
		/// Identity used when ASKSTEVE_FACEBOOK_USER is unset. It has no birthday or gender fields,
		/// so GetMe leaves those keys out.
		/// </summary>
		const string defaultUser = "100000000000001|Steve Tester|steve.tester@example.com";

		/// <summary>
		/// The profile of the logged-in identity. Null means logged out, and IsLoggedIn and UserId
		/// read only this field.
		/// </summary>
		static Dictionary<string, object> me;
		/// <summary>
		/// One counter shared by AppRequest and Feed, so ids keep rising across both. For example,
		/// an AppRequest returns "1" and a following Feed returns "&lt;id&gt;_2".
		/// </summary>
		static int posts;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return me != null; }
		}

		public static string UserId {
			get { return me != null ? me["id"].ToString() : null; }
		}

		/// <summary>
		/// IsInitialized is set before onInit runs, so the callback already sees true. onHideUnity
		/// is never invoked.
		/// </summary>
		public static void Init(Action onInit, Action<bool> onHideUnity){
			IsInitialized = true;
			if(onInit != null){
				onInit();
			}
		}

		/// <summary>
		/// Text holds the log-in answer as JSON: user_id and granted_permissions.
		/// </summary>
		public static void Login(List<string> readPermissions, Action<AskSteveFBResult> callback, List<string> publishPermissions = null){
			// Fields are read by position after splitting on '|', so at least "id|name" is needed;
			// a value with no '|' throws at user[1].
			string[] user = (Environment.GetEnvironmentVariable("ASKSTEVE_FACEBOOK_USER") ?? defaultUser).Split('|');
			// Splits at the first space only: "Steve Van Tester" gives first_name "Steve" and
			// last_name "Van Tester". A one-word name gives an empty last_name.
			string[] names = user[1].Split(new char[]{ ' ' }, 2);
			me = new Dictionary<string, object>();
			me.Add("id", user[0]);
			me.Add("name", user[1]);
			me.Add("first_name", names[0]);
			me.Add("last_name", names.Length > 1 ? names[1] : string.Empty);
			// An empty email field is skipped. "id|name||1990-01-01" still keeps the birthday in
			// fourth position.
			if(user.Length > 2 && !string.IsNullOrEmpty(user[2])){
				me.Add("email", user[2]);
			}
			if(user.Length > 3){
				me.Add("birthday", user[3]);
			}
			if(user.Length > 4){
				me.Add("gender", user[4]);
			}

			// Grants exactly what was asked, read permissions first; duplicates are kept.
			List<string> granted = new List<string>();
			if(readPermissions != null){
				granted.AddRange(readPermissions);
			}
			if(publishPermissions != null){
				granted.AddRange(publishPermissions);
			}
			Dictionary<string, object> result = new Dictionary<string, object>();
			// Read after me is replaced, so this is the new identity's id.
			result.Add("user_id", UserId);
			result.Add("granted_permissions", granted);
			if(callback != null){
				callback(new AskSteveFBResult(null, Json.Serialize(result)));
			}
		}

		public static void Logout(){
			me = null;
		}

		/// <summary>
		/// The profile: id, name, first_name, last_name, and email, birthday, gender when known.
		/// </summary>
		public static void GetMe(Action<Dictionary<string, object>> callback){
			if(callback != null){
				// Copied so caller edits do not change the stored profile. Needs a prior Login:
				// with me null the copy constructor throws.
				callback(new Dictionary<string, object>(me));
			}
		}

		/// <summary>
		/// A blank picture of the size asked for.
		/// </summary>
		public static void GetProfilePic(int width, int height, Action<Texture2D, string> callback){
			if(callback != null){
				callback(new Texture2D(width, height), null);
			}
		}

		/// <summary>
		/// {"friends":{"data":[{"id","name"}…]}}, as the Graph API answers it.
		/// </summary>
		public static void GetAllFriends(Action<Dictionary<string, object>> onSuccess, Action<string> onError){
			List<object> friends = new List<object>();
			string setting = Environment.GetEnvironmentVariable("ASKSTEVE_FACEBOOK_FRIENDS");
			if(!string.IsNullOrEmpty(setting)){
				// Each entry is "id|name". A missing name becomes empty, and an empty entry (such
				// as after a trailing ';') still adds a friend with an empty id.
				foreach(string friend in setting.Split(';')){
					string[] f = friend.Split('|');
					Dictionary<string, object> data = new Dictionary<string, object>();
					data.Add("id", f[0]);
					data.Add("name", f.Length > 1 ? f[1] : string.Empty);
					friends.Add(data);
				}
			}
			Dictionary<string, object> list = new Dictionary<string, object>();
			list.Add("data", friends);
			Dictionary<string, object> result = new Dictionary<string, object>();
			result.Add("friends", list);
			if(onSuccess != null){
				onSuccess(result);
			}
		}

		/// <summary>
		/// The app link that opened the app: none unless the setting ASKSTEVE_FACEBOOK_DEEPLINK or a test names one.
		/// </summary>
		public static string Deeplink = Environment.GetEnvironmentVariable("ASKSTEVE_FACEBOOK_DEEPLINK");

		public static void GetDeeplink(Action<bool, string> callback){
			if(callback != null){
				// Always reports success, with an empty string rather than null when no link is
				// set.
				callback(true, Deeplink ?? string.Empty);
			}
		}

		public static void AppRequest(string message, string title, Action<bool, string> callback){
			Debug.Log("Facebook app request: " + title + ": " + message);
			if(callback != null){
				callback(true, Json.Serialize(new Dictionary<string, object>{ { "request", (++posts).ToString() }, { "to", new List<object>() } }));
			}
		}

		public static void Feed(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource,
			string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, Action<bool, string> callback){
			Debug.Log("Facebook feed: " + linkName + " | " + linkCaption + " | " + linkDescription + " | " + link + " | " + picture);
			if(callback != null){
				// The post id is "<UserId>_<n>". When logged out UserId is null, so this gives
				// "_<n>".
				callback(true, Json.Serialize(new Dictionary<string, object>{ { "post_id", UserId + "_" + (++posts) } }));
			}
		}
	}

	public class AskSteveFBResult
	{
		public string Error { get; private set; }
		public string Text { get; private set; }

		public AskSteveFBResult(string error, string text){
			Error = error;
			Text = text;
		}
	}
}
