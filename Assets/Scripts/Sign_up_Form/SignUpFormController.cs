/*
 * Drives one form used both to sign up by email and to edit the current user's profile. Input
 * events push values into private string fields through the Update* methods, which clamp and
 * zero-pad the date parts, and Update re-checks the submit button every frame. Submit checks the
 * required fields, builds the birthdate and calls User.SignUpViaEmail with Success and Error as
 * its callbacks. Edit fills the form from User.current and plays the show sequence; SaveProfile
 * sends the profile, first uploading a new avatar if one was picked, writes the reply into
 * User.current and plays the hide sequence. Both flows take the UIController back-button callback
 * into onBack and give it back when they finish.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using AskSteve;
using static Game;

public class SignUpFormController : SelectableGroup, ITweenableGroup {

  //FIELDS

  [SerializeField]
  private string gender = string.Empty;
  /// <summary>
  /// Empty means no gender is chosen; ChooseMale and ChooseFemale set "Male" or "Female", and
  /// ChooseNone resets it to empty.
  /// </summary>
  [SerializeField]
  private string username;
  [SerializeField]
  private string password;
  [SerializeField]
  private string email;
  [SerializeField]
  private string birthdate;
  [SerializeField]
  private string displayName;
  [SerializeField]
  private Text date;
  [SerializeField]
  private InputField displayNameField;
  [SerializeField]
  private InputField usernameField;
  [SerializeField]
  private InputField emailField;
  [SerializeField]
  private InputField passwordField;
  [SerializeField]
  private InputField mm;
  [SerializeField]
  private InputField dd;
  [SerializeField]
  private InputField yyyy;
  [SerializeField]
  private Text maleToggleLabel;
  [SerializeField]
  private Text femaleToggleLabel;
  [SerializeField]
  private Text makeThemGuessLabel;
  [SerializeField]
  private Toggle maleToggle;
  [SerializeField]
  private Toggle femaleToggle;
  [SerializeField]
  private Toggle makeThemGuess;
  [SerializeField]
  private ToggleGroup genderToggleGroup;
  [SerializeField]
  private Toggle hideBirthday;
  [SerializeField]
  private Toggle hideInfo;
  [SerializeField]
  private Image avatar;
  [SerializeField]
  private Image hiddenInfoImage;
  [SerializeField]
  private Image hiddenBDAYImage;
  [SerializeField]
  private Button submitBtn;
  [SerializeField]
  private bool dontRequireGender = false;


  //VARIABLES
  private Action onBack;
  private bool isSaving;
  /// <summary>
  /// Month, day and year are kept as zero-padded strings from UpdateMonth, UpdateDay and
  /// UpdateYear, or empty after a blank entry; SaveProfile and Submit join them as month/day/year.
  /// </summary>
  private string month;
  private string day;
  private string year;
  /// <summary>
  /// Stored only after Edit's show sequence ends, run once by SaveProfile's close step and then
  /// cleared.
  /// </summary>
  private Action saveCallback;
  private Action cancelCallback;
  /// <summary>
  /// Set when OpenGallery puts a new sprite in the avatar image, so SaveProfile uploads it; cleared
  /// on upload and by CancelEdit.
  /// </summary>
  private bool updatedAvatar;
  /// <summary>
  /// Blocks repeat OnChangePassword calls until the ChangePassword group reports that it has
  /// opened.
  /// </summary>
  private bool inTransistion;


  //METHODS

  protected override void Awake () {

    base.Awake();

    // With no user, or a user with no stored gender, the form starts on the no-gender choice with
    // every toggle off.
    if (User.current != null) {

      if (string.IsNullOrEmpty(User.current.gender) == true) {
        ChooseNone(true);
      }
    }
    else {
        ChooseNone(true);
    }

    birthdate = "";
    date.text = birthdate;
  }

  private void OnEnable () {

    if (User.current != null) {

      if (string.IsNullOrEmpty(User.current.gender) == true) {
        ChooseNone(true);
      }
    }
    else {
        ChooseNone(true);
    }

    // Visibility flags are copied into the toggles only when both toggles are assigned and a user
    // exists.
    if (hideInfo && hideBirthday && User.current != null)
        {
            hideInfo.isOn = User.current.display_name_visibility;
            hideBirthday.isOn = User.current.birthday_visibility;
        }
  }

  /// <summary>
  /// Unity's null check on each field means an unassigned field never blocks submitting; any
  /// assigned field left empty turns the button off.
  /// </summary>
  private void DisableSubmitBtn () {
    bool canSubmit = true;
    if (displayNameField && string.IsNullOrEmpty(displayNameField.text)) {
      canSubmit = false;
    }

    if (usernameField && string.IsNullOrEmpty(usernameField.text)) {
      canSubmit = false;
    }

    if (emailField && string.IsNullOrEmpty(emailField.text)) {
      canSubmit = false;
    }

    if (passwordField && string.IsNullOrEmpty(passwordField.text)) {
      canSubmit = false;
    }

    // The button is written only on a change, since this runs every frame from Update.
    if (submitBtn.interactable != canSubmit) {
      submitBtn.interactable = canSubmit;
    }
  }

  private void Update () {
    DisableSubmitBtn();
  }

  public void UpdateUserName (string value) {
    username = value;
  }

  public void UpdatePassword (string value) {
    password = value;
  }

  public void UpdateEmail (string value) {
    email = value;
  }

  public void UpdateBirthdate (string value) {
    birthdate = value;
  }

  public void UpdateDisplayName (string value) {
    displayName = value;
  }

  public void UpdateMonth (string month) {

    if (string.IsNullOrEmpty(month) == true) {
      mm.text = string.Empty;
      this.month = string.Empty;
    }
    else {
      // Example: "13" clamps to 12 and "3" becomes "03"; text that isn't a number makes int.Parse
      // throw before anything is written.
      int monthVal = Mathf.Clamp(int.Parse(month), 1, 12);
      mm.text = monthVal.ToString("00");
      this.month = monthVal.ToString("00");
    }
  }

  public void UpdateDay (string day) {
    if (string.IsNullOrEmpty(day) == true) {
      dd.text = string.Empty;
      this.day = string.Empty;
    }
    else {
      // Example: "0" becomes "01" and "45" becomes "31"; the day isn't checked against the month.
      int dayVal = Mathf.Clamp(int.Parse(day), 1, 31);
      dd.text = dayVal.ToString("00");
      this.day = dayVal.ToString("00");
    }
  }

  public void UpdateYear (string year) {
    if (string.IsNullOrEmpty(year) == true) {
      yyyy.text = string.Empty;
      this.year = string.Empty;
    }
    else {
      DateTime currWorldTime = DateTime.Now;

      // The year is held between 1940 and the year before the current one, so typing this year
      // gives last year, and "1900" becomes "1940".
      int yearVal = Mathf.Clamp(int.Parse(year), 1940, currWorldTime.Year - 1);
      yyyy.text = yearVal.ToString("0000");
      this.year = yearVal.ToString("0000");
    }
  }

  public void ChooseMale (bool isMale) {
    // The chosen label turns black and the other two gray; deselecting only grays this label and
    // leaves gender as it is.
    if (isMale) {
      gender = "Male";
      maleToggleLabel.color = Color.black;
      femaleToggleLabel.color = Color.gray;
      makeThemGuessLabel.color = Color.gray;
    }
    else {
      maleToggleLabel.color = Color.gray;
    }
  }

  public void ChooseFemale (bool isFemale) {
    if (isFemale) {
      gender = "Female";
      maleToggleLabel.color = Color.gray;
      femaleToggleLabel.color = Color.black;
      makeThemGuessLabel.color = Color.gray;
    }
    else {
      femaleToggleLabel.color = Color.gray;
    }
  }

  public void ChooseNone (bool isNone) {
    if (isNone) {
      // Choosing none switches off every toggle in the group and clears gender, so a gender picked
      // earlier is dropped.
      genderToggleGroup.SetAllTogglesOff();
      gender = string.Empty;
      maleToggleLabel.color = Color.gray;
      femaleToggleLabel.color = Color.gray;
      makeThemGuessLabel.color = Color.black;
    }
    else {
      makeThemGuessLabel.color = Color.gray;
    }
  }

  public void OnShowInfo(bool visible)
  {
	// The info toggle also drives the birthday toggle, so showing or hiding info sets both; the
	// hidden-info image is shown whenever info is hidden.
	hideBirthday.isOn = visible;

    if (visible == false) {
      hiddenInfoImage.enabled = true;
    }
    else {
      hiddenInfoImage.enabled = false;
    }
  }
    public void OnShowBirthday(bool visible)
    {

        if (visible == false)
        {
            hiddenBDAYImage.enabled = true;
        }
        else
        {
            hiddenBDAYImage.enabled = false;
        }
    }

  public void OnCancel () {
    usernameField.text = string.Empty;
    passwordField.text = string.Empty;
    emailField.text = string.Empty;
    mm.text = string.Empty;
    dd.text = string.Empty;
    yyyy.text = string.Empty;
    gender = string.Empty;
    genderToggleGroup.SetAllTogglesOff();
  }

  public void Submit () {
    // The back callback is saved and then removed, so back can't fire during sign-up; the
    // no-internet, Success and Error alerts give it back when dismissed.
    onBack = UIController.Instance.GetOnBackButtonCallback();
    UIController.Instance.SetBackButtonToNull();

    if (string.IsNullOrEmpty(username) == true) {
      UIController.Instance.OffLoading();
      Manager.UpdateLoginStatus(false);
      AlertController.Instance.Alert("Fill the username field");
      return;
    }

    if (string.IsNullOrEmpty(password) == true) {
      UIController.Instance.OffLoading();
      Manager.UpdateLoginStatus(false);
      AlertController.Instance.Alert("Fill the password field");
      return;
    }

    if (string.IsNullOrEmpty(email) == true) {
      UIController.Instance.OffLoading();
      Manager.UpdateLoginStatus(false);
      AlertController.Instance.Alert("Fill the email field");
      return;
    }

    // Login status is set true once the required fields are filled, and set false again on every
    // early exit and when there is no network.
    Manager.UpdateLoginStatus(true);

    if (Application.internetReachability == NetworkReachability.NotReachable) {
      AlertController.Instance.Alert("No Internet Connection", () => {
        UIController.Instance.SetBackButton(onBack);
      });
      Manager.UpdateLoginStatus(false);
    }
    else {
      //a date picked in the calendar stands unless the fields were filled
      if (!string.IsNullOrEmpty(month + day + year)) {
        // Once any part is filled all three are joined, e.g. "03", "07", "1990" gives
        // "03/07/1990", and an unset part leaves its slot empty, e.g. a month alone gives "03//".
        birthdate = month + "/" + day + "/" + year;
      }

      User.SignUpViaEmail(
        email,
        username,
        password,
        gender,
        birthdate,
        displayName,
        Success,
        Error
      );
    }
  }

  public void Edit (Action callback, string gender, string birthdate, Sprite avatarSprite = null, Action cancelCallback = null) {

    this.gameObject.SetActive(true);

    onBack = UIController.Instance.GetOnBackButtonCallback();
    UIController.Instance.SetBackButtonToNull();
      displayNameField.text = User.current.displayName;
      displayName = User.current.displayName;

      if (string.IsNullOrEmpty(gender) == true) {
        genderToggleGroup.SetAllTogglesOff();
      }
      else {
        // Only "Male", "male", "Female" and "female" switch on a toggle; any other value leaves
        // the toggles as they are.
        switch (gender) {
        case "Male":
        case "male":
          maleToggle.isOn = true;
          break;
        case "Female":
        case "female":
          femaleToggle.isOn = true;
          break;
        }
      }

      if (string.IsNullOrEmpty(birthdate) == false) {
        // The birthdate must be month/day/year with at least three parts; each part then goes
        // through the Update* methods, so "3/7/1990" shows as "03", "07", "1990".
        var bdayObj = birthdate.Split ('/');

        mm.text = bdayObj [0];
        dd.text = bdayObj [1];
        yyyy.text = bdayObj [2];

        UpdateMonth(bdayObj [0]);
        UpdateDay(bdayObj [1]);
        UpdateYear(bdayObj [2]);
      }

      if (avatarSprite != null) {
        avatar.sprite = avatarSprite;
      }

    // The back button and the callbacks are set only after the show sequence ends, so back during
    // the animation does nothing.
    PlaySequence(() => {
      UIController.Instance.SetBackButton(CancelEdit);
      saveCallback = callback;
      this.cancelCallback = cancelCallback;
    });
  }

  public void SaveProfile () {

    // isSaving blocks a second save until the close step resets it after the hide sequence.
    if (isSaving == true) { return; }
    isSaving = true;

    // Closing removes back, plays the hide sequence, then restores onBack, ends loading, hides the
    // form and runs saveCallback once before clearing it.
    Action closeEditor = () => {
      UIController.Instance.SetBackButtonToNull();
      PlaySequenceReverse(() => {
        UIController.Instance.SetBackButton(onBack);
        UIController.Instance.OffLoading();
        isSaving = false;
        this.gameObject.SetActive(false);
        saveCallback();
        saveCallback = null;
      });
    };

    UIController.Instance.SetBackButtonToNull();
    UIController.Instance.OnLoading();

    if (!string.IsNullOrEmpty(month + day + year)) {
      birthdate = month + "/" + day + "/" + year;
    }

    // Toggles become 1 when on and 0 when off; gender visibility follows the same info toggle as
    // the display name.
    int display_name_visibility = hideInfo.isOn ? 1 : 0;
    int birthday_visibility = hideBirthday.isOn ? 1 : 0;
    int gender_visibility = hideInfo.isOn ? 1 : 0;

    // A new request component is added to this object on each save.
    var updateProfileController = this.gameObject.AddComponent<RequestUserUpdateProfileController>();

	updateProfileController.UpdateProfile (
      gender,
      birthdate,
      displayName,
	  display_name_visibility,
	  birthday_visibility,
	  gender_visibility,
      (IApiSuccess success) => {
        if (success.Response() != null) {

          // The server's reply supplies gender and birthday, while display name and visibility
          // come from the form; the profile is saved and reloaded before the editor closes.
          Action updateProfile = () => 
          {
            var updatedUserData = (ASUserObject) success.Response();
            User.current.gender = updatedUserData.gender;
            User.current.birthday = updatedUserData.birthday;
            User.current.displayName = displayName;
            User.current.display_name_visibility = hideInfo.isOn;
            User.current.gender_visibility = hideInfo.isOn;
            User.current.birthday_visibility = hideBirthday.isOn;
            User.SaveProfile();
            User.LoadUserData();

            
            closeEditor ();
          };

          // With a new avatar, the PNG is uploaded first and the profile is applied after it,
          // whether the upload succeeds or returns an error response.
          if (updatedAvatar == true) {
            updatedAvatar = false;

            var avatarTexture = avatar.sprite.texture;

            var imageUploader = this.gameObject.AddComponent<RequestUserDefaultImageUploadController>();
            imageUploader.UploadImage (avatarTexture.EncodeToPNG (),
              "picture.png",
              (
                IApiSuccess uploadSuccess) => 
              {
                if (uploadSuccess.Response () != null)
                {
                  // The uploaded texture is also stored locally under a key built from the user's
                  // id.
                  User.SaveProfilePic (avatar.sprite.texture, "user_picture_" + User.current.id);

                  updateProfile ();
                }
              },
              (
                IApiError uploadError) => 
              {
                if (uploadError.Response () != null)
                {
                  Debug.Log (uploadError.Response ().ToString ());
                  updateProfile ();
                }
              }
            );
          }
          else {
            updateProfile ();
          }
        } else {
          closeEditor ();
        }
    },
      (IApiError error) => {
        if (error.Response() != null) {
          closeEditor();
        }
      });
  }

  public void CancelEdit () {
    // Toggles are switched off at once, before the hide sequence ends; cancelCallback runs only if
    // Edit supplied one.
    updatedAvatar = false;
    UIController.Instance.SetBackButtonToNull();
    PlaySequenceReverse(() => {
      if (cancelCallback != null)
      {
        cancelCallback ();
      }
      cancelCallback = null;
      UIController.Instance.SetBackButton(onBack);
      
      gameObject.SetActive(false);
    });

    genderToggleGroup.SetAllTogglesOff ();
  }

  public void OpenGallery () {

    var group = (ProfilePicEditor) this.Group("ProfilePicEditor");
    group.OpenGallery(() => {
      // The cropped picture left by the editor becomes a sprite pivoted at its center, at 200
      // pixels per unit, and is marked for upload on the next save.
      Texture2D texture = User.GetProfilePic ("user_picture_Temp_cropped");
      Sprite sprite = Sprite.Create(texture, 
        new Rect(0f, 0f, texture.width, texture.height),
        new Vector2(0.5f, 0.5f),
        200f);

      avatar.sprite = sprite;
      updatedAvatar = true;
    });
  }

  public void OpenCalendar () {
    // A date from the calendar goes straight into birthdate and its label.
    CalendarController.Instance.Open((string value) => {
      this.birthdate = value;
	  this.date.text = value;
    });
  }

  public void Success (IApiSuccess success) {

    if (success.Response() != null) {
      Debug.Log("Success:" + success.Response());
      UIController.Instance.OffLoading();

      // On success the input fields are cleared and the server message is shown; closing the alert
      // restores back and sends OnCloseSignup to the root, without an error if nothing handles it.
      usernameField.text = string.Empty;
      passwordField.text = string.Empty;
      emailField.text = string.Empty;
      mm.text = string.Empty;
      dd.text = string.Empty;
      yyyy.text = string.Empty;

      AlertController.Instance.Alert (success.Response ().ToString (), () =>
      {
        UIController.Instance.SetBackButton (onBack);
        this.transform.root.SendMessage ("OnCloseSignup", SendMessageOptions.DontRequireReceiver);
      });
    }
  }

  public void Error (IApiError error) {

    // Errors keep the field contents so the user can correct them; only a non-null response ends
    // loading and shows the alert.
    if (error.Response() != null) {
      UIController.Instance.OffLoading();
      Debug.Log("Error:" + error.Response());

      AlertController.Instance.Alert(error.Response().ToString(), () => {
        UIController.Instance.SetBackButton(onBack);
      });
    }
  }

  public void OnChangePassword () {

    if (inTransistion == true) {
      return;
    }

    inTransistion = true;

    // The form plays its hide sequence first, then opens the ChangePassword group, whose open
    // callback lifts the guard.
    PlaySequenceReverse(() => {
      var changePasswordGroup = (ChangePassword) this.Group("ChangePassword");
      changePasswordGroup.Open(() => {
        inTransistion = false;
      });
    });
  }

  public void EditProfilePic () {}
}
