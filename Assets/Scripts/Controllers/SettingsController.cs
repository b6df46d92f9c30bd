/*
 * Mirrors sound and notification settings on two toggles with labels. Each time the panel is
 * enabled, Initialize copies the current mute and notification state into the toggles and runs
 * both handlers. The handlers set the label text, label colour and disabled overlay, and write the
 * choice back: sound mutes or unmutes both music and effects, and notifications set
 * Game.Manager.notificationsEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : SelectableGroup {
	public Text soundLabel;
	public Text notificationLabel;

	public Color defaultLabelColor;
	public Color disabledLabelColor;

	public TweenCanvasGroupAlpha canvasGroup;

	public Toggle sound;
	public Toggle noti;

	public bool enableSound { get; private set; }
	public bool enableNotification { get; private set; }

	public GameObject disabledSound;
	public GameObject disabledNotification;

	void OnEnable() {
		Initialize();
	}

	void Initialize() {
		// Only the music mute is read, but OnEnableSound then sets music and effects to the same
		// state.
		sound.isOn = !Audio.Manager.muteBgm;
		noti.isOn = Game.Manager.notificationsEnabled;

		//the labels follow the toggles, as the toggles' value-changed events do
		OnEnableSound(sound.isOn);
		OnEnableNotification(noti.isOn);
	}

	public void OnEnableSound(bool on) {
		enableSound = on;
		soundLabel.text = (enableSound) ? "Sound ON" : "Sound OFF";
		disabledSound.SetActive(!enableSound);
		soundLabel.color = (enableSound) ? defaultLabelColor : disabledLabelColor;
		Audio.Manager.MuteAllBgm(!enableSound);
		Audio.Manager.MuteAllSfx(!enableSound);
	}

	public void OnEnableNotification(bool on) {
		enableNotification = on;
		notificationLabel.text = (enableNotification) ? "Notification ON" : "Notification OFF";
		disabledNotification.SetActive(!enableNotification);
		notificationLabel.color = (enableNotification) ? defaultLabelColor : disabledLabelColor;
		Game.Manager.notificationsEnabled = enableNotification;
	}

	public void FadeOut(System.Action callback) {
		canvasGroup.Play(callback);
	}
}
