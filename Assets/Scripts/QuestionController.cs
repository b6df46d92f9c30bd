/*
 * Drives the question panel. InitializeQuestion fills the labels from the current question and
 * user, then downloads the creator's avatar. Answer validates the answers and may hand off to the
 * UI controller. OnAnswer, OnHideQuestionAndAnswer, OnShowResult and the OnBackFrom handlers take
 * a completion Action and animate the QA and result groups. Question images and videos are shown
 * by coroutines that save the current back-button callback in backToQuestion and restore it when
 * the preview or comment wall closes, so that field is shared by several methods. The back field
 * is swapped between the two OnBackFrom handlers so that BackToCategory animates out whichever
 * screen is currently showing.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;

public class QuestionController : SelectableGroup, ITweenableGroup
{
    public GameObject imagePreview;
    public Image image;

    [SerializeField]
    private Text questionCreator;

    [SerializeField]
    private Text questionLabel;
    [SerializeField]
    private Image profilePic;

    [SerializeField]
    private RectTransform previewContainer;

    [SerializeField]
    private GameObject closeButton;

    [SerializeField]
    private Scrollbar scrollBar;

    [SerializeField]
    private ScrollRect scrollrect;

    [SerializeField]
    private Sprite defaultProfilePic;

    /// <summary>
    /// Base of the shared link: PostToFeed appends "?data=", the question id, a comma and a hash
    /// code to it.
    /// </summary>
    public string facebookShareLink = "http://questionshare.example";

    [SerializeField]
    private Text mocash;

    [SerializeField]
    private Text followers;

    [SerializeField]
    private Text displayName;

    public QuestionModel question;

    [SerializeField]
    private CanvasGroup saveButton;

    [SerializeField]
    private Text saveQuestionLabel;

    /// <summary>
    /// Set true only after LoadImage succeeds, so RepeatMedia can reuse the sprite instead of
    /// downloading again; Answer resets it so each new question downloads its own image.
    /// </summary>
    private bool imageLoaded;

    public Button mocashButton;

    /// <summary>
    /// youwon and mocashEarned are written by AssignResults and read by YouWon, which credits the
    /// amount once and then clears the flag.
    /// </summary>
    private bool youwon;

    private int mocashEarned;

    /// <summary>
    /// Reads whatever question the Categories manager currently holds, so the current question must
    /// be set before this runs.
    /// </summary>
    public void InitializeQuestion()
    {
        question = Categories.Manager.GetCurrentQuestion();
        questionLabel.text = question.question;

        // Resets to the default avatar first, so the previous creator's picture is not shown while
        // the new one downloads or if the download fails.
        profilePic.sprite = defaultProfilePic;
        profilePic.SetNativeSize();

        if (!string.IsNullOrEmpty(question.creatorUserName))
        {
            questionCreator.text = question.creatorUserName;
        }
        else
        {
            questionCreator.text = "Anonymous";
        }

        // The scrollbar appears only for texts longer than 203 characters: a 250-character
        // question shows it, a 203-character or empty one hides it.
        if (!string.IsNullOrEmpty(questionLabel.text))
        {
            if (questionLabel.text.ToCharArray().Length > 203)
            {
                scrollBar.gameObject.SetActive(true);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }
        else
        {
            scrollBar.gameObject.SetActive(false);
        }
        questionLabel.rectTransform.anchoredPosition = new Vector2(20f, 0f);

        // SetScrollVal runs a quarter second later and also starts the avatar download, so the
        // profile picture never begins loading before that delay.
        Invoke("SetScrollVal", .25f);

        // A question already saved as a favorite hides the save button entirely. Otherwise the
        // button is restored and relabelled "Save", because OnFavotite may have changed the label
        // to "Saved" for an earlier question.
        if (question.isFavorite)
        {
            saveButton.interactable = false;
            saveButton.alpha = 0;
        }
        else
        {
            saveButton.interactable = true;
            saveButton.alpha = 1;
            saveQuestionLabel.text = "Save";
        }

        // Falls back to the username when no display name is set.
        displayName.text = (!string.IsNullOrEmpty(User.current.displayName)) ? User.current.displayName : User.current.username;


        followers.text = UnitsUtility.ConvertNumber(User.current.follower);

        mocash.text = UnitsUtility.ConvertNumber(Game.Manager.MoCash);


    }

    /// <summary>
    /// Shows the given question in this panel (the deep-linked question).
    /// </summary>
    public void SetQuestion(QuestionModel questionModel)
    {
        // List.Find passes null when no category id matches. The category and question are handed
        // to the manager before InitializeQuestion reads GetCurrentQuestion, and the object is
        // activated before the enable sequence plays.
        Categories.Manager.SetCurrentCategory(Categories.Manager.categories.Find(c => c.id == questionModel.category.id), questionModel);
        gameObject.SetActive(true);
        InitializeQuestion();
        PlaySequence(EnableObjects);
    }

    /// <summary>
    /// Editor-only helper that logs the label's character count, the same count the 203-character
    /// scrollbar rule uses.
    /// </summary>
    [ContextMenu("CountCharacters")]
    public void CountCharacters()
    {
        Debug.Log(questionLabel.text.ToCharArray().Length + string.Empty);
    }

    public void SetScrollVal()
    {
        scrollBar.value = 1f;
        LoadUserImage();
    }

    public void LoadUserImage()
    {
        if (question != null)
        {
            if (!string.IsNullOrEmpty(question.creatorProfileImage))
            {
                // A failed download or a missing texture leaves the default avatar in place
                // without any alert.
                this.LoadUrl(question.creatorProfileImage, null, delegate(WWW w)
                {
                    if (string.IsNullOrEmpty(w.error))
                    {
                        if (w.texture != null)
                        {
                            // Builds a sprite covering the whole texture with a centred pivot at
                            // 300 pixels per unit.
                            var sp = Sprite.Create(w.texture, new Rect(0.0f, 0.0f, w.texture.width, w.texture.height), new Vector2(0.5f, 0.5f), 300f);
                            profilePic.sprite = sp;
                            profilePic.SetNativeSize();
                            var sizeDelta = profilePic.rectTransform.sizeDelta;
                            // If either side exceeds the limit, both sides are forced to 66x69: a
                            // 200x200 native size becomes 66x69, and so does 50x80, so the aspect
                            // ratio is not kept.
                            if (sizeDelta.x > 66 || profilePic.rectTransform.sizeDelta.y > 69)
                            {
                                profilePic.rectTransform.sizeDelta = new Vector2(66,69);
                            }
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Once a second, copies the Categories menu's mocash text into this panel while the object
    /// stays active.
    /// </summary>
    IEnumerator IUpdate()
    {
        while (gameObject.activeSelf)
        {
            yield return new WaitForSeconds(1f);
            mocash.text = ((CategoryMenuController)this.Group("Categories")).moCash.text;
        }
    }

    void OnEnable()
    {
        StartCoroutine(IUpdate());
    }

    void OnDisable()
    {
        StopCoroutine(IUpdate());
    }

    void OnApplicationPause(bool ispause)
    {
        // On resume, the native activity indicator is hidden.
        if (!ispause)
        {
            Handheld.StopActivityIndicator();
        }
    }

    /// <summary>
    /// Questions without an image or video need at least three answers, while media questions need
    /// only one. For example, a text question with two answers shows the malformed alert, and an
    /// image question with one answer proceeds.
    /// </summary>
    public void Answer()
    {
        imageLoaded = false;
        if (string.IsNullOrEmpty(question.imageURL) && string.IsNullOrEmpty(question.videoURL))
        {
            int answerCount = 0;
            if (question.answers != null)
            {
                answerCount = question.answers.Count;
            }
            if (answerCount < 3)
            {
                AlertController.Instance.Alert("This question is malformed.\nPlease conctact the moderator.");
                Debug.Log("This question is malformed.\nPlease conctact the moderator.");
            }
            else
            {
                UIController.Instance.OnAnswerQuestion();
                Debug.Log("OnAnswerQuestion");
            }
        }
        else
        {
            int answerCount = 0;
            if (question.answers != null)
            {
                answerCount = question.answers.Count;
            }
            if (answerCount == 0)
            {
                AlertController.Instance.Alert("This question is malformed.\nPlease conctact the moderator.");
                Debug.Log("This question is malformed.\nPlease conctact the moderator.");
            }
            else
            {
                // Restores the back callback saved in backToQuestion before moving on, then clears
                // it so a later close does not restore a stale callback.
                UIController.Instance.SetBackButton(backToQuestion);
                UIController.Instance.OnAnswerQuestion();
                backToQuestion = null;
            }
        }
		// Refreshes the label from the value stored under the "mocash" key, defaulting to 0.
		mocash.text = UnitsUtility.ConvertNumber(SecurePlayerPrefs.GetInt("mocash", 0));
    }

    public override void EnableObjects()
    {
        // Runs the base enable first, then locks the mocash button until the user has finished the
        // tutorial.
        base.EnableObjects();
        if (!User.current.is_tutorial_done)
        {
            mocashButton.interactable = false;
        }
        else
        {
            mocashButton.interactable = true;
        }
    }

    /// <summary>
    /// Started by name so that the loading overlay's cancel action can stop it with
    /// StopCoroutine("LoadImage"). Back is disabled during the download, and the cancel action
    /// restores the saved callback and hides the preview.
    /// </summary>
    IEnumerator LoadImage()
    {
        backToQuestion = UIController.Instance.GetOnBackButtonCallback();
        UIController.Instance.SetBackButtonToNull();

        UIController.Instance.OnLoading(true, ()=> {
            UIController.Instance.SetBackButton(backToQuestion);
            StopCoroutine("LoadImage");
            imagePreview.SetActive(false);
        });
        
        // The preview object is opened immediately, but its image is made transparent and the
        // container and close button are hidden until the download finishes.
        OpenImagePreview();
        image.color = new Color(255, 255, 255, 0);
        closeButton.SetActive(false);
        previewContainer.gameObject.SetActive(false);
        WWW w = new WWW(question.imageURL);
        // Yields one frame at a time until the request completes.
        while (!w.isDone)
        {
            yield return null;
        }

        UIController.Instance.OffLoading();

        if (string.IsNullOrEmpty(w.error))
        {
            previewContainer.gameObject.SetActive(true);
            closeButton.SetActive(true);
            Texture2D tex = w.texture;
            // Compresses the downloaded texture in memory before it is wrapped in a sprite.
            tex.Compress(false);
            image.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            image.SetNativeSize();
            // The display size comes from AspectRatio.Resize, given the sprite, the webview's
            // screen width and 500. The container is 10 units larger on each axis, so a 400x300
            // image gets a 410x310 frame.
            Vector2 newSize = AspectRatio.Resize(image.sprite, AskSteveUIWebview.screenWidth, 500);
            image.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, newSize.x);
            image.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, newSize.y);
            image.color = new Color(255, 255, 255, 255);

            previewContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x + 10f);
            previewContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y + 10f);
            // While the preview is open, back closes it; the callback that was active is kept in
            // backToQuestion for CloseImagePreview.
            backToQuestion = UIController.Instance.GetOnBackButtonCallback();
            UIController.Instance.SetBackButton(CloseImagePreview);
            previewingMedia = true;
            imagePreview.SetActive(true);
            imageLoaded = true;
        }
        else
        {
            // On a failed download, the saved back callback is restored and the preview is hidden.
            UIController.Instance.SetBackButton(backToQuestion);
            imagePreview.SetActive(false);
        }
    }

    public void OpenImagePreview()
    {
        imagePreview.SetActive(true);
    }

    /// <summary>
    /// A question with both a video and an image starts both paths. The image is downloaded only
    /// the first time; later calls reopen the already loaded sprite.
    /// </summary>
    public void RepeatMedia()
    {
        if (!string.IsNullOrEmpty(question.videoURL))
        {
            previewingMedia = true;
            StartCoroutine("LoadVideo");
        }
        if (!string.IsNullOrEmpty(question.imageURL))
        {
            if (!imageLoaded)
            {
                StartCoroutine("LoadImage");
            }
            else
            {
                backToQuestion = UIController.Instance.GetOnBackButtonCallback();
                UIController.Instance.SetBackButton(CloseImagePreview);
                previewingMedia = true;
                imagePreview.SetActive(true);
            }
        }
    }

    public void CloseImagePreview()
    {
        // When no media preview was active, closing continues to the answer screen with the saved
        // back callback. Otherwise closing only restores that callback. In both cases the preview
        // is hidden and the flag cleared.
        if (!previewingMedia)
        {
            UIController.Instance.SetBackButton(backToQuestion);
            UIController.Instance.OnAnswerQuestion();
            backToQuestion = null;
        }
        else
        {
            UIController.Instance.SetBackButton(backToQuestion);
        }
        imagePreview.SetActive(false);
        previewingMedia = false;
    }

    bool previewingMedia;

    /// <summary>
    /// When this is not a repeat (previewingMedia false), the current back callback is held and
    /// back is disabled for one yield; then the answer screen opens with that callback before the
    /// movie plays. A repeat skips straight to playback.
    /// </summary>
    IEnumerator LoadVideo()
    {
        Action backAction = null;
        if (!previewingMedia)
        {
            backAction = UIController.Instance.GetOnBackButtonCallback();
            UIController.Instance.SetBackButtonToNull();
        }

        var name = question.videoURL.Split('/')[question.videoURL.Split('/').Length - 1];
        string fullPath = Application.persistentDataPath + "/" + name;

        // Yields once before switching screens and starting the movie.
        yield return new WaitForSeconds(0);

        if (!previewingMedia)
        {
            UIController.Instance.SetBackButton(backAction);
            UIController.Instance.OnAnswerQuestion();
        }
        Handheld.PlayFullScreenMovie(
        question.videoURL, 
        Color.black, 
        FullScreenMovieControlMode.Full, 
        FullScreenMovieScalingMode.None);
        previewingMedia = false;
        StopCoroutine("LoadVideo");
    }

    /// <summary>
    /// Locks the repeat button, plays this panel out, and gives the question to the QA group. After
    /// the callback, a question with media animates the repeat button back in and unlocks it only
    /// when that animation completes. Afterwards back routes to OnBackFromQA.
    /// </summary>
    public void OnAnswer(Action callback)
    {
        ((QAController)this.Group("QA")).repeatButton.GetComponent<Button>().interactable = false;

        PlaySequenceReverse(delegate
        {
            ((QAController)this.Group("QA")).AssignQuestion(question, delegate
            {
                callback.Invoke();

                if (!string.IsNullOrEmpty(question.videoURL) || !string.IsNullOrEmpty(question.imageURL))
                {
                    ((QAController)this.Group("QA")).repeatButton.Play(delegate
                    {
                        ((QAController)this.Group("QA")).repeatButton.GetComponent<Button>().interactable = true;
                    }, "oncomplete");
                }
            });
            back = OnBackFromQA;
        });
    }

    Action<Action> back;
    Action backToQuestion;

    /// <summary>
    /// Calls whichever back handler was set last. It is null until OnAnswer or OnShowResult has
    /// completed, so this must only run after one of them.
    /// </summary>
    public void BackToCategory(Action callback)
    {
        back.Invoke(callback);
    }

    /// <summary>
    /// Shows the result group, then makes back route to OnBackFromQAResult.
    /// </summary>
    public void OnShowResult(Action callback)
    {
        // the answers were already animated out (and destroyed) by OnHideQuestionAndAnswer
        ((QAResultController)this.Group("QAResult")).PlaySequence(delegate
        {
            callback.Invoke();
            back = OnBackFromQAResult;
        });
    }

    Action currentBack;

    public void YouWon()
    {
        // Runs only while the tutorial is unfinished and at step 1. It advances the step to 2,
        // posts ftue=1 with the stored access token to the tutorial endpoint (only logging the
        // reply), then plays the fourth tutorial group, whose callback returns to the main menu.
        Action fTue = delegate ()
        {
            if (!User.current.is_tutorial_done)
            {
                if (FTUETutorial.ftue_tutorialIndex == 1)
                {
                    FTUETutorial.ftue_tutorialIndex = 2;

                    var url = Api.Instance.GetURLEndpoint("tutorial");

                    WWWForm form = new WWWForm();
                    form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
                    form.AddField("ftue", 1);
                    new WWWExt(url, form, (WWW w) =>
                    {
                        if (!string.IsNullOrEmpty(w.error))
                        {
                            Debug.Log(w.error);
                        }
                        else
                        {
                            Debug.Log(w.text);
                        }
                    });
                    var ftue4 = ((FTUETutorial)this.Group("FTUE-Tutorial4"));
                    ftue4.SetCallback(delegate ()
                    {
                        UIController.Instance.ResultToMainMenu();
                    });
                    this.Group("FTUE-Tutorial4").PlaySequence(delegate
                    {

                    });
                }
            }
        };

        // With a win, the earned mocash is credited, both mocash labels are updated, the cash
        // particle and one of two sounds play (each with a 0.5 chance), and the result screen
        // unlocks only after the earn alert is dismissed.
        if (youwon)
        {
            Game.Manager.AddUserMocash(mocashEarned);
            ((CategoryMenuController)this.Group("Categories")).moCash.text = UnitsUtility.ConvertNumber(Game.Manager.MoCash) + string.Empty;
            mocash.text = UnitsUtility.ConvertNumber(Game.Manager.MoCash) + string.Empty;
            this.PlayParticle("Cash");
            if (UnityEngine.Random.Range(0f, 1f) < .5f)
            {
                Audio.Manager.PlaySfx("SFX/Big Balla");
            }
            else
            {
                Audio.Manager.PlaySfx("SFX/That's Your Money");
            }
            AlertController.Instance.AlertEarnMoCash(mocashEarned, delegate
            {
                ((QAResultController)this.Group("QAResult")).canvasGroup.interactable = true;
                fTue.Invoke();
            });
            // Cleared so a second call cannot credit the same reward again.
            youwon = false;
        }
        else
        {
            ((QAResultController)this.Group("QAResult")).canvasGroup.interactable = true;
            fTue.Invoke();
        }
    }

    private void ShowAd()
    {
    }

    /// <summary>
    /// Locks the repeat button and animates the QA group out. After the callback, the repeat button
    /// is reversed only for questions with media, matching OnAnswer.
    /// </summary>
    public void OnHideQuestionAndAnswer(Action callback)
    {
        ((QAController)this.Group("QA")).repeatButton.GetComponent<Button>().interactable = false;
        ((QAController)this.Group("QA")).AnimateOut(delegate
        {
            callback.Invoke();
            if (!string.IsNullOrEmpty(question.videoURL) || !string.IsNullOrEmpty(question.imageURL))
            {
                ((QAController)this.Group("QA")).repeatButton.PlayReverse();
            }
        });
    }

    /// <summary>
    /// Fills the result statistics, records the reward and keeps the result screen non-interactable
    /// until YouWon unlocks it.
    /// </summary>
    public void AssignResults(AnswerResponseModel response)
    {
        ((QAResultController)this.Group("QAResult")).SetStatistic(response);

        // Marks a loss when any other answer's percent is at least the user's answer percent: with
        // the user at 40% and another answer at 40%, won becomes false.
        var won = true;
        foreach (var item in response.statistics)
        {
            if (item.percent >= response.userHasAnswered.percent)
            {
                if (item.answerId != response.userHasAnswered.answerId)
                {
                    won = false;
                    break;
                }
            }
        }

        // The bonus then sets the flag on its own: a bonus of 50 gives won true and mocashEarned
        // 50, and a bonus of 0 gives won false.
        if (response.mocashBonus == 0)
        {
            won = false;
        }
        else
        {
            won = true;
        }

        Debug.Log("Did Won CA$H:" + won + "\n response.mocashBonus:"+response.mocashBonus);
        mocashEarned = response.mocashBonus;

        youwon = won;

        ((QAResultController)this.Group("QAResult")).canvasGroup.interactable = false;
        UIController.Instance.OnShowResults();
    }

    /// <summary>
    /// Shows the statistics with no reward step: the mocash label is refreshed from stored prefs
    /// and the result screen stays locked.
    /// </summary>
    public void AssignResultsDirectly(AnswerResponseModel response)
    {
        mocash.text = UnitsUtility.ConvertNumber(SecurePlayerPrefs.GetInt("mocash", 0));
        ((QAResultController)this.Group("QAResult")).SetStatistic(response);
        ((QAResultController)this.Group("QAResult")).canvasGroup.interactable = false;
        UIController.Instance.OnShowResultsDirectly();
    }

    public void DisableAnswers()
    {
        ((QAController)this.Group("QA")).DisableObjects();
    }

    /// <summary>
    /// Back handler used while results are showing; it plays the result group out and then runs the
    /// callback.
    /// </summary>
    public void OnBackFromQAResult(Action callback)
    {
        var qaresult = ((QAResultController)this.Group("QAResult"));
        qaresult.PlaySequenceReverse(callback);
    }

    /// <summary>
    /// Back handler used while answers are showing; it mirrors OnHideQuestionAndAnswer.
    /// </summary>
    public void OnBackFromQA(Action callback)
    {
        ((QAController)this.Group("QA")).repeatButton.GetComponent<Button>().interactable = false;

        ((QAController)this.Group("QA")).AnimateOut(delegate
        {
            callback.Invoke();
            if (!string.IsNullOrEmpty(question.videoURL) || !string.IsNullOrEmpty(question.imageURL))
            {
                ((QAController)this.Group("QA")).repeatButton.PlayReverse();
            }
        });
    }
    
    public void ReportQuestion()
    {
        // Taps are ignored while the UI is mid-transition; the same guard is used in OnBack and
        // PlayAgain.
        if (UIController.Instance.inTransition)
        {
            return;
        }
        UIController.Instance.OnReport(question);
    }

    public void OnBack()
    {
        if (UIController.Instance.inTransition)
        {
            return;
        }
        UIController.Instance.OnBack();
    }

    public void PlayAgain()
    {
       // Play again is also blocked until the tutorial is finished.
       if(UIController.Instance.inTransition || !User.current.is_tutorial_done)
        {
            return;
        }
        UIController.Instance.PlayAgain();
    }

	[ContextMenu("PostToFeed")]
    public void PostToFeed()
    {
        // The feed post uses the category image as its picture. new Uri throws if that URL is not
        // absolute.
        var mediaSource = string.Empty;

        var pictureSource = question.category.imageURL;



        Dictionary<string, string[]> FeedProperties = new Dictionary<string, string[]>();
        FeedProperties.Add("question", new string[]
        {
            question.question
        });

        // When logged out, the user logs in with read and publish permissions first, and the post
        // is built only if the login returns no error and the session is then logged in. Otherwise
        // the post is built at once with the same link and fields.
        if (!AskSteveFacebook.IsLoggedIn)
        {
            AskSteveFacebook.Login(Game.Manager.facebookReadPermissions, delegate(AskSteveFBResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.Log(result.Error);
                    AlertController.Instance.Alert("oops..something went wrong!", delegate
                    {
                    });
                }
                else
                {
                    if (AskSteveFacebook.IsLoggedIn)
                    {
                        // The link's data parameter is the question id, a comma and the hash code
                        // of a newly created object.
                        Uri link = new Uri(string.Concat(new object[]
                        {
                            this.facebookShareLink,
                            "?data=",
                            this.question.id,
                            ",",
                            new object().GetHashCode()
                        }));
                        Uri pictureUri = new Uri(pictureSource);
                        AskSteveFacebook.Feed(string.Empty, link, "Ask Steve", "Topic:" + this.question.category.category.ToUpper(), this.question.question, pictureUri, mediaSource, string.Empty, string.Empty,question.category.category, FeedProperties, delegate(bool success, string message)
                        {
                            Debug.Log(string.Concat(new object[]
                            {
                                "success:",
                                success,
                                "\n",
                                message
                            }));
                            if (success)
                            {
                                AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
                            }
                        });
                    }
                }
            }, Game.Manager.facebookPublishPermissions);
        }
        else
        {
            Uri link = new Uri(string.Concat(new object[]
            {
                this.facebookShareLink,
                "?data=",
                this.question.id,
                ",",
                new object().GetHashCode()
            }));
            Uri pictureUri = new Uri(pictureSource);
            AskSteveFacebook.Feed(string.Empty, link, "Ask Steve", "Topic:" + this.question.category.category.ToUpper(), this.question.question, pictureUri, mediaSource, string.Empty, string.Empty,question.category.category, FeedProperties, delegate(bool success, string message)
            {
                Debug.Log(string.Concat(new object[]
                {
                    "success:",
                    success,
                    "\n",
                    message
                }));
                if (success)
                {
                    AlertController.Instance.Alert("Shared successfully to your Facebook timeline.");
                }
            });
        }
    }

    /// <summary>
    /// Fetches the user profile and a 200x200 profile picture; User.current is replaced and both
    /// are saved only when both calls return usable results.
    /// </summary>
    void GetAskSteveFBProfile()
    {
        User.GetProfile(null, delegate (IApiSuccess s)
        {
            if(s.Response() != null)
            {
                AskSteveFacebook.GetProfilePic(200, 200, delegate (Texture2D tex, string error)
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        if (tex != null)
                        {
                            User.current = (ASUserObject)s.Response();
                            User.SaveProfile();
                            User.SaveProfilePic(tex, AskSteveFacebook.UserId);
                        }
                    }
                });
            }
        }, delegate (IApiError error)
        {
            if(error.Response() != null)
            {
                AlertController.Instance.Alert(error.Response().ToString());
            }
        });
    }

    /// <summary>
    /// Saves the active back callback and disables back while the result closes and the comment
    /// wall opens; once the wall is open, back closes it.
    /// </summary>
    public void OnComments()
    {
        backToQuestion = UIController.Instance.GetOnBackButtonCallback();
        UIController.Instance.SetBackButtonToNull();

        ((QAResultController)this.Group("QAResult")).CloseResult(()=> {
            ((CommentWallController)this.Group("CommentWall")).OpenCommentWall(question.id.ToString(), ()=> {
                UIController.Instance.SetBackButton(CloseComments);
            });
        });
    }

    /// <summary>
    /// Disables back during the reverse animation, reopens the result and then restores the
    /// callback that OnComments saved.
    /// </summary>
    public void CloseComments()
    {
        UIController.Instance.SetBackButtonToNull();
        this.Group("CommentWall").PlaySequenceReverse(delegate
        {
            ((QAResultController)this.Group("QAResult")).OpenResult(()=> {
                UIController.Instance.SetBackButton(backToQuestion);
            });
        });
    }

    public void OnProfile()
    {
        // Does nothing for questions with no creator id.
        if (string.IsNullOrEmpty(question.creatorUserID))
        {
            return;
        }
        ((UserPopUpController)this.Group("ProfilePopUp")).LoadUser(question.creatorUserID);
    }

    bool isSavingQuestion;

    public void OnFavotite()
    {
        // The flag blocks a second save request while one is in flight. It is cleared only after
        // the success alert, a zero id or an error alert has been handled.
        if (isSavingQuestion) {
            return;
        }

        isSavingQuestion = true;

        currentBack = UIController.Instance.GetOnBackButtonCallback();
        UIController.Instance.SetBackButtonToNull();
        UIController.Instance.OnLoading();

        // Each save request adds a new request component to this object.
        var reqFavQues = gameObject.AddComponent<RequestUserFavoriteQuestionController>();
        reqFavQues.Favorite(question.id.ToString(), (IApiSuccess success) => 
        {
            if (success.Response() != null)
            {
                Debug.Log("Success:" + success.Response());

                var fav = ((FavoriteModel)success.Response());
                // A non-zero favorite id means the save took: the button is locked, the question
                // is marked favorite and relabelled "Saved". A zero id only restores back and
                // loading without any message.
                if (fav.id != 0)
                {
                    Debug.Log(fav.id);

                    this.saveButton.GetComponent<Button>().interactable = false;
                    question.isFavorite = true;
                    this.saveQuestionLabel.text = "Saved";
                    UIController.Instance.SetBackButton(currentBack);
                    AlertController.Instance.Alert("Question is now saved.", ()=> 
                    {
                        isSavingQuestion = false;
                        UIController.Instance.OffLoading();
                    });
                }
                else
                {
                    UIController.Instance.SetBackButton(currentBack);
                    isSavingQuestion = false;
                    UIController.Instance.OffLoading();
                }

            }
        }, (IApiError error) => {

            // On an error with a response body, the server's message is shown, and the flag and
            // loading overlay clear when the alert closes.
            if(error.Response() != null)
            {
                ErrorModel err = (ErrorModel)error.Response();
                UIController.Instance.SetBackButton(currentBack);

                AlertController.Instance.Alert(err.message, ()=>{
                    isSavingQuestion = false;
                    UIController.Instance.OffLoading();
                });
            }
            
        });
    }
}
