/*
 * Moves the app's screens between the user's own profile, another user's profile, the followings
 * and followers lists, the feed and the question view, and also wraps the loading overlay, back
 * button, ads, a coin reward and a Facebook invite. Each transition sets nextState and
 * inTransition, disables input on the panels involved, then chains animation callbacks: back
 * button out, old panel reversed, new panel played, back button in. The innermost callback
 * re-enables input, loads data, assigns onBack and calls UpdateStateCallback, which commits
 * nextState and clears inTransition. Some transitions instead park work in onCompleteTransition
 * and fire an animator trigger, so UpdateStateCallback is reached twice. viewedProfile and
 * previousStates are pushed together and popped together, recording which list each opened profile
 * came from so OnBackToListing can return there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// An empty id means the current user's own list; a non-empty id means the list of the user
    /// with that id, and that id is kept for LoadList and for the back action.
    /// </summary>
    public void OnFollowings(string id)
    {
        // Already on Followings
        if (state == UIState.OnFollowings)
            return;
    


        // Only for the own list: with zero followings the empty list is skipped and the user
        // search opens instead. For another user's id the list opens even when the current user
        // follows nobody.
        if (User.current.following == 0)
        {
            if (string.IsNullOrEmpty(id))
            {
                OnUserSearch();
                return;
            }
        }

        // nextState is committed only when UpdateStateCallback runs at the end of the animation
        // chain; until then inTransition stays true.
        nextState = UIState.OnFollowings;
        inTransition = true;

        // The panel that animates out is the one the request came from: the own profile for an
        // empty id, the other user's profile otherwise.
        SelectableGroup selectablePanel = null;
        if (string.IsNullOrEmpty(id))
        {
            selectablePanel = this.Group<UserProfileController>("UserProfile");
        }
        else
        {
            selectablePanel = this.Group<OtherUserProfile> ("OtherProfile");
            // The list is cleared before it animates in only in the other-user case; the own list
            // keeps its contents until LoadList runs.
            this.Group<FollowingPanelController>("Followings").ClearList();
            
        }
        // Input on the outgoing panel, the list and the menu stays off for the whole chain and is
        // switched back on only in the innermost callback.
        selectablePanel.DisableObjects();  

        this.Group<FollowingPanelController>("Followings").DisableObjects();  
        this.Group<MenuOptionsController>("MenuOptions").DisableObjects();       
       
        this.Group<FollowingPanelController>("Followings").toViewerId = id;
        // Each step starts in the previous step's completion callback, so the outgoing panel is
        // deactivated before the list plays in, and the list is enabled and loaded only once the
        // back button is back on screen.
        backButton.PlayReverse(() =>
        {
            selectablePanel.PlaySequenceReverse(() => 
            {   
                selectablePanel.gameObject.SetActive(false);
                this.Group<FollowingPanelController>("Followings").PlaySequence(() => 
                {                   
                    backButton.Play(() => 
                    {  
                        
                        this.Group<FollowingPanelController>("Followings").EnableObjects();
                        this.Group<FollowingPanelController>("Followings").LoadList(id);

                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();                        

                        // Back returns to whichever profile the list was opened from, reusing the
                        // same id.
                        if (string.IsNullOrEmpty(id))
                        {
                            onBack =() =>
                            {
                                OnUserProfile();
                            };
                        }
                        else
                        {
                            onBack = () =>
                            {
                                OnOtherUserProfile(id);
                            };            
                        }
                        UpdateStateCallback();
                    }, "oncomplete");
                });
            });
        }, "oncomplete");  
    }

    /// <summary>
    /// Works like OnFollowings, except that a zero following count never redirects to search.
    /// </summary>
    public void OnFollowers(string id)
    {
        // Already on followers
        if (state == UIState.OnFollowers)
            return;
        
        nextState = UIState.OnFollowers;
        inTransition = true;

        SelectableGroup selectablePanel = null;
        if (string.IsNullOrEmpty(id))
        {
            selectablePanel = this.Group<UserProfileController>("UserProfile");
        }
        else
        {
            selectablePanel = this.Group<OtherUserProfile> ("OtherProfile");
            this.Group<FollowerPanelController>("Followers").ClearList();
            
        }
        selectablePanel.DisableObjects();   

        this.Group<FollowerPanelController>("Followers").DisableObjects(); 
        this.Group<MenuOptionsController>("MenuOptions").DisableObjects();       
        
        backButton.PlayReverse(() =>
        {
            selectablePanel.PlaySequenceReverse(() => 
            {   
                selectablePanel.gameObject.SetActive(false);
                this.Group<FollowerPanelController>("Followers").PlaySequence(() => 
                {                   
                    backButton.Play(() => 
                    {  
                        
                        this.Group<FollowerPanelController>("Followers").EnableObjects();
                        this.Group<FollowerPanelController>("Followers").LoadList(id);

                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                        

                        if (string.IsNullOrEmpty(id))
                        {
                            onBack =() =>
                            {
                                OnUserProfile();
                            };
                        }
                        else
                        {
                            onBack = () =>
                            {
                                OnOtherUserProfile(id);
                            };            
                        }
                        UpdateStateCallback();
                    }, "oncomplete");
                });
            });
        }, "oncomplete");         
        
    }

    /// <summary>
    /// Returns from the profile on top of the viewedProfile stack to the list it was opened from.
    /// The target state is read from previousStates at index viewedProfile.Count - 1, so at least
    /// one profile must have been pushed before this is called.
    /// </summary>
    void OnBackToListing()
    {
        if (state == previousStates[viewedProfile.Count - 1])
            return;

        nextState = previousStates[viewedProfile.Count - 1]; 
        inTransition = true;  

        SelectableGroup selectableList = null;
        IListing list = null;

        // Only the Followings and Followers panels are also used through IListing, so only they
        // are cleared and reloaded; search, feed and friends list keep what they show.
        switch (previousStates[viewedProfile.Count - 1])
        {
            case UIState.OnFollowings:
                selectableList = this.Group<FollowingPanelController>("Followings");
                list = this.Group<FollowingPanelController>("Followings");
                break;
            case UIState.OnFollowers:
                selectableList = this.Group<FollowerPanelController>("Followers");
                list = this.Group<FollowerPanelController>("Followers");
                break;
            case UIState.OnUserSearch:
                selectableList = this.Group<SearchPanelController>("SearchPanel");
                break;
            case UIState.OnFeed:
                selectableList = this.Group<FeedController>("FeedPanel");
                break;
            
            case UIState.OnFriendsList:
                selectableList = this.Group<FBFriendsList>("FriendsList");
                break;
        }

        // Pops the top entry from both stacks. Example: viewedProfile ["a","b"] with
        // previousStates [OnFeed, OnFollowers] gives target OnFollowers and profileId "b", leaving
        // ["a"] and [OnFeed].
        string profileId = string.Empty;
        if (viewedProfile.Count > 0)
        {
            profileId = viewedProfile[viewedProfile.Count - 1];
            previousStates.RemoveAt(viewedProfile.Count - 1);
            viewedProfile.RemoveAt(viewedProfile.Count - 1);
        }
        
        if (list != null)
            list.ClearList();


        SelectableGroup profile = null;

        // The popped id decides which profile panel animates out: the own profile when it equals
        // the current user's id, otherwise the other-user profile.
        if (profileId == User.current.id.ToString())
        {
            profile = this.Group<UserProfileController>("UserProfile");
        }
        else
        {
            profile = this.Group<OtherUserProfile>("OtherProfile");
        }

        profile.DisableObjects();
        selectableList.DisableObjects();

        this.Group<MenuOptionsController>("MenuOptions").DisableObjects(); 
        backButton.PlayReverse(() =>
        {
            profile.PlaySequenceReverse(() => 
            {
                profile.gameObject.SetActive(false);
                selectableList.PlaySequence(() =>
                {
                    backButton.Play(() =>
                    {
                        selectableList.EnableObjects();
                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();

                        // An empty stack after the pop means the root list was reached, so the
                        // list reloads with no viewer and back defaults to the own profile,
                        // overridden below for the friends list and the feed.
                        if (viewedProfile.Count == 0)
                        {    
                            if (list != null)
                                list.LoadList();

                            onBack = () =>
                            {
                                OnUserProfile();
                            };
                            
                            // From the friends list, back goes to search when the user follows
                            // nobody, otherwise to the followings list.
                            if (selectableList == this.Group<FBFriendsList>("FriendsList"))
                            {
                                if (User.current.following == 0)
                                    onBack = () => { FriendsListToSearch(); };
                                else
                                    onBack = () => { FriendsListToFollowing(); };
                            }
                            
                            if (this.Group<FeedController>("FeedPanel") == selectableList)
                            {
                                onBack = () =>
                                {
                                    OnLetsGetStarted();
                                };
                            }
                        }
                        else
                        {    
                            // A non-empty stack means the list belonged to the profile now on top,
                            // so the list reloads for that id and back reopens that profile; the
                            // id is copied into a local so the lambda keeps it after later pops.
                            string viewerid = viewedProfile[viewedProfile.Count - 1];          
                            if (list != null)
                                list.LoadList(viewerid);

                            onBack = () =>
                            {
                                OnOtherUserProfile(viewerid);
                            };              
                        }

                        UpdateStateCallback();                     

                    }, "oncomplete");
                });

            });

        }, "oncomplete");           
           
    }

    /// <summary>
    /// Ignored until the tutorial is done, during any transition, or when the feed is already
    /// shown. onBack is cleared so a back press during the animation does nothing.
    /// </summary>
    [ContextMenu("OnFeed")]
    public void OnFeed() 
    {
        if (!User.current.is_tutorial_done)
            return;

        if (inTransition)
            return;

        // Already on Feed State
        if (state == UIState.OnFeed)
            return;

        nextState = UIState.OnFeed;
        inTransition = true;
        onBack = null;

        this.Group<FeedController>("FeedPanel").gameObject.SetActive(true);

        // Only two source states have a transition into the feed: the getting-started screen and
        // another user's profile.
        switch(state)
        {
            case UIState.LetsGetStarted:  
                LetsGetStartedToFeed();
                break;
            case UIState.OnOtherProfile:
                OtherUserToFeed();
                break;            
        }
    }

    /// <summary>
    /// The feed sequence is stored in onCompleteTransition and the animator is triggered with the
    /// target state's name. The next UpdateStateCallback runs and clears that stored action instead
    /// of committing the state; the back button callback inside it then calls UpdateStateCallback
    /// again, which commits OnFeed.
    /// </summary>
    void LetsGetStartedToFeed()
    {        
        this.Group<LetsGetStartedController>("LetsGetStarted").DisableObjects();
        avatarController.PlayReverse(0, () =>
        {
            this.Group<LetsGetStartedController>("LetsGetStarted").PlayAtOnceReverse(() => 
            {                
                // Swaps the back button's sprite and resizes the image to the new sprite's native
                // pixel size.
                backBTNImage.sprite = backBTNSprite;
                backBTNImage.SetNativeSize();
                
                onCompleteTransition = () =>
                {
                    // The assistant animation plays and hides itself alongside the feed sequence;
                    // nothing waits for it.
                    askSteveController.PlayAtOnce(() => 
                    { 
                        askSteveController.gameObject.SetActive(false);  
                    });
                    this.Group<FeedController>("FeedPanel").DisableObjects(); 
                    this.Group<FeedController>("FeedPanel").PlaySequence(() => 
                    {
                        backButton.Play(() => 
                        {  
                            UpdateStateCallback();
                            onBack = () => { OnLetsGetStarted(); };

                            this.Group<FeedController>("FeedPanel").EnableObjects();
                            this.Group<FeedController>("FeedPanel").LoadList();  
                            this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                            this.Group<LetsGetStartedController>("LetsGetStarted").gameObject.SetActive(false);
                        }, "oncomplete");
                    }); 

                };               
                anim.SetTrigger(nextState.ToString());
                
           });
        });
    }

    /// <summary>
    /// Unlike LetsGetStartedToFeed, the feed is not reloaded here, so it shows the entries it held
    /// before it was hidden for the profile view.
    /// </summary>
    void OtherUserToFeed()
    {
        this.Group<FeedController>("FeedPanel").gameObject.SetActive(true);
        this.Group<OtherUserProfile>("OtherProfile").DisableObjects();  
        this.Group<FeedController>("FeedPanel").DisableObjects(); 
        this.Group<MenuOptionsController>("MenuOptions").DisableObjects(); 

        backButton.PlayReverse(() =>
        {
            this.Group<OtherUserProfile>("OtherProfile").PlaySequenceReverse(() =>
            {                   
                this.Group<FeedController>("FeedPanel").PlaySequence(() => 
                {
                    backButton.Play(() => 
                    {  
                        this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                        this.Group<OtherUserProfile>("OtherProfile").gameObject.SetActive(false);
                        UpdateStateCallback();
                        this.Group<FeedController>("FeedPanel").EnableObjects();  
                        onBack = () => { OnLetsGetStarted(); };  
                    }, "oncomplete"); 
                }, true);                          
                
            });
        }, "oncomplete");       
    }

    /// <summary>
    /// Goes from the question view back to the feed through the categories animator trigger, with
    /// the rest deferred in onCompleteTransition. This method does not set nextState, so the final
    /// UpdateStateCallback commits whatever nextState the caller set, and inTransition is cleared
    /// explicitly there as well.
    /// </summary>
    void QuestionToInbox()
    {
        this.Group<QuestionController>("Question").DisableObjects();
        this.Group<CreatedQuestionsController>("CreatedQuestions").DisableObjects();
        this.Group<CategoryMenuController>("Categories").DisableObjects(); 
        // Category scrolling stays off while the panels animate.
        this.Group<CategoryMenuController>("Categories").EnableScrolling(false); 
        
        backButton.PlayReverse(() =>
        {  
            avatarController.PlayReverse((int)AvatarAnimation.Avatar, () => 
            {      
                this.Group<QuestionController>("Question").PlaySequenceReverse(() =>
                {
                    onCompleteTransition = () =>
                    {                        
                        this.Group<CategoryMenuController>("Categories").CloseSelectedCategory(() =>
                    {                   
                        this.Group<CategoryMenuController>("Categories").groupCanvas.PlayReverse(() => 
                        {
                            this.Group<FeedController>("FeedPanel").PlaySequence(() => 
                            {
                                backButton.Play(() => 
                                {  
                                    UpdateStateCallback();
                                    onBack = () => { OnLetsGetStarted(); };
                                    inTransition = false;

                                    this.Group<FeedController>("FeedPanel").EnableObjects();
                                    this.Group<FeedController>("FeedPanel").LoadList();  
                                    this.Group<MenuOptionsController>("MenuOptions").EnableObjects();
                                    // Once the feed is shown, the category tweeners are reset and
                                    // the category and question panels are deactivated.
                                    this.Group<CategoryMenuController>("Categories").ResetTweeners();
                                    this.Group<CategoryMenuController>("Categories").gameObject.SetActive(false);
                                    this.Group<QuestionController>("Question").gameObject.SetActive(false);
                                }, "oncomplete");
                            }); 
                        }, "onstart");                          
                    });
                    
                   };
                
                   anim.SetTrigger(UIState.OnStevesCategories.ToString());
                });
            });
        }, "oncomplete");  
    }

    /// <summary>
    /// Checking nextState as well as state makes repeated requests while the profile is still
    /// loading return early. The current back action is saved so a failed load can restore it.
    /// </summary>
    public void InboxToOtherUserProfile(string id)
    {            
        if(state == UIState.OnOtherProfile || nextState == UIState.OnOtherProfile)
            return;

        nextState = UIState.OnOtherProfile;
        inTransition = true;
        Action storedBackButton = onBack;
        onBack = null;

        // The loading overlay covers the wait for LoadProfile; the profile panel is activated but
        // kept non-interactive until the data arrives.
        OnLoading(); 

        this.Group<OtherUserProfile>("OtherProfile").gameObject.SetActive(true); 
        this.Group<OtherUserProfile>("OtherProfile").DisableObjects(); 
        this.Group<FeedController>("FeedPanel").DisableObjects(); 
        this.Group<OtherUserProfile>("OtherProfile").LoadProfile(id, (bool success, string error) =>
        {
            OffLoading();
            if (success)
            {
                backButton.PlayReverse(() =>
                {
                    this.Group<FeedController>("FeedPanel").PlaySequenceReverse(() =>
                    {
                        this.Group<OtherUserProfile>("OtherProfile").PlaySequence(() =>
                        {
                            backButton.Play(() =>
                            {
                                this.Group<OtherUserProfile>("OtherProfile").EnableObjects();
                                UpdateStateCallback();
                                this.Group<FeedController>("FeedPanel").gameObject.SetActive(false);
                                onBack = () => { OnFeed(); };

                                // UpdateStateCallback has just moved the state being left into
                                // previousState, so that is what gets pushed with the id. An id
                                // equal to the stack's top is not pushed again, so reopening the
                                // same profile adds no duplicate entry.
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

                            }, "oncomplete");

                        });
                    }, true);
                }, "oncomplete");
            }
            else
            {
                // On failure the pending transition is undone: inTransition cleared, the saved
                // back action restored, nextState reset, feed input re-enabled and the profile
                // panel hidden again.
                inTransition = false;
                onBack = storedBackButton;
                nextState = UIState.None;
                this.Group<FeedController>("FeedPanel").EnableObjects();
                this.Group<OtherUserProfile> ("OtherProfile").gameObject.SetActive(false);
                Debug.Log(error);
            }
        });

    }

    /// <summary>
    /// Opens a question from the inbox, first making sure categories exist. Categories are fetched
    /// and the UI list rebuilt only when none are loaded and no load is running; otherwise the
    /// category view is shown at once.
    /// </summary>
    public void InboxToQuestion(CategoryProperty category, QuestionModel questionModel)
    {
        
        if (inTransition)
            return;

        nextState = UIState.OnAskQuestion;
        inTransition = true;
        onBack = null;

        this.Group<FeedController>("FeedPanel").DisableObjects(); 
        this.Group<CategoryMenuController>("Categories").DisableObjects();   
        this.Group<CategoryMenuController>("Categories").EnableScrolling(false); 

        Action animate = () =>
        {                       
            ShowStevesCategory(category, questionModel, questionModel);
        };

        Action fetchCategories = () =>
        {
            if (!Categories.Manager.isLoadingCategories && Categories.Manager.categories.Count == 0)
            {
                this.Group<CategoryMenuController>("Categories").DeleteCategories();
                // animate is passed as the completion callback, so the category view opens only
                // after the list update finishes.
                Categories.Manager.UpdateList(animate);
            }
            else
            {
                animate();
            }
        };
        
        this.Group<CategoryMenuController>("Categories").ResetTweeners();

        
        fetchCategories();

    }

    public void OnReport(QuestionModel question)
    {
        reportPanel.Open(question);
    }

    public void ShowInterstitial() 
    {
        // Started by name so it can be stopped by the same name.
        StartCoroutine("showInterstitial");
    }

    IEnumerator showInterstitial()
    {
        // Polls once per frame until the "video" placement reports ready; there is no time limit
        // on the wait.
        while(!AskSteveAds.Manager.IsAdPlacementReady("video", false))
            yield return new WaitForEndOfFrame();

        AskSteveAds.Manager.ShowAdPlacement("video", false);
        StopCoroutine("showInterstitial");
    }
    
    /// <summary>
    /// These accessors let other components read, replace or clear the action run by the back
    /// button.
    /// </summary>
    public void SetBackButtonToNull()
    {
        onBack = null;
    }

    public void AnimateOutBackbutton(Action callback)
    {
        // Plays the back button's exit animation and calls callback when it completes.
        backButton.PlayReverse(callback, "oncomplete");
    }

    public void AnimateInBackbutton(Action callback)
    {
        backButton.Play(callback, "oncomplete");
    }

    public void SetBackButton(Action callback)
    {
        onBack = callback;
    }

    public Action GetOnBackButtonCallback()
    {
        return onBack;
    }

    /// <summary>
    /// The loading methods below forward to loadingController without changes.
    /// </summary>
    public void OnLoading()
    {
        loadingController.OnLoading();
    }

    public void OnLoading(bool hasCloseButton)
    {
        loadingController.OnLoading(hasCloseButton);
    }

    public void OnLoading(bool hasCloseButton, Action callback)
    {
        loadingController.OnLoading(hasCloseButton, callback);
    }

    public void OnLoadingProgress(bool withCloseButton, Action callback, float min, float max, float val)
    {
        loadingController.OnLoadingProgress(withCloseButton, callback, min, max, val);
    }

    public void UpdateProgress(float val)
    {
        loadingController.UpdateProgress(val);
    }

    public void OffLoading()
    {
        loadingController.OffLoading();
    }
    
    //Confirm
    [ContextMenu("OnVideoRewardConfirmed")]
    public void OnVideoRewardConfirmed()
    {
        // Stopping first means a second confirmation restarts the coroutine instead of running two
        // at once.
        StopCoroutine("ConfirmVideoReward");
        StartCoroutine("ConfirmVideoReward");     
    }

    /// <summary>
    /// Waits for any screen transition to finish, then asks the server to add 50 MoCash. Only a
    /// non-null response plays the effect, shows the alert and adds 50 to the local balance; an
    /// error callback does nothing, so the local balance stays as it was.
    /// </summary>
    IEnumerator ConfirmVideoReward()
    {      
        while (inTransition) yield return new WaitForEndOfFrame();

        Audio.Manager.PlaySfx("SFX/Get Free MoCash");
        User.AddMocash(this, 50, (IApiSuccess success) => 
        {
            if(success.Response() != null)
            {                
                this.PlayParticle("Cash");
                AlertController.Instance.AlertEarnMoCash(50, () =>
                {
                    
                });

                Game.Manager.AddUserMocash(50);
                this.Group<CategoryMenuController>("Categories").UpdateMoCashDisplay();               
            }
        },
        (IApiError error) => 
        {

        });

        StopCoroutine("ConfirmVideoReward");
    }

    /// <summary>
    /// With a parked onCompleteTransition pending, the call runs and clears it and the state is not
    /// committed. Otherwise nextState is committed and inTransition cleared, then ads are chosen: a
    /// random interstitial on the getting-started screen, nothing on intro, login, sign-up, splash
    /// and question-answering screens, and the standard ads elsewhere.
    /// </summary>
    public void UpdateStateCallback()
    {
        if(onCompleteTransition != null)
        {
            onCompleteTransition();
            onCompleteTransition = null;
        }
        else
        {
            UpdateState(nextState);    
            inTransition = false;
            if (state == UIState.LetsGetStarted)
                promoController.ShowRandomInterstitial();
            else
            {          
                switch (state)
                {
                    case UIState.Intro:
                    case UIState.Login:
                    case UIState.SignUp:
                    case UIState.Splash:
                    case UIState.OnAnswerQuestion:
                    case UIState.OnTextQuestion:
                    case UIState.OnPhotoQuestion:
                    case UIState.OnVideoQuestion:
                    break;
                    default:
                    promoController.ShowAskSteveAds();break;
                 }
            }
        }
    }

    /// <summary>
    /// Shifts the current state into previousState and clears nextState. A pending
    /// onCompleteTransition runs here only when UpdateState is called directly, since
    /// UpdateStateCallback reaches this line only after finding none.
    /// </summary>
    public void UpdateState(UIState nState)
    {
        previousState = state;
        state = nState;
        nextState = UIState.None;
        if(onCompleteTransition != null)
        {
            onCompleteTransition();
            onCompleteTransition = null;
        }

        
    }

    public UIState Previous {
        get { return previousState; }
    }

    /// <summary>
    /// Sets a trigger by name on the same anim that the transitions above drive with UIState names.
    /// </summary>
    public void MoveCamera(string trigger)
    {
        anim.SetTrigger(trigger);
    }

    /// <summary>
    /// Checks that facebook.com is reachable, logs in first if needed with the read and publish
    /// permission sets, then sends the invite. An alert is shown when the site is unreachable or
    /// login returns an error; a login that ends without error but not logged in is reported as
    /// cancelled.
    /// </summary>
    public void OpenAppRequest()
    {
        Action appRequest = () =>
        {
            AskSteveFacebook.AppRequest("I invite you to ask steve", "Ask Steve", (bool success, string message) =>
            {
                
            });
        };

        InternetConnectivity.CheckReachability("https://facebook.com", (hasConnection) =>
        {
            if (hasConnection)
            {
                if (!AskSteveFacebook.IsLoggedIn)
                {
                    AskSteveFacebook.Login(Game.Manager.facebookReadPermissions, (result) =>
                    {
                        if (!string.IsNullOrEmpty(result.Error))
                        {
                            // The error is logged and the user sees a generic alert.
                            this.DebugLog(result.Error);
                            AlertController.Instance.Alert("oops..something went wrong!", () =>
                            {

                            });

                        }
                        else if (AskSteveFacebook.IsLoggedIn)
                        {
                            appRequest();
                        }
                        else
                        {
                            AlertController.Instance.Alert("You have canceled facebook login", () =>
                            {

                            });
                        }
                    }
                    , Game.Manager.facebookPublishPermissions);
                    return;
                }
                else
                    appRequest();
            }
            else
            {
                AlertController.Instance.Alert("Facebook not reachable", () =>
                {

                });
            }

        });        
    }
}
