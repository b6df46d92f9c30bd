/*
 * Sells in-app products through the Prime31 Google IAB plugin and applies what was bought to the
 * game. Three inspector-filled arrays (items, categories, question) describe the products. When
 * debug is off, Start subscribes to the billing events and calls GoogleIAB.init; once billing is
 * supported it queries inventory, copies store prices into PriceTag and raises OnInitialized.
 * SelectItem stores a one-shot inAppCallback and starts a purchase, the purchase events invoke and
 * clear it, and on success Handlecallback credits mocash or unlocks a category through server
 * calls before reporting to the caller. In debug mode the store is skipped and the grant runs at
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class IAP : MonoBehaviour
{
    /// <summary>
    /// Cached singleton, filled by Awake or lazily by Manager.
    /// </summary>
    static IAP instance;

    public bool debug = true;
    public string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    [SerializeField]
    IAPItems[] items;

    [SerializeField]
    IAPItems[] categories;

    [SerializeField]
    IAPItems[] question;

    public delegate void IAPDelegate();
    /// <summary>
    /// Backing delegate for OnInitialized; being static, subscribers added before any manager
    /// exists are still called. It is raised only after a successful inventory query, which happens
    /// only when debug is off.
    /// </summary>
    static IAPDelegate OnInitializedEvent;

    public static event IAPDelegate OnInitialized
    {
        add
        {
            OnInitializedEvent += value;
        }
        remove
        {
            OnInitializedEvent -= value;
        }
    }

    /// <summary>
    /// One-shot purchase result handler: SelectItem sets it, and the purchase success or failure
    /// handler calls it and then nulls it, so each SelectItem gets at most one result. A second
    /// SelectItem before the first result arrives replaces the pending handler.
    /// </summary>
    Action<bool, string> inAppCallback;

    public string purchaseType;

    public bool supported { get; private set; }

    public bool isInitialised { get; private set; }

    public bool isIAP { get; set; }

    /// <summary>
    /// Looks in the scene first, then instantiates the prefab at Resources path System/IAPManager,
    /// so reading Manager creates a manager if none is loaded. If that prefab cannot be loaded,
    /// Resources.Load returns null and instance.gameObject throws.
    /// </summary>
    public static IAP Manager
    {
        get
        {
            if (!instance)
            {
                instance = (IAP)FindObjectOfType(typeof(IAP));
            }

            if (!instance)
            {
                instance = Resources.Load<IAP>("System/IAPManager");
                // The loaded prefab reference is replaced by the component on the new scene copy,
                // so later calls reuse the copy.
                instance = Instantiate<GameObject>(instance.gameObject).GetComponent<IAP>();
                instance.gameObject.name = "IAPManager";
            }

            return instance;
        }
    }

    /// <summary>
    /// Registers a scene-placed manager as the singleton if none is cached yet; with several IAP
    /// objects, the cached one is whichever FindObjectOfType returns.
    /// </summary>
    void Awake()
    {
        if (!instance)
        {
            instance = (IAP)FindObjectOfType(typeof(IAP));
        }
    }

    public IAPItems[] Items
    {
        get
        {
            return items;
        }
    }

    public IAPItems[] Categories
    {
        get
        {
            return categories;
        }
    }

    public IAPItems[] Question
    {
        get
        {
            return question;
        }
    }

    Dictionary<string, bool> itemsAffordability;

    /// <summary>
    /// Matches the store SKU (ItemId) against items, then categories, then question, and returns
    /// the first hit or null. If one SKU appears in two arrays, the earlier array wins.
    /// </summary>
    public IAPItems GetItem(string productId)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].ItemId == productId)
            {
                return items[i];
            }
        }

        for (int i = 0; i < categories.Length; i++)
        {
            if (categories[i].ItemId == productId)
            {
                return categories[i];
            }
        }

        for (int i = 0; i < question.Length; i++)
        {
            if (question[i].ItemId == productId)
            {
                return question[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Matches the inspector Id field, not the array position, and searches only the array chosen
    /// by item; it returns null when nothing matches.
    /// </summary>
    public IAPItems GetItem(int id, ItemType item)
    {
        switch (item)
        {
            case ItemType.Category:
                foreach (var category in this.Categories)
                {
                    if (id == category.Id)
                    {
                        return category;
                    }
                }
                break;
            case ItemType.Item:
                foreach (var item1 in this.Items)
                {
                    if (id == item1.Id)
                    {
                        return item1;
                    }
                }
                break;
            case ItemType.Question:
                foreach (var type in Question)
                {
                    if (id == type.Id)
                        return type;
                }
                break;
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Does nothing in debug mode, so supported and isInitialised stay false there.
    /// </summary>
    void Start()
    {
        if (debug == false)
        {
            string[] skus = null;
            // Only item and question SKUs are queried, so categories never get a store PriceTag.
            // Example: two items and one question give a three-element skus array.
            var skusArray = new List<string>();

            foreach (var item in items)
            {
                skusArray.Add(item.ItemId);
            }

            foreach (var item in question)
            {
                skusArray.Add(item.ItemId);
            }

            skus = skusArray.ToArray();

            // The store query happens only after the plugin confirms billing support; the array is
            // captured by the lambda.
            GoogleIABManager.billingSupportedEvent += () =>
            {
                supported = true;
                NorviviaDebugger.DebugLog("Billing supported", this);
                if (supported)
                {
                    GoogleIAB.queryInventory(skus);
                }
            };

            GoogleIABManager.billingNotSupportedEvent += (string message) =>
            {
                NorviviaDebugger.DebugLog(message, this);
                supported = false;
            };
                
            // Copies each store price onto every entry with that SKU. OnInitialized is raised
            // before isInitialised is set, so a subscriber that reads isInitialised during the
            // event still sees false.
            GoogleIABManager.queryInventorySucceededEvent += (List<GooglePurchase> googlePurchase, List<GoogleSkuInfo> googleSkuInfo) =>
            {
                foreach (var purchase in googlePurchase)
                {
                    NorviviaDebugger.DebugLog(purchase.packageName + "\n" + purchase.productId, this);
                }

                foreach (var skuInfo in googleSkuInfo)
                {
                    NorviviaDebugger.DebugLog(skuInfo.description + "\n" + skuInfo.price + "\n" + skuInfo.productId + "\n" + skuInfo.type, this);
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i].ItemId == skuInfo.productId)
                        {
                            items[i].PriceTag = skuInfo.price.ToString();
                        }
                    }

                    for (int i = 0; i < question.Length; i++)
                    {
                        if (question[i].ItemId == skuInfo.productId)
                        {
                            question[i].PriceTag = skuInfo.price.ToString();
                        }
                    }
                }

                if (OnInitializedEvent != null)
                {
                    OnInitializedEvent();
                }

                isInitialised = true;
            };

            GoogleIABManager.queryInventoryFailedEvent += delegate(string message)
            {
                NorviviaDebugger.DebugLog(message, this);
            };

            GoogleIABManager.purchaseSucceededEvent += delegate(GooglePurchase arg1)
            {
                NorviviaDebugger.DebugLog("onItemPurchased : " + arg1.packageName + "\n" + "Purchase succeed", this);
                // Consumes the product at once so it can be bought again; the goods themselves are
                // granted through inAppCallback and Handlecallback.
                GoogleIAB.consumeProduct(arg1.productId);

                if (inAppCallback != null)
                {
                    inAppCallback(true, "Purchase succeed");
                    inAppCallback = null;
                }
            };

            // arg2 is the plugin's response code, which is only logged; the caller gets false plus
            // the message.
            GoogleIABManager.purchaseFailedEvent += delegate(string arg1, int arg2)
            {
                NorviviaDebugger.DebugLog(arg1 + " id:" + arg2, this);

                if (inAppCallback != null)
                {
                    inAppCallback(false, arg1);
                    inAppCallback = null;
                }
            };

            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += delegate(string arg1, string arg2)
            {
                NorviviaDebugger.DebugLog(arg1 + "\n" + arg2, this);
            };

            // init is what fires billingSupportedEvent or billingNotSupportedEvent, so every
            // handler above must be subscribed before this call.
            GoogleIAB.init(publicKey);
        }
    }

    /// <summary>
    /// id is read per itemType: for Item it is an index into items, and for Category and Question
    /// it is matched against each entry's Id. callback receives (id or transaction id, success,
    /// message, error).
    /// </summary>
    public void SelectItem(int id, Action<int, bool, string, string> callback, ItemType itemType)
    {
        if (debug)
        {
            // In debug mode a successful purchase is faked synchronously, so the grant starts
            // before SelectItem returns.
            inAppCallback = delegate(bool arg1, string arg2)
            {
                if (arg1)
                {
                    Handlecallback(id, callback, itemType);
                }
            };

            inAppCallback(true, string.Empty);
            inAppCallback = null;
        }
        else
        {
            if (supported)
            {
                inAppCallback = delegate(bool arg1, string arg2)
                {
                    if (arg1)
                    {
                        NorviviaDebugger.DebugLog(arg2, this);
                        Handlecallback(id, callback, itemType);
                    }
                    else if (callback != null)
                    {
                        NorviviaDebugger.DebugLog(arg2, this);

                        // A failed Item purchase reports that entry's Id, and other types report
                        // 0.
                        if (itemType == ItemType.Item)
                        {
                            callback(items[id].Id, false, null, arg2);
                        }
                        else
                        {
                            callback(0, false, null, arg2);
                        }
                    }
                };

                // The Category and Question cases start a purchase for each entry whose Id equals
                // id. With no match nothing is bought and inAppCallback stays pending until a
                // later purchase event.
                switch (itemType)
                {
                    
                    case ItemType.Item:
                        GoogleIAB.purchaseProduct(items[id].ItemId);
                        break;
                    case ItemType.Category:
                        foreach (var item in this.categories)
                        {
                            if (item.Id == id)
                            {
                                GoogleIAB.purchaseProduct(item.ItemId);
                            }
                        }
                        break;
                    case ItemType.Question:
                        foreach (var item in this.question)
                        {
                            if (item.Id == id)
                            {
                                GoogleIAB.purchaseProduct(item.ItemId);
                            }
                        }
                        break;
                }
            }
            else if (callback != null)
            {
                // This reads items[id].Id for every itemType, so id must be a valid items index
                // when billing is unsupported.
                callback(items[id].Id, false, null, "In-App Purchase is not supported");
            }
        }
    }

    /// <summary>
    /// Grants the goods after a real or debug-faked successful purchase, calling the server first
    /// for items and categories.
    /// </summary>
    void Handlecallback(int id, Action<int, bool, string, string> callback, ItemType itemType)
    {
        if (itemType == ItemType.Item)
        {
            
            // Sends the item's Value to the server. On reply, local mocash grows by the amount the
            // server returns, not by Value, and the caller gets the transaction id. Nothing is
            // credited locally when the reply is empty or callback is null.
            AskSteve.User.AddMocash(this, items[id].Value, items[id].Id, success =>
            {
                if(success.Response() != null)
                {
                    if (callback != null)
                    {
                        UserMoCashModel response = (UserMoCashModel)success.Response();
                        NorviviaDebugger.DebugLog("id:" + response.id, this);
                        NorviviaDebugger.DebugLog("transaction_id:" + response.transactionId, this);
                        NorviviaDebugger.DebugLog("user_id:" + response.userId, this);
                        NorviviaDebugger.DebugLog("mocash:" + response.mocash, this);
                        
                        Game.Manager.AddUserMocash(response.mocash);
                        
                        string responseMessage = "Successfully purchased " + UnitsUtility.ConvertNumber(response.mocash) + " CA$H!";
                        
                        callback(response.transactionId, true, responseMessage, null);
                    }
                }
            }, error =>
            {
                if ((error.Response() != null) && (callback != null))
                {
                    string response = error.Response().ToString();
                    // Errors report the item's Id with the server's error text.
                    callback(items[id].Id, false, null, response);
                }
            });
            
            
        }
        else if (itemType == ItemType.Category)
        {
            // Unlocks category id on the server, then copies the returned lock and timer fields
            // onto the category held by AlertController and restarts its timer. That held category
            // is updated, not one looked up by id.
            AskSteve.User.UnLock(this, id.ToString(), "0", "0", "0", success =>
            {
                if(success.Response() != null)
                {
                    CategoryProperty response = (CategoryProperty)success.Response();
                    CategoryProperty category = AlertController.Instance.getCategoryToUnlock;
                    category.isLocked = response.isLocked;
                    category.remaining_time = response.remaining_time;
                    category.expiration = response.expiration;
                    category.temp_expiration = response.temp_expiration;
                    category.timeSpan = response.timeSpan;
                    category.InitTimer();
                    
                    if (callback != null)
                    {
                        string responseMessage = "Successfully purchased the category";
                        callback(0, true, responseMessage, null);
                    }
                }
            }, error =>
            {
                if ((error.Response() != null) && (callback != null))
                {
                    string response = error.Response().ToString();
                    callback(0, false, null, response);
                }
            }, 1);
        }

        else if (itemType == ItemType.Question)
        {
            // Questions need no server grant. callback is invoked without a null check, so it must
            // be non-null for this type.
            callback(0, true, null, null);
        }
    }

    public enum ItemType
    {
        Category,
        Item,
        Question,
    }
}

/// <summary>
/// Inspector-editable product description. ItemId returns the Android id, so every store lookup and
/// purchase uses Android SKUs.
/// </summary>
[Serializable]
public class IAPItems
{

    /// <summary>
    /// Holds the store's price string from the inventory query. Unity does not serialize
    /// auto-properties, so it stays null until inventory loads.
    /// </summary>
    public string PriceTag { get; set; }

    [SerializeField]
    string name;

    [SerializeField]
    string androidId;

    [SerializeField]
    string iOSitemId;

    [SerializeField]
    int id;

    [SerializeField]
    int value;

    [SerializeField]
    float price;

    public int Id
    {
        get
        {
            return id;
        }
    }

    public int Value
    {
        get
        {
            return value;
        }
    }

    public float Price
    {
        get
        {
            return price;
        }
    }

    public void SetPrice(float price)
    {
        // Logs the old and new price before overwriting it.
        Debug.Log(this.price + "=>" + price);
        this.price = price;
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    public string ItemId
    {
        get
        {
            return androidId;
        }
    }
}
