/*
 * Static entry point for the signed-in user's account. It covers e-mail sign-up, logins by e-mail,
 * Facebook and Twitter, token refresh and profile fetch, and keeps tokens and profile fields in
 * SecurePlayerPrefs and profile pictures as PNG files under Application.persistentDataPath. Each
 * public request method packs the endpoint, form fields and both callbacks into a string-keyed
 * dictionary and starts a coroutine through CoroutineSurrogate. That coroutine unpacks the
 * dictionary, sends a WWW request, walks the JSON reply's parallel keys/list arrays, and calls at
 * most one callback: the error callback whenever an error response was recorded, otherwise the
 * success one. GetProfile relies on an access token that a login or refresh stored earlier, and
 * InitProfile chains GetProfile, SaveProfile and LoadUserData to fill `current`.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace AskSteve
{
	/// <summary>
	/// All state lives in static members, so there is one `current` profile and one set of stored
	/// tokens per process, shared by every caller.
	/// </summary>
	public static class User
	{
		#region Extentions
		/// <summary>
		/// Returns the fixed string "android" whatever platform the build actually runs on.
		/// </summary>
		public static string platform(){
			return "android";
		}
		#endregion

		#region Variables
		/// <summary>
		/// Profile of the signed-in user. It stays null until InitProfile receives a server
		/// profile, and LoadUserData later replaces it with a new object rebuilt from stored
		/// preferences. SaveProfile writes nothing while it is null or has a null id.
		/// </summary>
		public static ASUserObject current = null;
		/// <summary>
		/// Auto-property with no reads or writes anywhere in this class.
		/// </summary>
		public static string facebookID { get; set; }
		#endregion

		#region HTTPVariables
		static User()
		{
		}

		#endregion
		/// <summary>
		/// Every public request method calls this first; its body is empty, so those calls have no
		/// effect.
		/// </summary>
		static void Init(){
		}
			
			
		/// <summary>
		/// Persists `current` under "current.&lt;field&gt;" keys in the layout that LoadUserData
		/// reads back. Null or empty strings are stored as an empty string, so a later read gets ""
		/// rather than falling back to a default.
		/// </summary>
		public static void SaveProfile(){
			Init ();
			// A profile without an id is not saved at all, and neither is the HasSavedProfile
			// flag, so LoadUserData keeps using whatever was stored before.
			if(current != null && current.id != null){
				SecurePlayerPrefs.SetString ("current.birthday", !string.IsNullOrEmpty (current.birthday) ? current.birthday : string.Empty);
				SecurePlayerPrefs.SetString ("current.picture", !string.IsNullOrEmpty (current.picture) ? current.picture : string.Empty);
				SecurePlayerPrefs.SetString ("current.email", !string.IsNullOrEmpty (current.email) ? current.email : string.Empty);
				SecurePlayerPrefs.SetString ("current.status", !string.IsNullOrEmpty (current.status) ? current.status : string.Empty);
				SecurePlayerPrefs.SetInt ("current.hasSetPassword", current.hasSetPassword);
				// Gender is the only string skipped when null. The earlier stored value, if any,
				// then stays in place, and LoadUserData's HasKey check yields null only when
				// gender was never stored.
				if(current.gender != null){
					SecurePlayerPrefs.SetString ("current.gender", current.gender);
				}
				SecurePlayerPrefs.SetBool ("current.gender_visibility", current.gender_visibility);
				SecurePlayerPrefs.SetBool ("current.display_name_visibility", current.display_name_visibility);
				SecurePlayerPrefs.SetBool ("current.is_tutorial_done", current.is_tutorial_done);
				SecurePlayerPrefs.SetBool ("current.birthday_visibility", current.birthday_visibility);
				SecurePlayerPrefs.SetString ("current.id", current.id);
				SecurePlayerPrefs.SetString ("current.username", !string.IsNullOrEmpty (current.username) ? current.username : string.Empty);
				SecurePlayerPrefs.SetString ("current.displayName", !string.IsNullOrEmpty (current.displayName) ? current.displayName : string.Empty);
				SecurePlayerPrefs.SetInt ("current.questionsAnswered", current.questionsAnswered);
				SecurePlayerPrefs.SetInt ("current.questionsCreated", current.questionsCreated);
				SecurePlayerPrefs.SetInt ("current.follower", current.follower);
				SecurePlayerPrefs.SetInt ("current.following", current.following);
				SecurePlayerPrefs.SetInt ("current.intialCash", current.intialCash);

				// Flattens the social list into indexed keys. For one entry "facebook" with two
				// info pairs the result is socialObjects=1, socialObjectKey_0="facebook",
				// facebook_Count=2, and facebook_InfoKey_0/_InfoValue_0 through
				// facebook_InfoKey_1/_InfoValue_1. The per-entry keys are built from the entry's
				// own key, so two entries with the same key write to the same slots.
				List<SocialObject> social = current.social;
				if(social != null && social.Count > 0){
					SecurePlayerPrefs.SetInt("socialObjects", social.Count);
					for(int ctr = 0; ctr < social.Count; ctr++){
						SecurePlayerPrefs.SetString("socialObjectKey_"+ctr, social[ctr].key);
						SecurePlayerPrefs.SetInt(social[ctr].key+"_Count", social[ctr].info.Count);
						for(int inner_ctr = 0; inner_ctr < social[ctr].info.Count; inner_ctr++){
							SecurePlayerPrefs.SetString(social[ctr].key+"_InfoKey_"+inner_ctr, social[ctr].info[inner_ctr].key);
							SecurePlayerPrefs.SetString(social[ctr].key+"_InfoValue_"+inner_ctr, social[ctr].info[inner_ctr].value);
						}
					}
				} else {
					// Writing 0 keeps LoadUserData from reading an older, larger count. Stale
					// indexed keys from an earlier save remain but are never read.
					SecurePlayerPrefs.SetInt("socialObjects", 0);
				}
				// The flag is set last, after every field is written, and LoadUserData only
				// restores a profile once this flag is true.
				SecurePlayerPrefs.SetBool("HasSavedProfile", true);
			}
		}

		/// <summary>
		/// Loads the own profile: GetProfile gets a null id, so no "/id" segment is added to the
		/// URL. On success the callback receives null. On failure it receives the error text. If
		/// either response object holds null, the callback is never invoked.
		/// </summary>
		public static void InitProfile(System.Action<string> callback = null){
			Init ();	
			GetProfile (null, (IApiSuccess s)=>{
				if(s.Response() != null){
					// After saving and reloading, `current` is the object rebuilt from
					// preferences, not this server object.
					current = (ASUserObject) s.Response();
					SaveProfile();
					LoadUserData();
					if(callback != null){
						callback(null);
					}
				}
			},(IApiError error)=>{
				if(error.Response() != null){
					if(callback != null){
						callback(error.Response().ToString());
					}
				}
			});
		}

		/// <summary>
		/// Rebuilds `current` from the keys SaveProfile wrote, in the same indexed layout, but only
		/// once HasSavedProfile is true. Each getter falls back to the matching field of the
		/// existing `current` when its key is absent.
		/// </summary>
		public static void LoadUserData(){
			if(SecurePlayerPrefs.GetBool("HasSavedProfile")){
				int dataCount = 0;
				// With no stored count the default 0 applies, and the social list stays empty.
				dataCount = SecurePlayerPrefs.GetInt("socialObjects", dataCount);
				List<SocialObject> socials = new List<SocialObject>();
				if(dataCount > 0){
					for(int ctr = 0; ctr < dataCount; ctr++){
						// The entry's key is read first because every other key for that entry is
						// built from it, e.g. "facebook" leads to "facebook_Count" and
						// "facebook_InfoKey_0".
						string socialObjectKey = SecurePlayerPrefs.GetString("socialObjectKey_"+ctr);
						int socialObjectCount = SecurePlayerPrefs.GetInt(socialObjectKey+"_Count");
						List<UserInfo> socialObjectInfo = new List<UserInfo>();
						for(int ctr2 = 0; ctr2 < socialObjectCount; ctr2++){
							UserInfo info = new UserInfo(SecurePlayerPrefs.GetString(socialObjectKey+"_InfoKey_"+ctr2), SecurePlayerPrefs.GetString(socialObjectKey+"_InfoValue_"+ctr2));
							socialObjectInfo.Add(info);
						}
						SocialObject socialObject = new SocialObject(socialObjectKey, socialObjectInfo);
						socials.Add(socialObject);
					}
				}

				// HasKey separates "never stored" (null gender) from a stored empty string.
				string gender = !SecurePlayerPrefs.HasKey("current.gender") ? null : SecurePlayerPrefs.GetString("current.gender");
				// The argument order matches the one _GetProfile uses: answered, created,
				// following, follower, then socials, status and display name.
				current = new ASUserObject(
					SecurePlayerPrefs.GetString("current.id", current.id),
					SecurePlayerPrefs.GetString("current.email", current.email),
					SecurePlayerPrefs.GetString("current.username", current.username), 
					gender,
					SecurePlayerPrefs.GetString("current.birthday", current.birthday),
					SecurePlayerPrefs.GetString("current.picture", current.picture),
					SecurePlayerPrefs.GetInt("current.questionsAnswered", current.questionsAnswered),
					SecurePlayerPrefs.GetInt("current.questionsCreated", current.questionsCreated),
					SecurePlayerPrefs.GetInt("current.following" , current.following),
					SecurePlayerPrefs.GetInt("current.follower", current.follower),
					socials,
					SecurePlayerPrefs.GetString("current.status", current.status),
					SecurePlayerPrefs.GetString("current.displayName", current.displayName)
				);
				// These fields are not constructor parameters, so they are copied onto the new
				// object afterwards.
				current.gender_visibility = SecurePlayerPrefs.GetBool("current.gender_visibility", current.gender_visibility);
				current.birthday_visibility = SecurePlayerPrefs.GetBool("current.birthday_visibility", current.birthday_visibility);
				current.display_name_visibility = SecurePlayerPrefs.GetBool("current.display_name_visibility", current.display_name_visibility);
				current.hasSetPassword = SecurePlayerPrefs.GetInt("current.hasSetPassword", current.hasSetPassword);
				current.is_tutorial_done = SecurePlayerPrefs.GetBool("current.is_tutorial_done", current.is_tutorial_done);

				current.intialCash = SecurePlayerPrefs.GetInt("current.intialCash", current.intialCash);
			}
				
		}

		/// <summary>
		/// Encodes the texture as PNG and overwrites profilePicture.png in the persistent data
		/// folder.
		/// </summary>
		public static void SaveProfilePic(Texture2D tex){
			byte[] bytes = tex.EncodeToPNG();
			File.WriteAllBytes(Application.persistentDataPath+"/profilePicture.png", bytes);
		}
		/// <summary>
		/// `filename` is given without an extension; for example "avatar_42" becomes
		/// "&lt;persistentDataPath&gt;/avatar_42.png".
		/// </summary>
		public static void SaveProfilePic(Texture2D tex, string filename){
			byte[] bytes = tex.EncodeToPNG();
			File.WriteAllBytes(Application.persistentDataPath+"/"+filename+".png", bytes);
		}

		/// <summary>
		/// Returns null when no file exists. The 200x200 size is only an initial allocation,
		/// because Texture2D.LoadImage resizes the texture to the dimensions of the decoded image.
		/// </summary>
		public static Texture2D GetProfilePic(){
			if(File.Exists(Application.persistentDataPath+"/profilePicture.png")){
				byte[] bytes = File.ReadAllBytes(Application.persistentDataPath+"/profilePicture.png");
				Texture2D tex = new Texture2D(200,200,TextureFormat.RGBA32,false);
				tex.LoadImage(bytes);
				return tex;
			}
			return null;
		}
		/// <summary>
		/// Same as the parameterless version, but for "&lt;filename&gt;.png" in the persistent data
		/// folder.
		/// </summary>
		public static Texture2D GetProfilePic(string filename){
			if(File.Exists(Application.persistentDataPath+"/"+filename+".png")){
				byte[] bytes = File.ReadAllBytes(Application.persistentDataPath+"/"+filename+".png");
				Texture2D tex = new Texture2D(200,200,TextureFormat.RGBA32,false);
				tex.LoadImage(bytes);
				return tex;
			}
			return null;
		}

		/// <summary>
		/// Returns the full path only if the file exists, otherwise null, so callers can use null
		/// as "no picture saved".
		/// </summary>
		public static string GetProfilePicPath(){
			if(File.Exists(Application.persistentDataPath+"/profilePicture.png")){
				return Application.persistentDataPath+"/profilePicture.png";
			}
			return null;
		}
		public static string GetProfilePicPath(string filename){
			if(File.Exists(Application.persistentDataPath+"/"+filename+".png")){
				return Application.persistentDataPath+"/"+filename+".png";
			}
			return null;
		}

		/// <summary>
		/// Starts the download on CoroutineSurrogate and returns right away. The callback later
		/// receives either (texture, null) or (null, error text).
		/// </summary>
		public static void DownloadProfilePic(string profile_image_url, System.Action<Texture2D, string> callback){
			Init ();	
			CoroutineSurrogate.StartCoroutine (_DownloadProfilePic (profile_image_url, callback));
		}
		static IEnumerator _DownloadProfilePic(string profile_image_url, System.Action<Texture2D, string> callback){
			WWW w = new WWW (profile_image_url);
			yield return w;
			// A non-empty WWW error means failure, and no texture is read in that case.
			if (!string.IsNullOrEmpty (w.error)) {
				if(callback != null){
					callback(null,w.error);
				}
			} else {
				if(callback != null){
					callback(w.texture,null);
				}
			}
		}


		/// <summary>
		/// Collects the sign-up fields for a POST form. The keys here are the field names the
		/// server receives, for example birthdate is sent as "birthday" and displayName as
		/// "display_name".
		/// </summary>
		public static void SignUpViaEmail(string email, string username, string password, string gender, string birthdate, string displayName, System.Action<IApiSuccess> successCallback, System.Action<IApiError> errorCallback){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("email", email);
			param.Add("username", username);
			param.Add("password", password);
			param.Add("gender", gender);
			param.Add("birthday", birthdate);
			param.Add("display_name", displayName);

			// The coroutine looks these four entries up by name, so the key strings must match
			// those compared in _SignUpViaEmail.
			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.register);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", successCallback);
			dictionaryObjects.Add ("error", errorCallback);
			CoroutineSurrogate.StartCoroutine (_SignUpViaEmail (dictionaryObjects));
		}

		/// <summary>
		/// Posts the form and turns the reply into one callback. A transport error skips parsing
		/// and becomes the error. Otherwise a string "message" key becomes the success response,
		/// and a string "error" key becomes the error response, which wins in the final dispatch
		/// even if a message is also present.
		/// </summary>
		static IEnumerator _SignUpViaEmail(Dictionary<string, object> data){
			Dictionary<string, string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in data){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param = (Dictionary<string, string>) entry.Value;
				}
				if(entry.Key.Equals("success")){
					success = (System.Action<IApiSuccess>) entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
			string url = Api.Instance.GetURLEndpoint (endpoint);
			WWW w = new WWW (url, POSTForm);
			yield return w;
			// Both results are created up front. The dispatch below checks only whether the error
			// result holds a non-null response.
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();
			if (!string.IsNullOrEmpty (w.error)) {
				errorResponse.SetResponse (w.error);
			}
			// The body is parsed only when the transport reported no error.
			if (errorResponse.Response () == null) {
				string response = Api.Instance.HandleWWWResponse(w);
				JSONObject jsonObj = new JSONObject (response);
				int ctr = 0;
				while(ctr < jsonObj.list.Count){
					string key = jsonObj.keys [ctr];
					JSONObject value = jsonObj.list [ctr];
					if (key == "message" && value.type == JSONObject.Type.STRING) {
						// Removes every backslash from the text, for example "a\/b" becomes "a/b".
						// A JSON null becomes an empty string.
						string message = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
						successResponse.SetResponse (message);
					}
					if (key == "error" && value.type == JSONObject.Type.STRING) {
						string err = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
						errorResponse.SetResponse (err);
					}
					ctr++;
				}
			}

			// An error response takes priority. The success callback runs only when no error
			// response was recorded.
			if (errorResponse.Response () != null) {
				if (error != null) {
					error (errorResponse);
				}
			} else {
				if (success != null) {
					success (successResponse);
				}
			}
		}

		/// <summary>
		/// Sends e-mail and password as POST form fields to the login endpoint.
		/// </summary>
		public static void Login(string email, string password, System.Action<IApiSuccess> successCallback, System.Action<IApiError> errorCallback){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("email", email);
			param.Add("password", password);

			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.login);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", successCallback);
			dictionaryObjects.Add ("error", errorCallback);
			CoroutineSurrogate.StartCoroutine (_Login (dictionaryObjects));
		}

		/// <summary>
		/// Posts the credentials. An empty or missing body ends the coroutine early with w.error as
		/// the error, and no callback runs if the error callback is null. Token fields are written
		/// to SecurePlayerPrefs as soon as they are found, even if the same reply also carries an
		/// "error" key.
		/// </summary>
		static IEnumerator _Login(Dictionary<string, object> data){
			Dictionary<string, string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in data){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param =(Dictionary<string, string>) entry.Value;
				}
				if(entry.Key.Equals("success")){
					success = (System.Action<IApiSuccess>) entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
			string url = Api.Instance.GetURLEndpoint (endpoint);
			WWW w = new WWW (url, POSTForm);
			yield return w;
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();
			string response = Api.Instance.HandleWWWResponse(w);
			if (string.IsNullOrEmpty (response)) {
				if (error != null) {
					errorResponse.SetResponse (w.error);
					error (errorResponse);
				}
				yield break;
			}
			// obj.list is null when the body does not parse to a JSON object or array, in which
			// case neither response is filled and the success callback runs.
			JSONObject obj = new JSONObject (response);
			if(obj.list != null){
				int ctr = 0;
				while(ctr < obj.list.Count){
					string key = obj.keys [ctr];
					JSONObject value = obj.list [ctr];
					if (key == "access_token") {
						SecurePlayerPrefs.SetString ("access_token", value.str);
						UnityEngine.Debug.Log ("access_token received");
						// The success response is set to true only when an access_token key is
						// present. Otherwise it stays at whatever ApiSuccess holds by default.
						successResponse.SetResponse(true);
					}
					if (key == "token_type") {
						SecurePlayerPrefs.SetString ("token_type", value.str);
					}
					if (key == "expires_in") {
						// expires_in is read from its string form. Convert.ToInt32 throws
						// FormatException on non-numeric text.
						int expiresIn = System.Convert.ToInt32(value.str);
						SecurePlayerPrefs.SetInt ("expires_in", expiresIn);
					}
					if (key == "refresh_token") {
						SecurePlayerPrefs.SetString ("refresh_token", value.str);
						UnityEngine.Debug.Log ("RefreshToken received");
					}
					if (key == "error" && value.type == JSONObject.Type.STRING) {
						string err = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
						errorResponse.SetResponse (err);
					}
					ctr++;
				}
			}

			if (errorResponse.Response () != null) {
				if(error != null){
					error(errorResponse);
				}
			} else {
				// PlayerPrefs.Save writes pending Unity PlayerPrefs changes to disk. It runs only
				// on the success path, before the success callback.
				PlayerPrefs.Save();
				if(success != null){
					success(successResponse);
				}
			}
			CoroutineSurrogate.StopCoroutine (_Login (data));
		}

		/// <summary>
		/// A null or empty id requests the caller's own profile. The access token is read from
		/// SecurePlayerPrefs, so a login or refresh must have stored one first.
		/// </summary>
		public static void GetProfile(string id, System.Action<IApiSuccess> successCallback, System.Action<IApiError> errorCallback){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("id", id);
			param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));

			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.userProfile);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", successCallback);
			dictionaryObjects.Add ("error", errorCallback);
			CoroutineSurrogate.StartCoroutine (_GetProfile (dictionaryObjects));
		}

		/// <summary>
		/// Sends a GET request with the id and token in the URL, parses the profile JSON, and
		/// builds either an ASFriendObject or an ASUserObject as the success response.
		/// </summary>
		static IEnumerator _GetProfile(Dictionary<string, object> data){
			Dictionary<string,string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in data){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param = (Dictionary<string,string>) entry.Value;
				}
				if (entry.Key.Equals ("success")) {
					success = (System.Action<IApiSuccess>)entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			string accessToken = null;
			string userId = null;
			foreach(KeyValuePair<string, string> entry in param){
				if(entry.Key.Equals("access_token")){
					// Builds the query part of the URL; with token "abc" this gives
					// "?access_token=abc".
					accessToken = "?"+entry.Key +"="+ entry.Value;
				}
				if(entry.Key.Equals("id")){
					// An empty id becomes null so that no path segment is appended. With id "42"
					// the URL is "<endpoint>/42?access_token=abc", and without an id it is
					// "<endpoint>?access_token=abc".
					userId = ! string.IsNullOrEmpty (entry.Value) ? "/" + entry.Value : null;
				}
			}
			string url = Api.Instance.GetURLEndpoint (endpoint);
			url += userId;
			url += accessToken;
			WWW w = new WWW (url);
			yield return w;
			// Logs the URL without the token, then each response header.
			NorviviaDebugger.DebugLog (Api.Instance.GetURLEndpoint (endpoint) + userId);
			foreach(KeyValuePair<string, string> entry in w.responseHeaders){
				NorviviaDebugger.DebugLog(entry.Key+"=>"+entry.Value,null,"_GetProfile");
			}
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();
			string response = null;
			// The body is read only when the request reported no error; otherwise response stays
			// null.
			if (string.IsNullOrEmpty (w.error)) {
				response = Api.Instance.HandleWWWResponse(w);
			}
			JSONObject obj = new JSONObject (response);
				string _id = null;
				string _email = null;
				string _username = null;
				string _displayName = null;
				// These defaults apply for any key missing from the reply: visibilities default to
				// true, counts to 0, and the tutorial flag to false.
				bool display_name_visibility = true;
				string _gender = null;
				bool gender_visibility = true;
				string _birthday = null;
				bool birthday_visibility = true;
				string _picture = null;
				string _status = null;
				int _questionAnswered = 0;
				int _questionCreated = 0;
				int _following = 0;
				int _follower = 0;
				string _isFollowing = null;
				int _hasPasswordSet = 0;
				int intialCash = 0;
				bool is_tutorial_done = false;

				ASUserObject userObject = null;
				List<SocialObject> socialObjects = new List<SocialObject>();
				if (obj.type == JSONObject.Type.OBJECT) {
					int responseCount = obj.list.Count;
					int ctr = 0;
					while(ctr < responseCount){
						string key = obj.keys [ctr];
						JSONObject value = obj.list [ctr];
						if (key == "id") {
							_id = value.str;
						}
						if (key == "email") {
							_email = value.str;
						}
						if (key == "username") {
							_username = value.str;
						}
						if(key == "has_set_password"){
							// has_set_password is taken from its string form, while
							// welcome_mocash_amount below is taken from the numeric value.
							_hasPasswordSet = System.Convert.ToInt32(value.str);
						}
						if(key == "welcome_mocash_amount"){
							intialCash = System.Convert.ToInt32(value.n);
						}
						if(key == "display_name"){
							_displayName = value.str;
						}
						if(key == "display_name_visibility"){
							// The flag accepts either a JSON number or a numeric string and is
							// true only for exactly 1. For example 1 or "1" gives true, while 0,
							// "0" or 2 gives false.
							float val = value.type != JSONObject.Type.STRING ? value.n : float.Parse(value.str);
							display_name_visibility = val == 1;
						}
						if(key == "gender"){
							_gender = value.str;
						}
						if(key == "gender_visibility"){
							float val = value.type != JSONObject.Type.STRING ? value.n : float.Parse(value.str);
							gender_visibility = val == 1;
						}
						if(key == "shoutout") {
							_status = value.str;
						}
						if (key == "birthday") {
							_birthday = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
						}
						if(key == "is_tutorial_done"){
							// Same rule as the visibility flags, but a string value is parsed as
							// an integer rather than a float.
							float val = value.type != JSONObject.Type.STRING ? value.n : System.Convert.ToInt32(value.str);
							is_tutorial_done = val == 1;
						}
						if (key == "birthday_visibility") {
							float val = value.type != JSONObject.Type.STRING ? value.n : float.Parse(value.str);
							birthday_visibility = val == 1;
						}

						// The balance is stored only when no id was requested, that is for the
						// caller's own profile. Another user's value is not written.
						if(key == "mocash" && string.IsNullOrEmpty(userId)){
							SecurePlayerPrefs.SetInt("mocash", System.Convert.ToInt32(value.str));
						}
						if (key == "default_profile_image") {
							_picture = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
						}

						if (key == "questions_answered_count") {
							_questionAnswered = System.Convert.ToInt32 (value.n);
						}
						if (key == "questions_created_count") {
							_questionCreated = System.Convert.ToInt32 (value.n);
						}
						if (key == "following_count") {
							_following = System.Convert.ToInt32 (value.n);
						}
						if (key == "follower_count") {
							_follower = System.Convert.ToInt32 (value.n);
						}
						if (key == "is_following") {
							_isFollowing = value.str;
						}
						// Each child key of "social" becomes one SocialObject. Its fields are
						// flattened to string pairs through ToDictionary, and backslashes are
						// removed only from a "birthday" value.
						if (key == "social" && value.type == JSONObject.Type.OBJECT) {
							int obj2Count = value.list.Count;
							int ctr2 = 0;
							while(ctr2 < obj2Count){
								string key2 = value.keys [ctr2];
								JSONObject value2 = value.list [ctr2];
								SocialObject socialObject = null;
								List<UserInfo> social_info = new List<UserInfo> ();
								Dictionary<string, string> _data = value2.ToDictionary ();
								foreach (KeyValuePair<string, string> entry in _data) {
									if (entry.Key == "birthday") {
										string s = entry.Value.Replace ("\\", string.Empty);
										social_info.Add (new UserInfo (entry.Key, s));
									} else {
										social_info.Add (new UserInfo (entry.Key, entry.Value));
									}
								}
								socialObject = new SocialObject (key2, social_info);
								if (socialObject != null) {
									socialObjects.Add (socialObject);
								}
								ctr2++;
							}
						}
						// An "error" key records an error. The success object is still built
						// below, but the final dispatch then calls only the error callback.
						if (key == "error") {
							string err = value.IsNull ? string.Empty : value.str.Replace ("\\", string.Empty);
							errorResponse.SetResponse (err);
						}
						ctr++;
					}
				} else {
					// If the reply is not a JSON object, the transport error, if any, becomes the
					// error response. With no transport error an empty user object is still
					// returned as success.
					if(!string.IsNullOrEmpty (w.error)){
						UnityEngine.Debug.Log (w.error);
						errorResponse.SetResponse(w.error);
					}
				}

				// A non-empty is_following value marks another user's profile. It produces an
				// ASFriendObject whose following flag is true only for "1", and the initial cash
				// and tutorial flag are not copied onto it.
				if (!string.IsNullOrEmpty (_isFollowing)) {
					ASFriendObject otherUser = new ASFriendObject (_id, _email, _username, _gender, _birthday, _picture, _questionAnswered, _questionCreated, _following, _follower, _isFollowing == "1", socialObjects, _status, _displayName);
					otherUser.gender_visibility = gender_visibility;
					otherUser.birthday_visibility = birthday_visibility;
					otherUser.display_name_visibility = display_name_visibility;
					otherUser.hasSetPassword = _hasPasswordSet;
					userObject = otherUser;
				} else {
					// The own-profile branch is the only one that sets the initial cash and
					// tutorial flag.
					userObject = new ASUserObject (_id, _email, _username, _gender, _birthday, _picture, _questionAnswered, _questionCreated, _following, _follower, socialObjects, _status, _displayName);
					userObject.gender_visibility = gender_visibility;
					userObject.birthday_visibility = birthday_visibility;
					userObject.display_name_visibility = display_name_visibility;
					userObject.hasSetPassword = _hasPasswordSet;
					userObject.intialCash = intialCash;
					userObject.is_tutorial_done = is_tutorial_done;
				}
				// The success response is always filled. Which callback runs depends only on the
				// error response.
				successResponse.SetResponse (userObject);

			if (errorResponse.Response () != null) {
				if (error != null) {
					error (errorResponse);
				}
			} else {
				if (success != null) {
					success (successResponse);
				}
			}
			CoroutineSurrogate.StopCoroutine (_GetProfile (data));
		}

		/// <summary>
		/// Sends the Facebook identity together with the id of any user already logged in as POST
		/// form fields.
		/// </summary>
		public static void LoginWithFacebook(string currentLoggedInId, string facebookId, string username, string email, string firstName, string lastName, string birthdate, string gender, System.Action<IApiSuccess> success, System.Action<IApiError> error){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("current_logged_in_user_id", currentLoggedInId);
			param.Add("facebook_id", facebookId);
			param.Add("username", username);
			param.Add("email", email);
			param.Add("first_name", firstName);
			param.Add("last_name", lastName);
			param.Add ("gender", gender);
			param.Add("birthday", birthdate);

			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.facebook);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", success);
			dictionaryObjects.Add ("error", error);
			CoroutineSurrogate.StartCoroutine (_LoginWithFacebook (dictionaryObjects));
		}

		/// <summary>
		/// Posts the Facebook data, stores any token fields from the reply, and chooses the success
		/// payload. If the reply has "message" or "other_user_id", the payload is that key/value
		/// dictionary instead of the TokenModel, so callers must check which type they received.
		/// </summary>
		static IEnumerator _LoginWithFacebook(Dictionary<string, object> dictionaryObjects){
			Dictionary<string, string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in dictionaryObjects){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param =(Dictionary<string, string>) entry.Value;
				}
				if(entry.Key.Equals("success")){
					success = (System.Action<IApiSuccess>) entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
			string url = Api.Instance.GetURLEndpoint (endpoint);
			WWW w = new WWW (url, POSTForm);
			yield return w;
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();

			if (!string.IsNullOrEmpty(w.error)) {
				errorResponse.SetResponse(w.error);
			}
			if (errorResponse.Response () == null) {
				string response = Api.Instance.HandleWWWResponse (w);
				JSONObject obj = new JSONObject (response);
				TokenModel tokenModel = new TokenModel();
				Dictionary<string, object> merge = new Dictionary<string, object>();
				int ctr = 0;
				while(ctr < obj.list.Count){
					string key = obj.keys [ ctr ];
					JSONObject value = obj.list [ ctr ];
					if (key == "access_token") {
						tokenModel.accessToken = value.str;
						SecurePlayerPrefs.SetString ("access_token", tokenModel.accessToken);
					}
					if (key == "token_type") {
						tokenModel.tokenType = value.str;
						SecurePlayerPrefs.SetString ("token_type", tokenModel.tokenType);
					}
					if (key == "expires_in") {
						// Here expires_in is read as a JSON number and truncated to int, unlike
						// _Login, which parses a string.
						tokenModel.expiresIn = (int)value.n;
						SecurePlayerPrefs.SetInt ("expires_in", tokenModel.expiresIn);
					}
					if (key == "refresh_token") {
						tokenModel.refreshToken = value.str;
						SecurePlayerPrefs.SetString ("refresh_token", tokenModel.refreshToken);
					}
					if (key == "message") {
						merge.Add("message",value.str);
					}
					if (key == "other_user_id") {
						merge.Add("other_user_id",value.str);
					}
					if (key == "error" && value.type == JSONObject.Type.STRING) {
						errorResponse.SetResponse (value.str);
					}
						
					ctr++;
				}
				// A merge dictionary with at least one entry replaces the token model as the
				// success payload.
				if (merge.Count > 0) {
					NorviviaDebugger.DebugLog("merge.Count:"+merge.Count,null,"_LoginWithFacebook");
					successResponse.SetResponse (merge);
				} else {
					successResponse.SetResponse (tokenModel);
				}
			}

			if (errorResponse.Response () != null) {
				if (error != null) {
					error (errorResponse);
				}
			} else {
				if (success != null) {
					success (successResponse);
				}
			}
			CoroutineSurrogate.StopCoroutine (_LoginWithFacebook (dictionaryObjects));
		}

		/// <summary>
		/// Sends the Twitter identity as POST form fields; unlike the Facebook path, it sends no
		/// e-mail, birthday or gender.
		/// </summary>
		public static void LoginWithTwitter(string twitterId, string username, string firstName, string lastName, System.Action<IApiSuccess> success, System.Action<IApiError> error){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("twitter_id", twitterId);
			param.Add("username", username);
			param.Add("first_name", firstName);
			param.Add("last_name", lastName);

			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.twitter);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", success);
			dictionaryObjects.Add ("error", error);
			CoroutineSurrogate.StartCoroutine (_LoginWithTwitter (dictionaryObjects));
		}

		/// <summary>
		/// Posts the Twitter data and parses the body before checking for errors. A transport error
		/// or a non-object body becomes an error, using the generic text "Error" when WWW reports
		/// none. Otherwise token fields are stored as they are read.
		/// </summary>
		static IEnumerator _LoginWithTwitter(Dictionary<string, object> dictionaryObjects){
			Dictionary<string, string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in dictionaryObjects){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param =(Dictionary<string, string>) entry.Value;
				}
				if(entry.Key.Equals("success")){
					success = (System.Action<IApiSuccess>) entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
			string url = Api.Instance.GetURLEndpoint (endpoint);
			NorviviaDebugger.DebugLog (url);
			WWW w = new WWW (url, POSTForm);
			yield return w;
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();
			TokenModel tokenModel = new TokenModel();
			string response = Api.Instance.HandleWWWResponse(w);
				JSONObject obj = new JSONObject (response);
			if (!string.IsNullOrEmpty(w.error) || obj.type != JSONObject.Type.OBJECT) {
				errorResponse.SetResponse(string.IsNullOrEmpty(w.error) ? "Error" : w.error);
			} else {
				int ctr = 0;
				while(ctr < obj.list.Count){
					string key = obj.keys [ ctr ];
					JSONObject value = obj.list [ ctr ];
					if (key == "access_token") {
						tokenModel.accessToken = value.str;
						SecurePlayerPrefs.SetString ("access_token", tokenModel.accessToken);
					}
					if (key == "token_type") {
						tokenModel.tokenType = value.str;
						SecurePlayerPrefs.SetString ("token_type", tokenModel.tokenType);
					}
					if (key == "expires_in") {
						tokenModel.expiresIn = (int)value.n;
						SecurePlayerPrefs.SetInt ("expires_in", tokenModel.expiresIn);
					}
					if (key == "refresh_token") {
						tokenModel.refreshToken = value.str;
						// An empty refresh token is not stored, so a refresh token saved earlier
						// stays in place.
						if(! string.IsNullOrEmpty (tokenModel.refreshToken)){
							SecurePlayerPrefs.SetString ("refresh_token", tokenModel.refreshToken);	
						}
					}
					if (key == "error" && value.type == JSONObject.Type.STRING) {
						errorResponse.SetResponse (value.str);
					}
					ctr++;
				}
			}
			// The TokenModel is set as the success payload even on the error path. The dispatch
			// below still picks the error callback whenever an error was recorded.
			successResponse.SetResponse (tokenModel);

			if (errorResponse.Response () != null) {
				if(error != null){
					error(errorResponse);
				}
			} else if (success != null) {
				success (successResponse);
			}
			CoroutineSurrogate.StopCoroutine (_LoginWithTwitter(dictionaryObjects));
		}

		/// <summary>
		/// Builds an OAuth 2.0 refresh-token grant from the stored refresh token and posts it to
		/// the access-token endpoint.
		/// </summary>
		public static void RefreshToken(System.Action<IApiSuccess> success, System.Action<IApiError> error){
			Init ();	
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("refresh_token", SecurePlayerPrefs.GetString("refresh_token"));
			param.Add("grant_type","refresh_token");

			Dictionary<string, object> dictionaryObjects = new Dictionary<string, object> ();
			dictionaryObjects.Add ("endpoint", Endpoints.Instance.oauthAccessToken);
			dictionaryObjects.Add ("params", param);
			dictionaryObjects.Add ("success", success);
			dictionaryObjects.Add ("error", error);
			CoroutineSurrogate.StartCoroutine (_RefreshToken (dictionaryObjects));
		}

		/// <summary>
		/// Posts the refresh request and overwrites every token field the reply contains. The
		/// outcome depends only on a string "error" key in the body, and tokens in the same reply
		/// are still stored before the error callback runs.
		/// </summary>
		static IEnumerator _RefreshToken(Dictionary<string, object> dictionaryObjects){
			Dictionary<string, string> param = null;
			System.Action<IApiSuccess> success = null;
			System.Action<IApiError> error = null;
			string endpoint = null;
			foreach(KeyValuePair<string, object> entry in dictionaryObjects){
				if(entry.Key.Equals("endpoint")){
					endpoint = (string) entry.Value;
				}
				if(entry.Key.Equals("params")){
					param =(Dictionary<string, string>) entry.Value;
				}
				if(entry.Key.Equals("success")){
					success = (System.Action<IApiSuccess>) entry.Value;
				}
				if(entry.Key.Equals("error")){
					error = (System.Action<IApiError>) entry.Value;
				}
			}
			WWWForm POSTForm = Api.Instance.POSTFormHandler (param);
			string url = Api.Instance.GetURLEndpoint (endpoint);
			NorviviaDebugger.DebugLog(url);
			WWW w = new WWW (url, POSTForm);
			yield return w;
			IApiSuccess successResponse = new ApiSuccess();
			IApiError errorResponse = new ApiError ();
			string response = Api.Instance.HandleWWWResponse (w);
				JSONObject obj = new JSONObject (response);
				TokenModel tokenModel = new TokenModel();
				int ctr = 0;
				while(ctr < obj.Count){
					string key = obj.keys [ ctr ];
					JSONObject value = obj.list [ ctr ];
					if (key == "access_token") {
						tokenModel.accessToken = value.str;
						SecurePlayerPrefs.SetString ("access_token", tokenModel.accessToken);
					}
					if (key == "token_type") {
						tokenModel.tokenType = value.str;
						SecurePlayerPrefs.SetString ("token_type", tokenModel.tokenType);
					}
					if (key == "expires_in") {
						tokenModel.expiresIn = (int)value.n;
						SecurePlayerPrefs.SetInt ("expires_in", tokenModel.expiresIn);
					}
					if (key == "refresh_token") {
						tokenModel.refreshToken = value.str;
						SecurePlayerPrefs.SetString ("refresh_token", tokenModel.refreshToken);
					}
					if (key == "error" && value.type == JSONObject.Type.STRING) {
						errorResponse.SetResponse (value.str);
					}
					ctr++;
				}
			// The success payload is the TokenModel filled from the reply. Fields absent from the
			// reply keep the TokenModel's defaults.
			successResponse.SetResponse (tokenModel);
			if (errorResponse.Response () != null) {
				if(error != null){
					error(errorResponse);
				}
			} else if (success != null) {
				success (successResponse);
			}
		}

		/// <summary>
		/// Extension method on MonoBehaviour. Each call adds a new
		/// RequestUserUnlockCategoryController to the target's GameObject and passes all arguments
		/// on to it, with transaction_type defaulting to 0.
		/// </summary>
		public static void UnLock( this MonoBehaviour target, string categoryId, string transactionId, string transactionDetails, string isVideoAds, System.Action<IApiSuccess> success, System.Action<IApiError> error, int transaction_type = 0){
			RequestUserUnlockCategoryController unlock = target.gameObject.AddComponent<RequestUserUnlockCategoryController> ();
			unlock.Unlock (categoryId, transactionId, transactionDetails, isVideoAds, success, error, transaction_type);
		}

		/// <summary>
		/// Each call adds a new RequestUserUpdateMoCashController component to the target's
		/// GameObject and forwards the amount and callbacks to it.
		/// </summary>
		public static void AddMocash(this MonoBehaviour target, int mocash, System.Action<IApiSuccess> success, System.Action<IApiError> error){
			RequestUserUpdateMoCashController addMocash = target.gameObject.AddComponent<RequestUserUpdateMoCashController> ();
			addMocash.AddMoCash (mocash, success, error);
		}

		/// <summary>
		/// Same as the overload above, but it also forwards a transaction id.
		/// </summary>
		public static void AddMocash(this MonoBehaviour target, int mocash, int transactionID, System.Action<IApiSuccess> success, System.Action<IApiError> error){
			RequestUserUpdateMoCashController addMocash = target.gameObject.AddComponent<RequestUserUpdateMoCashController> ();
			addMocash.AddMoCash (mocash, transactionID, success, error);
		}

		/// <summary>
		/// Each call adds a new RequestInAppPurchaseValidationController to the target's GameObject
		/// and hands it the receipt and item data to validate.
		/// </summary>
		public static void ReceiptValidation(this MonoBehaviour target, string receiptID, string purchaseItem, string itemID, System.Action<IApiSuccess> success, System.Action<IApiError> error){
			RequestInAppPurchaseValidationController validation = target.gameObject.AddComponent<RequestInAppPurchaseValidationController> ();
			validation.Validate (receiptID, purchaseItem, itemID, success, error);
		}
	}
}
