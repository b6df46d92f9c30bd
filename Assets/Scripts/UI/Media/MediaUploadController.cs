using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Norvivia.Native;

/// <summary>
/// The photo / video picker and preview of the question creator (key "MediaUploader").
/// Picking a photo or video opens the question creator ("Question Creator") over it.
/// </summary>
public class MediaUploadController : SelectableGroup {

	[SerializeField]
	RawImage preview;

	public byte[] imageBytes;
	public byte[] videoBytes;
	public string imagePath;
	public string videoPath;

	QuestionType questionType;

	/// <summary>
	/// The chosen type decides both the gallery opened and how the picked file is kept.
	/// </summary>
	public void OpenCamera(QuestionType questionType){
		this.questionType = questionType;
		if (questionType == QuestionType.Video) {
			MediaPicker.Instance.OpenVideoGallery (OnPicked);
		} else {
			MediaPicker.Instance.OpenImageGallery (OnPicked);
		}
	}

	void OnPicked(string path){
		//no path: the user cancelled the picker
		if (string.IsNullOrEmpty (path)) {
			return;
		}
		if (questionType == QuestionType.Video) {
			videoPath = path;
			// The whole file is read into memory. Videos get no preview here.
			videoBytes = File.ReadAllBytes (path);
		} else {
			imagePath = path;
			imageBytes = File.ReadAllBytes (path);
			// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
			// picked image.
			Texture2D texture = new Texture2D (2, 2);
			texture.LoadImage (imageBytes);
			preview.texture = texture;
			preview.gameObject.SetActive (true);
		}
		Next ();
	}

	/***
	 * On to the question creator with the picked media
	 **/
	public void Next(){
		QuestionCreatorController creator = this.Group<QuestionCreatorController> ("Question Creator");
		// Both panels ignore input during the tween. Once the creator is shown, back leaves
		// through Cancel.
		DisableObjects ();
		UIController.Instance.SetBackButtonToNull ();
		creator.DisableObjects ();
		creator.PlaySequence (() => {
			creator.EnableObjects ();
			UIController.Instance.SetBackButton (Cancel);
		});
	}

	/***
	 * From the creator: back to the picked media (a video plays again)
	 **/
	public void BackToPreview(){
		CloseCreator (() => {
			if (questionType == QuestionType.Video) {
				Handheld.PlayFullScreenMovie (videoPath, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);
			}
		});
	}

	/***
	 * From the creator: drop the media to pick another one
	 **/
	public void BackToMedia(){
		CloseCreator (Clear);
	}

	/***
	 * Leaves the media question for the categories (the back button while the creator is open)
	 **/
	public void Cancel(){
		Action leave = () => {
			Clear ();
			UIController.Instance.OnStevesCategories ();
		};
		// If the creator is open it is closed first, and then the media is cleared.
		if (this.Group<QuestionCreatorController> ("Question Creator").gameObject.activeSelf) {
			CloseCreator (leave);
		} else {
			leave ();
		}
	}

	void CloseCreator(Action callback){
		QuestionCreatorController creator = this.Group<QuestionCreatorController> ("Question Creator");
		UIController.Instance.SetBackButtonToNull ();
		creator.DisableObjects ();
		creator.PlaySequenceReverse (() => {
			creator.gameObject.SetActive (false);
			EnableObjects ();
			// After the creator closes, back goes to the categories.
			UIController.Instance.SetBackButton (UIController.Instance.OnStevesCategories);
			callback ();
		});
	}

	void Clear(){
		imageBytes = videoBytes = null;
		imagePath = videoPath = null;
		preview.texture = null;
		preview.gameObject.SetActive (false);
	}

	/***
	 * "clip.mp4" → "mp4"
	 **/
	public static string GetExtensionName(string fileName){
		// A name without an extension gives "".
		return Path.GetExtension (fileName).TrimStart ('.');
	}

	/***
	 * "/a/b/clip.mp4" → "clip.mp4"
	 **/
	public static string GetFullFileName(string path){
		return Path.GetFileName (path);
	}

	/***
	 * "clip.mp4" → "clip"
	 **/
	public static string GetFileName(string fullFileName){
		return Path.GetFileNameWithoutExtension (fullFileName);
	}
}
