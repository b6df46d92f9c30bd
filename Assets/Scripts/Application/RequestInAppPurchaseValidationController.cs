/*
 * Posts a store receipt, purchase item, item id and the saved access token to "iap/validate"
 * through RequestProcess.Post. The answer goes to the given success or error delegate, and the
 * component is then destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestInAppPurchaseValidationController : MonoBehaviour, IRequest {

	/***
	 * Asks the server to validate a store receipt before the purchase is credited
	 **/
	public void Validate(string receiptID, string purchaseItem, string itemID, Action<IApiSuccess> success, Action<IApiError> error){

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("receipt_id", receiptID);
		param.Add ("purchase_item", purchaseItem);
		param.Add ("item_id", itemID);
		// When no token is saved, GetString returns its default "", so the field is sent empty.
		param.Add ("access_token", SecurePlayerPrefs.GetString ("access_token"));

		Dictionary<string, object> dictionaryObjects = new Dictionary<string, object>();
		dictionaryObjects.Add ("endpoint", "iap/validate");
		dictionaryObjects.Add ("params", param);
		dictionaryObjects.Add ("success", success);
		dictionaryObjects.Add ("error", error);

		StartCoroutine (Process (dictionaryObjects));
	}

	/// <summary>
	/// Post destroys this component after answering, so each instance serves one request.
	/// </summary>
	public IEnumerator Process(Dictionary<string, object> dictionaryObjects){
		return RequestProcess.Post (this, dictionaryObjects);
	}

	public void Success(IApiSuccess success){
		Debug.Log ("Success:" + success.Response ());
	}

	public void Error(IApiError error){
		Debug.Log ("Error:" + error.Response ());
	}
}
