/*
 * Shows and edits the signed-in user's profile screen: counters, cash balance, status, birthday,
 * gender and avatar. UpdateProfile fetches the profile, stores it through User, and
 * UpdatePersonalDetailsUI then redraws everything from User.current. Missing details are filled
 * from linked social accounts, and the avatar comes from a custom picture, a cached Facebook or
 * Twitter image, or the default sprite. Each editing flow takes over the back button, keeps the
 * previous handler in onBack and restores it when the edit ends. A picked picture is panned under
 * the mask, then cropped and uploaded by SavePic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Norvivia.Native;
using AskSteve;

public class UserProfileController : SelectableGroup, ITweenableGroup {

	[SerializeField]
	Text username, birthday,mocash,gender, 
	follower, following, qaCreated,
	qaAnswered;

	[SerializeField]
	Sprite defaultAvatar;

	[SerializeField]
	Image avatar;

	[SerializeField]
	Toggle genderToggle;


	[SerializeField]
	TweenCanvasGroupAlpha tweenCanvas;

	[SerializeField]
	TweenRectScale editButton;

	[SerializeField]
	TweenableObjectsController editorButtons;

	[SerializeField]
	InputField statusField;

	[SerializeField]
	Button editStatus;

	[SerializeField]
	Text statusText;


	[SerializeField]
	RectTransform mask;

	[SerializeField]
	ScrollRect editPicScroller;

	[SerializeField]
	GameObject editPicBG, editPicCancelBtn, editPicSaveBtn, editPicBtn;


	/// <summary>
	/// Birthday and gender as SaveUserProfile will send them; set by UpdatePersonalDetailsUI and by
	/// the birthday and gender pickers.
	/// </summary>
	private string currentBDAY;
	private string currentGender;
	/// <summary>
	/// Set only through OnStatusChange, so SaveStatus sends null if the field was never typed into.
	/// </summary>
	private string currentStatus;

	/// <summary>
	/// Back-button handler captured before this screen takes the back button over; CancelEditPic,
	/// CancelEdit, closeEditor and CancelEditStatus put it back.
	/// </summary>
	Action onBack;


	/// <summary>
	/// Shared by SaveInfo and SaveStatus; cleared by closeEditor after its animations finish, or by
	/// CancelEditStatus.
	/// </summary>
	private bool isSaving ;
	/// <summary>
	/// Set by UploadProiflePic and cleared only when an upload callback carries a non-null
	/// Response; while set, OpenGallery and further uploads return at once.
	/// </summary>
	private bool uploading;

	/// <summary>
	/// Refreshes only when a user is signed in, since the redraw dereferences User.current
	/// throughout.
	/// </summary>
	void OnEnable(){
		if(User.current!=null){
			UpdateProfile();
		}
	}
	 
	/// <summary>
	/// Hides the status editor and clears isSaving, so a half-typed status is dropped when the
	/// screen goes away.
	/// </summary>
	void OnDisable(){
		CancelEditStatus();
		
	}

	/// <summary>
	/// On success, replaces User.current with the server copy, persists and reloads it, then fills
	/// the counters and status. Errors are ignored, so the screen keeps its last values.
	/// </summary>
	public void UpdateProfile(){
		User.GetProfile(null,(succeed)=>{ 
			User.current = (ASUserObject)succeed.Response();
			User.SaveProfile();
			User.LoadUserData();
			follower.text = UnitsUtility.ConvertNumber(User.current.follower);
			following.text = UnitsUtility.ConvertNumber(User.current.following);
			qaCreated.text =  UnitsUtility.ConvertNumber(User.current.questionsCreated);
			qaAnswered.text = UnitsUtility.ConvertNumber(User.current.questionsAnswered);
			// The balance comes from SecurePlayerPrefs rather than the profile response.
			mocash.text = UnitsUtility.ConvertNumber(SecurePlayerPrefs.GetInt("mocash", 0)) + " CA$H";
			// A null or empty status shows the placeholder line instead.
			if(string.IsNullOrEmpty(User.current.status))
			{
				statusText.text = "How y'all folks doing today?";
			}
			else
			{
				statusText.text = User.current.status;
			}
			UpdatePersonalDetailsUI(); 
		},(error)=>{
            
		});
	}

	/// <summary>
	/// Redraws before animating so the details are current when the screen appears; the edit button
	/// pops in only after the base sequence ends, then the caller's callback runs.
	/// </summary>
	public override void PlaySequence(Action actionCallback)
	{
		UpdatePersonalDetailsUI();
		tweenCanvas.ResetTweener();
			base.PlaySequence(()=>{
			editButton.Play(()=>
				{
                    actionCallback();
				});
			});
	}

	/// <summary>
	/// Requires a non-null User.current. It can write birthday and gender back into User.current,
	/// so a later SaveUserProfile sends values taken from social data.
	/// </summary>
	private void UpdatePersonalDetailsUI(){
		string myName = User.current.displayName;

		string facebookID = null;
		string twitterID = null;

		//Update Mo Cash
		mocash.text =  UnitsUtility.ConvertNumber(SecurePlayerPrefs.GetInt("mocash", 0))+ " CA$H";

		//Get Social UserInfo
		if(User.current.social!=null){
			// Facebook fills birthday only when null or empty, gender only when null, and the name
			// when the display name is empty or equals the email. With several Facebook or Twitter
			// entries, the last id read wins.
			foreach(SocialObject son in User.current.social){
				//Update userinfo
				if(son.key=="facebook"){
					
					if(string.IsNullOrEmpty(User.current.birthday)){
						User.current.birthday = son.GetInfo("birthday");
					}

					if(User.current.gender==null){
						User.current.gender = son.GetInfo("gender");
					}
			 
					facebookID = son.GetInfo("id");

					if (User.current.displayName == User.current.email || 
						string.IsNullOrEmpty(User.current.displayName)
					){
						myName = son.GetInfo("first_name");
					}
				}

				//Update userinfo
				if(son.key=="twitter"){
					twitterID = son.GetInfo("id");
				} 

			}
		}
        
        
        
		username.text = myName;

		///////////////////
		///Update  BIRTHDAY
		///////////////////
		if(!string.IsNullOrEmpty(User.current.birthday)){
			
			birthday.gameObject.SetActive(true);
			birthday.text = User.current.birthday;
			currentBDAY = User.current.birthday;
		}
		else{
			birthday.gameObject.SetActive(false);
		}
		// Visibility only changes the tint: black when shown to others, gray when hidden.
		if(User.current.birthday_visibility)
			birthday.color = Color.black;
		else
			birthday.color = Color.gray;


		//////////////////
		///Update GENDER
		//////////////////
		if(!string.IsNullOrEmpty(User.current.gender)){
			
			genderToggle.gameObject.SetActive(true);

			// "0" and "1" are rewritten to "Female" and "Male" in User.current itself. Any other
			// value that is not male or female in any case hides the toggle but is still shown as
			// text.
			if(User.current.gender == "0")
				User.current.gender = "Female";

			else if (User.current.gender == "1") 
				User.current.gender = "Male";
			  
			else if (User.current.gender.ToLower()!="male" 
			         && User.current.gender.ToLower()!="female"
			){
				genderToggle.gameObject.SetActive(false);
			}

			// Capitalises the first letter, e.g. "male" becomes "Male". The enclosing check keeps
			// gender non-empty, so index 0 exists.
			string text = User.current.gender;
			char first = User.current.gender[0];
			text = text.Remove(0,1);
			text = text.Insert(0, first.ToString().ToUpper());
			gender.text = text;


			// Toggle on means male and off means female; other values leave the hidden toggle as
			// it was.
			if(User.current.gender.ToLower()=="female"){
				genderToggle.isOn = false;
			}
			else if(User.current.gender.ToLower()=="male"){
				genderToggle.isOn = true;
			}

			currentGender = User.current.gender;
		}
		else{
			genderToggle.gameObject.SetActive(false);
		}

		if(User.current.gender_visibility)
			gender.color = Color.black;
		else
			gender.color = Color.gray;


		//////////////////
		///Update PICTURE
		////////////////// 
		Texture2D tex = null;
		Sprite sp = null; 
		// The lambda captures sp, so the download callback assigns sp before calling it. Native
		// size, then recentred under the mask.
		Action applyTexture = () =>{
			avatar.sprite = sp;
			avatar.SetNativeSize();
			avatar.rectTransform.anchoredPosition = Vector2.zero;
		};

		//Custom User Image
		if(!string.IsNullOrEmpty(User.current.picture))
		{
			//Load From Cache
			if(User.GetProfilePic("user_picture_" + User.current.id)!=null){
				// Cached under "user_picture_" plus the id; a cache hit skips the download.
				tex = User.GetProfilePic("user_picture_" + User.current.id); 
				sp = Sprite.Create(tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 200);
				applyTexture(); 
			} 
			//Load from Server
			else{            
				// A download error or a null texture leaves the avatar untouched. A success is
				// cached under the same key, so the next redraw takes the cache branch.
				WWWExtensions.LoadUrl (this,User.current.picture,null, (w)=>
				{
					if (!string.IsNullOrEmpty(w.error)) {
						return;
					}
					//Apply Texture
					if(w.texture!=null){ 
						tex = w.texture;
						sp = Sprite.Create(tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 200);
						applyTexture(); 
						User.SaveProfilePic(tex, "user_picture_" + User.current.id);
					} 
				}); 
			}
		} 
		//Facebook Image
		else if(!string.IsNullOrEmpty(facebookID)){ 
			//Load From Cache
			if(User.GetProfilePic(facebookID)!=null){
				// The Facebook image is read only from cache; on a miss nothing is applied and the
				// previous sprite stays.
				tex = User.GetProfilePic(facebookID);  
				sp = Sprite.Create(tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 200);
				applyTexture();

				//Upload Facebook Picture into the Server
				if(tex!=null &&  string.IsNullOrEmpty(User.current.picture)){ 

                    
					// This branch is reached only with an empty picture. The cached image is sent
					// as the default picture, and a non-null response refetches the profile, whose
					// picture then selects the custom-image branch.
					RequestUserDefaultImageUploadController req = gameObject.AddComponent<RequestUserDefaultImageUploadController>();
					req.UpdateDefaultImage(
						tex.EncodeToPNG(),
						User.GetProfilePicPath(facebookID),
						(success)=>{
							if(success.Response()!=null){
								UpdateProfile();
							}
						},
						(error)=>{
						}
					);
				}
			}
		}
		//Twitter Image
		else if(!string.IsNullOrEmpty(twitterID)){ 
			//Load From Cache
			if(User.GetProfilePic(twitterID)!=null){
				tex = User.GetProfilePic(twitterID); 
				// 80 pixels per unit instead of 200, so after SetNativeSize a Twitter image of the
				// same pixel size is drawn 2.5 times larger.
				sp = Sprite.Create(tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 80);
				applyTexture(); 

				//Upload Twitter Picture into the Server
				if(tex!=null && string.IsNullOrEmpty(User.current.picture)){
					// Same default-image upload as for Facebook, using the cached Twitter file.
					RequestUserDefaultImageUploadController req = gameObject.AddComponent<RequestUserDefaultImageUploadController>();
					req.UpdateDefaultImage(
						tex.EncodeToPNG(),
						User.GetProfilePicPath(twitterID),
						(success)=>{
							if(success.Response()!=null){
								UpdateProfile();
							}
						},
						(error)=>{
						}
					);
				}
			} 
		}
		//Default Image
		else{
			// No picture and no cached social id: falls back to the inspector sprite.
			sp = defaultAvatar;
			applyTexture();
		}

		///////////////////////////
		//// RE ASSIGN COUNTERS
		///////////////////////////
		follower.text = UnitsUtility.ConvertNumber(User.current.follower);
		// Counters are re-set from User.current here as well, so redraws after edits need no
		// network call.
		following.text = UnitsUtility.ConvertNumber(User.current.following);
		qaCreated.text =  UnitsUtility.ConvertNumber(User.current.questionsCreated);
		qaAnswered.text = UnitsUtility.ConvertNumber(User.current.questionsAnswered);


	}


	/// <summary>
	/// Fades the canvas, shrinks the edit button, resets tweeners, and only then calls back.
	/// </summary>
	public override void PlaySequenceReverse(Action actionCallback)
	{
		tweenCanvas.Play(()=>{
			editButton.PlayReverse(()=>{
				ResetTweeners();
				actionCallback();
			});
		});
	} 


 
	#region Profile Editor

	/// <summary>
	/// Fades this canvas and opens the "EditProfile" group with the current gender, birthday and
	/// avatar. The first callback fades back and redraws; the second only fades back.
	/// </summary>
	public void EditInfo(){
		tweenCanvas.Play(()=>{
			 TweenableManagerExtension.Group<SignUpFormController>(this,"EditProfile")
									  .Edit(()=>{
										 	tweenCanvas.PlayReverse(()=>{
										 		UpdatePersonalDetailsUI();
										 	}, "onstart");
									  },currentGender,currentBDAY,avatar.sprite, ()=>{ 
										  	tweenCanvas.PlayReverse();
									  });
		}, "onstart");
	}


	/// <summary>
	/// Ignored during an upload. Shows the crop controls and enables the scroller so the avatar can
	/// be panned under the mask; back now means CancelEditPic.
	/// </summary>
	public void OpenGallery(){
		if (uploading) {
			return;
		}
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		editPicBG.SetActive(true);
		editPicCancelBtn.SetActive(true);
		editPicSaveBtn.SetActive(true);
		editPicBtn.SetActive(false);
		editPicScroller.enabled = true;
		//Button back to CancelEdit on UIController
		UIController.Instance.SetBackButton(CancelEditPic);

		
		MediaPicker.Instance.OpenImageGallery((imagePath)=>{
			string path = imagePath;
			//Not a Texture2D must be original, because  transform this bytes to filepath
			byte[] imageBytes = GetBytes(path);

			// LoadImage replaces the 200x200 size with the image's own. The result goes through
			// the temp cache key, which SavePic later reads back.
			Texture2D originalTexture = new Texture2D(200,200, TextureFormat.ARGB32, false);
			originalTexture.LoadImage(imageBytes);
			User.SaveProfilePic(originalTexture,"user_picture_Temp" + User.current.id);
			originalTexture =  User.GetProfilePic("user_picture_Temp"+ User.current.id);
			path = User.GetProfilePicPath("user_picture_Temp" + User.current.id);
			Sprite sp = Sprite.Create(originalTexture, new Rect (0, 0, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0.5f), 200);
			avatar.sprite  = sp;
			avatar.SetNativeSize();

			//Fit the image into the mask
			float spriteW = avatar.sprite.rect.width;
			float spriteH = avatar.sprite.rect.height;
			double ratio = spriteW/spriteH;
			float maxW = (spriteW > spriteH) ? avatar.sprite.rect.width : mask.rect.width;
			float maxH = (spriteH > spriteW) ? avatar.sprite.rect.height : mask.rect.height;
			double fitW = maxH*ratio;
			if(fitW <= maxW){
				avatar.rectTransform.sizeDelta = new Vector2((float)fitW, maxH);
			}else{
				double fitH = maxW/ratio;
				avatar.rectTransform.sizeDelta = new Vector2(maxW, (float)fitH);
			}
			Debug.Log("image path2:" + path);

		},null);
	}

	/// <summary>
	/// Redrawing restores the saved avatar from cache, dropping any unsaved pick, before the crop
	/// controls are hidden.
	/// </summary>
	public void  CancelEditPic(){
		UpdatePersonalDetailsUI();
		editPicBG.SetActive(false);
		editPicCancelBtn.SetActive(false);
		editPicSaveBtn.SetActive(false);
		editPicBtn.SetActive(true);
		editPicScroller.enabled = false;
		avatar.rectTransform.anchoredPosition = Vector2.zero;
		if(onBack!=null){
			UIController.Instance.SetBackButton(onBack);
		}
	}

	[ContextMenu("SavePic")]
	public void SavePic(){
		//1. Get Image
		Texture2D picTexture = User.GetProfilePic("user_picture_Temp" + User.current.id);
		
		// Repeats the fit from OpenGallery on the temp texture to get the on-screen size, e.g.
		// 400x300 for an 800x600 image in a 300x300 mask.
		float originalWidth =  picTexture.width;
		float originalHeight = picTexture.height;
		
		Debug.Log("originalWidth:" + originalWidth + " originalHeight:" + originalHeight);
		double textureRatio = originalWidth/originalHeight ;

		float assignmaxW , assignmaxH, calculateW, calculateH;
		//Assign max width rect
		assignmaxW = (originalWidth > originalHeight)? avatar.sprite.rect.width : mask.rect.width  ;
        assignmaxH = (originalHeight > originalWidth) ? avatar.sprite.rect.height : mask.rect.height;
		calculateW = assignmaxH * (float)textureRatio;
		Vector2 finalWH  = Vector2.zero;
		if (calculateW <= assignmaxW){
			finalWH = new Vector2(calculateW,assignmaxH);
		}else{
			//Assign max height rect
			calculateH = assignmaxW/(float)textureRatio;
			finalWH  = new Vector2(assignmaxW, calculateH);
		}
		// Scales to twice the fitted size, e.g. 800x600, so one UI unit maps to two pixels in the
		// crop below.
		TextureScale.Bilinear(picTexture, Mathf.CeilToInt(finalWH.x*2), Mathf.CeilToInt(finalWH.y*2));
		Debug.Log(picTexture.width + " " +  picTexture.height);
		// Mathf.Sign returns 1 for zero, so multiplying by the sign gives the absolute offset.
		// Panned to (-50, 0), the crop starts at x 100, y 0.
		float signX = Mathf.Sign(avatar.rectTransform.anchoredPosition.x);
		float signY = Mathf.Sign(avatar.rectTransform.anchoredPosition.y);
		int x = Mathf.FloorToInt(avatar.rectTransform.anchoredPosition.x*signX*2)  ; 
		int y = Mathf.FloorToInt(avatar.rectTransform.anchoredPosition.y*signY*2)  ;
		Debug.Log("x:" + x +",y:" + y);

		// The crop is the mask size doubled: a 300x300 mask takes a 600x600 block.
		int widthToCrop = Mathf.FloorToInt(mask.sizeDelta.x *2);
		int heightToCrop = Mathf.FloorToInt(mask.sizeDelta.y *2 );
		Color[] pix = picTexture.GetPixels(x, y, widthToCrop, heightToCrop );
		
		Texture2D destTex = new  Texture2D (widthToCrop, heightToCrop);      
		destTex.SetPixels (pix);
		destTex.Apply ();
		// Cached under the live key before uploading, so the redraw in CancelEditPic shows the
		// crop without a download.
		User.SaveProfilePic(destTex, "user_picture_" + User.current.id);
		UIController.Instance.OnLoading();
		UploadProiflePic(destTex);

	}
	/// <summary>
	/// Runs the OpenGallery load and fit on the current avatar instead of a gallery pick, leaving
	/// the temp cache ready for SavePic.
	/// </summary>
	[ContextMenu("TestChangeProfilePic")]
	public void TestChangeProfilePic(){ 
		Texture2D originalTexture = new Texture2D(200,200, TextureFormat.ARGB32, false);
		originalTexture.LoadImage(avatar.sprite.texture.EncodeToPNG());
		User.SaveProfilePic(originalTexture,"user_picture_Temp" + User.current.id);
		originalTexture =  User.GetProfilePic("user_picture_Temp"+ User.current.id);
		Sprite sp = Sprite.Create(originalTexture, new Rect (0, 0, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0.5f), 200);
		avatar.sprite  = sp;
		avatar.SetNativeSize();
		float originalWidth = avatar.sprite.rect.width;
		float originalHeight = avatar.sprite.rect.height;
		double textureRatio = originalWidth/originalHeight;
		float newW, newH, calculateW, calculateH;
		//Assign max width rect
		newW = (avatar.sprite.rect.width > avatar.sprite.rect.height)?avatar.sprite.rect.width : mask.rect.width;
		//Assign max height rect
		newH = (avatar.sprite.rect.height > avatar.sprite.rect.width)?avatar.sprite.rect.height : mask.rect.height;
		calculateW = newH*(float)textureRatio;
		if(calculateW <= newW){
			//Assignation Width and height
			//Width
			avatar.rectTransform.sizeDelta  = new Vector2(calculateW,newH);
		}else{
			//height
			calculateH = newW/(float)textureRatio;
			avatar.rectTransform.sizeDelta  = new Vector2(newW,calculateH);
		}
		
	}

	/// <summary>
	/// The back button stays disabled for the whole upload. A success or error with a non-null
	/// Response clears the flag, hides loading and leaves crop mode, which restores the back
	/// button.
	/// </summary>
	void UploadProiflePic(Texture2D picTexture){
		if (uploading) {
			return;
		}
		uploading = true;

		UIController.Instance.OnLoading();
		UIController.Instance.SetBackButtonToNull();

		RequestUserDefaultImageUploadController req = gameObject.AddComponent<RequestUserDefaultImageUploadController>();
		req.UploadImage(
			picTexture.EncodeToPNG(),
			"picture.png",
			(uploadSuccess)=>{
				if(uploadSuccess.Response()!=null){
					uploading = false;
					UpdateProfile();
					UIController.Instance.OffLoading();
					CancelEditPic(); 
				}
			},
			(upLoaderror)=>{
				if(upLoaderror.Response()!=null){
					Debug.Log(upLoaderror.Response().ToString());
					uploading = false;
					UIController.Instance.OffLoading();
					CancelEditPic(); 
				} 
			}
		);

	}


	public byte[] GetBytes(string filedirectory)
	{
		// Returns null for a missing file.
		if (File.Exists(filedirectory)) {
			return File.ReadAllBytes(filedirectory);
		}
		return null;
	}

	#endregion


	/// <summary>
	/// Back button is off while the editor buttons animate out; onBack returns once the edit button
	/// is back.
	/// </summary>
	public void CancelEdit(){
		UIController.Instance.SetBackButtonToNull();
		UpdateProfile();	//drops the picked values

		editorButtons.PlaySequenceReverse(()=>{
			editButton.Play(()=>{
				UIController.Instance.SetBackButton(onBack);
				editorButtons.gameObject.SetActive(false);
			});
		});
	} 


		
	/// <summary>
	/// A second tap while a save or status save is running is ignored.
	/// </summary>
	public void SaveInfo(){
		if(isSaving){
			return;
		} 
		isSaving = true; 
		SaveUserProfile();

	} 

	[ContextMenu("SaveUserProfile")]
	public void SaveUserProfile(){


		// isSaving and the loading overlay are cleared only after the closing animations finish.
		System.Action closeEditor = ()=>{
			UIController.Instance.SetBackButtonToNull();
			editorButtons.PlaySequenceReverse(()=>{
				editButton.Play(()=>{
					editorButtons.gameObject.SetActive(false);
					UIController.Instance.SetBackButton(onBack);
					isSaving = false;
					UIController.Instance.OffLoading();
				});
			});
		};

		UIController.Instance.SetBackButtonToNull();
		UIController.Instance.OnLoading();
		 
		RequestUserUpdateProfileController
		req = gameObject.AddComponent<RequestUserUpdateProfileController>(); 
		// On a non-null response only gender and birthday are copied into User.current before
		// persisting and redrawing. The error callback closes the editor only when its Response is
		// non-null.
		req.UpdateProfile(
			this.currentGender,
			currentBDAY,
			User.current.displayName,
			1,
			1,
			1,
			(success)=>{
				if(success.Response()!=null){
					ASUserObject user = (ASUserObject)success.Response();
					User.current.gender = user.gender;
					User.current.birthday = user.birthday;
					User.SaveProfile();
					User.LoadUserData();
					UpdatePersonalDetailsUI();
					closeEditor();
				}else{
					closeEditor();
				}
			},
			(error)=>{
				if(error.Response()!=null){
					closeEditor();
				}
			}
		);  
	}




	//Status updating


	public void EditStatus(){
		// Prefilled from the shown text, which may be the placeholder line.
		statusField.gameObject.SetActive(true);
		statusField.Select();
		editStatus.gameObject.SetActive(false);
		statusField.text = statusText.text;
	}

	public void OnStatusChange(string text){
		currentStatus=text;
	}

	[ContextMenu("SaveStatus")]
	public void SaveStatus(){
		if(isSaving){
			return;
		}
		isSaving = true;
		string suffix =  "shoutout";
		// Posts the access token and currentStatus to the "shoutout" endpoint. On success the sent
		// text is shown; on error an alert appears first. Either way the editor closes and loading
		// is hidden.
		string url =  Api.Instance.GetURLEndpoint(suffix);
		//Do request update my status
		WWWForm frm = new WWWForm (); 
		frm.AddField("access_token",  SecurePlayerPrefs.GetString("access_token") );
		frm.AddField("shoutout",  currentStatus );
		UIController.Instance.OnLoading();
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		WWWExtensions.LoadUrl(this,url,frm,(w)=>{
			if (string.IsNullOrEmpty(w.error)) {
				this.statusText.text = this.currentStatus;
				this.CancelEditStatus();
			}else{
				AlertController.Instance.Alert(w.error,()=>{ 
					this.CancelEditStatus();
				});
			}
			UIController.Instance.OffLoading();
		});
	}

	[ContextMenu("CancelEditStatus")]
	public void CancelEditStatus(){
		// Also clears isSaving, so a status save that ends in an error can be retried.
		statusField.gameObject.SetActive(false);
		editStatus.gameObject.SetActive(true);
		isSaving = false;
		if(onBack!=null){
			UIController.Instance.SetBackButton(onBack);
		}
	}


	/// <summary>
	/// The picked birthday goes into User.current at once, so the redraw shows it before saving;
	/// CancelEdit refetches the profile to undo it.
	/// </summary>
	public void EditBirthday(){
		CalendarController.Instance.Open((value)=>{
			User.current.birthday = value;
			currentBDAY = value;
			UpdatePersonalDetailsUI();
			OpenEditor();
		});
	}

	/// <summary>
	/// Same flow as EditBirthday for the picked gender value.
	/// </summary>
	public void EditGender(){
		GenderSelection.Instance.Open((value)=>{
			User.current.gender = value;
			currentGender = value;
			UpdatePersonalDetailsUI();
			OpenEditor();
		});
	}

	//a picked value brings in Save/Cancel (SaveInfo/CancelEdit), which hand the back button on again
	void OpenEditor(){
		// When the editor buttons are already shown, onBack must not be captured again, or it
		// would be replaced by CancelEdit and the original handler lost.
		if(editorButtons.gameObject.activeSelf){
			return;
		}
		onBack = UIController.Instance.GetOnBackButtonCallback();
		UIController.Instance.SetBackButtonToNull();
		editButton.PlayReverse(()=>{
			editorButtons.gameObject.SetActive(true);
			editorButtons.PlaySequence(()=>{
				UIController.Instance.SetBackButton(CancelEdit);
			});
		});
	}
	
	/// <summary>
	/// Crops the live cached avatar with the same offset and doubled mask size as SavePic, with no
	/// resampling and no upload. The result goes under a fixed key.
	/// </summary>
	[ContextMenu("SaveCroppedImage")]
	public void SaveCroppedImage(){

		int x = Mathf.FloorToInt(avatar.rectTransform.anchoredPosition.x*Mathf.Sign(avatar.rectTransform.anchoredPosition.x)*2)  ; 
		int y = Mathf.FloorToInt(avatar.rectTransform.anchoredPosition.y*Mathf.Sign(avatar.rectTransform.anchoredPosition.y)*2)  ;
		Debug.Log("x:" + x +",y:" + y); 

		int widthToCrop = Mathf.FloorToInt(mask.sizeDelta.x *2);
		int heightToCrop = Mathf.FloorToInt(mask.sizeDelta.y *2 );
		Color[] pix = User.GetProfilePic("user_picture_" +User.current.id).GetPixels(x, y , widthToCrop, heightToCrop );
		Texture2D destTex = new  Texture2D (widthToCrop, heightToCrop);
		destTex.SetPixels (pix);
		destTex.Apply ();
		User.SaveProfilePic(destTex, "user_picture_cropped");
	}

}
