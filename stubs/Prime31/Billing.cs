// Stand-in for the Prime31 billing plugins (IAP, GoogleIAB and GoogleIABManager for Android): answers unpaid; nothing is bought or owned unless a test sets IAP.StandInPaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GooglePurchase
	{
		public string productId;
		public string originalJson;
	}

	public class GoogleSkuInfo
	{
		public string title;
	}

	public class IAPProduct
	{
		public string title;
	}

	#pragma warning disable 0067, 0414
	public static class GoogleIABManager
	{
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;

		/// A restart of the game starts with no handlers, as a new process does.
		static GoogleIABManager() { StandIn.ResetSteps.Add(() => { purchaseCompleteAwaitingVerificationEvent = null; billingSupportedEvent = null; billingNotSupportedEvent = null; queryInventorySucceededEvent = null; queryInventoryFailedEvent = null; }); }

		internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void Inventory(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
		internal static void AwaitingVerification(string data) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, string.Empty); }
	}
	#pragma warning restore 0067, 0414

	public static class GoogleIAB
	{
		public static void consumeProduct(string sku) { IAP.owned.RemoveAll(p => p.productId == sku); }
	}

	public static class IAP
	{
		/// <summary>Stand-in only, for tests (never set by the game or the example): when true a purchase succeeds and
		/// the product is owned until consumed. StandIn.Reset sets it back to false.</summary>
		public static bool StandInPaid;
		internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		static IAP() { StandIn.ResetSteps.Add(() => { StandInPaid = false; owned.Clear(); }); }

		/// <summary>A copy, so consuming while iterating is safe.</summary>
		public static List<GooglePurchase> androidPurchasedItems { get { return new List<GooglePurchase>(owned); } }

		public static void init(string androidPublicKey) { GoogleIABManager.BillingSupported(); }

		/// <summary>On Android only the android skus are queried; the owned purchases come with the inventory.</summary>
		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			var skus = new List<GoogleSkuInfo>();
			var products = new List<IAPProduct>();
			foreach (string id in androidSkus ?? new string[0]) {
				skus.Add(new GoogleSkuInfo { title = id });
				products.Add(new IAPProduct { title = id });
			}
			GoogleIABManager.Inventory(androidPurchasedItems, skus);
			if (completionHandler != null) completionHandler(products);
		}

		public static void purchaseConsumableProduct(string productId, Action<bool, string> completion)
		{
			if (!StandInPaid) {
				if (completion != null) completion(false, "Billing unavailable: no purchase can be made");
				return;
			}
			var p = new GooglePurchase { productId = productId, originalJson = "{\"productId\":\"" + productId + "\",\"purchaseState\":0}" };
			owned.Add(p);
			GoogleIABManager.AwaitingVerification(p.originalJson);
			if (completion != null) completion(true, null);
		}
	}
}
