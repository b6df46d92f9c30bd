/*
 * Builds a paged grid of Facebook friends and filters it by name. LoadList asks the Facebook
 * helper for both "friends" and "invitable_friends". Each entry becomes an ASFriendObject with a
 * "facebook" social record marked invitable, and only the list from the first successful fetch is
 * kept. CheckRegisteredIds then sends the friend ids to the app's API and merges profile data for
 * those who already have accounts, after which the current page of items is spawned into the grid.
 * Spawned items live in the users dictionary keyed by username, which paging, search, trimming and
 * enable/disable all share.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class FBFriendsList : SelectableGroup, ITweenableGroup, IListing
{

	[SerializeField]
	string viewerID = string.Empty;
	public string ViewerId { 
		get {
			return viewerID;
		} 
		set {
			this.viewerID = value;
		}
	}

	[SerializeField]
	private GameObject prefabUser;

	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	Paginate pagination;
	/// <summary>
	/// Set when OnValueChange starts a next-page load and cleared when LoadList finishes, on
	/// success or error; OnValueChange ignores scrolling while it is true.
	/// </summary>
	public bool loadNextPage = false;
	/// <summary>
	/// Once true, later LoadList calls still fetch and parse from Facebook but keep the cached
	/// friendsList, so newer results are dropped for the lifetime of this component.
	/// </summary>
	bool loadedFriendsFromFB = false;

	[SerializeField]
	Dictionary<string, UserItemController> users = new Dictionary<string,UserItemController>();

	public bool isSearching = false;
	[SerializeField]
	InputField field;
	[SerializeField] string searchText;


	/// <summary>
	/// Friend list from the first successful fetch; paging, the server check and search all read
	/// from it.
	/// </summary>
	[SerializeField] List<ASFriendObject> friendsList = new List<ASFriendObject>();

	/// <summary>
	/// Last search text applied by SearchUsers; when searchText equals it, the filtering work is
	/// skipped.
	/// </summary>
	public string currentSearch; 

	int nextPage = 1;

	public void LoadList(){
		LoadList (string.Empty);
	}

	public void LoadList(Action<bool, string> callback){
		LoadList (string.Empty, callback);
	}

	public void LoadList(string id){
		LoadList (id, null);
	}
	/// <summary>
	/// Each call fetches from Facebook again, then renders the slice chosen by
	/// pagination.currentPage. The callback gets (true, "success") after rendering or (false,
	/// message) on a fetch error, and the loading state is turned off either way.
	/// </summary>
	public void LoadList(string id, Action<bool, string> callback){

		List<ASFriendObject> tempFriendsList = new List<ASFriendObject>();

		AskSteve.AskSteveFacebook.GetAllFriends ((Dictionary<string, object> data) => {

			// Comma-separated ids from the "friends" section only; invitable friends are not sent
			// to the server check.
			string facebookIDs = string.Empty;

			foreach (string _key in data.Keys) {

				Debug.Log (_key + ":" + data [_key] + "\n");

				switch (_key) {
				case "friends":
				// Both sections hold a "data" list of user dictionaries; other top-level keys are
				// skipped.
				case "invitable_friends":

					Dictionary<string, object> _friendsData = (Dictionary<string, object>)data [_key];
					foreach (string _friendsDataKeys in _friendsData.Keys) {
						Debug.Log (_friendsDataKeys + ":" + _friendsData [_friendsDataKeys] + "\n");
						switch (_friendsDataKeys) {
						case "data":
							List<object> _entries = (List<object>)_friendsData[_friendsDataKeys];

							Debug.Log(_entries.Count);
							foreach(object obj in _entries){
							
								Dictionary<string, object> _userData = (Dictionary<string, object>)obj;
								// Blank friend; only its facebook social record is filled here,
								// and CheckRegisteredIds may later copy server profile data into
								// it.
								ASFriendObject _user = new ASFriendObject(null, null, null, null, null, null, 0, 0, 0, 0, false, null, null, null);
								List<UserInfo> _socialData = new List<UserInfo>();
									foreach (var item in _userData)
									{
										if(item.Key == "id"){
											if(_key == "friends"){
												facebookIDs = facebookIDs + item.Value.ToString() + ",";
											}
											_socialData.Add(new UserInfo(item.Key, item.Value.ToString()));
										}else if(item.Key != "picture"){
											_socialData.Add(new UserInfo(item.Key, item.Value.ToString()));
										}else{
											// The picture value is nested, and only its data.url
											// is kept, stored under the "picture" key. Example:
											// {"data":{"url":u}} becomes UserInfo("picture", u).
											Dictionary<string, object> _pic = (Dictionary<string, object>)item.Value;
											if(_pic != null && _pic.ContainsKey("data")){
												Dictionary<string, object> _picData = (Dictionary<string, object>)_pic["data"];
												foreach(string _picDataKey in _picData.Keys){
													if(_picDataKey == "url"){
														_socialData.Add(new UserInfo(item.Key, _picData[_picDataKey].ToString()));
													}
												}
											}
										}
									}
									// Every fetched friend starts as invitable; CheckRegisteredIds
									// sets this to "false" for friends the server recognises.
									_socialData.Add(new UserInfo("invitable", "true"));
									SocialObject _social = new SocialObject("facebook", _socialData);
									_user.social.Add(_social);
									tempFriendsList.Add(_user);
							}

							break;
						}

					}

					break;
				}

			}

			if(!loadedFriendsFromFB){
				friendsList = new List<ASFriendObject>(tempFriendsList);
				loadedFriendsFromFB = true;
			}

			pagination.total = friendsList.Count;

			// Rendering waits for the server check so that items are built with the updated flags
			// and profile data; the check calls back on success, on request error and on an empty
			// id list alike.
			CheckRegisteredIds(facebookIDs, friendsList, () => {

				var counter = 0f;
				// Pages are 1-based. Example: with perPage 10 and total 25, page 2 gives start 10
				// and stop 20; page 3 gives start 20, and stop is clamped from 30 to 25.
				var start = (pagination.currentPage - 1) * pagination.perPage;
				var stop = Mathf.Clamp((pagination.currentPage * pagination.perPage), 0, pagination.total);

				for (int i = start; i < stop; i++) {
					// Friends already spawned, for example by an earlier search, are not spawned
					// again.
					if(users.ContainsKey(friendsList[i].username.ToString())){
						continue;
					}
					var item = Instantiate(prefabUser).GetComponent<UserItemController>();
					item.Init(friendsList[i], counter);
					users.Add(item.User.username, item);
					// Each new item on this pass gets a value 0.5 larger than the previous one (0,
					// 0.5, 1.0…), passed to Init.
					counter += 0.5f;
					item.GetComponent<RectTransform>().SetParent(grid.transform);
				}

				loadNextPage = false;
				if(callback != null){
					callback(true, "success");
				}

				UIController.Instance.OffLoading();
			});
		},
			(string errorMessage) => {
			loadNextPage = false;
			if(callback != null){
				callback(false, errorMessage);
			}	
			UIController.Instance.OffLoading();
		}
		);

	}

	/// <summary>
	/// Trims the grid to six items and destroys the rest; which six survive follows the
	/// dictionary's enumeration order. Keys are copied first because removing from users while
	/// enumerating it would throw.
	/// </summary>
	public void ClearList() {
		int kept = 0;
		Dictionary<string, UserItemController> temp = new Dictionary<string, UserItemController>();
		foreach (var key in users.Keys) {
			
			temp.Add(key, users[key]);
		}
		foreach (var key in temp.Keys) {
			if(kept < 6){
				kept++;
			}else{
				Destroy(users[key].gameObject);
				users.Remove(key);
			}
		}
	}

	/// <summary>
	/// Only stores the text; filtering waits until SearchUsers is called.
	/// </summary>
	public void OnInputTextChange(string val){
		searchText = val;
	}

	/// <summary>
	/// Empty text ends the search and shows all spawned items. Changed text is matched
	/// case-insensitively against friendsList usernames, matches without an item are spawned, and
	/// then only items whose username key contains the text stay visible. Example: "an" shows
	/// "Dana" and "ANNA" and hides "Bob".
	/// </summary>
	[ContextMenu("SearchUsers")]
	public void SearchUsers(){

		if(string.IsNullOrEmpty(searchText)){
			isSearching = false;
			currentSearch = string.Empty;
			foreach(var key in users.Keys) {
				users[key].gameObject.SetActive(true);
			}
			return;
		}
		isSearching = true;
		if(currentSearch != searchText){
			List<ASFriendObject> _temp = new List<ASFriendObject>();
			
			for(int i = 0; i < friendsList.Count; i++){
				if(friendsList[i].username.ToLower().Contains(searchText.ToLower())){
					_temp.Add(friendsList[i]);
				}
			}
			
			if(_temp.Count > 0){
				
				float counter = 0f;
				for (int i = 0; i < _temp.Count; i++) {
					if(users.ContainsKey(_temp[i].username.ToString())){
						continue;
					}
					var item = Instantiate(prefabUser).GetComponent<UserItemController>();
					item.Init(_temp[i], counter);
					users.Add(item.User.username, item);
					counter += 0.5f;
					item.GetComponent<RectTransform>().SetParent(grid.transform);
				}
			}
			// Visibility is set on every spawned item, including those from paging, not only on
			// the new matches.
			foreach(var key in users.Keys) {
				if(key.ToLower().Contains(searchText.ToLower())){
					users[key].gameObject.SetActive(true);
				} else {
					users[key].gameObject.SetActive(false);
				}
			}
		}
		currentSearch = searchText;
	}

	[ContextMenu("InitializeFriendslist")]
	public void InitializeFriendslist(){
		LoadList ();
	}

	/// <summary>
	/// Besides the base behaviour, turns off interaction on every spawned item, and EnableObjects
	/// reverses it; each item must carry a Selectable component.
	/// </summary>
	public override void DisableObjects(){
		base.DisableObjects();
		if(users != null){
			foreach (var item in users.Keys) {
				users[item].gameObject.GetComponent<Selectable>().interactable = false;
			}
		}
	}
	public override void EnableObjects(){
		base.EnableObjects();
		if(users != null){
			foreach (var item in users.Keys) {
				users[item].gameObject.GetComponent<Selectable>().interactable = true;
			}
		}
	}

	/// <summary>
	/// Resets paging to page 1 and trims to six items so the next load starts from the first page;
	/// an active search is also cleared. Both branches trim the same way.
	/// </summary>
	void OnDisable(){
		loadNextPage = false;
		pagination.currentPage = 1;
		int kept = 0;
		Dictionary<string, UserItemController> temp = new Dictionary<string, UserItemController>();
		foreach (var key in users.Keys) {
			
			temp.Add(key, users[key]);
		}
		if(isSearching){
			foreach (var key in temp.Keys) {
				if(kept < 6){
					kept++;
				}else{
					Destroy(users[key].gameObject);
					users.Remove(key);
				}
			}
			isSearching = false;
			currentSearch = string.Empty;
		}else{
			foreach (var key in temp.Keys) {
				if(kept < 6){
					kept++;
				}else{
					Destroy(users[key].gameObject);
					users.Remove(key);
				}
			}
		}
	}

	/// <summary>
	/// Reacts when pos.y falls below zero and no page load is running. While searching, it loads
	/// the Facebook list if it has never loaded and reruns the search; otherwise it advances one
	/// page and loads it.
	/// </summary>
	public void OnValueChange(Vector2 pos){

		if(pos.y < 0 && !loadNextPage){

			if(isSearching){
				if(!loadedFriendsFromFB){
					InitializeFriendslist();
				}
				SearchUsers();
			}else{
				loadNextPage = true;
				// The page number goes up before the load because LoadList reads it to choose the
				// slice to spawn.
				pagination.currentPage ++;
				InitializeFriendslist();
			}
		}
	}

	/// <summary>
	/// Asks the API which Facebook ids belong to registered users and merges each returned profile
	/// into the matching friends entry, setting that entry's facebook "invitable" to "false". The
	/// callback runs in each path: after a parsed response, after a request error, or at once when
	/// no ids were given.
	/// </summary>
	void CheckRegisteredIds(string friendsPlaying, List<ASFriendObject> friends, Action callback){
		if(!string.IsNullOrEmpty(friendsPlaying)){
			// Drops one trailing comma, so "11,22,33," becomes "11,22,33"; only the last character
			// is checked.
			char[] _arrayFriendsPlaying = friendsPlaying.ToCharArray();
			friendsPlaying = string.Empty;
			for(int j = 0; j < _arrayFriendsPlaying.Length; j++){
				if(j == _arrayFriendsPlaying.Length - 1){
					if(_arrayFriendsPlaying[j] == ','){
						continue;
					}
				}
				friendsPlaying = friendsPlaying + _arrayFriendsPlaying[j];
			}

			Debug.Log(friendsPlaying);

			string url = Api.Instance.GetURLEndpoint("facebook/check");
			WWWForm form = new WWWForm();
			form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
			form.AddField("facebook_ids", friendsPlaying);

			gameObject.LoadUrl(url, form, (WWW w) => {
				if(string.IsNullOrEmpty(w.error)){
					Debug.Log(w.text);
					
					// Object elements of the response are read as user profiles, and elements of
					// any other type are skipped.
					JSONObject _jsonData = new JSONObject(w.text, -2, false, false);
					
					foreach (JSONObject _item in _jsonData.list)
					{
						if(_item.type == JSONObject.Type.OBJECT){
							int _length = _item.list.Count;
							
							UserModel _data = new UserModel();
							List<SocialObject> _socialTemp = new List<SocialObject>();
							
							for(int i = 0; i < _length; ++i){
								string _key = _item.keys[i];
								JSONObject _item2 =  _item.list[i];
								
								if(_key == "id"){
									// Convert.ToInt32 throws if the id string is not numeric.
									_data.id = Convert.ToInt32(_item2.str);
								}
								if(_key == "email"){
									_data.email = _item2.str;
								}
								if(_key == "username"){
									_data.username = _item2.str;
								}
								if(_key == "display_name"){
									_data.displayName = _item2.str;
								}
								if(_key == "gender"){
									_data.gender = _item2.str;
								}
								if(_key == "birthday"){
									_data.birthday = _item2.str;
								}
								if(_key == "default_profile_image"){
									// Backslashes are removed from the image URL, so "a\/b"
									// becomes "a/b"; a JSON null becomes an empty string.
									_data.defaultProfileImage = _item2.IsNull ? string.Empty : _item2.str.Replace("\\", string.Empty);
								}
								if(_key == "is_following"){
									// Only the string "1" counts as following.
									_data.isFollowing = _item2.str == "1" ? true : false;
								}
								if(_key == "socials"){
									Debug.Log(_key);
									
									// "socials" is an object keyed by network name, and each value
									// is a flat map turned into UserInfo pairs.
									if(_item2.type == JSONObject.Type.OBJECT){									
										int _len = _item2.list.Count;
										for(int j = 0; j < _len; j ++){
											string _key2 = _item2.keys[j];
											JSONObject _item3 = _item2.list[j];
											SocialObject _social = null;
											List<UserInfo> _socialData = new List<UserInfo>();
											Dictionary<string, string> _dictSocialData = _item3.ToDictionary();
											foreach (KeyValuePair<string, string> _pair in _dictSocialData)
											{
												_socialData.Add(new UserInfo(_pair.Key, _pair.Value));
											}
											_social = new SocialObject( _key2, _socialData);
											
											if(_social != null){
												_socialTemp.Add(_social);
											}
										}
									}
								}
								if(_key == "created_at"){
									_data.createdAt = _item2.str;
								}
								if(_key == "updated_at"){
									_data.updatedAt = _item2.str;
								}
								if(_key == "error"){
									Debug.Log(_item2.str);
								}
							}
							ASFriendObject user = new ASFriendObject(_data.id.ToString(), _data.email, _data.username, _data.gender, _data.birthday, _data.defaultProfileImage, _data.questionsAnsweredCount, _data.questionsCreatedCount, _data.followingCount, _data.followerCount, _data.isFollowing, null, null, _data.displayName);
							
							
							// Only the server's "facebook" record is used to find the friend, by
							// comparing its "id" info with each friend's facebook "id".
							foreach (SocialObject _social in _socialTemp) {
								if(_social.key == "facebook"){
									foreach (var _friend in friends) {
										SocialObject _facebook = _friend.GetSocial("facebook");
										if(_facebook != null){
											if(_facebook.GetInfo("id") != null){
												if(_facebook.GetInfo("id") == _social.GetInfo("id")){
													// Every friend whose id matches is updated, not just
													// the first.
													_friend.Update(user);
													_friend.GetSocial("facebook").Update("invitable", "false");
													Debug.Log("_facebook.GetInfo(id):" + _facebook.GetInfo("id"));
												}else{
													continue;
												}
											}else{
												Debug.Log("_facebook.GetInfo(id) is empty");
											}
										}else{
											Debug.Log("_facebook is empty");
										}
									}
								}
							}
							
						}
					}
					
					if(callback != null){
						callback();
					}
				}else{
					if(callback != null){
						callback();
					}
					Debug.Log(w.error);
				}
			});

		}else{
			Debug.Log("friendsPlaying is empty");
			if(callback != null){
				callback();
			}
		}
	}
}
