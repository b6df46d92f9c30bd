/*
 * Builds a paged grid of category items from the shared category list and runs the transitions
 * between that grid and the selected-category panel. Awake subscribes handlers to
 * Categories.Manager and Game events. OnEnable starts LoadCategories once the item list is empty;
 * it waits for loading, creates one group panel per ten items, parents the items into them and
 * registers the first ten as tweenables before collecting selectables. Selection, play-again,
 * saved-question and back actions chain header, panel, group-alpha and currency tweens and then
 * hand control to UIController. The inTransition flag is shared by these paths so that input
 * arriving mid-chain is dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CategoryMenuController : SelectableGroup, ITweenableGroup
{
	/// <summary>
	/// Set while a tween chain or question download is in progress. OnSelectedCategory, OnPlayAgain
	/// and OnBackToCategorySeletion return early while it is true, and WaitEndOfCategoryLoading
	/// waits on it. It is cleared at the end of the chains, in OnLoadedQuestion and in
	/// QuestionDownloadFailed.
	/// </summary>
	private bool inTransition;

	[SerializeField] private RectTransform panel;

	// Category items prefabs
	[SerializeField] private GameObject catgeoryItemPrefab;
	[SerializeField] private GameObject groupPanelPrefab;

	// The category item scroller
	public ScrollRect scroller;

	// The header text
	public TweenGraphicColor headerText;

	// Group tween
	public TweenCanvasGroupAlpha groupCanvas;

	// The selected category
	public TweenCanvasGroupAlpha tweenGroupAlpha;

	public TweenRectPosition buyMocash;
	public SelectedCategoryController selectedCategory;
	public TweenCanvasGroupAlpha moCashCanvas;

	/// <summary>
	/// Items in load order; an item's index matches its index in Categories.Manager.categories at
	/// load time.
	/// </summary>
	private List<CategoryItemController> categoryItems = new List<CategoryItemController>();
	/// <summary>
	/// One page panel per ten items, indexed by page number.
	/// </summary>
	private List<RectTransform> rectGroup = new List<RectTransform>();

	public Text moCash;

	protected override void Awake()
	{
		base.Awake();
		// Add event when the category is selected.
		Categories.Manager.OnSelected += OnSelectedCategory;

		// Add event when the play again button is pressed in the category details.
		Categories.Manager.OnPlayAgain += OnPlayAgain;

		// Add event when the question is downloaded.
		Categories.Manager.OnQuestionDownloaded += OnLoadedQuestion;

		// Add event when question has failed load.
		Categories.Manager.OnQuestionDownloadFailed += QuestionDownloadFailed;

		Game.OnMoCashUpdate += UpdateMoCashDisplay;
	}

	/// <summary>
	/// Destroying each page panel also destroys the category items parented under it. Emptying
	/// categoryItems makes the next OnEnable rebuild the grid. Timers are disposed before the
	/// shared list is cleared.
	/// </summary>
	public void DeleteCategories()
	{
		for (int i = 0; i < rectGroup.Count; i++)
			Destroy(rectGroup[i].gameObject);

		categoryItems.Clear();
		rectGroup.Clear();

		foreach (CategoryProperty category in Categories.Manager.categories)
			if (category != null && category.timer != null)
				category.timer.Dispose();

		// Clear saved categories
		Categories.Manager.categories.Clear();
	}

	// Assign all the selectable UI in the controller
	public override void AssignSelectableItems()
	{
		// Selectables under the tweenables come first and the remaining ones under this object are
		// appended without duplicates. The order of selectableObjects therefore starts with the
		// first page of items.
		List<Selectable> selectables = new List<Selectable>();

		foreach (BaseTweenable tween in tweenable)
		{
			if (tween == null)
				continue;
			
			Selectable[] selectableObject = tween.GetComponentsInChildren<Selectable>();
			if (selectableObject.Length <= 0)
				continue;
			
			for (int c = 0; c < selectableObject.Length; c++)
				selectables.Add(selectableObject[c]);
		}
		
		Selectable[] selfSelectables = gameObject.GetComponentsInChildren<Selectable>();
		foreach (Selectable s in selfSelectables)
			if (!selectables.Contains(s))
				selectables.Add(s);
		
		selectableObjects = selectables.ToArray();
		objectCount = selectableObjects.Length;
	}

	/// <summary>
	/// Disables every selectable, then turns back on only the buttons of items whose isLocked is 0.
	/// Other selectables stay disabled.
	/// </summary>
	public void DisableLockedCategories()
	{
		DisableObjects();

		foreach (CategoryItemController categoryItem in categoryItems)
			if (categoryItem.categoryProperties.isLocked == 0)
				categoryItem.selfBtn.interactable = true;
	}

	private void OnEnable()
	{
		// Resets the paged panel to its origin each time the menu is shown.
		panel.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

		// Items are built only once and then reused until DeleteCategories empties the list.
		if (categoryItems.Count == 0)
			StartCoroutine("LoadCategories");

		UpdateMoCashDisplay();
	}

	public void UpdateMoCashDisplay()
	{
		moCash.text = UnitsUtility.ConvertNumber(Game.Manager.MoCash) + string.Empty;
	}

	/// <summary>
	/// A true argument is overridden when there are ten or fewer items, because they fit on one
	/// page. For example, 10 items with isEnable true still leave scrolling off. The scrollbar is
	/// shown exactly when the scroller ends up enabled.
	/// </summary>
	public void EnableScrolling(bool isEnable)
	{
		scroller.enabled = isEnable;
		if (categoryItems.Count <= 10)
			scroller.enabled = false;

		if (scroller.enabled)
			scroller.horizontalScrollbar.gameObject.SetActive(true);
		else
			scroller.horizontalScrollbar.gameObject.SetActive(false);
	}

	public override void PlaySequence(System.Action actionCallback)
	{
		base.PlaySequence(()=> {
			// Called without a null check, so callers must pass a callback.
			actionCallback();
		});
	}

	public override void PlaySequenceReverse(System.Action actionCallback)
	{
		base.PlaySequenceReverse(()=> {
			actionCallback();
		});
	}

	// Waits until the category list has finished loading, then lays the
	// items out in pages of ten.
	IEnumerator LoadCategories()
	{
		while (Categories.Manager.isLoadingCategories)
			yield return null;

		// Sized to the category count clamped to 1..10. With 0 categories it holds a single null
		// slot, which AssignSelectableItems skips. With 25 it holds 10 slots.
		tweenable = new BaseTweenable[Mathf.Clamp(Categories.Manager.categories.Count, 1, 10)];

		// cache current categories
		List<CategoryProperty> savedCategories = Categories.Manager.categories;

		int length = savedCategories.Count;

		// Page count is the ceiling of length / 10. For example, 25 leaves remainder 5 and gives 3
		// pages, 20 gives 2, and 0 gives none.
		int itemRemaining = length % 10;
		int maxPage = (itemRemaining <= 0) ? length / 10 : (length / 10) + 1;

		int currentPageItem = 0;
		int currentPage = 0;

		for (int p = 0; p < maxPage; p++)
		{
			GameObject group = Instantiate(groupPanelPrefab);
			RectTransform rectGroup = group.GetComponent<RectTransform>();
			rectGroup.SetParent(panel, true);
			this.rectGroup.Add(rectGroup);
		}

		// Load category item
		for (int i = 0; i < length; i++)
		{
			GameObject go = Instantiate(catgeoryItemPrefab);
			CategoryItemController controller = go.GetComponent<CategoryItemController>();

			go.transform.SetParent(rectGroup[currentPage].transform, true);

			// Initialize category item
			controller.Initialized(savedCategories[i]);
			categoryItems.Add(controller);

			// Iterator
			currentPageItem++;
			if (currentPageItem == 10)
			{
				currentPageItem = 0;
				currentPage++;
			}
		}

		// Scrolling is only useful once there is a second page.
		if (length > 10)
			EnableScrolling(true);
		else
			EnableScrolling(false);

		// Optamize load of category item
		for (int i = 0; i < categoryItems.Count; i++)
		{
			if (i > 9)
				categoryItems[i].transform.localScale = Vector3.one;
			else
				tweenable[i] = categoryItems[i];

			categoryItems[i].ChangeSiblingIndex(categoryItems[i].transform.GetSiblingIndex());
		}

		// Runs after tweenable is filled, so the first-page items are collected ahead of the rest.
		AssignSelectableItems();
	}

	/// <summary>
	/// Looks up the item by reference, so item is null if no item holds this exact property. The
	/// chain plays the header, disables the menu, opens the panel, fades the group and hides the
	/// currency. It then either opens question creation, when coming from a question screen, or
	/// shows loading and calls LoadQuestions. The result of LoadQuestions arrives through
	/// OnLoadedQuestion or QuestionDownloadFailed.
	/// </summary>
	private void OnSelectedCategory(CategoryProperty category)
	{
		if (inTransition)
			return;
		inTransition = true;
		
		CategoryItemController item = categoryItems.Find(obj => obj.categoryProperties == category);
		
		selectedCategory.SetFromPosition(item.transform.position);
		item.ChangeSiblingIndex();
		
		// Setup category info
		selectedCategory.Set(category);
		selectedCategory.gameObject.SetActive(true);
		
		scroller.horizontalScrollbar.gameObject.SetActive(false);
		
		headerText.Play(() =>
		{
			DisableObjects();
			selectedCategory.PlayAtOnce(() =>
			{
				tweenGroupAlpha.Play(()=> {
					moCashCanvas.PlayReverse(()=> {
						UIState state = UIController.Instance.Previous;
						if (state == UIState.OnYourDilemma || state == UIState.OnTextQuestion ||
							state == UIState.OnPhotoQuestion || state == UIState.OnVideoQuestion)
						{
							UIController.Instance.OnCreateQuestion();
						}
						else
						{
							UIController.Instance.OnLoading();
							UIController.Instance.SetBackButtonToNull();
							selectedCategory.LoadQuestions();
						}
						inTransition = false;
					});
				});
			}, true);
		}, "onstart");
	}

	/// <summary>
	/// Runs the same branch as the end of OnSelectedCategory but without tweens, and does not set
	/// inTransition itself.
	/// </summary>
	private void OnPlayAgain(CategoryProperty category)
	{
		if (inTransition)
			return;
 
		// Setup category info
		selectedCategory.Set(category);

		UIState state = UIController.Instance.Previous;
		if (state == UIState.OnYourDilemma || state == UIState.OnTextQuestion ||
			state == UIState.OnPhotoQuestion || state == UIState.OnVideoQuestion)
		{
			UIController.Instance.OnCreateQuestion();
		}
		else
		{
			UIController.Instance.OnLoading();
			UIController.Instance.SetBackButtonToNull();
			selectedCategory.LoadQuestions();
		}
	}

	/// <summary>
	/// The work is deferred until categories have loaded and no transition is running. The item is
	/// matched on the category field rather than by reference. It records the chosen question on
	/// the manager before animating, and callback is invoked at the end without a null check.
	/// </summary>
	public void OnSelectedSavedQuestion(CategoryProperty category, QuestionModel selectedQuestion, System.Action callback)
	{
		System.Action waitForQuestionsCallback = () => {
			Debug.Log(category.category);
			CategoryItemController item = categoryItems.Find(obj => obj.categoryProperties.category == category.category);

			selectedCategory.SetFromPosition(item.transform.position);
			item.ChangeSiblingIndex();

			// Setup category info
			selectedCategory.Set(category);

			Categories.Manager.SetCurrentCategory(category, selectedQuestion);

			selectedCategory.gameObject.SetActive(true);

			scroller.horizontalScrollbar.gameObject.SetActive(false);

			headerText.Play(() =>
				{
					DisableObjects();
					selectedCategory.PlayAtOnce(()=> { tweenGroupAlpha.Play(()=>{
								
								moCashCanvas.PlayReverse(()=> {
									inTransition = false;
									callback();
								});
							});
						}, true);
				}, "onstart");
		};

		StartCoroutine(WaitEndOfCategoryLoading(waitForQuestionsCallback));
	}

	IEnumerator WaitEndOfCategoryLoading(System.Action callback)
	{
		// Polls once per second, so the callback can run up to a second late. If nothing is
		// pending, it runs within the StartCoroutine call.
		while (Categories.Manager.isLoadingCategories || inTransition) {
			yield return new WaitForSeconds(1.0f);
		}
		callback();
	}

	/// <summary>
	/// The success handler for LoadQuestions; it clears the flag that the selection chain left for
	/// the download.
	/// </summary>
	private void OnLoadedQuestion()
	{
		UIController.Instance.OnAskQuestion();
		UIController.Instance.OffLoading();
		DisableObjects();
		inTransition = false;
	}

	/// <summary>
	/// Mirrors the opening chain in reverse order. The currency canvas plays forward here because
	/// opening played it in reverse.
	/// </summary>
	public void CloseSelectedCategory(System.Action callback)
	{
		selectedCategory.PlayAtOnceReverse(() =>
		{	
			tweenGroupAlpha.PlayReverse(()=> {
				moCashCanvas.Play(()=>{
					callback();
				});
			});      
		}, true);
	}

	private void QuestionDownloadFailed()
	{
		// Blocks other input while the failure is being unwound.
		inTransition = true;
		Debug.Log("failed");
		UIController.Instance.OffLoading();

		// On the results screen only the play-again view is closed. Otherwise the selected panel
		// is closed, the back button is pointed at the menu options and the selectables are
		// re-enabled.
		if (UIController.Instance.CurrentState == UIState.OnAnswerResults)
		{
			inTransition = false;
			UIController.Instance.ClosePlayAgain();
		}
		else
		{
			headerText.PlayReverse(() =>
			{
				CloseSelectedCategory(() =>
				{
					inTransition = false;
					UIController.Instance.SetBackButton(UIController.Instance.OnMenuOptions);
					EnableObjects();
				});
			}, "onstart");
		}
	}

	/// <summary>
	/// Unlike the other callbacks here, callback may be null.
	/// </summary>
	public void OnBackToCategorySeletion(System.Action callback)
	{
		if (inTransition)
			return;
		
		inTransition = true;

		headerText.PlayReverse(() =>
		{
			CloseSelectedCategory(() =>
			{
				inTransition = false;
				selectedCategory.gameObject.SetActive(false);

				UpdateMoCashDisplay();

				if (callback != null)
					callback();
			});
		}, "onstart");
	}
}
