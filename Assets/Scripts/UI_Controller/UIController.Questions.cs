/*
 * Runs the UIController screen changes around the category list, asking and answering questions,
 * results, the dilemma screen, question creation and the shop. Each method first checks the
 * current state, and often inTransition. It disables input on the groups involved, then chains
 * tween and animator callbacks: the leaving screen plays in reverse, the Animator trigger named
 * after nextState fires, and the target screen plays in. Objects are re-enabled,
 * UpdateStateCallback is called and onBack is assigned only in the last callback. The fields
 * state, nextState, previousState, inTransition, onBack and onCompleteTransition carry the flow
 * between these methods. User.current.is_tutorial_done and FTUETutorial.ftue_tutorialIndex decide
 * whether a tutorial overlay plays out first and whether a back action is offered.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using static Categories;
using AskSteve;

public partial class UIController : MonoBehaviour
{
    #region UI EVENTS
    /// <summary>
    /// Menu options to categories.
    /// </summary>
    void MenuOptionToSteveCategories()
    {
        // Acts only from the menu options screen; in any other state nothing is touched.
        if (state != UIState.MenuOptions)
            return;

        // Both groups stop taking input before any animation starts; the categories are re-enabled
        // only in the last callback of CategoriesIn.
        this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
        this.Group<CategoryMenuController>("Categories").DisableObjects();

        // Deferred so it can run either at once or after a tutorial overlay finishes. The menu
        // options reverse and the categories entry start together, and menu options is deactivated
        // only when its own reverse ends.
        System.Action animateToCategories = () =>
        {
            this.Group<MenuOptionsController>("MenuOptions").PlaySequenceReverse(() =>
            {
                this.Group<MenuOptionsController>("MenuOptions").gameObject.SetActive(false);
            });
            CategoriesIn(OnMenuOptions);
        };

        // Hidden at once, without an animation.
        this.Group<LetsGetStartedController>("LetsGetStarted").gameObject.SetActive(false);

        // With the tutorial unfinished, the move happens only at tutorial step 1, after
        // FTUE-Tutorial1 plays out in reverse.
        if (!User.current.is_tutorial_done)
        {
            if (FTUETutorial.ftue_tutorialIndex == 1)
            {
                this.Group<FTUETutorial>("FTUE-Tutorial1").PlaySequenceReverse(() =>
                {
                    animateToCategories();
                });
            }
        }
        else {
            animateToCategories();
        }

    }

    /// <summary>
    /// Brings the categories in, as ShopToCategories does; once the tutorial is done, back goes to the given screen.
    /// </summary>
    void CategoriesIn(System.Action back)
    {
        // The group is activated first so its animations can run, and its objects and scrolling
        // stay off until the whole chain below completes.
        this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);
        this.Group<CategoryMenuController>("Categories").DisableObjects();
        this.Group<CategoryMenuController>("Categories").EnableScrolling(false);
        // Three animations run one after another, each started from the previous one's completion
        // callback: the group canvas with the "onstart" argument, the group's own sequence, then
        // the back button.
        this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
        {
            this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
            {
                backButton.Play(() =>
                {
                    this.Group<CategoryMenuController>("Categories").EnableObjects();
                    this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                    // State is updated only once everything is back on. While the tutorial is
                    // unfinished, onBack keeps whatever it held before this call.
                    UpdateStateCallback();
                    if (User.current.is_tutorial_done)
                    {
                        onBack = back;
                    }
                });
            });
        }, "onstart");
    }

    #region Ask Question
    /// <summary>
    /// Close Ask question event.
    /// </summary>
    void CloseAskQuestion()
    {
        // Runs only while a question is being asked.
        if (state != UIState.OnAskQuestion)
            return;

        // Categories input stays blocked through the whole close; the innermost callback turns it
        // back on.
        this.Group<CategoryMenuController>("Categories").DisableObjects();

        // Order of the close: question group reverse, avatar reverse, back button reverse,
        // animator transition, then the categories return. Each step waits for the previous step's
        // completion callback.
        this.Group<TweenableGroup>("Question").PlaySequenceReverse(() =>
        {
            avatarController.PlayReverse((int)AvatarAnimation.Avatar, () =>
            {
                backButton.PlayReverse(() =>
                {
                    // Stored rather than run now. The work that follows the animator transition
                    // lives in onCompleteTransition, and it is assigned before the trigger below
                    // is set.
                    onCompleteTransition = () =>
                    {
                        this.Group<CategoryMenuController>("Categories").DisableObjects();
                        this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

                        // After the category selection view is back and the back button has played
                        // in, the categories regain input and scrolling, and the question group is
                        // deactivated.
                        this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
                        {
                            backButton.Play(() =>
                            {
                                this.Group<CategoryMenuController>("Categories").EnableObjects();
                                this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                                this.Group<QuestionController>("Question").gameObject.SetActive(false);

                                UpdateStateCallback();

                                // Back from the categories now leads to the menu options.
                                onBack = OnMenuOptions;
                            });
                        });
                    };

                    // The trigger name is the enum member's name. For example, nextState equal to
                    // UIState.OnStevesCategories sets the trigger "OnStevesCategories". nextState
                    // is not assigned in this method, so it must already hold the destination.
                    anim.SetTrigger(nextState.ToString());
                });
            });
        });
    }
    #endregion
    #region Answer Question
    /// <summary>
    /// Close Answer question event.
    /// </summary>
    void CloseAnswerQuestion()
    {
        // Same return path as CloseAskQuestion, except that the question group leaves through
        // BackToCategory instead of the sequence and avatar reverses, and the categories are not
        // disabled before it starts.
        if (state != UIState.OnAnswerQuestion)
            return;

        this.Group<QuestionController>("Question").BackToCategory(() =>
        {
            backButton.PlayReverse(() =>
            {
                onCompleteTransition = () =>
                {
                    this.Group<CategoryMenuController>("Categories").DisableObjects();
                    this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

                    this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
                    {
                        backButton.Play(() =>
                        {
                            this.Group<CategoryMenuController>("Categories").EnableObjects();
                            this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                            this.Group<QuestionController>("Question").gameObject.SetActive(false);

                            UpdateStateCallback();
                            onBack = OnMenuOptions;
                        });
                    });
                };

                // Uses whatever nextState the navigation that led here left in place.
                anim.SetTrigger(nextState.ToString());
            });
        });
    }
    #endregion
    #region Answer Results
    /// <summary>
    /// Close Answer results event.
    /// </summary>
    void CloseAnswerResult()
    {
        if (state != UIState.OnAnswerResults)
            return;

        // From the results screen the avatar's head animation is reversed before the question
        // group goes back.
        this.Group<CategoryMenuController>("Categories").DisableObjects();
        avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
        {
            this.Group<QuestionController>("Question").BackToCategory(() =>
            {
                // Unlike CloseAnswerQuestion, the back button is not reversed first; the callback
                // is stored straight after BackToCategory completes.
                onCompleteTransition = () =>
                {
                    this.Group<CategoryMenuController>("Categories").DisableObjects();
                    this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

                    this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
                    {
                        backButton.Play(() =>
                        {
                            this.Group<CategoryMenuController>("Categories").EnableObjects();
                            this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                            this.Group<QuestionController>("Question").gameObject.SetActive(false);

                            UpdateStateCallback();
                            onBack = OnMenuOptions;
                        });
                    });
                };

                anim.SetTrigger(nextState.ToString());
            });
        });
    }

    /// <summary>
    /// Closes the results without any avatar or question-group animation; only the animator
    /// transition and the categories return run.
    /// </summary>
    public void ClosePlayAgain()
    {
        if (state != UIState.OnAnswerResults)
            return;

        // Set here, unlike in CloseAnswerResult, so the trigger below targets the categories state
        // whatever nextState held before.
        nextState = UIState.OnStevesCategories;
        this.Group<CategoryMenuController>("Categories").DisableObjects();
        onCompleteTransition = () =>
        {
            this.Group<CategoryMenuController>("Categories").DisableObjects();
            this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

            this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
            {
                backButton.Play(() =>
                {
                    this.Group<CategoryMenuController>("Categories").EnableObjects();
                    this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                    this.Group<QuestionController>("Question").gameObject.SetActive(false);

                    UpdateStateCallback();
                    onBack = OnMenuOptions;
                });
            });

        };
        anim.SetTrigger(nextState.ToString());
    }

    /// <summary>
    /// Replays the current category instead of returning to the list. No state, nextState or onBack
    /// is changed here; control passes to Manager.PlayCategoryAgain once the question group is
    /// back.
    /// </summary>
    public void PlayAgain()
    {
        if (state != UIState.OnAnswerResults)
            return;

        avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
        {
            this.Group<QuestionController>("Question").BackToCategory(() =>
            {
                Manager.PlayCategoryAgain();
            });
        });
    }
    #endregion 
    #region Close Deliema
    /// <summary>
    /// Close your dilema
    /// </summary>
    void YourDilemaToCategories()
    {
        // Runs only from the dilemma screen.
        if (state != UIState.OnYourDilemma)
            return;

        this.Group<YourDilemmaController>("YourDilemma").DisableObjects();
        this.Group<CategoryMenuController>("Categories").DisableObjects();

        // The back button reverses first. Then the dilemma reverse and the categories entry start
        // together, and CategoriesIn makes back from the categories return to the dilemma screen.
        System.Action animateToCategories = () =>
        {
            backButton.PlayReverse(() =>
            {
                this.Group<YourDilemmaController>("YourDilemma").PlaySequenceReverse(() =>
                {
                    this.Group<YourDilemmaController>("YourDilemma").gameObject.SetActive(false);
                });
                CategoriesIn(OnYourDilemma);
            });
        };

        // With the tutorial unfinished, this happens only at tutorial step 2, after FTUE-Tutorial6
        // reverses. OnYourDilemma gates FTUE-Tutorial5 on the same step number.
        if (!User.current.is_tutorial_done)
        {
            if (FTUETutorial.ftue_tutorialIndex == 2)
            {
                this.Group<FTUETutorial>("FTUE-Tutorial6").PlaySequenceReverse(() =>
                {
                    animateToCategories();
                });

            }
        }
        else {
            animateToCategories();
        }
    }
    #endregion
    #region Close Creating Question
    /// <summary>
    /// Close Create question.
    /// </summary>
    void CreateQuestionToCategories()
    {
        // Accepts any of the three question-creation states.
        if (state != UIState.OnTextQuestion && state != UIState.OnPhotoQuestion && state != UIState.OnVideoQuestion)
            return;

        this.Group<CategoryMenuController>("Categories").DisableObjects();

        // Both are called, but their guards cover disjoint states (text against photo or video),
        // so for a given state only one of them goes on.
        CloseTextQuestion();
        CloseMediaUploader();
    }
    /// <summary>
    /// Close the text question.
    /// </summary>
    void CloseTextQuestion()
    {
        if (state != UIState.OnTextQuestion)
            return;

        // Only the creator's input is disabled here; when called through
        // CreateQuestionToCategories, the categories were already disabled.
        this.Group<QuestionCreatorController>("Question Creator").DisableObjects();

        // Normal path once the tutorial is done. The categories return, the producer image gives
        // way to the camera man, the creator is deactivated and its fields reset, and back leads
        // to the dilemma screen.
        System.Action toCategories = () =>
        {
            this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
            {
                backButton.Play(() =>
                {
                    producerImage.gameObject.SetActive(false);
                    cameraMan.gameObject.SetActive(true);
                    this.Group<CategoryMenuController>("Categories").EnableObjects();
                    this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                    UpdateStateCallback();
                    this.Group<QuestionCreatorController>("Question Creator").gameObject.SetActive(false);
                    this.Group<QuestionCreatorController>("Question Creator").ResetFields();
                    onBack = OnYourDilemma;
                });
            });
        };

        // Tutorial path: marks tutorial step 3 locally, reports progress to the server and reloads
        // the user profile. It then returns through the categories straight to the menu options
        // instead of setting onBack.
        System.Action toMainMenu = () =>
        {
            FTUETutorial.ftue_tutorialIndex = 3;
            string endPoint = Api.Instance.GetURLEndpoint("tutorial");
            // The form carries the stored access token and the value 2 in the ftue field.
            WWWForm form = new WWWForm();
            form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
            form.AddField("ftue", 2);
            // The loading indicator stays on from here until the profile reload calls back.
            OnLoading();
            WWWExt wwwUpdateTutorial_1 = new WWWExt(endPoint, form, (www) =>
            {
                // The response is only logged, and the flow below continues whether the request
                // failed or not.
                if (!String.IsNullOrEmpty(www.error))
                {
                    NorviviaDebugger.DebugLog(www.error, this, "CloseTextQuestion");
                }
                else
                {
                    NorviviaDebugger.DebugLog(www.text, this, "CloseTextQuestion");
                }
                // The profile reload runs after either outcome of the request. The loading
                // indicator is hidden first, then the categories come back and OnMenuOptions is
                // called.
                User.InitProfile(error =>
                {
                    OffLoading();
                    this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
                    {
                        backButton.Play(() =>
                        {
                            producerImage.gameObject.SetActive(false);
                            cameraMan.gameObject.SetActive(true);
                            this.Group<CategoryMenuController>("Categories").EnableObjects();
                            this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                            UpdateStateCallback();
                            this.Group<QuestionCreatorController>("Question Creator").gameObject.SetActive(false);
                            this.Group<QuestionCreatorController>("Question Creator").ResetFields();
                            OnMenuOptions();
                        });
                    });

                });

            });
        };

        // The choice between the two paths is made when the stored callback runs, so it reads
        // is_tutorial_done at that later moment, not now.
        this.Group<TweenableGroup>("Question Creator").PlaySequenceReverse(() =>
        {
            onCompleteTransition = () =>
            {
                if (User.current.is_tutorial_done)
                {
                    toCategories();
                }
                else
                {
                    toMainMenu();
                }
            };
            anim.SetTrigger(nextState.ToString());
        });
    }
    /// <summary>
    /// Close the media uploader.
    /// </summary>
    void CloseMediaUploader()
    {
        if (state != UIState.OnPhotoQuestion && state != UIState.OnVideoQuestion)
            return;

        // The back button reverses first, and only then is the uploader disabled and reversed. The
        // animator trigger fires after the uploader's reverse completes.
        backButton.PlayReverse(() =>
        {
            this.Group<MediaUploadController>("MediaUploader").DisableObjects();

            this.Group<MediaUploadController>("MediaUploader").PlaySequenceReverse(() =>
            {
                onCompleteTransition = () =>
                {
                    // Same return as the text path: the camera man comes back, the categories
                    // regain input and scrolling, and back leads to the dilemma screen.
                    this.Group<CategoryMenuController>("Categories").OnBackToCategorySeletion(() =>
                    {
                        backButton.Play(() =>
                        {
                            producerImage.gameObject.SetActive(false);
                            cameraMan.gameObject.SetActive(true);
                            UpdateStateCallback();
                            this.Group<MediaUploadController>("MediaUploader").gameObject.SetActive(false);
                            this.Group<QuestionCreatorController>("Question Creator").gameObject.SetActive(false); // opened over the media by MediaUploadController.Next
                            this.Group<QuestionCreatorController>("Question Creator").ResetFields();
                            this.Group<CategoryMenuController>("Categories").EnableObjects();
                            this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                            onBack = OnYourDilemma;
                        });
                    });

                };
                anim.SetTrigger(nextState.ToString());
            });

        });
    }
    #endregion
    #region Close Steve's Shop
    /// <summary>
    /// CLose the shop
    /// </summary>
    void ShopToCategories()
    {
        if (state != UIState.OnShop)
            return;
        // Menu options input is blocked too and is re-enabled together with the categories at the
        // very end.
        this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
        this.Group<ShopController>("Shop").DisableObjects();
        backButton.PlayReverse(() =>
        {
            // The shop reverse and the categories entry run side by side. The shop is deactivated
            // when its own reverse ends, whatever the categories chain is doing.
            this.Group<ShopController>("Shop").PlaySequenceReverse(() =>
            {
                this.Group<ShopController>("Shop").gameObject.SetActive(false);
            });
            this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);
            this.Group<CategoryMenuController>("Categories").DisableObjects();
            this.Group<CategoryMenuController>("Categories").EnableScrolling(false);
            this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
            {
                this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
                {
                    backButton.Play(() =>
                    {
                        this.Group<CategoryMenuController>("Categories").EnableObjects();
                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                        this.Group<CategoryMenuController>("Categories").EnableScrolling(true);
                        UpdateStateCallback();
                        // Back from the categories then leads to the menu options.
                        onBack = OnMenuOptions;
                    });
                });
            }, "onstart");
        });
    }
    #endregion
    #endregion

    #region NAVIGATE METHODS
    /// <summary>
    /// Ons the ask question.
    /// </summary>
    public void OnAskQuestion()
    {
        // Ignored during a transition or when a question is already being asked.
        if (inTransition || state == UIState.OnAskQuestion)
            return;

        nextState = UIState.OnAskQuestion;
        // inTransition stays true until the last callback of either branch below. onBack is
        // cleared so no earlier back action stays assigned in the meantime.
        inTransition = true;
        onBack = null;
        // Hides the loading indicator before the transition starts.
        OffLoading();

        // Only two source states have a path. From the categories, the back button reverses and an
        // animator transition runs before the avatar plays. From the results screen, the avatar
        // animation starts directly, with no trigger.
        switch (state)
        {
            case UIState.OnStevesCategories:
                backButton.PlayReverse(() =>
                {
                    this.Group<CategoryMenuController>("Categories").DisableObjects();
                    onCompleteTransition = () =>
                    {
                        avatarController.Play((int)AvatarAnimation.Avatar, () =>
                        {
                            this.Group<QuestionController>("Question").gameObject.SetActive(true);
                            // The question is set up and its input switched off before its entry
                            // sequence, and input returns only after the back button is in.
                            this.Group<QuestionController>("Question").InitializeQuestion();
                            this.Group<QuestionController>("Question").DisableObjects();
                            this.Group<QuestionController>("Question").PlaySequence(() =>
                            {
                                backButton.Play(() =>
                                {
                                    UpdateStateCallback();
                                    this.Group<QuestionController>("Question").EnableObjects();
                                    this.Group<QuestionController>("Question").SetScrollVal();
                                    this.Group<QuestionController>("Question").LoadUserImage();
                                    // During the tutorial, onBack stays null from the clear above.
                                    if (User.current.is_tutorial_done)
                                    {
                                        onBack = OnStevesCategories;
                                    }
                                    inTransition = false;
                                });
                            });
                        });
                    };
                    anim.SetTrigger(nextState.ToString());
                });
                break;
            case UIState.OnAnswerResults:
                avatarController.Play((int)AvatarAnimation.Avatar, () =>
                {
                    this.Group<QuestionController>("Question").gameObject.SetActive(true);
                    this.Group<QuestionController>("Question").InitializeQuestion();
                    this.Group<QuestionController>("Question").DisableObjects();
                    this.Group<QuestionController>("Question").PlaySequence(() =>
                    {
                        backButton.Play(() =>
                        {
                            UpdateStateCallback();
                            this.Group<QuestionController>("Question").EnableObjects();
                            this.Group<QuestionController>("Question").SetScrollVal();
                            this.Group<QuestionController>("Question").LoadUserImage();
                            // From the results screen, back goes to the categories whatever the
                            // tutorial progress.
                            onBack = OnStevesCategories;
                            inTransition = false;
                        });
                    });
                });
            break;
        };
    }

    /// <summary>
    /// Ons the answer question.
    /// </summary>
    public void OnAnswerQuestion()
    {
        // Ignored during a transition or when already answering.
        if (inTransition || state == UIState.OnAnswerQuestion)
            return;

        nextState = UIState.OnAnswerQuestion;
        inTransition = true;
        onBack = null;

        this.Group<QuestionController>("Question").DisableObjects();

        // Chain: back button reverse, avatar reverse, the question group's answer view, then the
        // back button plays in.
        backButton.PlayReverse(() =>
        {
            avatarController.PlayReverse((int)AvatarAnimation.Avatar, () =>
            {
                this.Group<QuestionController>("Question").OnAnswer(() =>
                {
                    backButton.Play(() =>
                    {
                        // The back target follows where the question came from: saved questions,
                        // created questions, otherwise the categories once the tutorial is done.
                        // During the tutorial with neither source, onBack stays null.
                        if (previousState == UIState.OnSavedQuestions)
                        {
                            onBack = AnswerQuestionToSavedQuestion;
                        }
                        else if (previousState == UIState.OnCreatedQuestions)
                        {
                            onBack = AnswerQuestionToCreatedQuestion;
                        }
                        else if (User.current.is_tutorial_done)
                        {
                            onBack = OnStevesCategories;
                        }
                        UpdateStateCallback();

                    });
                });
            });
        });
    }

    /// <summary>
    /// Ons the show results.
    /// </summary>
    public void OnShowResults()
    {
        if (inTransition || state == UIState.OnAnswerResults)
            return;

        nextState = UIState.OnAnswerResults;
        // Copied now so the callbacks below see the previous state as it was at the call, not
        // whatever previousState holds when they run.
        UIState temp_previousState = previousState;
        inTransition = true;
        onBack = null;

        backButton.PlayReverse(() =>
        {
            this.Group<QuestionController>("Question").OnHideQuestionAndAnswer(() =>
            {
                avatarController.Play((int)AvatarAnimation.Head, () =>
                {
                    this.Group<QuestionController>("Question").OnShowResult(() =>
                    {

                        // Compared with OnAnswerQuestion, answered questions are one more source
                        // with their own back action.
                        if (temp_previousState == UIState.OnSavedQuestions)
                        {
                            onBack = AnswerResultToSavedQuestion;
                        }
                        else if (temp_previousState == UIState.OnCreatedQuestions)
                        {
                            onBack = AnswerResultToCreatedQuestion;
                        }
                        else if(temp_previousState == UIState.OnAnsweredQuestion)
                        {
                            onBack = AnswerResultToAnsweredQuestion;
                        }
                        else if (User.current.is_tutorial_done)
                        {
                            onBack = OnStevesCategories;
                        }

                        // YouWon runs after onBack is set and before the state update.
                        this.Group<QuestionController>("Question").YouWon();

                        UpdateStateCallback();
                    });
                });
            });
        });
    }

    /// <summary>
    /// Shows the results without hiding a question or reversing the back button first.
    /// </summary>
    public void OnShowResultsDirectly()
    {
        if (inTransition || state == UIState.OnAnswerResults)
            return;

        nextState = UIState.OnAnswerResults;
        // Fixed to OnAnsweredQuestion, so the branch below picks AnswerResultToAnsweredQuestion.
        UIState temp_previousState = UIState.OnAnsweredQuestion;
        inTransition = true;
        onBack = null;
        avatarController.Play((int)AvatarAnimation.Head, () =>
        {
            this.Group<QuestionController>("Question").OnShowResult(() =>
            {

                if (temp_previousState == UIState.OnSavedQuestions)
                {
                    onBack = AnswerResultToSavedQuestion;
                }
                else if (temp_previousState == UIState.OnCreatedQuestions)
                {
                    onBack = AnswerResultToCreatedQuestion;
                }
                else if (temp_previousState == UIState.OnAnsweredQuestion){
                    onBack = AnswerResultToAnsweredQuestion;
                }
                else
                {
                    onBack = OnStevesCategories;
                }

                this.Group<QuestionController>("Question").YouWon();
                UpdateStateCallback();
            });

        });
    }

    /// <summary>
    /// Ons the your delima.
    /// </summary>
    public void OnYourDilemma()
    {
        if (inTransition || state == UIState.OnYourDilemma)
            return;

        nextState = UIState.OnYourDilemma;
        inTransition = true;
        onBack = null;

        // From menu options, the dilemma is animated in here; from the categories, the work moves
        // to SteveCategoriesToYourDilemma.
        switch (state)
        {
            case UIState.MenuOptions:
                this.Group<MenuOptionsController>("MenuOptions").DisableObjects();
                // The menu options reverse and the dilemma entry start together. The dilemma
                // objects are disabled before its sequence plays.
                System.Action animateToYourDilemma = () =>
                {
                    this.Group<MenuOptionsController>("MenuOptions").PlaySequenceReverse(() =>
                    {
                        this.Group<MenuOptionsController>("MenuOptions").gameObject.SetActive(false);
                    });
                    this.Group<YourDilemmaController>("YourDilemma").gameObject.SetActive(true);
                    this.Group<YourDilemmaController>("YourDilemma").DisableObjects();
                    this.Group<YourDilemmaController>("YourDilemma").PlaySequence(() =>
                    {
                        // UpdateState: state OnYourDilemma, then its buttons (or FTUE-Tutorial6)
                        backButton.Play(() => UpdateState(nextState.ToString(), null));
                    });
                };

                // During the tutorial, the move happens only at step 2, after FTUE-Tutorial5
                // reverses.
                if (!User.current.is_tutorial_done)
                {
                    if (FTUETutorial.ftue_tutorialIndex == 2)
                    {
                        this.Group<FTUETutorial>("FTUE-Tutorial5").PlaySequenceReverse(() =>
                        {
                            animateToYourDilemma();
                        });
                    }
                }
                else {
                    animateToYourDilemma();
                }

                break;

            case UIState.OnStevesCategories:
                SteveCategoriesToYourDilemma();
                break;
        }
    }
    /// <summary>
    /// Steve categories to your dilemma.
    /// </summary>
    void SteveCategoriesToYourDilemma()
    {
        // Runs only from the categories screen.
        if (state != UIState.OnStevesCategories)
            return;

        this.Group<CategoryMenuController>("Categories").DisableObjects();
        this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

        backButton.PlayReverse(() =>
        {
            // The categories canvas reverses while the dilemma plays in. Its tweeners are reset
            // before the group is deactivated.
            this.Group<CategoryMenuController>("Categories").groupCanvas.PlayReverse(() =>
            {
                this.Group<CategoryMenuController>("Categories").ResetTweeners();
                this.Group<CategoryMenuController>("Categories").gameObject.SetActive(false);
            });
            this.Group<YourDilemmaController>("YourDilemma").gameObject.SetActive(true);
            this.Group<YourDilemmaController>("YourDilemma").DisableObjects();
            this.Group<YourDilemmaController>("YourDilemma").PlaySequence(() =>
            {
                backButton.Play(() =>
                {
                    this.Group<YourDilemmaController>("YourDilemma").EnableObjects();
                    // Menu options input is switched on here as well.
                    this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                    UpdateStateCallback();
                    onBack = OnMenuOptions;
                });
            });
        });

    }
    /// <summary>
    /// Selects the type of the question.
    /// </summary>
    /// <param name="questionType">Question type.</param>
    public void SelectQuestionType(int questionType) // 0 - text, 1- img,  2 - vid
    {
        // The int is cast directly to the enum. Per the trailing note, 1 gives QuestionType.Image,
        // and OnCreateQuestion later opens the media path for it. A value outside the enum's named
        // members matches none of OnCreateQuestion's cases.
        this.Group<QuestionCreatorController>("Question Creator").questionType = (QuestionType)questionType;
        OnStevesCategories();
    }


    /// <summary>
    /// Raises the create question event.
    /// </summary>
    public void OnCreateQuestion()
    {
        if (inTransition)
            return;

        // Creation screens already open are left alone.
        if (inTransition || state == UIState.OnPhotoQuestion || state == UIState.OnTextQuestion || state == UIState.OnVideoQuestion)
            return;

        inTransition = true;
        onBack = null;

        this.Group<YourDilemmaController>("YourDilemma").DisableObjects();

        // The type stored by SelectQuestionType picks both nextState and the opening method. Image
        // and video share OnMediaQuestion and differ only in nextState, which later drives the
        // animator trigger.
        switch (this.Group<QuestionCreatorController>("Question Creator").questionType)
        {
            case QuestionType.Text:
                nextState = UIState.OnTextQuestion;

                OnTextQuestion();
                break;
            case QuestionType.Image:
                nextState = UIState.OnPhotoQuestion;

                OnMediaQuestion();
                break;
            case QuestionType.Video:
                nextState = UIState.OnVideoQuestion;

                OnMediaQuestion();
                break;
        }
    }
    #endregion

    /// <summary>
    /// The producer image replaces the camera man only when createCatgory exists and its category
    /// is exactly "On-Air", compared case-sensitively. A null createCatgory, a null or empty
    /// category, or other text such as "on-air" shows the camera man.
    /// </summary>
    public void CheckCategoryIfOnAIR()
    {
        if(Manager.createCatgory != null)
        {
            if (!String.IsNullOrEmpty(Manager.createCatgory.category))
            {
                if (Manager.createCatgory.category == "On-Air")
                {
                    producerImage.gameObject.SetActive(true);
                    cameraMan.gameObject.SetActive(false);
                }
                else
                {
                    producerImage.gameObject.SetActive(false);
                    cameraMan.gameObject.SetActive(true);
                }
            }
            else
            {
                producerImage.gameObject.SetActive(false);
                cameraMan.gameObject.SetActive(true);
            }
        }
        else
        {
            producerImage.gameObject.SetActive(false);
            cameraMan.gameObject.SetActive(true);
        }
    }

}
