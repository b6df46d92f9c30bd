using System;

namespace AskSteve
{
	/// <summary>
	/// The app's Twitter sign-in wrapper. No Twitter SDK exists here: a log-in succeeds as the local identity named by
	/// the setting ASKSTEVE_TWITTER_USER ("id|username|name[|avatar url]").
	/// </summary>
	public static class AskSteveTwitter
	{
		/// <summary>
		/// Identity used when ASKSTEVE_TWITTER_USER is unset; it has no avatar field, so AvatarLink
		/// is empty.
		/// </summary>
		const string defaultUser = "200000000000001|stevetester|Steve Tester";

		public class UserProfile
		{
			public string ProfileId;
			public string Username;
			public string FirstName;
			public string LastName;
			public string AvatarLink;
		}

		public static bool isInitialized { get; private set; }

		public static UserProfile userProfile { get; private set; }

		/// <summary>
		/// The keys and callback object are ignored; this only marks the wrapper initialized.
		/// </summary>
		public static void Init(string consumerKey, string consumerSecret, string callbackObject){
			isInitialized = true;
		}

		public static bool isLoggedIn(){
			return userProfile != null;
		}

		public static void logout(){
			userProfile = null;
		}

		/// <summary>
		/// onSuccess gets the username.
		/// </summary>
		public static void showLoginDialog(bool forceLogin, Action<string> onSuccess, Action<string> onError){
			string[] user = (Environment.GetEnvironmentVariable("ASKSTEVE_TWITTER_USER") ?? defaultUser).Split('|');
			// Only the id is required, because Split always yields at least one element. A missing
			// username, name or avatar becomes empty, and the name splits at its first space.
			string[] names = (user.Length > 2 ? user[2] : string.Empty).Split(new char[]{ ' ' }, 2);
			UserProfile profile = new UserProfile();
			profile.ProfileId = user[0];
			profile.Username = user.Length > 1 ? user[1] : string.Empty;
			profile.FirstName = names[0];
			profile.LastName = names.Length > 1 ? names[1] : string.Empty;
			profile.AvatarLink = user.Length > 3 ? user[3] : string.Empty;
			// Replaces any earlier profile even without a logout.
			userProfile = profile;
			if(onSuccess != null){
				onSuccess(profile.Username);
			}
		}
	}
}
