using UnityEngine;
using System.Collections;

/// <summary>
/// The gem store: opening it asks billing for the products (and takes any purchase still owed); each pack
/// button sends its pack name (a StoreManager.PurchaseInfo key) to billing, which pays through StoreManager.
/// </summary>
public class StoreScreen : ScreenDefault {

	void Open(IDictionary data)
	{
		StoreManager.PrepareStore();
	}

	public void Purchase(string pack)
	{
		StoreManager.PurchaseItem(pack);
	}
}
