/*
 * Wraps Android in-app billing for crystal packs and promotional packs. Init hooks the billing
 * plugin's events and the app-resume callback. Product data is requested when billing is
 * supported, when PrepareStore is called, or when the app resumes. That request's callback runs
 * FinalizeStorePreparations, which grants each owned purchase through RestorePurchases and then
 * raises StorePrepared. PurchaseItem only starts a purchase and sets markForLogPurchase; crystals
 * or rewards are granted when RestorePurchases later processes the owned item and then consumes
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class StoreManager 
{
	/// <summary>
	/// SKU Lookups by PackName
	/// </summary>
	static Dictionary<string, string[]> PurchaseLookup  = new Dictionary<string, string[]>()
	{
		{ "Pack1", new string[] { "PurchasePack1" ,"purchasepack1","PurchasePack1" } },
		{ "Pack2", new string[] { "PurchasePack2" ,"purchasepack2","PurchasePack2" } },
		{ "Pack3", new string[] { "PurchasePack3" ,"purchasepack3","PurchasePack3" } },
		{ "Pack4", new string[] { "PurchasePack4" ,"purchasepack4","PurchasePack4" } },
		{ "Pack5", new string[] { "PurchasePack5" ,"purchasepack5","PurchasePack5" } },

		{ "LMPromoPack1", new string[] { "I Dunno", "What these Values", "Are supposed to be" } }
	};

	/// <summary>
	/// Crystal amount and crash cost
	/// </summary>
	public static Dictionary<string, float[]> PurchaseInfo = new Dictionary<string, float[]>()
	{
		{ "Pack1", new float[]{ 500f  , 4.99f} },
		{ "Pack2", new float[]{ 1200f , 9.99f} },
		{ "Pack3", new float[]{ 2500f , 19.99f} },
		{ "Pack4", new float[]{ 6500f , 49.99f} },
		{ "Pack5", new float[]{ 14000f, 99.99f} }
	};

	/// <summary>
	/// Promotional packs grant RewardData instead of crystals. FinalizePurchase checks PurchaseInfo
	/// first, so a key present in both tables is treated as a crystal pack.
	/// </summary>
	public static Dictionary<string, PopupController.RewardData> PromotionInfo = new Dictionary<string, PopupController.RewardData>()
	{
		{
			"LMPromoPack1", new PopupController.RewardData()
			{
				rewardCharacters = new List<CharacterManager.CharacterID>(){ CharacterManager.CharacterID.LX_2 }
			}
		}
	};

    ///SKU, Transcations ID
    public static Dictionary<string, string> AnalyticsLookup = new Dictionary<string, string>()
    {
        {"Pack1","TRANS001" },
        {"Pack2","TRANS002" },
        {"Pack3","TRANS003" },
        {"Pack4","TRANS004" },
        {"Pack5","TRANS005" }
    };

    public static bool hasInit = false;
    static bool purchasesRestored = false;
    /// <summary>
    /// PurchaseItem sets this so the next RestorePurchases treats what it finds as new purchases
    /// and logs analytics. RestorePurchases clears it again.
    /// </summary>
    static bool markForLogPurchase = false;

    /// <summary>
    /// The data is nullable, and StorePrepared is raised with null.
    /// </summary>
    public delegate void StoreEvent(StoreEventData? data);

    public static event StoreEvent StorePrepared;
    public static event StoreEvent PurchaseComplete;

    

    /// <summary>
    /// Payload of PurchaseComplete: the pack key, plus the crystal count and price read from
    /// PurchaseInfo.
    /// </summary>
    public struct StoreEventData
    {
        public string packageInfo;
        public int obtained;
        public float price;
    }

    public static void Init()
    {
		// Repeated calls return here, so the event handlers are subscribed only once.
		if (hasInit) {
			return;
		}
		OnScreenDebug.Log ("StoreManager being INIT as ANDROID");

        Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += VerifyReciept;
        Prime31.GoogleIABManager.billingSupportedEvent += BillingSupported;
        Prime31.GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
        Prime31.GoogleIABManager.queryInventorySucceededEvent += QuerySucceeded;
        Prime31.GoogleIABManager.queryInventoryFailedEvent += QueryFailed;
        Prime31.IAP.init(IDLookup.AndroidID);
        // Reads the persisted flag that RestorePurchases writes.
        purchasesRestored = SaveData.Get<bool>("PurchasesRestored", false);

        LBF_Tools.Subscriber(LBF_Tools.LevelPump.gameObject).Event_OnApplicationPause += AppPause;
		hasInit = true;

        
        OnScreenDebug.Log("StoreManager INIT complete?");
    }

    private static void AppPause(bool p)
    {
        Debug.Log(p);
        // p is false on resume. Re-requesting product data then reruns FinalizeStorePreparations,
        // which grants purchases finished while the app was paused.
        if (p == false)
        {
            string[] productIDs = GetPurchaseIDs(0);
            string[] consumableIDs = GetPurchaseIDs(1);
            Prime31.IAP.requestProductData(productIDs, consumableIDs, (List<Prime31.IAPProduct> l) =>
            {
                FinalizeStorePreparations(l);
            });
        }
    }



    public static void BillingSupported()
    {
        // Column 0 of each PurchaseLookup entry is sent as product IDs and column 1 as consumable
        // IDs.
        string[] productIDs = GetPurchaseIDs(0);
        string[] consumableIDs = GetPurchaseIDs(1);

        Prime31.IAP.requestProductData(productIDs, consumableIDs, (List<Prime31.IAPProduct> l) =>
        {
            FinalizeStorePreparations(l);
        });
        OnScreenDebug.Log("ANDROID INIT Successful? At least we know Billing is supported.");
    }

    public static void BillingNotSupported(string error)
    {
        OnScreenDebug.LogError("ANDROID INIT Failed! Billing not supported : " + error);
    }

	public static void PrepareStore() {
		// Lets callers prepare the store without calling Init first.
		if (!hasInit) {
			Init ();
		}
		string[] productIDs = GetPurchaseIDs(0);
		string[] consumableIDs = GetPurchaseIDs(1);

		Prime31.IAP.requestProductData(productIDs, consumableIDs, (List<Prime31.IAPProduct> l) =>
			{
				FinalizeStorePreparations(l);
			});
	}

    public static void QuerySucceeded(List<Prime31.GooglePurchase> gp, List<Prime31.GoogleSkuInfo> skuinfo)
    {
        string packs = "Purchases:";
        foreach (Prime31.GooglePurchase purchase in gp)
        {
            packs += "[" + purchase.originalJson + "]";
        }

        packs += "\nPackages:";
        foreach (Prime31.GoogleSkuInfo info in skuinfo)
        {
            packs += "[" + info.title + "]";
        }
    }

    public static void QueryFailed(string error)
    {
        OnScreenDebug.LogError(error);
    }

    public static void FinalizeStorePreparations(List<Prime31.IAPProduct> products)
    {
        string packs = "[";
        foreach (Prime31.IAPProduct prod in products)
        {
            packs += "(" + prod.title + ")";
        }
        packs += "]";

        // Restoring before raising StorePrepared means listeners already see crystals from pending
        // purchases.
        RestorePurchases();
        if (StorePrepared != null) { StorePrepared(null); }
    }

    public static void PurchaseItem(string productLookup)
    {
        // Resolves the pack key to its column-1 SKU, so Pack1 gives "purchasepack1". An unknown
        // key throws from the dictionary.
        string product = GetProductInfo(productLookup);
        OnScreenDebug.Log("Attempting to PURCHASE item " + productLookup + " : " + product);
        // Set before the purchase starts, so the later grant in RestorePurchases is logged as a
        // new purchase.
        markForLogPurchase = true;
        Prime31.IAP.purchaseConsumableProduct(product, (bool success, string error) =>
        {
            if (!success)
            {
                OnScreenDebug.LogError("PURCHASE Failure! Error: " + error);
            }
            else
            {
                OnScreenDebug.Log("PURCHASE Success!");
            }
        });
    }

    public static void VerifyReciept(string pID, string error)
    {
    }

    static void FinalizePurchase(string packageLookup, bool restoredPurchase = false)
    {
        if (PurchaseInfo.ContainsKey(packageLookup))
        {
            // Column 0 is the crystal amount, so Pack4 adds 6500 to HardTotal.
            int crystals = (int)PurchaseInfo[packageLookup][0];
            OnScreenDebug.Log("PURCHASED " + crystals + " Crystals");

            PersistantPlayerData.HardTotal += crystals;
            // Analytics are logged only when restoredPurchase is false.
            if (!restoredPurchase) { AnalyticsManager.LogMoneyPurchase(packageLookup); }

        }else if (PromotionInfo.ContainsKey(packageLookup))
        {
            // With an active canvas, the reward popup opens at once. Otherwise the rewards are
            // merged into LevelSelectScreen.notificationRewards for later.
            if(CanvasController.self != null && CanvasController.self.isActiveAndEnabled)
            {
                Hashtable t = new Hashtable();
                t.Add("rData", PromotionInfo[packageLookup]);
                CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowRewards, t);
            }
            else
            {
                PopupController.RewardData d = LevelSelectScreen.notificationRewards;
                PopupController.RewardData nd = PromotionInfo[packageLookup];

                // Bone and crystal counts add up, and a character is appended only if not already
                // listed. Repeating the same promo therefore leaves a single LX_2 entry.
                d.bonesToReward += nd.bonesToReward;
                d.crystalsToReward += nd.crystalsToReward;

                if(nd.rewardCharacters != null)
                {
                    if(d.rewardCharacters == null)
                    {
                        d.rewardCharacters = nd.rewardCharacters;
                    }else
                    {
                        foreach(CharacterManager.CharacterID c in nd.rewardCharacters)
                        {
                            if (!d.rewardCharacters.Contains(c)) { d.rewardCharacters.Add(c); }
                        }
                    }
                }

                // Writes the merged rewards back.
                LevelSelectScreen.notificationRewards = d;
            }
        }

        if(PurchaseComplete != null)
        {
            // The crystal count and price are read from PurchaseInfo by pack key.
            PurchaseComplete(new StoreEventData()
            {
                obtained = (int)PurchaseInfo[packageLookup][0],
                packageInfo = packageLookup,
                price = PurchaseInfo[packageLookup][1]
            });
        }
    }

    public static void RestorePurchases()
    {
        //So, when logging in, if any of the user's purchases went awry, this will log them, and take them
        foreach (Prime31.GooglePurchase purchase in Prime31.IAP.androidPurchasedItems)
        {
            // Reverse-maps the store SKU to a pack key. SKUs with no pack are skipped and not
            // consumed.
            string packageLookup = GetPurchaseLookup(purchase.productId);
            if(packageLookup == null)
            {
                continue;
            }
            // restoredPurchase is true unless PurchaseItem set markForLogPurchase.
            FinalizePurchase(packageLookup: packageLookup, restoredPurchase: !markForLogPurchase);
            // Consuming after the grant lets the consumable be bought again and removes it from
            // the owned list, so it is not granted again.
            Prime31.GoogleIAB.consumeProduct(purchase.productId);
        }
		markForLogPurchase = false;
        purchasesRestored = true;
        // Persists the restored state under "PurchasesRestored", which Init reads back.
        SaveData.Set("PurchasesRestored", true);
    }

    public static string GetProductInfo(string lookup)
    {
        int a = -1;

        a = 1;

        if(a == -1)
        {
            return null;
        }

        // Index 1 selects the consumable SKU column.
        return PurchaseLookup[lookup][a];
    }

    public static string[] GetPurchaseIDs(int buildType)
    {
        // Fills one entry per pack in dictionary enumeration order, so six packs give six SKUs
        // from the chosen column. A buildType above 2 throws.
        string[] str = new string[PurchaseLookup.Count];
        int ind = 0;
        foreach (string k in PurchaseLookup.Keys)
        {
            str[ind] = PurchaseLookup[k][buildType];
            ind++;
        }
        return str;
    }

    /// <summary>
    /// Reverse Lookup of a PurchaseLookup
    /// </summary>
    /// <param name="purchaseID"></param>
    public static string GetPurchaseLookup(string purchaseID)
    {
        int targ = -1;

        targ = 1;

        if (targ == -1)
        {
            return null;
        }

        foreach(string k in PurchaseLookup.Keys)
        {
            // Matches only column 1, so "purchasepack3" maps back to Pack3. With no match it logs
            // an error and returns null.
            if (purchaseID == PurchaseLookup[k][targ])
            {
                return k;
            }
        }
        OnScreenDebug.LogError("Could not find lookup for SKU " + purchaseID);

        return null;
    }

    public static string PullPurchaseID(string pID)
    {
        int targ = -1;

        targ = 1;

        if (targ == -1)
        {
            return null;
        }

        // Parses a flat JSON object by hand. It drops the first two and last two characters,
        // splits pairs on commas and each pair on colons, then strips the quotes around the key
        // and around quoted values. A pair "productId":"purchasepack2" gives key productId and
        // value purchasepack2. If no productId key is found, the input is returned unchanged.
        string[] datavalues = pID.Substring(2, pID.Length - 4).Split(',');
        foreach(string s in datavalues)
        {
            string[] comp = s.Split(':');
            string key = comp[0].Substring(1, comp[0].Length - 2);
            string val = comp[1].Contains("\"") ? comp[1].Substring(1, comp[1].Length - 2) : comp[1];
            Debug.Log("Checking " + key + ":" + val);
            if(key == "productId")
            {
                Debug.Log("Found " + val);
                return val;
            }
        }
        return pID;
    }
}
