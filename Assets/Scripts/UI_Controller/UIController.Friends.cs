/*
 * Moves the menu UI to the Facebook friends list and back, and runs two smaller menu transitions.
 * OnFBFriends checks that Facebook is reachable, logs in if needed, signs the user in on the
 * server with the Facebook profile, may offer an account merge, then hands off to whichever of
 * FollowingToFriendsList or SearchTofriendsList matches the current state. The four friends-list
 * transitions each chain callbacks: back button out, old panel out, new panel in, back button in,
 * and only then enable the panels and set onBack to the opposite transition. state, nextState,
 * inTransition and onBack are shared by all of these.
 */
using AskSteve;
using static Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public partial class UIController : MonoBehaviour
{
	public void OnFBFriends()
	{
		// Calling again while the friends list is already shown does nothing.
		if (state == UIState.OnFriendsList)
		{
			return;
		}
		nextState = UIState.OnFriendsList;
		inTransition = true;
		// onBack is saved and cleared so back cannot start another transition while login runs;
		// each failure alert restores it and re-enables both panels.
		Action formerBack = onBack;
		onBack = null;
		((ISelectableGroup)this.Group("Followings")).DisableObjects();
		((ISelectableGroup)this.Group("SearchPanel")).DisableObjects();
		// Both helpers check state, so only the one matching the panel currently shown proceeds;
		// for example, from OnUserSearch only SearchTofriendsList does anything.
		Action toFriendsList = delegate
		{
			FollowingToFriendsList();
			SearchTofriendsList();
		};
		OnLoading();
		InternetConnectivity.CheckReachability("https://facebook.com", delegate(bool hasConnection)
		{
			if (hasConnection)
			{
				// An existing login skips straight to the transition, with no server sign-in.
				if (!AskSteveFacebook.IsLoggedIn)
				{
					AskSteveFacebook.Login(Manager.facebookReadPermissions, delegate(AskSteveFBResult result)
					{
						if (!string.IsNullOrEmpty(result.Error))
						{
							NorviviaDebugger.DebugLog(result.Error, this, "OnFBFriends");
							OffLoading();
							AlertController.Instance.Alert("oops..something went wrong!", delegate
							{
								inTransition = false;
								onBack = formerBack;
								((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
								((ISelectableGroup)this.Group("Followings")).EnableObjects();
							});
						}
						else if (AskSteveFacebook.IsLoggedIn)
						{
							AskSteveFacebook.GetMe(delegate(Dictionary<string, object> data)
							{
								string firstname = data["first_name"].ToString();
								string lastname = data["last_name"].ToString();
								// first_name and last_name are indexed without a key check, while
								// email, gender, birthday and id fall back to empty strings when
								// absent.
								string email = (!data.ContainsKey("email")) ? string.Empty : data["email"].ToString();
								string gender = (!data.ContainsKey("gender")) ? string.Empty : data["gender"].ToString();
								string dob = (!data.ContainsKey("birthday")) ? string.Empty : data["birthday"].ToString();
								string username = email;
								User.facebookID = ((!data.ContainsKey("id")) ? string.Empty : data["id"].ToString());
								// The success and error callbacks both end in toFriendsList, so
								// the list opens whatever the server replies.
								User.LoginWithFacebook(User.current.id.ToString(), User.facebookID, username, email, firstname, lastname, dob, gender, delegate(IApiSuccess success)
								{
									if (success.Response() != null)
									{
										OffLoading();
										// A dictionary reply is shown as a yes/no prompt built
										// from its message field, and its other_user_id is sent as
										// the account to disable if the user accepts; declining
										// just opens the list.
										if (success.Response().GetType() == typeof(Dictionary<string, object>))
										{
											Dictionary<string, object> mergeData = (Dictionary<string, object>)success.Response();
											AlertController.Instance.AlertYesNo(mergeData["message"].ToString(), delegate
											{
												string url = Endpoints.Instance.baseURL + "sytetra_api_v1/public/account/merge/generate";
												WWWForm form = new WWWForm();
												form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
												form.AddField("user_id_to_be_disabled", mergeData["other_user_id"].ToString());
												this.LoadUrl(url, form, delegate(WWW w)
												{
													if (!string.IsNullOrEmpty(w.error))
													{
														NorviviaDebugger.DebugLog(w.error, this, "OnFBFriends");
													}
													else
													{
														NorviviaDebugger.DebugLog(w.text, this, "OnFBFriends");
													}
												});
												// This runs right after the request starts, so the
												// transition does not wait for the merge reply,
												// which is only logged.
												toFriendsList();
											}, toFriendsList, false);
											return;	// the list opens once the merge prompt is answered
										}
										else
										{
											NorviviaDebugger.DebugLog("success.Response() != Dictionary<string,object>", this, "OnFBFriends");
										}
									}
									else
									{
										NorviviaDebugger.DebugLog("success.Response() = null", this, "OnFBFriends");
									}
									toFriendsList();
								}, delegate(IApiError error)
								{
									if (error.Response() != null)
									{
										OffLoading();
										AlertController.Instance.Alert(error.Response().ToString());
									}
									toFriendsList();
								});
							});
						}
						else
						{
							// Reached when login returned no error but the user is still not
							// logged in, which is read as a cancel.
							OffLoading();
							AlertController.Instance.Alert("You have canceled facebook login", delegate
							{
								inTransition = false;
								onBack = formerBack;
								((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
								((ISelectableGroup)this.Group("Followings")).EnableObjects();
							});
						}
					}, Manager.facebookPublishPermissions);
				}
				else
				{
					toFriendsList();
				}
			}
			else
			{
				OffLoading();
				AlertController.Instance.Alert("Facebook not reachable", delegate
				{
					inTransition = false;
					onBack = formerBack;
					((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
					((ISelectableGroup)this.Group("Followings")).EnableObjects();
				});
			}
		});
	}

	/// <summary>
	/// nextState is not set here; this is only reached from OnFBFriends, which has already set it.
	/// </summary>
	private void FollowingToFriendsList()
	{
		if (state != UIState.OnFollowings)
		{
			return;
		}
		((ISelectableGroup)this.Group("FriendsList")).DisableObjects();
		backButton.PlayReverse(delegate
		{
			this.Group("Followings").PlaySequenceReverse(delegate
			{
				this.Group("FriendsList").PlaySequence(delegate
				{
					backButton.Play(delegate
					{
						((ISelectableGroup)this.Group("FriendsList")).EnableObjects();
						((FBFriendsList)this.Group("FriendsList")).InitializeFriendslist();
						((FollowingPanelController)this.Group("Followings")).gameObject.SetActive(false);
						// Back now runs the reverse transition.
						onBack = FriendsListToFollowing;
						UpdateStateCallback();
					}, "oncomplete");
				});
			}, true);
		}, "oncomplete");
	}

	private void FriendsListToFollowing()
	{
		if (state != UIState.OnFriendsList)
		{
			return;
		}
		nextState = UIState.OnFollowings;
		// Cleared first so back cannot restart this transition mid-animation; it becomes
		// OnUserProfile once Followings is shown again.
		onBack = null;
		((IListing)this.Group("Followings")).ClearList();
		((ISelectableGroup)this.Group("FriendsList")).DisableObjects();
		((ISelectableGroup)this.Group("Followings")).DisableObjects();
		backButton.PlayReverse(delegate
		{
			this.Group("FriendsList").PlaySequenceReverse(delegate
			{
				((FollowingPanelController)this.Group("Followings")).toViewerId = null;
				// The Followings list was cleared before the swap and is reloaded only after this
				// panel has played in, with toViewerId reset to null just before.
				this.Group("Followings").PlaySequence(delegate
				{
					((IListing)this.Group("Followings")).LoadList();
					backButton.Play(delegate
					{
						((FBFriendsList)this.Group("FriendsList")).gameObject.SetActive(false);
						((ISelectableGroup)this.Group("Followings")).EnableObjects();
						onBack = OnUserProfile;
						UpdateStateCallback();
					}, "oncomplete");
				});
			}, true);
		}, "oncomplete");
	}

	private void SearchTofriendsList()
	{
		if (state != UIState.OnUserSearch)
		{
			return;
		}
		((ISelectableGroup)this.Group("FriendsList")).DisableObjects();
		backButton.PlayReverse(delegate
		{
			this.Group("SearchPanel").PlaySequenceReverse(delegate
			{
				((SearchPanelController)this.Group("SearchPanel")).SearchUsers();
				this.Group("FriendsList").PlaySequence(delegate
				{
					backButton.Play(delegate
					{
						((ISelectableGroup)this.Group("FriendsList")).EnableObjects();
						((FBFriendsList)this.Group("FriendsList")).InitializeFriendslist();
						((SearchPanelController)this.Group("SearchPanel")).gameObject.SetActive(false);
						onBack = FriendsListToSearch;
						UpdateStateCallback();
					}, "oncomplete");
				});
			}, true);
		}, "oncomplete");
	}

	private void FriendsListToSearch()
	{
		if (state != UIState.OnFriendsList)
		{
			return;
		}
		// Mirrors FriendsListToFollowing, but without clearing or reloading any list.
		nextState = UIState.OnUserSearch;
		onBack = null;
		((ISelectableGroup)this.Group("FriendsList")).DisableObjects();
		((ISelectableGroup)this.Group("SearchPanel")).DisableObjects();
		backButton.PlayReverse(delegate
		{
			this.Group("FriendsList").PlaySequenceReverse(delegate
			{
				this.Group("SearchPanel").PlaySequence(delegate
				{
					backButton.Play(delegate
					{
						((FBFriendsList)this.Group("FriendsList")).gameObject.SetActive(false);
						((ISelectableGroup)this.Group("SearchPanel")).EnableObjects();
						onBack = OnUserProfile;
						UpdateStateCallback();
					}, "oncomplete");
				});
			}, true);
		}, "oncomplete");
	}

	public void OnTutorial()
	{
	}

	private void MenuOptionsToLetsGetStarted()
	{
		// The chain is stored before the trigger fires so it is ready; it plays avatar 0, swaps
		// the back button to the arrow sprite at native size, then shows LetsGetStarted all at
		// once.
		onCompleteTransition = delegate
		{
			avatarController.Play(0, delegate
			{
				((ISelectableGroup)this.Group("LetsGetStarted")).DisableObjects();
				backBTNImage.sprite = backArrowSprite;
				backBTNImage.SetNativeSize();
				this.Group("LetsGetStarted").PlayAtOnce(delegate
				{
					UpdateStateCallback();
					// From here, back logs the user out.
					onBack = OnLogout;
					((ISelectableGroup)this.Group("LetsGetStarted")).EnableObjects();
					((MenuOptionsController)this.Group("MenuOptions")).gameObject.SetActive(false);
				}, false);
			});
		};
		// The trigger name is nextState's enum name, so the animator needs a trigger named after
		// each state it reaches.
		anim.SetTrigger(nextState.ToString());
	}

	private void UserProfileToMenuOptions()
	{
		// Not chained: the back button hides while MenuOptions plays in, and UserProfile is
		// deactivated only when the back button finishes.
		backButton.PlayReverse(delegate
		{
			((UserProfileController)this.Group("UserProfile")).gameObject.SetActive(false);
		}, "oncomplete");
		((ISelectableGroup)this.Group("MenuOptions")).DisableObjects();
		this.Group("MenuOptions").PlaySequence(delegate
		{
			((ISelectableGroup)this.Group("MenuOptions")).EnableObjects();
			UpdateStateCallback();
			onBack = OnLetsGetStarted;
		});
	}

	/// <summary>
	/// Invokes callback immediately and synchronously.
	/// </summary>
	private static void AvatarHandler(int avatarId, Action callback)
	{
		callback();
	}
}
