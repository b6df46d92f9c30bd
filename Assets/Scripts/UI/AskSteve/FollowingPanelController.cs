/*
 * Lists the users a viewer follows in a grid, or lists search matches while a search term is set,
 * with one prefab item per user. LoadList and SearchUsers both request page nextPage through a
 * request component added to this GameObject, and they share users, followings and nextPage.
 * Because followings keys shown users by id, repeated pages add no duplicates. Scrolling past the
 * end sets loadNextPage and calls whichever of the two is active. Fetched list pages are cached by
 * page number until OnFollowingListUpdated marks them stale, and OnDisable trims what stays on
 * screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using JalsaLio.MiniJSON;

public class FollowingPanelController : SelectableGroup, ITweenableGroup, IListing{

	[SerializeField] string searchText;
	public string currentSearch;

	/// <summary>
	/// When this is empty, the fbBtn tween is part of the show and hide sequences; otherwise that
	/// tween is skipped.
	/// </summary>
	public string toViewerId{ get; set; }

	[SerializeField] TweenRectPosition fbBtn;

	[SerializeField] GameObject prefabUser;
	[SerializeField] string viewerID = String.Empty;
	[SerializeField] List<UserItemController> users = new List<UserItemController> ();
	[SerializeField] GridLayoutGroup grid;
	[SerializeField] Paginate pagination;
	public bool loadNextPage;
	int nextPage = 1;
	/// <summary>
	/// Holds the users now shown, keyed by id as a string; a Count of 0 is what lets LoadList and
	/// SearchUsers start a new first-page request.
	/// </summary>
	[SerializeField] Dictionary<string, ASUserObject> followings = new Dictionary<string, ASUserObject>();
	public string ViewerId{
		get{ return viewerID; } 
		set{ viewerID = value; }
	}
	[ContextMenu("LoadList")]
	public void LoadList()
	{
		LoadList (String.Empty);
	}
	public void LoadList(Action<bool, string> callback)
	{
		LoadList (String.Empty, callback);
	}

	public void LoadList(string id)
	{
		
		LoadList (id, null);
	}

	/// <summary>
	/// The one-argument sequences run the base tween first and fbBtn after it, while the
	/// two-argument overloads below run fbBtn first; in every case actionCallback fires only after
	/// the last tween.
	/// </summary>
	public override void PlaySequence(Action actionCallback)
	{
        base.PlaySequence (delegate {
			if (String.IsNullOrEmpty (toViewerId)) {
				fbBtn.Play (actionCallback);
			} else {
				actionCallback ();
			}
        });
    }

    public override void PlaySequenceReverse(Action actionCallback)
    {
        base.PlaySequenceReverse(delegate {
            if (String.IsNullOrEmpty(toViewerId))
            {
                fbBtn.PlayReverse(actionCallback);
            }
            else
            {
                actionCallback();
            }
        });
    }

    public override void PlaySequence(Action actionCallback, bool onStart)
	{
        if (String.IsNullOrEmpty(toViewerId))
		{
			fbBtn.Play(delegate
			{
				base.PlaySequence(actionCallback, onStart);
			});
		}
		else
		{
			base.PlaySequence(actionCallback, onStart);
		}
	}

    public override void PlaySequenceReverse(Action actionCallback, bool onStart)
    {
        if (String.IsNullOrEmpty(toViewerId))
        {
            fbBtn.PlayReverse(delegate
            {
                base.PlaySequenceReverse(actionCallback, onStart);
            });
        }
        else
        {
            base.PlaySequenceReverse(actionCallback, onStart);
        }
    }

    /// <summary>
    /// Marks the cached pages stale. Since followingListUpdated also starts true, LoadList fetches
    /// from the server until a page has been shown after the last such call.
    /// </summary>
    public void OnFollowingListUpdated()
	{
		followingListUpdated = true;
		followingPaginatedList.Clear ();
	}

	bool followingListUpdated = true;
	[SerializeField] Dictionary<int, RandomUser > followingPaginatedList = new Dictionary<int, RandomUser>();

	public void LoadList(string id, Action<bool, string> callback)
	{
		if (string.IsNullOrEmpty (id)) 
			id = string.Empty;
		if (id != viewerID)
			ClearList ();	//the cached pages are another user's
		
		field.text = string.Empty;
		// Keeps the id shown before this call so that a failed or empty response can put it back;
		// viewerID only takes the new id once page 1 arrives.
		var tempId = viewerID;

		Action<RandomUser> loadUsers = delegate(RandomUser randomUser) {
			// Page 1 replaces everything on screen, including the items OnDisable kept from an
			// earlier visit.
			if (nextPage == 1) {
				foreach (UserItemController c in users)
					Destroy (c.gameObject);
				viewerID = id;
                users.Clear ();
				followings.Clear ();
			}
			NorviviaDebugger.DebugLog ("search.paginate.currentPage:" + randomUser.paginate.currentPage, this, "LoadList");
			NorviviaDebugger.DebugLog ("search.paginate.total:" + randomUser.paginate.total, this, "LoadList");
			NorviviaDebugger.DebugLog ("search.paginate.lastPage:" + randomUser.paginate.lastPage, this, "LoadList");
			NorviviaDebugger.DebugLog ("search.paginate.perPage:" + randomUser.paginate.perPage, this, "LoadList");
			NorviviaDebugger.DebugLog ("search.paginate.from:" + randomUser.paginate.from, this, "LoadList");
			NorviviaDebugger.DebugLog ("search.paginate.to:" + randomUser.paginate.to, this, "LoadList");
			pagination = randomUser.paginate;
			NorviviaDebugger.DebugLog ("page:" + pagination.currentPage, this, "LoadList");
			var list = randomUser.listUserObject;
			// Caches the page under the server's currentPage, so a later load of that page skips
			// the request while followingListUpdated is false.
			if(!followingPaginatedList.ContainsKey(pagination.currentPage))
				followingPaginatedList.Add (pagination.currentPage, randomUser);
			foreach (ASFriendObject user in list) 
			{
				NorviviaDebugger.DebugLog ("=====================", this, "LoadList");
				NorviviaDebugger.DebugLog (user.id, this, "LoadList");
				NorviviaDebugger.DebugLog (user.username, this, "LoadList");
				NorviviaDebugger.DebugLog (user.picture, this, "LoadList");
				NorviviaDebugger.DebugLog (user.email, this, "LoadList");
				NorviviaDebugger.DebugLog ("=====================", this, "LoadList");
				// With an empty viewerID, every listed user is flagged isFollowing before its item
				// is built.
				if (string.IsNullOrEmpty (viewerID)) {
					user.isFollowing = true;
				}
				if (!followings.ContainsKey (user.id.ToString())) {
					followings.Add (user.id.ToString(), user);
					UserItemController controller = Instantiate (prefabUser).GetComponent<UserItemController> ();
					users.Add (controller);
					controller.Init (user);
					controller.GetComponent<RectTransform> ().SetParent (grid.transform);
				}
            }
            // Advances the page but stops at lastPage. With lastPage 3, finishing page 3 gives
            // Clamp(4, 1, 3) = 3, so a further scroll loads page 3 again and the followings check
            // adds nothing new.
            nextPage = Mathf.Clamp(nextPage + 1, 1, pagination.lastPage);
            loadNextPage = false;
			followingListUpdated = false;
			if (callback != null)
				callback (true, String.Empty);
		};

		// When users are already shown and no scroll request is pending, nothing is loaded and
		// callback is not invoked.
		if (followings.Count == 0 || loadNextPage == true) {
			if (followingPaginatedList.ContainsKey (nextPage) && !followingListUpdated)
				loadUsers (followingPaginatedList [nextPage]);
			else {
				var requestUserFollowingListController = gameObject.AddComponent<RequestUserFollowingListController> ();
				requestUserFollowingListController.List (pagination.perPage.ToString (), nextPage.ToString (), id, delegate(IApiSuccess success) {
					// A null response only restores the previous viewerID; callback is not called.
					if (success.Response () != null) {
						loadUsers ((RandomUser)success.Response ());
					} else 
						viewerID	= tempId;
				}, delegate(IApiError error) {
					// Failures are handled only when the error carries a response. In that case
					// scrolling is re-armed, callback gets false with the error text, and viewerID
					// is restored.
					if (error.Response () != null) {
                        loadNextPage = false;
						NorviviaDebugger.DebugLog ("Error:" + error.Response (), this, "LoadList");
						if (callback != null)
							callback (false, error.Response ().ToString ());
						viewerID	= tempId;
					}
				});
			}
		}
	}

	public void ClearList()
	{
		foreach (UserItemController c in users)
			Destroy (c.gameObject);
		users.Clear ();
		followings.Clear ();
		followingPaginatedList.Clear ();
		nextPage = 1;
	}


	[SerializeField] InputField field;
	public void OnInputTextChange(string val)
	{
		searchText = val;
	}

	public bool isSearching;

	[ContextMenu("SearchUsers")]
	public void SearchUsers()
	{
        
		// An empty term leaves search mode. Shown results are removed and the followings of
		// viewerID reload from page 1, reusing cached pages if they are still current.
		if (string.IsNullOrEmpty (searchText)) {
			isSearching = false;
			currentSearch = String.Empty;
			if (followings.Count > 0) {
				foreach (UserItemController c in users)
					Destroy (c.gameObject);
				users.Clear ();
				followings.Clear ();
				nextPage = 1;
			}
			LoadList (viewerID);
			return;
		}
		isSearching = true;
		// A changed term discards the earlier results and restarts at page 1, while the same term
		// with loadNextPage set appends the next page.
		if (currentSearch != searchText && followings.Count > 0) {
			foreach (UserItemController c in users)
				Destroy (c.gameObject);
			users.Clear ();
			followings.Clear ();
			nextPage = 1;
		}
		currentSearch = searchText;
		if(followings.Count == 0 || loadNextPage == true)
		{
			var requestUserFollowSearchController = gameObject.AddComponent<RequestUserFollowSearchController> ();
			requestUserFollowSearchController.Search (nextPage.ToString (), pagination.perPage.ToString (), currentSearch, delegate(IApiSuccess success) {
				if(success.Response() != null)
				{
					if(nextPage == 1)
					{
						foreach(UserItemController c in users)
							Destroy(c.gameObject);
						users.Clear();
						followings.Clear ();
					}
					NorviviaDebugger.DebugLog("Success:" + success.Response(), this, "SearchUsers");
					var randomUser = (RandomUser)success.Response();
					NorviviaDebugger.DebugLog ("search.paginate.currentPage:" + randomUser.paginate.currentPage, this, "SearchUsers");
					NorviviaDebugger.DebugLog ("search.paginate.total:" + randomUser.paginate.total, this, "SearchUsers");
					NorviviaDebugger.DebugLog ("search.paginate.lastPage:" + randomUser.paginate.lastPage, this, "SearchUsers");
					NorviviaDebugger.DebugLog ("search.paginate.perPage:" + randomUser.paginate.perPage, this, "SearchUsers");
					NorviviaDebugger.DebugLog ("search.paginate.from:" + randomUser.paginate.from, this, "SearchUsers");
					NorviviaDebugger.DebugLog ("search.paginate.to:" + randomUser.paginate.to, this, "SearchUsers");
					pagination = randomUser.paginate;
					NorviviaDebugger.DebugLog ("page:" + pagination.currentPage, this, "SearchUsers");
					var list = randomUser.listUserObject;
					foreach(ASFriendObject user in list) 
					{
						NorviviaDebugger.DebugLog("=====================", this, "SearchUsers");
						NorviviaDebugger.DebugLog(user.id, this, "SearchUsers");
						NorviviaDebugger.DebugLog(user.username, this, "SearchUsers");
						NorviviaDebugger.DebugLog(user.email, this, "SearchUsers");
						NorviviaDebugger.DebugLog("=====================", this, "SearchUsers");
						// Search results skip users already shown, the user in
						// AskSteve.User.current, and anyone already flagged isFollowing.
						if (!followings.ContainsKey (user.id.ToString()) && user.id.ToString () != AskSteve.User.current.id.ToString () && !user.isFollowing) {
							followings.Add (user.id.ToString(), user);
							UserItemController controller = Instantiate (prefabUser).GetComponent<UserItemController>();
							users.Add (controller);
							controller.Init (user);
							controller.GetComponent<RectTransform> ().SetParent (grid.transform);
						}
					}
					// Search pages are not stored in followingPaginatedList, so each new page of
					// results is requested from the server.
					nextPage	= Mathf.Clamp(nextPage + 1, 1, pagination.lastPage);
					loadNextPage = false;
				}
			}, delegate(IApiError error) {
				if(error.Response() != null)
				{
					loadNextPage = false;
					NorviviaDebugger.DebugLog("Error:" + error.Response(), this, "SearchUsers");
				}
			});
		}
	}

	public override void DisableObjects()
	{
		base.DisableObjects();
		if (users != null && users.Count > 0) {
			for (int i = 0; i < users.Count; i++)
				users [i].gameObject.GetComponent<Selectable> ().interactable = false;
		}
	}

	public override void EnableObjects()
	{
		base.EnableObjects();
		if (users != null && users.Count > 0) {
			for (int i = 0; i < users.Count; i++)
				users [i].gameObject.GetComponent<Selectable> ().interactable = true;
		}
	}
	/// <summary>
	/// Hiding the panel resets paging. Search results are removed entirely. A following list keeps
	/// its first five items (indexes 0 to 4) and destroys the rest, so 12 items become 5. Because
	/// followings is emptied, the next LoadList loads page 1 again, and its page-1 branch replaces
	/// those five items.
	/// </summary>
	void OnDisable()
	{
		
		loadNextPage = false;
		nextPage = 1;
		if (isSearching) {
			foreach (UserItemController c in users)
				Destroy (c.gameObject);
			users.Clear ();
			followings.Clear ();
			isSearching = false;
			currentSearch = String.Empty;
		} else {
			followings.Clear ();
			int max = users.Count;
			List<GameObject> listDestroy = new List<GameObject> ();
			for (int i = 0; i < max; i++) {
				if (i > 4)
					listDestroy.Add (users [i].gameObject);
			}
			if (users.Count > 5)
				users.RemoveRange (5, max - 5);	
			foreach (GameObject g in listDestroy) {
				Destroy (g);
			}
		}
	}

	/// <summary>
	/// Reacts once y drops below 0, when the list is dragged past its end; loadNextPage blocks more
	/// requests until the pending page is handled.
	/// </summary>
	public void OnValueChange(Vector2 pos)
	{
		if (pos.y < 0 && loadNextPage == false) {
			loadNextPage = true;
			if (!isSearching) {
				LoadList (viewerID);
			} else
				SearchUsers ();
		}
	}
}
