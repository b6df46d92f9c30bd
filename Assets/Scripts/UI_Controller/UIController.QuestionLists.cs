/*
 * Runs the screen transitions between the question lists (created, answered and saved), the
 * question panel, the profile panels and the search panel. Each public entry point first checks
 * inTransition or the current state. It then records nextState, clears onBack, and disables input
 * on the groups involved. After that it chains animation callbacks, so each step starts only when
 * the previous one reports completion. Returns from the question panel store the rest of the chain
 * in onCompleteTransition and set an animator trigger. The final callback calls
 * UpdateStateCallback, sets the new back target, clears inTransition and deactivates the category
 * and question groups. List screens first make sure categories are loaded through
 * Categories.Manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public partial class UIController : MonoBehaviour {
  #region Events
  /// <summary>
  /// Opens a created question for asking. Both the created list and the category menu lose input
  /// and scrolling first, so nothing can be tapped while the back button animates out. SaveQuestion
  /// receives the category and model only after that reverse animation has finished.
  /// </summary>
  public void OnSelectCreatedQuestion(CategoryProperty category, QuestionModel questionModel) {
    // Every entry point here sets inTransition before it animates, so this check drops a second
    // tap that arrives while a chain is still running.
    if (inTransition) return;

    nextState = UIState.OnAskQuestion;
    inTransition = true;

    // A null onBack keeps the back action from firing into a half-finished transition. The last
    // callback of the chain assigns the new target.
    onBack = null;

    ((CreatedQuestionsController)this.Group("CreatedQuestions")).DisableObjects();

    ((CategoryMenuController)this.Group("Categories")).DisableObjects();
    ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);
    
    backButton.PlayReverse(() => SaveQuestion(category, questionModel), "oncomplete");
  }

  /// <summary>
  /// Returns from the question panel to the created-questions list. The back button hides first,
  /// then the avatar reverses, then the question group reverses. The remaining steps are stored for
  /// later, and the animator trigger is set. The category canvas's reverse uses "onstart", so the
  /// created list starts playing in while the canvas fades out rather than after it.
  /// </summary>
  public void BackToCreatedQuestions() {
    if (inTransition) return;

    nextState = UIState.OnCreatedQuestions;
    inTransition = true;

    onBack = null;

    ((ISelectableGroup)this.Group("Question")).DisableObjects();

    ((CreatedQuestionsController)this.Group("CreatedQuestions")).DisableObjects();

    ((CategoryMenuController)this.Group("Categories")).DisableObjects();
    ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

    backButton.PlayReverse(() =>
      avatarController.PlayReverse((int)AvatarAnimation.Avatar, () =>
        this.Group("Question").PlaySequenceReverse(() => {
          // Only stored here, not run. The close-and-reopen steps wait until something invokes
          // onCompleteTransition after the trigger below is set.
          onCompleteTransition = () => {
            ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
              ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
                ((CreatedQuestionsController)this.Group("CreatedQuestions")).PlaySequence(() =>
                  avatarController.Play((int)AvatarAnimation.Head, () =>
                    backButton.Play(() => {
                      // Called as the first action of the final step, while inTransition is still
                      // true and before the category and question groups are deactivated.
                      UpdateStateCallback();

                      // From any created-list screen, back leads to the user's own profile.
                      onBack = OnUserProfile;
                      inTransition = false;

                      ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                      ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                      ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                    }, "oncomplete")
                  )
                )
              , "onstart")
            );
          };

          // The trigger name is the enum value's name as text, so renaming
          // UIState.OnStevesCategories also renames the trigger the animator must have.
          anim.SetTrigger(UIState.OnStevesCategories.ToString());
        })
      )
    , "oncomplete");
  }

  /// <summary>
  /// Same destination as BackToCreatedQuestions, but it starts from the answer screen. It is gated
  /// on state being OnAnswerQuestion rather than on inTransition. QuestionController.BackToCategory
  /// runs before the back button hides. The category menu's input is disabled inside the deferred
  /// step instead of up front.
  /// </summary>
  public void AnswerQuestionToCreatedQuestion() {
    if (state != UIState.OnAnswerQuestion) return;

    nextState = UIState.OnCreatedQuestions;
    inTransition = true;

    onBack = null;

    ((QuestionController)this.Group("Question")).BackToCategory(() =>
      backButton.PlayReverse(() => {
        // Deferred until onCompleteTransition is invoked after the trigger below. The avatar is
        // not reversed on this path; it only plays the head animation at the end.
        onCompleteTransition = () => {
          ((CategoryMenuController)this.Group("Categories")).DisableObjects();
          ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

          ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
            ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
              ((CreatedQuestionsController)this.Group("CreatedQuestions")).PlaySequence(() =>
                avatarController.Play((int)AvatarAnimation.Head, () =>
                  backButton.Play(() => {
                    UpdateStateCallback();

                    onBack = OnUserProfile;
                    // Clearing the flag last means no other transition can start until the back
                    // button has fully reappeared.
                    inTransition = false;

                    ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                    ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                    ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                  }, "oncomplete")
                )
              )
            , "onstart")
          );
        };

        anim.SetTrigger(UIState.OnStevesCategories.ToString());
      }
    , "oncomplete"));
  }

  /// <summary>
  /// Return from the answer-results screen to the created list. It is gated on state being
  /// OnAnswerResults. The avatar head reverses first, then BackToCategory runs. The back button is
  /// not hidden on this path and only plays in at the end.
  /// </summary>
  public void AnswerResultToCreatedQuestion() {
    if (state != UIState.OnAnswerResults) return;

    nextState = UIState.OnCreatedQuestions;
    inTransition = true;

    onBack = null;

    avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
      ((QuestionController)this.Group("Question")).BackToCategory(() => {
        // The same deferred tail as the other returns to the created list, which ends with onBack
        // pointing at the user profile.
        onCompleteTransition = () => {
          ((CategoryMenuController)this.Group("Categories")).DisableObjects();
          ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

          ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
            ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
              ((CreatedQuestionsController)this.Group("CreatedQuestions")).PlaySequence(() =>
                avatarController.Play((int)AvatarAnimation.Head, () =>
                  backButton.Play(() => {
                    UpdateStateCallback();

                    onBack = OnUserProfile;
                    inTransition = false;

                    ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                    ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                    ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                  }, "oncomplete")
                )
              )
            , "onstart")
          );
        }; 

        anim.SetTrigger(UIState.OnStevesCategories.ToString());
      })
    );
  }

  /// <summary>
  /// Like AnswerResultToCreatedQuestion, but the deferred tail plays the answered-questions list in
  /// and sets nextState to OnAnsweredQuestion.
  /// </summary>
  public void AnswerResultToAnsweredQuestion() {
    if (state != UIState.OnAnswerResults) return;

    nextState = UIState.OnAnsweredQuestion;
    inTransition = true;

    onBack = null;

    avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
      ((QuestionController)this.Group("Question")).BackToCategory(() => {
        onCompleteTransition = () => {
          ((CategoryMenuController)this.Group("Categories")).DisableObjects();
          ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

          ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
            ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
              ((AnsweredQuestionsController)this.Group("AnsweredQuestions")).PlaySequence(() =>
                avatarController.Play((int)AvatarAnimation.Head, () =>
                  backButton.Play(() => {
                    UpdateStateCallback();

                    // Back from the answered list always leads to the user's own profile here,
                    // even if the list was opened from another user's profile.
                    onBack = OnUserProfile;
                    inTransition = false;

                    ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                    ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                    ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                  }, "oncomplete")
                )
              )
            , "onstart")
          );
        }; 

        anim.SetTrigger(UIState.OnStevesCategories.ToString());
      })
    );
  }

  /// <summary>
  /// Opens the answered-questions list for a viewer. A null or empty id means the user's own
  /// profile is the source panel; otherwise it is OtherProfile. Reopening the list while it is
  /// already shown is ignored.
  /// </summary>
  public void OnAnsweredQuestions(string id) {
    if (
      inTransition ||
      state == UIState.OnAnsweredQuestion
    ) return;

    nextState = UIState.OnAnsweredQuestion;
    inTransition = true;

    onBack = null;

    SelectableGroup selectablePanel = null;
    if (string.IsNullOrEmpty(id)) {
      selectablePanel = (SelectableGroup)this.Group("UserProfile");

      // The cached list is cleared only when the viewer changes. For example, going from viewer
      // "a" to "b" empties the list, while reopening "a" keeps its entries until LoadList runs.
      if (((IListing)this.Group("AnsweredQuestions")).ViewerId != id) {
        ((IListing)this.Group("AnsweredQuestions")).ClearList();
      }
    } else {
      selectablePanel = (SelectableGroup)this.Group("OtherProfile");

      if (((IListing)this.Group("AnsweredQuestions")).ViewerId != id) {
        ((IListing)this.Group("AnsweredQuestions")).ClearList();
      }
    }
    // The source panel loses input while categories may still be loading. It is enabled again only
    // on the failure path below.
    selectablePanel.DisableObjects();

    // Built here but run only after categories are confirmed loaded. The back button hides, the
    // source panel reverses, then the list, avatar head and back button play in. Only after that
    // are the list and menu enabled, the source panel deactivated and the list loaded for the id.
    System.Action animate = delegate {
      backButton.PlayReverse(delegate {
        selectablePanel.PlaySequenceReverse(delegate {
          ((AnsweredQuestionsController)this.Group("AnsweredQuestions")).PlaySequence(delegate {
            avatarController.Play((int)AvatarAnimation.Head, delegate {
              backButton.Play(delegate {
                ((ISelectableGroup)this.Group("AnsweredQuestions")).EnableObjects();
                ((ISelectableGroup)this.Group("MenuOptions")).EnableObjects();

                selectablePanel.gameObject.SetActive(false);

                ((AnsweredQuestionsController)this.Group("AnsweredQuestions")).LoadList(id);

                UpdateStateCallback();

                // Back returns to whichever profile opened the list. The lambda captures id so the
                // same other user's profile is reopened.
                if (string.IsNullOrEmpty(id)) {
                  onBack = OnUserProfile;
                } else {
                  onBack = () => OnOtherUserProfile(id);
                }
              }, "oncomplete");
            });
          });
        });
      }, "oncomplete"); 
    };

    System.Action startFetching = delegate {
      // While categories are still loading, this callback does nothing. It acts only on a call
      // that reports loading has finished.
      Categories.Manager.CheckIfStillLoading((categoryError, isLoading) => {
        if (isLoading) return;

        // A failure counts only when there is an error and it carries a Response. An error whose
        // Response is null falls through to animate, as if loading had succeeded.
        bool fetchingHasFailed = categoryError != null;
        if (fetchingHasFailed) {
          fetchingHasFailed = categoryError.Response() != null;
        }

        // On failure the user stays on the profile panel. Back targets the menu options, the
        // transition is released, the response text is shown as an alert, loading is turned off
        // and the panel's input returns.
        if (fetchingHasFailed) {
          onBack = OnMenuOptions;
          inTransition = false;

          AlertController.Instance.Alert(categoryError.Response().ToString());
          OffLoading();

          selectablePanel.EnableObjects();
        } else {
          animate();
        }
      });
    };

    // Categories are fetched only when no load is running and none are held. The category menu's
    // items are deleted first, and UpdateList calls startFetching when it is done. In every other
    // case, including a load already in progress, startFetching runs at once.
    if (
      !Categories.Manager.isLoadingCategories &&
      Categories.Manager.categories.Count == 0
    ) {
      ((CategoryMenuController)this.Group("Categories")).DeleteCategories();

      Categories.Manager.UpdateList(startFetching);
    } else {
      startFetching();
    }
  }

  /// <summary>
  /// Opens the result view for an answered question with an empty AnswerResponseModel. The current
  /// back action is saved before onBack is cleared and is handed on, so the result panel can return
  /// to the screen the user came from.
  /// </summary>
  public void OnAnsweredQuestionResult(CategoryProperty category, QuestionModel questionModel) {
    if (inTransition) return;

    nextState = UIState.OnAnswerResults;
    inTransition = true;

    var tempBack = onBack;
    onBack = null;

    ShowAnsweredQuestionQuestionPanel(category, questionModel, new AnswerResponseModel(), tempBack);
  }
  #endregion

  #region Saved Questions View
  /// <summary>
  /// Opens the saved-questions list from the menu options. It uses the same category
  /// check-and-fetch pattern as OnAnsweredQuestions.
  /// </summary>
  public void OnSavedQuestions() {
    if (
      inTransition ||
      state == UIState.OnSavedQuestions
    ) return;

    nextState = UIState.OnSavedQuestions;
    inTransition = true;

    onBack = null;

    ((MenuOptionsController)this.Group("MenuOptions")).DisableObjects();

    System.Action animate = delegate {
      avatarController.Play((int)AvatarAnimation.Head, delegate {
        backButton.Play(delegate {
          ((ISelectableGroup)this.Group("SavedQuestion")).EnableObjects();
          ((ISelectableGroup)this.Group("MenuOptions")).EnableObjects();

          ((MonoBehaviour)this.Group("MenuOptions")).gameObject.SetActive(false);

          UpdateStateCallback();

          onBack = OnMenuOptions;

          ((ISelectableGroup)this.Group("MenuOptions")).DisableObjects();
        }, "oncomplete");
      });
    };

    System.Action startFetching = delegate {
      Categories.Manager.CheckIfStillLoading((categoryError, isLoading) => {
        if (isLoading) return;

        bool fetchingHasFailed = categoryError != null;
        if (fetchingHasFailed) {
          fetchingHasFailed = categoryError.Response() != null;
        }

        // On failure this path leaves through BackToMenuOptions instead of re-enabling a panel,
        // and it does not change inTransition here.
        if (fetchingHasFailed) {
          AlertController.Instance.Alert(categoryError.Response().ToString());
          OffLoading();

          BackToMenuOptions();
        } else {
          ShowSavedQuestions(); // plays the saved list in and loads it
        }
      });
    };

    if (
      !Categories.Manager.isLoadingCategories &&
      Categories.Manager.categories.Count == 0
    ) {
      ((CategoryMenuController)this.Group("Categories")).DeleteCategories();

      Categories.Manager.UpdateList(startFetching);
    } else {
      startFetching();
    }
  }

  /// <summary>
  /// Opens a saved question. It mirrors OnSelectCreatedQuestion, except that it hands straight to
  /// ShowSavedQuestionsQuestionPanel without first hiding the back button here.
  /// </summary>
  public void OnSelectSavedQuestion(CategoryProperty category, QuestionModel questionModel) {
    if (inTransition) return;

    nextState = UIState.OnAskQuestion;
    inTransition = true;

    onBack = null;

    ((SavedQuestionController)this.Group("SavedQuestion")).DisableObjects();

    ((CategoryMenuController)this.Group("Categories")).DisableObjects();
    ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);
    
    ShowSavedQuestionsQuestionPanel(category, questionModel);
  }

  /// <summary>
  /// Same animation order as BackToCreatedQuestions, but it ends on the saved list with back
  /// pointing at the menu options. It also resets the category header text's tweener before the
  /// state update.
  /// </summary>
  public void BackToSavedQuestions() {
    if (inTransition) return;

    nextState = UIState.OnSavedQuestions;
    inTransition = true;

    onBack = null;

    ((ISelectableGroup)this.Group("Question")).DisableObjects();

    ((SavedQuestionController)this.Group("SavedQuestion")).DisableObjects();

    ((CategoryMenuController)this.Group("Categories")).DisableObjects();
    ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

    backButton.PlayReverse(() =>
      avatarController.PlayReverse((int)AvatarAnimation.Avatar, () =>
        this.Group("Question").PlaySequenceReverse(() => {
          onCompleteTransition = () => {
            ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
              ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
                ((SavedQuestionController)this.Group("SavedQuestion")).PlaySequence(() =>
                  avatarController.Play((int)AvatarAnimation.Head, () =>
                    backButton.Play(() => {
                      ((CategoryMenuController)this.Group("Categories")).headerText.ResetTweener();

                      UpdateStateCallback();

                      onBack = OnMenuOptions;
                      inTransition = false;

                      ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                      ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                      ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                    }, "oncomplete")
                  )
                )
              , "onstart")
            );
          };

          anim.SetTrigger(UIState.OnStevesCategories.ToString());
        })
      )
    , "oncomplete");
  }

  /// <summary>
  /// Return from the answer screen to the saved list. It is gated on state being OnAnswerQuestion,
  /// and it uses the same order as AnswerQuestionToCreatedQuestion.
  /// </summary>
  public void AnswerQuestionToSavedQuestion() {
    if (state != UIState.OnAnswerQuestion) return;

    nextState = UIState.OnSavedQuestions;
    inTransition = true;

    onBack = null;

    ((QuestionController)this.Group("Question")).BackToCategory(() =>
      backButton.PlayReverse(() => {
        onCompleteTransition = () => {
          ((CategoryMenuController)this.Group("Categories")).DisableObjects();
          ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

          ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
            ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
              ((SavedQuestionController)this.Group("SavedQuestion")).PlaySequence(() =>
                avatarController.Play((int)AvatarAnimation.Head, () =>
                  backButton.Play(() => {
                    UpdateStateCallback();

                    // From the saved list, back leads to the menu options, not to a profile.
                    onBack = OnMenuOptions;
                    inTransition = false;

                    ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                    ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                    ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                  }, "oncomplete")
                )
              )
            , "onstart")
          );
        };

        anim.SetTrigger(UIState.OnStevesCategories.ToString());
      }
    , "oncomplete"));
  }

  /// <summary>
  /// Return from the results screen to the saved list. The avatar head reverses before
  /// BackToCategory, and the back button only plays in at the end.
  /// </summary>
  public void AnswerResultToSavedQuestion() {
    if (state != UIState.OnAnswerResults) return;

    nextState = UIState.OnSavedQuestions;
    inTransition = true;

    onBack = null;

    avatarController.PlayReverse((int)AvatarAnimation.Head, () =>
      ((QuestionController)this.Group("Question")).BackToCategory(() => {
        onCompleteTransition = () => {
          ((CategoryMenuController)this.Group("Categories")).DisableObjects();
          ((CategoryMenuController)this.Group("Categories")).EnableScrolling(false);

          ((CategoryMenuController)this.Group("Categories")).CloseSelectedCategory(() =>
            ((CategoryMenuController)this.Group("Categories")).groupCanvas.PlayReverse(() =>
              ((SavedQuestionController)this.Group("SavedQuestion")).PlaySequence(() =>
                avatarController.Play((int)AvatarAnimation.Head, () =>
                  backButton.Play(() => {
                    UpdateStateCallback();

                    onBack = OnMenuOptions;
                    inTransition = false;

                    ((CategoryMenuController)this.Group("Categories")).ResetTweeners();

                    ((CategoryMenuController)this.Group("Categories")).gameObject.SetActive(false);
                    ((QuestionController)this.Group("Question")).gameObject.SetActive(false);
                  }, "oncomplete")
                )
              )
            , "onstart")
          );
        }; 

        anim.SetTrigger(UIState.OnStevesCategories.ToString());
      })
    );
  }
  #endregion
  #region Search Panel View
  /// <summary>
  /// Swaps the visible profile panel for the search panel. It is guarded only by the current state,
  /// not by inTransition, and it leaves onBack unchanged until the back button has played in.
  /// </summary>
  public void OnUserSearch() {
    if (state == UIState.OnUserSearch) return;

    nextState = UIState.OnUserSearch;
    inTransition = true;

    // If the user's own profile object is inactive, OtherProfile is taken as the visible panel.
    // Every later lookup uses this same flag, so input is disabled on one panel and that same
    // panel is reversed and deactivated.
    bool isUserProfile = ((MonoBehaviour)this.Group("UserProfile")).gameObject.activeSelf == true;

    ((ISelectableGroup)this.Group(isUserProfile ? "UserProfile" : "OtherProfile")).DisableObjects();
    ((ISelectableGroup)this.Group("SearchPanel")).DisableObjects();
    ((ISelectableGroup)this.Group("MenuOptions")).DisableObjects();

    backButton.PlayReverse(delegate {
      this.Group(isUserProfile ? "UserProfile" : "OtherProfile").PlaySequenceReverse(() => {
        ((MonoBehaviour)this.Group(isUserProfile ? "UserProfile" : "OtherProfile")).gameObject.SetActive(false);
        this.Group("SearchPanel")
          .PlaySequence(() => {
            backButton.Play(() => {
              ((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
              ((ISelectableGroup)this.Group("MenuOptions")).EnableObjects();

              // Back from search always leads to the user's own profile on this path.
              onBack = OnUserProfile;

              UpdateStateCallback();
            }, "oncomplete");
          });
      });
    }, "oncomplete");
  }

  /// <summary>
  /// Same transition as OnUserSearch, but the back target follows id.
  /// </summary>
  public void OnUserSearchFromOtherProfile(string id) {
    if (state == UIState.OnUserSearch) return;

    nextState = UIState.OnUserSearch;
    inTransition = true;

    bool isUserProfile = ((MonoBehaviour)this.Group("UserProfile")).gameObject.activeSelf == true;

    ((ISelectableGroup)this.Group(isUserProfile ? "UserProfile" : "OtherProfile")).DisableObjects();
    ((ISelectableGroup)this.Group("SearchPanel")).DisableObjects();
    ((ISelectableGroup)this.Group("MenuOptions")).DisableObjects();

    backButton.PlayReverse(delegate {
      this.Group(isUserProfile ? "UserProfile" : "OtherProfile").PlaySequenceReverse(() => {
        ((MonoBehaviour)this.Group(isUserProfile ? "UserProfile" : "OtherProfile")).gameObject.SetActive(false);
        this.Group("SearchPanel")
          .PlaySequence(() => {
            backButton.Play(() => {
              ((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
              ((ISelectableGroup)this.Group("MenuOptions")).EnableObjects();

              // A null or empty id sends back to the user's own profile. Any other id reopens that
              // user's profile through the captured id.
              if (string.IsNullOrEmpty(id)) {
                onBack = OnUserProfile;
              } else {
                onBack = () => OnOtherUserProfile(id);
              }

              UpdateStateCallback();
            }, "oncomplete");
          });
      });
    }, "oncomplete");
  }
  #endregion
}
