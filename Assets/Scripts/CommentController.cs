/*
 * Fills a comment row with the author's name, the comment in italic grey and a profile picture.
 * Downloaded picture textures are cached in a static dictionary keyed by picture URL, so later
 * rows reuse them. OnUserProfile opens the profile pop-up for the comment's author.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CommentController : MonoBehaviour 
{	
	[SerializeField] Image profilePic;

	[SerializeField] Text username;
	[SerializeField] Text commentText;

	/// <summary>
	/// Shared by every instance, and no entries are removed here.
	/// </summary>
	public static Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
	
	[SerializeField] Comment message;

	public void Init(Comment message)
    {
        this.message = message;

        // Falls back to username when the display name is null or empty.
        string userName = string.IsNullOrEmpty(this.message.user.displayName) ? this.message.user.username : this.message.user.displayName;
        commentText.text = userName + "\n<i><color=#808080ff>" + this.message.comment + "</color></i>";

        Sprite sp = null;
        
        // A cache hit builds the sprite at once. A miss downloads the picture and caches the
        // texture only on success, so a failed URL is requested again next time.
        if (pictures.ContainsKey(this.message.user.picture))
        {
            sp = Sprite.Create(pictures[this.message.user.picture],
                               new Rect(0, 0, pictures[this.message.user.picture].width, pictures[this.message.user.picture].height),
                               new Vector2(0.5f, 0.5f), 300f);
            profilePic.sprite = sp;
            profilePic.SetNativeSize();
            Vector2 size = profilePic.rectTransform.sizeDelta;
            // If either native dimension exceeds its limit, both are forced to 66×69. For example,
            // 100×50 becomes 66×69 and does not keep its aspect ratio.
            if (size.x > 66f || profilePic.rectTransform.sizeDelta.y > 69f)
            {
                profilePic.rectTransform.sizeDelta = new Vector2(66f, 69f);
            }
        }
        else
        {
            new WWWExt(this.message.user.picture, null, delegate (WWW w) {
                Texture2D texture = string.IsNullOrEmpty(w.error) ? w.texture : null;
                if (texture != null)
                {
                    sp = Sprite.Create(texture,
                                           new Rect(0, 0, texture.width, texture.height),
                                           new Vector2(0.5f, 0.5f), 300f);
                    profilePic.sprite = sp;
                    profilePic.SetNativeSize();
                    Vector2 size = profilePic.rectTransform.sizeDelta;
                    if (size.x > 66f || profilePic.rectTransform.sizeDelta.y > 69f)
                    {
                        profilePic.rectTransform.sizeDelta = new Vector2(66f, 69f);
                    }
                    pictures[this.message.user.picture] = texture;
                }
            });
        }

    }

	public void OnUserProfile()
	{
		// The cast throws if the ProfilePopUp group is not a UserPopUpController.
		UserPopUpController controller = (UserPopUpController)  TweenableManagerExtension.Group( this, "ProfilePopUp");
		controller.LoadUser(this.message.user.id);
	}
}
