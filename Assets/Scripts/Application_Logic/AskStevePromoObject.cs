/*
 * Promotional ad view that shows and hides itself by playing a background tween and an ad tween,
 * forward or in reverse. It hands closing and link opening to the scene's
 * AskStevePromotionController, which Awake finds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AskStevePromoObject : NorviViaAdObject, INorviViaAdObject, INorviViaAd {
	[SerializeField] private BaseTweenable adTweener = default(BaseTweenable);
	[SerializeField] private BaseTweenable bgTweener = default(BaseTweenable);
	public Image image;
	public Sprite sprite;
	[Range(0f, 1f)]public float randomValue;
	private AskStevePromotionController promotionController;

	void Awake(){
		promotionController = FindObjectOfType<AskStevePromotionController>();
	}

	/// <summary>
	/// Also resizes the image to the sprite's native size.
	/// </summary>
	public void Initialize(string name, string link, string text, Sprite sprite){
		this._name = name;
		this.link = link;
		this.textAd = text;
		this.sprite = sprite;
		this.image.sprite = this.sprite;
		this.image.SetNativeSize();
	}

	public override void Show(){
		if(this.bgTweener != null){
			this.bgTweener.Play();
		}
		if(this.adTweener != null){
			this.adTweener.Play();
		}
	}

	/// <summary>
	/// Only the ad tween carries the callback, so it runs when that tween completes rather than the
	/// background tween.
	/// </summary>
	public override void Show(Action callback){
		if(this.bgTweener != null){
			this.bgTweener.Play();
		}
		if(this.adTweener != null){
			this.adTweener.Play(callback, "oncomplete");
		}
	}

	public override void Close(){
		if(this.bgTweener != null){
			this.bgTweener.PlayReverse();
		}
		if(this.adTweener != null){
			this.adTweener.PlayReverse();
		}
	}

	public void ClosePromo(){
		this.promotionController.Close();
	}

	public override void Close(Action callback){
		if(this.bgTweener != null){
			this.bgTweener.PlayReverse();
		}
		if(this.adTweener != null){
			this.adTweener.PlayReverse(callback, "oncomplete");
		}
	}

	/// <summary>
	/// Closes the promotion before opening the Link value through the same controller.
	/// </summary>
	public override void OpenLink(){
		this.promotionController.Close();
		this.promotionController.OpenLink(this.Link);
	}
}
