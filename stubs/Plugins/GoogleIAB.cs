// Stand-in for the Prime31 Google in-app billing plugin (Prime31.GoogleIAB / GoogleIABManager): billing is supported, but a purchase is never paid.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string packageName { get; set; }
		public string productId { get; set; }
	}

	public class GoogleSkuInfo
	{
		public string productId { get; set; }
		public string type { get; set; }
		public string price { get; set; }
		public string description { get; set; }
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;

		internal static void RaiseBillingSupported() => billingSupportedEvent?.Invoke();
		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) => queryInventorySucceededEvent?.Invoke(p, s);
		internal static void RaisePurchaseSucceeded(GooglePurchase p) => purchaseSucceededEvent?.Invoke(p);
		internal static void RaisePurchaseFailed(string message, int code) => purchaseFailedEvent?.Invoke(message, code);
	}

	// All events fire synchronously, inside the call that causes them.
	public static class GoogleIAB
	{
		public const string PackageName = "com.asksteve.standin";
		public const int NotPaidResponseCode = 6; // billing "error" response code
		public const string NotPaidMessage = "stand-in: purchase not paid";

		// Stand-in only. False unless a test sets it; while true, purchaseProduct succeeds instead of failing.
		public static bool TestPaid;

		public static void init(string publicKey)
		{
			GoogleIABManager.RaiseBillingSupported();
		}

		// No purchases are owned; every requested id is listed as a consumable with a plain made-up price.
		public static void queryInventory(string[] skus)
		{
			var infos = new List<GoogleSkuInfo>();
			int i = 0;
			foreach (string sku in skus ?? new string[0])
			{
				infos.Add(new GoogleSkuInfo
				{
					productId = sku,
					type = "inapp",
					price = "$" + (0.99m + i).ToString(System.Globalization.CultureInfo.InvariantCulture),
					description = "Stand-in item " + sku
				});
				i++;
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), infos);
		}

		public static void purchaseProduct(string sku) => purchaseProduct(sku, "");

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (TestPaid)
				GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase { packageName = PackageName, productId = sku });
			else
				GoogleIABManager.RaisePurchaseFailed(NotPaidMessage, NotPaidResponseCode);
		}

		// Nothing is owned here, so there is nothing to consume (the scripts handle no consume event).
		public static void consumeProduct(string sku) { }
	}
}
