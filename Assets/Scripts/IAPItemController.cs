/*
 * Fills one store entry's name and price labels from the item at index id in IAP.Manager.Items,
 * once in Start and again whenever IAP.OnInitialized fires. The price label shows the item's
 * PriceTag when one is set, and otherwise the numeric price placed into itemPriceFormat.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class IAPItemController : MonoBehaviour {
    [SerializeField] Text itemName;
    [SerializeField] Text itemPrice;
    [SerializeField] int itemValue;
    [SerializeField] float itemAmount;
    [SerializeField] int id = 0;
    [SerializeField] string itemNameFormat = "[value] CA$H";
    [SerializeField] string itemPriceFormat = "$ [amount]";
    // Use this for initialization
    void Start () 
	{
		InitializeItem (IAP.Manager.Items [id].Value, IAP.Manager.Items [id].Price);

		IAP.OnInitialized += delegate {
			itemName.text = itemNameFormat;
			itemPrice.text = itemPriceFormat;
			InitializeItem (IAP.Manager.Items [id].Value, IAP.Manager.Items [id].Price);
		};
	}

    public void InitializeItem(int value,float price)
    {
        itemName.text = (itemNameFormat.Replace("[value]", value.ToString()));
        if (String.IsNullOrEmpty(IAP.Manager.Items[id].PriceTag))
        {
            Debug.Log("Price Tag empty");
            // The ".00" format gives two decimals and drops a leading zero, so 0.99 shows as "$
            // .99" and 4.5 shows as "$ 4.50".
            itemPrice.text = (itemPriceFormat.Replace("[amount]", price.ToString(".00")));
        }
        else
        {
            Debug.Log("Price Tag not empty:" + IAP.Manager.Items[id].PriceTag);
            itemPrice.text = IAP.Manager.Items[id].PriceTag;
        }
    }
}
