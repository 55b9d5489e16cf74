/*
 * Sells one item for crystals. Open reads the icon resource path, the cost and a success callback
 * from the keys Icon, Cost and OS. ButtonHit either charges and calls back, or sends the player to
 * the store.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
/// <summary>
/// Shows a sale for a single item, with a pickky BUY button
/// </summary>
public class SaleScreen : MonoBehaviour {

	public RectTransform Icon;
	public Text CostText;
	System.Action OnSuccess;
	int c;

	public void Open (System.Collections.IDictionary data)
	{
		StartCoroutine (LoadIcon (data ["Icon"].ToString ()));
		c = (int)data ["Cost"];
		RefreshText ();
		OnSuccess = (System.Action)data ["OS"];
	}

	void OnGainFocus ()
	{
		RefreshText ();
	}

	void RefreshText ()
	{
		CostText.text = c.ToString ("N0");
		CostText.color = (PersistantPlayerData.HardTotal < c) ? Color.red : Color.white;
	}

	IEnumerator LoadIcon(string s)
	{
		ResourceRequest rr = Resources.LoadAsync<GameObject>(s);
		yield return rr;
		if (rr.asset) {
			GameObject go = Instantiate (rr.asset as GameObject);
			go.transform.SetParent (Icon, false);
			// Placing the icon as the first sibling makes it draw behind the panel's other
			// children.
			go.transform.SetAsFirstSibling ();
		}
	}

	public void ButtonHit ()
	{
		if (PersistantPlayerData.HardTotal < c) {
			CanvasController.self.OpenPanel (CanvasController.ScreenType.Store, null);
		} else {
			// Crystals are deducted before the callback runs, and then the panel closes.
			PersistantPlayerData.HardTotal -= c;
			if (OnSuccess != null)
				OnSuccess.Invoke ();
			CanvasController.self.CloseCurrent ();
		}
	}

	public void CloseButton ()
	{
		CanvasController.self.CloseCurrent ();
	}
}
