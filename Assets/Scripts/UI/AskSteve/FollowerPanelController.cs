/*
 * Lists the followers of a user (the viewer id, empty by default) in pages. It uses the feed's
 * paging scheme but caches each server page by its page number. LoadList picks either the cached
 * page or a server request, and both feed the same loadUsers routine, which adds one prefab item
 * per follower id not yet shown. The caches are dropped when the viewer id changes, on logout and
 * by ClearList, and OnFollowerListUpdated makes the next load skip the cache.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class FollowerPanelController : SelectableGroup, ITweenableGroup, IListing
	{
		[SerializeField]
		private GameObject prefabUser;
		[SerializeField]
		private GridLayoutGroup grid;

		[SerializeField]
		private Paginate pagination;

		private bool loadNextPage = false;

		[SerializeField]
		private string viewerID = string.Empty;

		public string ViewerId {
			get {
				return viewerID;
			}
			set {
				viewerID = value;
			}
		}

		[SerializeField]
		private List<UserItemController> users = new List<UserItemController>();

		private int nextPage = 1;

		[SerializeField]
		private Dictionary<string, ASUserObject> followers = new Dictionary<string, ASUserObject>();

		/// <summary>
		/// Starts true so the first load always goes to the server. It is set true by
		/// OnFollowerListUpdated and false after each page is rendered.
		/// </summary>
		private bool followerListUpdated = true;

		#region followerPaginatedList
		/// <summary>
		/// Server responses keyed by their own currentPage; only the first response for a page is
		/// stored.
		/// </summary>
		[SerializeField]
		private Dictionary<int,RandomUser> followerPaginatedList = new Dictionary<int, RandomUser >();
		#endregion


		protected override void Awake ()
		{
			base.Awake ();
			Game.Manager.OnLoggedout += ClearList;
		}	

		[ContextMenu("LoadList")]
		public void LoadList(){
			LoadList (string.Empty);
		}

		public void LoadList(System.Action<bool,string> callback){
			LoadList (string.Empty, callback);
		}

		public void LoadList(string id)
		{
			LoadList (id, null);
		}

		public void OnFollowerListUpdated(){
			followerListUpdated = true;
		}

		public void LoadList(string id,System.Action<bool,string> callback)
		{
			// Treats null as empty so that it compares equal to the default viewerID.
			if (string.IsNullOrEmpty (id)) {
				id = string.Empty;
			}
			if (id != viewerID) {
				ClearList ();	//the cached pages are another user's
			}

			// Shared by the cache and server paths, so both rebuild page 1 from scratch and
			// advance nextPage the same way.
			System.Action<RandomUser> loadUsers = delegate (RandomUser randomUser){
				if (nextPage == 1) {
					foreach (UserItemController u in users) {
						Destroy (u.gameObject);
					}
					// viewerID only changes when page 1 is rendered, so a later call with the same
					// id keeps the cache.
					viewerID = id;
					users.Clear ();
					followers.Clear ();
				}

				Debug.Log ("search.paginate.currentPage:" + randomUser.paginate.currentPage);
				Debug.Log ("search.paginate.total:" + randomUser.paginate.total);
				Debug.Log ("search.paginate.lastPage:" + randomUser.paginate.lastPage);
				Debug.Log ("search.paginate.perPage:" + randomUser.paginate.perPage);
				Debug.Log ("search.paginate.from:" + randomUser.paginate.from);
				Debug.Log ("search.paginate.to:" + randomUser.paginate.to);

				Paginate paginate = randomUser.paginate;

				pagination = paginate;

				Debug.Log ("page:" + paginate.currentPage);
				List<ASUserObject> userModels = randomUser.listUserObject;
				if (!followerPaginatedList.ContainsKey (paginate.currentPage)) {
					followerPaginatedList.Add (paginate.currentPage, randomUser);
				}
				for (int i = 0; i < userModels.Count; i++) {
					ASUserObject userModel = userModels [i];
					Debug.Log ("=====================");
					Debug.Log (userModel.id);
					Debug.Log (userModel.username);
					Debug.Log (userModel.email);
					Debug.Log ("=====================");
					if (!followers.ContainsKey (userModel.id.ToString ())) {
						followers.Add (userModel.id.ToString (), userModel);
						UserItemController controller = Instantiate (prefabUser).GetComponent<UserItemController> ();

						users.Add (controller);
						controller.Init (userModel);

						controller.GetComponent<RectTransform> ().SetParent (grid.transform);
					}
				}
				// With lastPage 4, nextPage goes 1, 2, 3, 4 and then stays at 4.
				nextPage = Mathf.Clamp (nextPage+1, 1, pagination.lastPage);
				loadNextPage = false;
				followerListUpdated = false;
				if (callback != null) {
					callback.Invoke (true, string.Empty);
				}

			};

			if (followers.Count == 0 || loadNextPage) {
				// A cached page is used only when no update has been signalled since the last
				// render; otherwise the page is requested again.
				if (followerPaginatedList.ContainsKey (nextPage) && !followerListUpdated) {
					loadUsers.Invoke (followerPaginatedList [nextPage]);
				} else {
					RequestUserFollowerListController req = gameObject.AddComponent<RequestUserFollowerListController> ();
					req.List (pagination.perPage.ToString (), nextPage.ToString (),id, delegate(IApiSuccess success) {
						if (success.Response () != null) {
							loadUsers.Invoke ((RandomUser)success.Response ());
						}
					}, delegate(IApiError error) {
						if (error.Response () != null) {
							loadNextPage = false;
							Debug.Log ("Error:" + error.Response ());

							if (callback != null) {
								callback.Invoke (false, error.Response ().ToString ());
							}
						}});
				}
			}
		}

		public void ClearList(){
			foreach (UserItemController u in users) {
				Destroy (u.gameObject);
			}
			users.Clear ();
			followers.Clear ();
			followerPaginatedList.Clear ();
			nextPage = 1;
		}

		public override void DisableObjects(){
			base.DisableObjects ();
			if (users != null && users.Count > 0) {
				for (int i = 0; i < users.Count; i++) {
					users [i].gameObject.GetComponent<Selectable> ().interactable = false;
				}
			}
		}

		public override void EnableObjects(){
			base.EnableObjects ();
			if (users != null && users.Count > 0) {
				for (int i = 0; i < users.Count; i++) {
					users [i].gameObject.GetComponent<Selectable> ().interactable = true;
				}
			}
		}

		/// <summary>
		/// Unlike ClearList, this keeps followerPaginatedList, so reopening can render cached pages
		/// without a request until OnFollowerListUpdated is called. The first five items stay; for
		/// 8 items, indices 5 to 7 are destroyed.
		/// </summary>
		void OnDisable()
		{
			loadNextPage = false;
			nextPage = 1;
			followers.Clear ();
			int childs = users.Count;
			List<GameObject> controllers = new List<GameObject> ();
			for (int i = 0; i < childs; i++) {
				if (i > 4) {
					controllers.Add (users [i].gameObject);
				}
			}

			if (users.Count > 5) {
				users.RemoveRange (5, childs - 5);
			}


			foreach (GameObject g in controllers) {
				Destroy (g);
			}
		}

		#region IListing implementation

		public void OnValueChange (Vector2 pos)
		{
			if (pos.y < 0 && !loadNextPage) {
				loadNextPage = true;
				// Passing ViewerId keeps the id equal to viewerID, so scrolling doesn't clear the
				// cache.
				LoadList (ViewerId);
			}
		}

		#endregion

	}
