using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// One user in the followers, followings, search and Facebook friends grids; tapping it opens that user's profile.
/// The lists toggle its Button with their other selectables.
/// </summary>
[RequireComponent(typeof(Button))]
public class UserItemController : MonoBehaviour {

	[SerializeField] Text username;
	[SerializeField] Image picture;
	ASUserObject user;

	public ASUserObject User {
		get { return user; }
	}

	public void Init(ASUserObject user){
		Init (user, 0f);
	}

	/***
	 * counter: seconds to wait before the picture is downloaded (the grids stagger their items)
	 **/
	public void Init(ASUserObject user, float counter){
		this.user = user;
		// Falls back to username when no display name is set.
		username.text = string.IsNullOrEmpty (user.displayName) ? user.username : user.displayName;
		// Without a picture URL the prefab's image is kept.
		if (!string.IsNullOrEmpty (user.picture)) {
			StartCoroutine (LoadPicture (user.picture, counter));
		}
	}

	IEnumerator LoadPicture(string url, float delay){
		if (delay > 0f) {
			yield return new WaitForSeconds (delay);
		}
		WWW w = new WWW (url);
		yield return w;
		// A failed download leaves the current sprite in place. The new sprite is centred, at 200
		// pixels per unit.
		if (string.IsNullOrEmpty (w.error) && w.texture != null) {
			picture.sprite = Sprite.Create (w.texture, new Rect (0, 0, w.texture.width, w.texture.height), new Vector2 (0.5f, 0.5f), 200f);
		}
	}

	public void Select(){
		//a Facebook friend who does not play yet has no id: invite them instead
		if (string.IsNullOrEmpty (user.id)) {
			UIController.Instance.OpenAppRequest ();
		} else {
			UIController.Instance.OnOtherUserProfile (user.id);
		}
	}
}
