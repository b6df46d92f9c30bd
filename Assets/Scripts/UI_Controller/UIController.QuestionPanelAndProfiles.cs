/*
 * Brings the question panel and profile panels on screen by chaining animation callbacks, each
 * step starting only when the previous animation reports completion. The question-panel paths
 * share one pattern: play the outgoing panel in reverse, activate and play the Categories group,
 * select the question there, store the final step in onCompleteTransition, then fire the
 * OnAskQuestion animator trigger. That final step plays the question panel in, re-enables input,
 * sets onBack and clears inTransition. Error paths (categories still failing to load, a failed
 * stats request) restore a back action and clear inTransition instead of animating. ShowProfile
 * builds the callback that a profile load reports back to, and keeps viewedProfile and
 * previousStates in step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalsaLio.MiniJSON;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Runs UpdateStateCallback first on every call. A user who has finished the tutorial gets the
    /// YourDilemma group enabled and a working back button leading to the menu options. A user
    /// still in the tutorial is handled only at tutorial step 2; any other step leaves the panel
    /// and the back button as they are.
    /// </summary>
    private void UpdateState(string stateName, System.Action transitionMethod, bool animateBack = true)
    {
        UpdateStateCallback();
        if (AskSteve.User.current.is_tutorial_done)
        {
            this.Group<YourDilemmaController>("YourDilemma").EnableObjects();
            backButton.GetComponent<Button>().interactable = true;
            onBack = () => { OnMenuOptions(); };
        }
        else
        {
            // Only step 2 of the first-run tutorial is handled; other step indexes fall through
            // with no change.
            if (FTUETutorial.ftue_tutorialIndex == 2)
            {
                var yourDilemma = this.Group<YourDilemmaController>("YourDilemma");

                // take note: enable first the yourDilemma button so that quick taps won't cause it to not transition to the proper state
                yourDilemma.EnableButton(0);
                // The dilemma objects are enabled and the back button made non-interactable only
                // after the FTUE-Tutorial6 sequence finishes, so the user cannot back out of this
                // tutorial step.
                this.Group("FTUE-Tutorial6").PlaySequence(() =>
                {
                    yourDilemma.EnableObjects();
                    backButton.GetComponent<Button>().interactable = false;
                });
            } // end of IF statement; FTUEIndex == 2
        } // end of IF-ELSE statement; user is not a tutorial done
    } // end of UpdateState()

    /// <summary>
    /// save the question from backend; this is different from AskQuestion();
    /// </summary>
    /// <param name="category"></param>
    /// <param name="questionModel"></param>
    void SaveQuestion(CategoryProperty category, QuestionModel questionModel)
    {
        // Order matters: the avatar head animation reverses, then CreatedQuestions plays out, and
        // only then is Categories activated and played in. This keeps the two panels from
        // animating over each other.
        avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
        {
            this.Group<CreatedQuestionsController>("CreatedQuestions").PlaySequenceReverse(() =>
            {
                // Categories is activated before its canvas and sequence are played, since the
                // animations below run on it.
                this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);

                // transition non-related elements
                this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
                {
                    this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
                    {
                        // go to question panel state
                        this.Group<CategoryMenuController>("Categories").OnSelectedSavedQuestion(category, questionModel, () =>
                        {
                            // The closure is stored before the trigger at the end of this block is
                            // fired, so it is already set when the transition to the question
                            // panel completes.
                            onCompleteTransition = () =>
                            {
                                avatarController.Play((int)AvatarAnimation.Avatar, () =>
                                {
                                    this.Group<QuestionController>("Question").gameObject.SetActive(true);
                                    // InitializeQuestion fills the panel, then DisableObjects
                                    // blocks taps while the intro sequence plays; EnableObjects in
                                    // the final callback gives input back.
                                    this.Group<QuestionController>("Question").InitializeQuestion();
                                    this.Group<QuestionController>("Question").DisableObjects();

                                    this.Group("Question").PlaySequence(() =>
                                    {
                                        backButton.Play(() =>
                                        {
                                            // Per the note in ShowSavedQuestionsQuestionPanel,
                                            // this updates previousState; it runs only once the
                                            // back button has finished animating in.
                                            UpdateStateCallback();
                                            this.Group<CreatedQuestionsController>("CreatedQuestions").gameObject.SetActive(false);
                                            this.Group<QuestionController>("Question").EnableObjects();
                                            this.Group<CategoryMenuController>("Categories").DisableObjects();
                                            this.Group<QuestionController>("Question").SetScrollVal();
                                            this.Group<QuestionController>("Question").LoadUserImage();
                                            // Back from this question panel returns to the
                                            // created-questions list.
                                            onBack = ()=>{BackToCreatedQuestions();};
                                            // inTransition is cleared last, after every group is
                                            // enabled or disabled, so no new transition can start
                                            // while the panel is still being set up.
                                            inTransition = false;
                                        }, "oncomplete");
                                    });
                                });
                            }; // end of onComplete call

                            anim.SetTrigger(UIState.OnAskQuestion.ToString()); //*action: TransitionTo Question Panel
                        });
                    }); // end of Categories.PlaySequence()
                }, "onstart"); // end of Categories.groupCanvas.Play()
            }); // end of CreatedQuestions.PlaySequenceReverse()
        }); // end of avatarController.PlayReverse()
    } // end of SaveQuestion()

    /// <summary>
    /// display the newly created question from backend; this is different from SaveQuestion();
    /// </summary>
    /// <param name="category"></param>
    /// <param name="questionModel"></param>
    void AskQuestion(CategoryProperty category, QuestionModel questionModel)
    {
        // The question is selected in Categories straight away, with no outro of CreatedQuestions
        // and no intro of Categories. Only the final question-panel step matches SaveQuestion,
        // including deactivating CreatedQuestions and pointing back to it.
        this.Group<CategoryMenuController>("Categories").OnSelectedSavedQuestion(category, questionModel, () =>
        {
            onCompleteTransition = () =>
            {
                avatarController.Play((int)AvatarAnimation.Avatar, () =>
                {
                    this.Group<QuestionController>("Question").gameObject.SetActive(true);
                    this.Group<QuestionController>("Question").InitializeQuestion();
                    this.Group<QuestionController>("Question").DisableObjects();

                    this.Group("Question").PlaySequence(() =>
                    {
                        backButton.Play(() =>
                        {
                            UpdateStateCallback();
                            this.Group<CreatedQuestionsController>("CreatedQuestions").gameObject.SetActive(false);
                            this.Group<QuestionController>("Question").EnableObjects();
                            this.Group<CategoryMenuController>("Categories").DisableObjects();
                            this.Group<QuestionController>("Question").SetScrollVal();
                            this.Group<QuestionController>("Question").LoadUserImage();
                            onBack = ()=>{BackToCreatedQuestions();};
                            inTransition = false;
                        }, "oncomplete");
                    });
                });
            };

            anim.SetTrigger(UIState.OnAskQuestion.ToString()); //*action: TransitionTo Question Panel
        });
    } // end of AskQuestion()

    /// <summary>
    /// from the menu options, checks that the categories finished loading, then shows the saved questions panel
    /// </summary>
    private void ShowSavedQuestions()
    {
        // The transition is built here but runs only after the category check below succeeds.
        System.Action animate = () =>
        {
            this.Group<MenuOptionsController>("MenuOptions").PlaySequenceReverse(() =>
            {
                this.Group<MenuOptionsController>("MenuOptions").gameObject.SetActive(false);
            });

            // The SavedQuestion sequence starts at once, in parallel with the MenuOptions reverse
            // above, rather than waiting for it to end.
            this.Group<SavedQuestionController>("SavedQuestion").PlaySequence(() =>
            {
                avatarController.Play((int)AvatarAnimation.Head, () =>
                {
                    backButton.Play(() =>
                    {
                        this.Group<SavedQuestionController>("SavedQuestion").EnableObjects();
                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                        // Saved questions are loaded only after the panel's objects are enabled
                        // and the back button has played in.
                        this.Group<SavedQuestionController>("SavedQuestion").LoadAllSavedQuestions();
                        UpdateStateCallback();
                        onBack = () => { OnMenuOptions(); };
                    }, "oncomplete");
                });
            }); // end of SavedQuestion.PlaySequence()
        }; // end of animate

        // While categories are still loading, a call with isLoading true returns without doing
        // anything; the transition runs only on a call reporting isLoading false.
        Categories.Manager.CheckIfStillLoading((categoryError, isLoading) =>
        {
            if (isLoading) { return; }
            // Only an error that also carries a non-null Response counts as a failure; an error
            // object with a null Response falls through to the animation.
            if (categoryError != null && categoryError.Response() != null)
            {
                // On failure the user stays on the menu options: back leads to OnLetsGetStarted,
                // the transition guard is cleared, the loading overlay is hidden and the menu
                // buttons are re-enabled.
                onBack = () => { OnLetsGetStarted(); };
                inTransition = false;
                AlertController.Instance.Alert(categoryError.Response().ToString()); //*alert
                OffLoading();
                this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                return;
            }
            animate();
        });
    } // end of ShowSavedQuestions()

    /// <summary>
    /// checks that the categories finished loading, then shows the question selected from the feed
    /// </summary>
    private void ShowStevesCategory(CategoryProperty latestCategory, QuestionModel question, QuestionModel oldQuestion)
    {
        // Uses the same loading and error gate as ShowSavedQuestions, but on failure it re-enables
        // the feed panel instead of the menu options.
        Categories.Manager.CheckIfStillLoading((categoryError, isLoading) =>
        {
            if (isLoading) { return; }
            if (categoryError != null && categoryError.Response() != null)
            {
                onBack = () => { OnLetsGetStarted(); };
                inTransition = false;
                AlertController.Instance.Alert(categoryError.Response().ToString()); //*alert
                OffLoading();
                this.Group<FeedController>("FeedPanel").EnableObjects();
                return;
            }
            // The arguments are reordered to fit DisplayFeedCallback's (category, oldQuestion,
            // question) parameter order.
            DisplayFeedCallback(latestCategory, oldQuestion, question);
        });
    }
    /// <summary>
    /// do animation that transitions from the feed panel to the question panel
    /// </summary>
    /// <param name="latestCategory">Latest category.</param>
    /// <param name="oldQuestion">Old question.</param>
    /// <param name="question">Question.</param>
    private void DisplayFeedCallback(CategoryProperty latestCategory, QuestionModel oldQuestion, QuestionModel question)
    {
        // The back button animates out first; the feed panel starts its reverse only when that
        // completes.
        backButton.PlayReverse(() =>
        {

            this.Group("FeedPanel").PlaySequenceReverse(() =>
            {
                this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);

                this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
                {
                    this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
                    {
                        // Only question (not oldQuestion) is passed to the Categories selection.
                        this.Group<CategoryMenuController>("Categories").OnSelectedSavedQuestion(latestCategory, question, () =>
                        {
                            onCompleteTransition = () =>
                            {
                                avatarController.Play((int)AvatarAnimation.Avatar, () =>
                                {
                                    this.Group<QuestionController>("Question").gameObject.SetActive(true);
                                    this.Group<QuestionController>("Question").InitializeQuestion();
                                    this.Group<QuestionController>("Question").DisableObjects();

                                    this.Group("Question").PlaySequence(() =>
                                    {
                                        backButton.Play(() =>
                                        {
                                            UpdateStateCallback();
                                            // The feed panel is deactivated only after the
                                            // question panel is fully shown. Unlike the other
                                            // paths, no user image is loaded here, and back leads
                                            // to OnStevesCategories.
                                            this.Group<FeedController>("FeedPanel").gameObject.SetActive(false);
                                            this.Group<QuestionController>("Question").EnableObjects();
                                            this.Group<CategoryMenuController>("Categories").DisableObjects();
                                            this.Group<QuestionController>("Question").SetScrollVal();

                                            onBack = () => { OnStevesCategories(); };
                                            inTransition = false;
                                        }, "oncomplete");
                                    });
                                });
                            }; // end of .onCompleteTransition

                            anim.SetTrigger(UIState.OnAskQuestion.ToString()); //*action: TransitionTo Question Panel
                        });
                    }); // end of Categories.PlaySequence()
                }, "onstart"); // end of Categories.groupCanvas.Play()
            }); // end of FeedPanel.PlaySequenceReverse()
        },"oncomplete"); // end of backButton.PlayReverse()
    }
    

    /// <summary>
    /// Fetches the answer statistics for questionModel before any animation starts; the transition
    /// to the question panel runs only after the response parses successfully. tempBack is restored
    /// as the back action whenever the request or the server reports an error.
    /// </summary>
    private void ShowAnsweredQuestionQuestionPanel(CategoryProperty category, QuestionModel questionModel, AnswerResponseModel answerResponse, System.Action tempBack)
    {
        // Filled by loadStats and attached to answerResponse before success is invoked.
        List<AnswerStatisticsModel> statisticModels = new List<AnswerStatisticsModel>();
        // Defined ahead of loadStats, which invokes it after the statistics are attached to
        // answerResponse.
        System.Action success = () =>
        {
            // Input on the answered-questions list is blocked as soon as the stats arrive, before
            // the back button starts reversing.
            this.Group<AnsweredQuestionsController>("AnsweredQuestions").DisableObjects();

            backButton.PlayReverse(() =>
            {
                avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
                {
                    this.Group<AnsweredQuestionsController>("AnsweredQuestions").PlaySequenceReverse(() =>
                    {
                        this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);
                        // Categories is shown with its objects disabled and scrolling off, because
                        // it only passes through on the way to the question panel.
                        this.Group<CategoryMenuController>("Categories").DisableObjects();
                        this.Group<CategoryMenuController>("Categories").EnableScrolling(false);

                        this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
                        {
                            this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
                            {
                                this.Group<CategoryMenuController>("Categories").OnSelectedSavedQuestion(category, questionModel, () =>
                                {
                                    // This final step plays no avatar or question-panel sequence:
                                    // it shows the panel with its objects disabled and fills in
                                    // the fetched results directly.
                                    onCompleteTransition = () =>
                                    {
                                        this.Group<QuestionController>("Question").gameObject.SetActive(true);

                                        this.Group<QuestionController>("Question").DisableObjects();
                                        inTransition = false;

                                        this.Group<QuestionController>("Question").AssignResultsDirectly(answerResponse);

                                        this.Group<AnsweredQuestionsController>("AnsweredQuestions").gameObject.SetActive(false);
                                        // The question model is assigned after
                                        // AssignResultsDirectly, so that call runs before the
                                        // panel's question is set.
                                        this.Group<QuestionController>("Question").question = questionModel;
                                    }; // end of onCompleteTransition

                                    anim.SetTrigger(UIState.OnAskQuestion.ToString()); //*action: TransitionTo Question Panel

                                });
                            });// end of Categories.PlaySequence()
                        }, "onstart"); // end of Categories.groupCanvas.Play()
                    }); // end of AnsweredQuestions.PlaySequenceReverse()
                }); // end of avatarController.PlayReverse()
            }, "oncomplete"); // end of backButton.PlayReverse()
        }; // end of success
        System.Action<WWW> loadStats = (results) =>
        {
            // A transport error from the WWW request resets nextState, clears the guard, restores
            // tempBack, hides the loading overlay and shows the error text.
            if (!string.IsNullOrEmpty(results.error))
            {
                nextState = UIState.None;
                inTransition = false;
                onBack = tempBack;

                OffLoading();
                AlertController.Instance.Alert(results.error); //*alert
            }
            else
            {
                var jsonString = results.text;
                Dictionary<string, object> deserializedJsonObject = new Dictionary<string, object>();
                // MiniJSON returns a plain object; the `as` cast yields null when the top-level
                // JSON is not an object, and in that case neither branch below runs.
                deserializedJsonObject = Json.Deserialize(jsonString) as Dictionary<string, object>;
                if (deserializedJsonObject != null)
                {
                    // A server-side "error" key is handled like a transport error, but the alert
                    // shows the value of that key.
                    if (deserializedJsonObject.ContainsKey("error"))
                    {
                        OffLoading();
                        jsonString = deserializedJsonObject["error"].ToString();
                        nextState = UIState.None;
                        inTransition = false;
                        onBack = tempBack;
                        AlertController.Instance.Alert(jsonString); //*alert
                    }
                    else if (deserializedJsonObject.ContainsKey("statistics"))
                    {
                        // Each "statistics" entry is read by key; a missing key throws
                        // KeyNotFoundException and a non-numeric value throws FormatException from
                        // int.Parse or float.Parse.
                        OffLoading();
                        List<object> answers = new List<object>();
                        answers = deserializedJsonObject["statistics"] as List<object>;
                        if (answers != null)
                        {
                            for (int n = 0; n < answers.Count; n++)
                            {
                                Dictionary<string, object> ans = new Dictionary<string, object>();
                                ans = answers[n] as Dictionary<string, object>;
                                AnswerStatisticsModel mod = new AnswerStatisticsModel();
                                mod.answer = ans["answer"].ToString();
                                mod.answerId = int.Parse(ans["answer_id"].ToString());
                                mod.points = int.Parse(ans["points"].ToString());
                                mod.total = int.Parse(ans["total"].ToString());
                                mod.percent = float.Parse(ans["percent"].ToString());

                                statisticModels.Add(mod);

                                // Each entry's total is added to any total answerResponse already
                                // holds. For example, entries with totals 3, 5 and 2 raise a
                                // starting total of 0 to 10.
                                answerResponse.total += mod.total;
                            } // end of FOR loop; answers

                            // The statistics and question id are attached before success runs, so
                            // AssignResultsDirectly receives a complete response.
                            answerResponse.statistics = statisticModels;
                            answerResponse.questionId = questionModel.id;
                            success.Invoke();
                        } // end of IF statement; answers != null
                    } // end of ELSE-IF loop; statistics statement
                } // end of IF-ELSE statement; deserializedJsonObject
            }
        }; // end of loadStats

        // The request starts first and the loading overlay is shown right after; each parse path
        // above that hides it does so with OffLoading.
        AnswersCountManager.LoadAnswerStats(questionModel.id.ToString(), loadStats);
        OnLoading();
    }

    /// <summary>
    /// Follows the same path as SaveQuestion, but leaves from the SavedQuestion panel, reverses the
    /// back button first, and back returns to the saved-questions list.
    /// </summary>
    private void ShowSavedQuestionsQuestionPanel(CategoryProperty category, QuestionModel questionModel)
    {
        backButton.PlayReverse(() =>
        {
            avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
            {
                this.Group<SavedQuestionController>("SavedQuestion").PlaySequenceReverse(() =>
                {
                    this.Group<CategoryMenuController>("Categories").gameObject.SetActive(true);

                    this.Group<CategoryMenuController>("Categories").groupCanvas.Play(() =>
                    {
                        this.Group<CategoryMenuController>("Categories").PlaySequence(() =>
                        {
                            this.Group<CategoryMenuController>("Categories").OnSelectedSavedQuestion(category, questionModel, () =>
                            {
                                onCompleteTransition = () =>
                                {
                                    avatarController.Play((int)AvatarAnimation.Avatar, () =>
                                    {
                                        this.Group<QuestionController>("Question").gameObject.SetActive(true);
                                        this.Group<QuestionController>("Question").InitializeQuestion();
                                        this.Group<QuestionController>("Question").DisableObjects();

                                        this.Group("Question").PlaySequence(() =>
                                        {
                                            backButton.Play(() =>
                                            {
                                                UpdateStateCallback(); //with this, update this.previousState
                                                this.Group<SavedQuestionController>("SavedQuestion").gameObject.SetActive(false);
                                                this.Group<QuestionController>("Question").EnableObjects();
                                                this.Group<CategoryMenuController>("Categories").DisableObjects();
                                                this.Group<QuestionController>("Question").SetScrollVal();
                                                this.Group<QuestionController>("Question").LoadUserImage();
                                                onBack = () => { BackToSavedQuestions(); };
                                                inTransition = false;
                                            }, "oncomplete");
                                        });
                                    });
                                }; // end of onCompleteTransition

                                anim.SetTrigger(UIState.OnAskQuestion.ToString()); //*action: TransitionTo Question Panel
                            });
                        }); // end of Categories.PlaySequence()
                    }, "onstart"); //; end of Categories.groupCanvas.Play()
                }); // end of SavedQuestion.PlaySequenceReverse()
            }); // end of avatarController.PlayReverse()
        }, "oncomplete"); // end of backButton.PlayReverse()
    } // end of ShowSavedQuestionsQuestionPanel()

    /// <summary>
    /// from a listing, transition to the profile panel; the returned callback is called once the profile finished loading
    /// </summary>
    private System.Action<bool, string> ShowProfile(string id, SelectableGroup selectableList, SelectableGroup profile, System.Action<int, System.Action> avatarAnim)
    {
        // Captures the back action in force when the callback is built, so a failed profile load
        // can put it back.
        System.Action storedBackButton = onBack;
        // The listing leaves through the back button reverse, the avatar animation and the list
        // reverse; then the profile plays in and the back button returns.
        System.Action transitionMethod = () =>
        {
            backButton.PlayReverse(() =>
            {
                // avatarAnim is supplied by the caller; OnOtherUserProfile passes
                // avatarController.PlayReverse.
                avatarAnim((int)AvatarAnimation.Head, () =>
                {
                    selectableList.PlaySequenceReverse(() =>
                    {
                        profile.PlaySequence(() =>
                        {
                            backButton.Play(() =>
                            {
                                profile.EnableObjects();
                                UpdateStateCallback();
                                // The listing is deactivated only after the profile is
                                // interactive.
                                selectableList.gameObject.SetActive(false);
                                // viewedProfile and previousStates are always appended together,
                                // so they stay the same length. An id that equals the last viewed
                                // one is not pushed again: with [a], opening a leaves [a], while
                                // opening b gives [a, b] and one more previous state.
                                if (viewedProfile.Count > 0)
                                {
                                    if (viewedProfile[viewedProfile.Count - 1] != id)
                                    {
                                        viewedProfile.Add(id);
                                        previousStates.Add(previousState);
                                    }
                                }
                                else
                                {
                                    viewedProfile.Add(id);
                                    previousStates.Add(previousState);
                                }
                                // Back from a profile returns to the listing it was opened from.
                                onBack = () => { OnBackToListing(); };
                            }, "oncomplete");
                        }); // end of profile.PlaySequence()
                    }, true); // end of selectableList.PlaySequenceReverse()
                }); // end of avatarAnim()
            }, "oncomplete"); // end of backButton.PlayReverse()
        }; // end of transitionMethod

        // The profile loader calls this with its result; on failure the guard is cleared and the
        // captured back action is restored, with no animation.
        return (success, error) =>
        {
            if (success)
            {
                transitionMethod();
            }
            else
            {
                inTransition = false;
                onBack = storedBackButton;
            }
        };
    } // end of ShowProfile()

    /// <summary>
    /// from a listing, transition to the profile of another user
    /// </summary>
    public void OnOtherUserProfile(string id)
    {
        // Ignored while a transition is running or a profile is already showing.
        if (inTransition || state == UIState.OnOtherProfile) return;

        SelectableGroup selectableList = null;
        // The current state picks the listing to animate out. The feed hands off to
        // InboxToOtherUserProfile, and any other state returns with nothing changed.
        switch (state)
        {
            case UIState.OnFollowings: selectableList = this.Group<FollowingPanelController>("Followings"); break;
            case UIState.OnFollowers: selectableList = this.Group<FollowerPanelController>("Followers"); break;
            case UIState.OnUserSearch: selectableList = this.Group<SearchPanelController>("SearchPanel"); break;
            case UIState.OnFriendsList: selectableList = this.Group<FBFriendsList>("FriendsList"); break;
            case UIState.OnCreatedQuestions: selectableList = this.Group<CreatedQuestionsController>("CreatedQuestions"); break;
            case UIState.OnAnsweredQuestion: selectableList = this.Group<AnsweredQuestionsController>("AnsweredQuestions"); break;
            case UIState.OnFeed: InboxToOtherUserProfile(id); return;
            default: return;
        }

        // nextState and inTransition are set before the load starts, so the guard above rejects
        // repeated taps while the profile loads.
        nextState = UIState.OnOtherProfile;
        inTransition = true;
        selectableList.DisableObjects();
        // The profile is activated but kept disabled; ShowProfile enables it once its sequence
        // finishes.
        this.Group<OtherUserProfile>("OtherProfile").gameObject.SetActive(true);
        this.Group<OtherUserProfile>("OtherProfile").DisableObjects();
        this.Group<OtherUserProfile>("OtherProfile").LoadProfile(id, ShowProfile(id, selectableList, this.Group<OtherUserProfile>("OtherProfile"), avatarController.PlayReverse));
    } // end of OnOtherUserProfile()

    /// <summary>
    /// the categories could not be loaded: stay on the menu options
    /// </summary>
    void BackToMenuOptions()
    {
        // Resets the pending state and the transition guard, points back at OnLetsGetStarted and
        // re-enables the menu buttons.
        nextState = UIState.None;
        inTransition = false;
        onBack = OnLetsGetStarted;
        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
    } // end of BackToMenuOptions()
} // end of class UIController
