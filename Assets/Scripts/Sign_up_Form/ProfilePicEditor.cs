using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Norvivia.Native;
using AskSteve;

/// <summary>
/// Picks a new profile picture from the gallery and crops it square (key "ProfilePicEditor").
/// Save leaves it in the file "user_picture_Temp_cropped" that the profile editor reads.
/// </summary>
public class ProfilePicEditor : SelectableGroup, ITweenableGroup {

  [SerializeField]
  private Image picture;

  private Texture2D texture;
  private Action onSaved;
  private Action onBack;

  public void OpenGallery(Action callback) {
    // A cancelled pick returns before onSaved is replaced, so the previous callback stays.
    MediaPicker.Instance.OpenImageGallery((string path) => {
      //no path: the user cancelled the picker
      if (string.IsNullOrEmpty(path)) {
        return;
      }
      onSaved = callback;
      // The previous sprite and texture are destroyed first so each pick does not leave one
      // behind.
      if (texture != null) {
        Destroy(picture.sprite);
        Destroy(texture);
      }
      // The 2x2 size is only a placeholder. LoadImage resizes the texture to the decoded image.
      texture = new Texture2D(2, 2);
      texture.LoadImage(File.ReadAllBytes(path));
      picture.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 200f);

      // The back button stays disabled during the opening animation and is wired to Cancel once it
      // ends.
      onBack = UIController.Instance.GetOnBackButtonCallback();
      UIController.Instance.SetBackButtonToNull();
      PlaySequence(() => {
        UIController.Instance.SetBackButton(Cancel);
      });
    });
  }

  public void Save() {
    //the centred square of the picture
    Texture2D cropped = texture;
    // Square images are saved as loaded, without a copy.
    if (texture.width != texture.height) {
      int size = Math.Min(texture.width, texture.height);
      cropped = new Texture2D(size, size);
      // For 800x600, size is 600 and the square starts at x 100, y 0.
      cropped.SetPixels(texture.GetPixels((texture.width - size) / 2, (texture.height - size) / 2, size, size));
      cropped.Apply();
    }
    User.SaveProfilePic(cropped, "user_picture_Temp_cropped");
    Close(onSaved);
  }

  public void Cancel() {
    Close(null);
  }

  /// <summary>
  /// Close always hands back the back-button callback captured when the gallery was opened.
  /// </summary>
  private void Close(Action callback) {
    UIController.Instance.SetBackButtonToNull();
    PlaySequenceReverse(() => {
      UIController.Instance.SetBackButton(onBack);
      gameObject.SetActive(false);
      if (callback != null) {
        callback();
      }
    });
  }
}
