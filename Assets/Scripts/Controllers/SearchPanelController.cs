using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SearchPanelController : SelectableGroup {
	[SerializeField] private string searchText;

	string currentSearch;

	[SerializeField] private TweenRectPosition fbBtn;

	[SerializeField] private GameObject prefabUser;

	[SerializeField] private GridLayoutGroup grid;

	[SerializeField] private Paginate pagination;
	bool loadNextPage;

	int nextPage = 1;

	[SerializeField] private InputField field;

	[SerializeField] private List<UserItemController> users = new List<UserItemController>();
	[SerializeField] private Dictionary<string, ASUserObject> searchResult = new Dictionary<string, ASUserObject>();

	public void OnInputTextChange(string val)
	{
		searchText = val;
	}


	public override void PlaySequence(System.Action actionCallback)
	{
		base.PlaySequence(() =>{
			fbBtn.Play(actionCallback);
		});
	}

	public override void PlaySequenceReverse(System.Action actionCallback)
	{
		base.PlaySequenceReverse(() =>{
			fbBtn.PlayReverse(actionCallback);
		});
	}

	public override void PlaySequence (System.Action actionCallback, bool onStart)
	{
		fbBtn.Play(() =>{
			base.PlaySequence(actionCallback, onStart);
		});
	}

	public override void PlaySequenceReverse (System.Action actionCallback, bool onStart)
	{
		fbBtn.PlayReverse(() =>{
			base.PlaySequenceReverse(actionCallback, onStart);
		});
	}

	[ContextMenu("SearchUsers")]
	public void SearchUsers()
	{
		if (string.IsNullOrEmpty(searchText)) {
			return;
		}
		if (this.currentSearch != searchText && this.searchResult.Count > 0) {
			foreach (UserItemController u in users) {
				Destroy(u.gameObject);
			}
			this.users.Clear();
			this.searchResult.Clear();
			this.nextPage = 1;
		}
		this.currentSearch = searchText;
		if (this.searchResult.Count == 0 || loadNextPage) {
			RequestUserFollowSearchController request = gameObject.AddComponent<RequestUserFollowSearchController>();
			request.Search(nextPage.ToString(), pagination.perPage.ToString(), currentSearch, 
				(IApiSuccess success) => {
				if (success.Response() != null) {
						if (nextPage == 1) {
							foreach (UserItemController u in this.users) {
								Destroy(u.gameObject);
							}
							this.users.Clear();
							this.searchResult.Clear();
						}
						Debug.Log("Success:" + success.Response());
						RandomUser search = (RandomUser)success.Response();
						Debug.Log("search.paginate.currentPage:" + search.paginate.currentPage);
						Debug.Log("search.paginate.total:" + search.paginate.total);
						Debug.Log("search.paginate.lastPage:" + search.paginate.lastPage);
						Debug.Log("search.paginate.perPage:" + search.paginate.perPage);
						Debug.Log("search.paginate.from:" + search.paginate.from);
						Debug.Log("search.paginate.to:" + search.paginate.to);

						this.pagination = search.paginate;
						Paginate paginate = this.pagination;
						Debug.Log("page:" + paginate.currentPage);
						List<ASUserObject> listUserObject = search.listUserObject;
						foreach (ASUserObject uo in listUserObject) {
							Debug.Log("=====================");
							Debug.Log(uo.id);
							Debug.Log(uo.username);
							Debug.Log(uo.email);
							Debug.Log("=====================");
							if (!this.searchResult.ContainsKey(uo.id.ToString()) && uo.id.ToString() != AskSteve.User.current.id.ToString()) {
								this.searchResult.Add(uo.id.ToString(), uo);
								UserItemController userItem = Instantiate(prefabUser).GetComponent<UserItemController>();
								users.Add(userItem);
								userItem.Init(uo);
								userItem.GetComponent<RectTransform>().SetParent(grid.transform);
							}
						}
						this.nextPage = Mathf.Clamp(this.nextPage + 1, 1, this.pagination.lastPage);
						loadNextPage = false;
				}
			}, 
				(IApiError error) => {
					if (error.Response() != null) {
						this.loadNextPage = false;
						Debug.Log("Error:" + error.Response());
					}
			}
			);
		}
	}

	public override void DisableObjects ()
	{
		base.DisableObjects ();
		if(users != null && users.Count > 0)
		{
			for(int i = 0; i < users.Count; i++)
			{
				users[i].gameObject.GetComponent<Selectable>().interactable = false;
			}
		}
	}

	public override void EnableObjects ()
	{
		base.EnableObjects ();
		if(users != null && users.Count > 0)
		{
			for(int i = 0; i < users.Count; i++)
			{
				users[i].gameObject.GetComponent<Selectable>().interactable = true;
			}
		}
	}

	void OnEnable()
	{
		#if (PRODUCTION_IOS)
		#elif (PRODUCTION_GOOGLEPLAY) 
		#else
		if(AskSteve.User.current != null ) {
			if(AskSteve.User.current.following == 0 ) {
				searchText = "a";
			}
		}
		#endif
		SearchUsers();
	}

	void OnDisable()
	{
		loadNextPage = false;
		nextPage = 1;
		foreach (UserItemController u in users)
		{
			Destroy(u.gameObject);
		}
		this.users.Clear();
		this.searchResult.Clear();
	}

	public void OnValueChange(Vector2 pos)
	{
		if(pos.y < 0 ) {
			if( !loadNextPage ) {
				loadNextPage = true;
				SearchUsers();
			}
		}
	}
}
