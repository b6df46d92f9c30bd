/*
 * Drives one category tile in the category menu: it binds a category's data, shows its icon, shows
 * the lock badge and starts the selection flow when the tile is tapped. Icons come from a static
 * cache keyed by category name that all tiles share, or are downloaded and then added to it.
 * Selecting a locked paid category goes through an unlock alert that charges cash, plays an
 * "Unlock" animation and runs the tutorial hook. Every other selection goes to a confirm alert
 * that, when coming from a question-creation screen, checks the cost for the chosen question type
 * before handing the category to the categories manager.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using JalsaLio;
using AskSteve;

public partial class CategoryItemController : TweenRectScale {

    public CategoryProperty categoryProperties;
    public Text categoryName;
    public Image categoryImage;
    public TweenRectRotation loadingImage;
    /// <summary>
    /// Index applied to this tile's transform by ChangeSiblingIndex.
    /// </summary>
    public int siblingIndex;
    public GameObject trendingTopicIcon;
    public GameObject lockIcon;
    public Animator animator;

    /// <summary>
    /// Assigned in Initialized; Update does nothing until it is set.
    /// </summary>
    public Button selfBtn { get; private set; }

    /// <summary>
    /// Images tinted each frame from the button's colors; if empty, they are filled from child
    /// Images once an icon is applied.
    /// </summary>
    public Image[] btnImages;

    /// <summary>
    /// Static, so every tile shares it; the first sprite stored for a category name is reused by
    /// every later tile with that name.
    /// </summary>
    public static Dictionary<string, Sprite> categoryIcons = new Dictionary<string, Sprite>();
    
    /// <summary>
    /// Binds the data and starts icon loading before the Button lookup, so selfBtn is still null
    /// while the load starts.
    /// </summary>
    public void Initialized(CategoryProperty categoryProperties) {
        this.categoryProperties = categoryProperties;
        this.categoryName.text = categoryProperties.category;
        this.trendingTopicIcon.SetActive(false);

        LoadImage();

        selfBtn = this.GetComponent<Button>();
    }

    /// <summary>
    /// Hides the lock badge; during the tutorial it registers a step on the FTUE-Tutorial3 group
    /// that disables the other category objects and re-enables only this tile's button, then plays
    /// that group's sequence.
    /// </summary>
    public void OnAnimatorCallback() {
        lockIcon.SetActive(false);

        if(!User.current.is_tutorial_done) {
            ((FTUETutorial)this.Group("FTUE-Tutorial3")).SetCallback(() => {
                ((ISelectableGroup)this.Group("Categories")).DisableObjects();
                this.selfBtn.interactable = true;
                UIController.Instance.SetBackButtonToNull();
            });
            
            this.Group("FTUE-Tutorial3").PlaySequence(() => {

            });
        }
    }
    
    private void LoadImage() {
        // Captured before any download, so the async callback uses the lock state as it was when
        // the load started.
        var showIcon = categoryProperties.isLocked == 1;

        loadingImage.Play();
        // Cache hit: the sprite is applied synchronously, though the loading spinner is still told
        // to play before it is hidden.
        if(categoryIcons.ContainsKey(categoryProperties.category)) {

            if(categoryImage != null) {
                categoryImage.sprite = categoryIcons[categoryProperties.category];
                categoryImage.SetNativeSize();
                categoryImage.gameObject.SetActive(true);
                loadingImage.gameObject.SetActive(false);
                categoryProperties.sprite = categoryIcons[categoryProperties.category];

                bool isFree = categoryProperties.mocashToUnlock == 0;
                
                // For free categories (mocashToUnlock 0) the lock badge is left as it is, not
                // hidden.
                if(!isFree) {
                    if(showIcon) lockIcon.SetActive(true);
                    else lockIcon.SetActive(false);
                }

                if(btnImages.Length == 0) btnImages = GetComponentsInChildren<Image>();
            }

        }
        else {
            // Cache miss: downloads the image; on error only the log runs and whatever sprite
            // categoryProperties already holds is applied.
            this.LazyLoadUrl(categoryProperties.imageURL, null ,w => {
                if(!string.IsNullOrEmpty(w.error)) {
                    Debug.Log(w.error);
                }
                else {
                    var tex = w.texture;
                    // Tile icons use 200 pixels per unit.
                    var sp = Sprite.Create(tex,
                                        new Rect(0f, 0f, tex.width, tex.height), 
                                        new Vector2(0.5f, 0.5f), 200f);

                    categoryProperties.sprite = sp;
                    
                    // Another tile with the same category may have filled the cache while this
                    // download ran, so the cache add is guarded to avoid a duplicate-key
                    // exception.
                    if(!categoryIcons.ContainsKey(categoryProperties.category)) {
                        categoryIcons.Add(categoryProperties.category, sp);
                    }
                }

                if(categoryImage != null) {
                    categoryImage.sprite = categoryProperties.sprite;
                    categoryImage.SetNativeSize();
                    categoryImage.gameObject.SetActive(true);
                    loadingImage.gameObject.SetActive(false);

                    // The request is disposed on both branches, whether or not the image component
                    // still exists.
                    w.Dispose();

                    bool isFree = categoryProperties.mocashToUnlock == 0;
                
                    if(!isFree) {
                        if(showIcon) lockIcon.SetActive(true);
                        else lockIcon.SetActive(false);
                    }
                }
                else {
                    w.Dispose();
                }

                if(btnImages.Length == 0) {
                    // Unity's overloaded != is false for a destroyed component, so a tile
                    // destroyed during the download skips the child lookup.
                    if(btnImages != null && this != null) {
                        btnImages = GetComponentsInChildren<Image>();    
                    }
                }
                    
                
            });
        }

    }

    /// <summary>
    /// Coroutine variant of the download that bypasses the shared cache and assumes categoryImage
    /// is set.
    /// </summary>
    public IEnumerator _LoadImage() {
        loadingImage.Play();
        WWW w = new WWW(categoryProperties.imageURL);

        yield return w;
        if(!string.IsNullOrEmpty(w.error)) {
            Debug.Log(w.error);
        }
        else {
            var tex = w.texture;
            var sp = Sprite.Create(tex,
                                    new Rect(0f, 0f, tex.width, tex.height), 
                                    new Vector2(0.5f, 0.5f), 200f);

            categoryProperties.sprite = sp;

        }

        categoryImage.sprite = categoryProperties.sprite;
        categoryImage.SetNativeSize();
        categoryImage.gameObject.SetActive(true);
        loadingImage.gameObject.SetActive(false);
        w.Dispose();

        bool isFree = categoryProperties.mocashToUnlock == 0;
        
        if(!isFree) {
            if(categoryProperties.isLocked == 1) lockIcon.SetActive(true);
            else lockIcon.SetActive(false);
        }
    }

    /// <summary>
    /// A re-enabled tile reloads its icon only if none was stored and a URL exists, then refreshes
    /// the trending and lock badges.
    /// </summary>
    void OnEnable() {      
        if(categoryProperties != null) {

            if(categoryProperties.sprite == null) {
                if(!string.IsNullOrEmpty(categoryProperties.imageURL)) {
                    LoadImage();
                }
            }

            trendingTopicIcon.SetActive(false);

            bool isLocked = categoryProperties.isLocked == 1;
            bool isFree = categoryProperties.mocashToUnlock == 0;
        
            if(!isFree) {
                if(isLocked) lockIcon.SetActive(true);
                else lockIcon.SetActive(false);
            }
        }
        
    }

    /// <summary>
    /// Each frame, enabled buttons get the normal tint; disabled ones get the disabled tint only
    /// while the tutorial is unfinished, otherwise their color is left alone.
    /// </summary>
    void Update() {

        if (selfBtn != null)
        {
            for (int i = 0; i < btnImages.Length; i++)
            {
                bool interactable = selfBtn.interactable;
                
                if(interactable) btnImages[i].color = selfBtn.colors.normalColor;
                else {
                    if(!User.current.is_tutorial_done) {
                        btnImages[i].color = selfBtn.colors.disabledColor;
                    }
                }
            }
        }

    }

    /// <summary>
    /// The trending badge is shown only here; OnDisable hides it again.
    /// </summary>
    void OnTrending() {
        this.trendingTopicIcon.SetActive(true);
    }
    
    void OnDisable() {
        // StopCoroutine with a string stops only coroutines that were started by that name.
        StopCoroutine("_LoadImage");
        this.trendingTopicIcon.SetActive(false);
    }
    
    /// <summary>
    /// Editor context-menu entry that reapplies the stored siblingIndex.
    /// </summary>
    [ContextMenu("ChangeSiblingIndex")]
    public void ChangeSiblingIndex() {
        ChangeSiblingIndex(siblingIndex);
    }
    
    /// <summary>
    /// Moves the transform and records the index, so the context menu can reapply it later.
    /// </summary>
    public void ChangeSiblingIndex(int i) {
        component.transform.SetSiblingIndex(i);
        this.siblingIndex = i;
    }

    public void SelectCategory() {
        // True only when a temporary unlock costs nothing.
        bool isOnLimiedTime = categoryProperties.mocashToTempUnlock == 0;
        // isFree is read from the numeric isFree field here, not from mocashToUnlock as in the
        // badge logic.
        bool isFree = categoryProperties.isFree > 0;

        // Shared confirm-then-select step, run directly or after the category is already unlocked.
        System.Action temp = () => {
        var questionCreatorController = (QuestionCreatorController)this.Group("Question Creator");
        
        // Coming from a question-creation screen, the confirm alert is opened with false and the
        // cash cost for the current question type is checked.
        if(UIController.Instance.Previous == UIState.OnYourDilemma ||
           UIController.Instance.Previous == UIState.OnTextQuestion ||
           UIController.Instance.Previous == UIState.OnVideoQuestion ||
           UIController.Instance.Previous == UIState.OnPhotoQuestion) {
                
                    AlertController.Instance.AlertSelectCategory(categoryProperties, false, questionCreatorController.questionType,
                    () => {
                        // With MoCash 5 and mocashToCreateTextQuestions 10, a text question hits
                        // the no-cash alert and the selection stops; question types not listed
                        // here go straight through.
                        switch(questionCreatorController.questionType) {
                            case QuestionType.Text:
                                if(Game.Manager.MoCash < categoryProperties.mocashToCreateTextQuestions) {
                                    AlertController.Instance.AlertNoMoCash("You don't have enough CA$H to create text questions for this topic.");
                                    return;
                                }

                                break;

                            case QuestionType.Image:
                                if(Game.Manager.MoCash < categoryProperties.mocashToCreatePhotoQuestions) {
                                    AlertController.Instance.AlertNoMoCash("You don't have enough CA$H to create photo questions for this topic.");
                                    return;
                                }

                                break;

                            case QuestionType.Video:
                                       if(Game.Manager.MoCash < categoryProperties.mocashToCreateVideoQuestions) {
                                           AlertController.Instance.AlertNoMoCash("You don't have enough CA$H to create video questions for this topic.");
                                           return;
                                       }

                                       break;
                        }
                    
                        UIController.Instance.SetBackButtonToNull();
                        Categories.Manager.SelectCategory(categoryProperties); 
                });
                
        }
        else {
        
            // From any other screen, the alert is opened with true and confirming selects the
            // category with no cost check.
            AlertController.Instance.AlertSelectCategory(categoryProperties, true, questionCreatorController.questionType,
            () => {
                UIController.Instance.SetBackButtonToNull();
                Categories.Manager.SelectCategory(categoryProperties); 
            });
        }


        };

        // The unlock path is considered unless the category is both free and has a zero
        // temporary-unlock cost.
        if(!isOnLimiedTime || !isFree) {
            Debug.Log(categoryProperties.category + " is not free");
            // Only a locked category shows the unlock alert; an unlocked paid one goes straight to
            // selection.
            if(categoryProperties.isLocked == 1) {
                Debug.Log(categoryProperties.category + " is Locked");
                AlertController.Instance.AlertCategory(categoryProperties, (success, message) => {
                    if(!success) {
                        AlertController.Instance.Alert(message, AlertType.BuyMocash);
                    }
                    else {

                        categoryProperties.isLocked = 0;
                        // Cash is deducted locally only when neither an in-app purchase nor an ad
                        // unlock was used; both flags are then cleared for the next unlock.
                        if(!IAP.Manager.isIAP && !Categories.Manager.isadUnlock) {
                            Game.Manager.AddUserMocash(-categoryProperties.mocashToTempUnlock);
                        }

                        IAP.Manager.isIAP = false;
                        Categories.Manager.isadUnlock = false;
                        ((CategoryMenuController)this.Group("Categories")).UpdateMoCashDisplay();

                        // The timer and the "Unlock" animation start only after the success
                        // message is dismissed; the tile is not selected in this path.
                        AlertController.Instance.Alert(message, () => {
                            categoryProperties.InitTimer();
                            animator.SetTrigger("Unlock");
                        });
                    }
                });

                
            }
            else {
                temp();
            }
        }
        else {
            temp();
        }
    }
}
