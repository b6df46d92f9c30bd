/*
 * Shop panel that sells items, offers a rewarded video and opens and closes with back-button
 * handling. Open saves the current back-button callback, clears it during the tween and installs
 * one that calls Close. Close restores the saved callback once its reverse tween ends. While
 * inTransition is set, calls to Open or Close return without effect.
 */
using UnityEngine;

public class ShopController : SelectableGroup {
	private System.Action onBack;
	private bool inTransition;

	[SerializeField]private UnityEngine.UI.Selectable freeMoCash;

	public void SelectItem(int index) {
		UIController.Instance.OnLoading();
		// An error message takes precedence; the sound, particles and alert need both success and
		// a non-empty message, so a success without a message shows nothing.
		IAP.Manager.SelectItem(index, (int itemID, bool success, string successMessage, string errorMessage) => {
			UIController.Instance.OffLoading();
			if(!string.IsNullOrEmpty(errorMessage)) {
				AlertController.Instance.Alert(errorMessage);
			} else {
				if(success && !string.IsNullOrEmpty(successMessage)) {
					Audio.Manager.PlaySfx("SFX/That's Your Money");
					this.PlayParticle("Cash");
					AlertController.Instance.Alert(successMessage);
				}
			}
		}, IAP.ItemType.Item);
	}

	public void FreeMoCash() {
		if(AskSteveAds.Manager.IsAdPlacementReady("rewardedVideo")) {
			AskSteveAds.Manager.ShowAdPlacement("rewardedVideo");
		}
	}

	void Update()
	{
		if (!Game.Manager.isInitialized) {
			return;
		}

		// Checked every frame once the game is initialized, so the button is interactable just
		// when a rewarded video is ready.
		if(AskSteveAds.Manager.IsAdPlacementReady("rewardedVideo")) {
			freeMoCash.interactable = true;
		} else {
			freeMoCash.interactable = false;
		}
	}

	[ContextMenu("Open")]
	public void Open() {
		this.Open(null);
	}

	public void Open(System.Action callback) {
		if(inTransition)
			return;
		inTransition = true;

		// Saved here so Close can restore it; it is cleared until the open tween ends.
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();

		gameObject.SetActive(true);
		PlaySequence(() => {
			// Then set onClickBack
			UIController.Instance.SetBackButton(() => {
				Close(callback);
			});

			inTransition = false;
		});
	}

	[ContextMenu("Close")]
	public void Close() {
		this.Close(null);
	}

	public void Close(System.Action callback) {
		if(inTransition)
			return;
		inTransition = true;
		UIController.Instance.SetBackButtonToNull();

		PlaySequenceReverse(() => {
			gameObject.SetActive(false);
			// Then set onClickBack
			UIController.Instance.SetBackButton(onBack);
			onBack = null;

			inTransition = false;

			if(callback != null)
				callback();
		});
	}
}
