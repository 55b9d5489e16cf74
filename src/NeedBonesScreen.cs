/*
 * Offers to cover a bone cost with crystals. Open takes a Data object under key "d" and
 * RefreshText shows the converted price. HitButton pays and closes, and Close reports through
 * OnComplete whether payment happened.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class NeedBonesScreen : MonoBehaviour {

	Data d;
	public Text BoneCostText, GemCostText, Summary;
	bool Completed = false;
	string CachedSummary;

	void Open (System.Collections.IDictionary Data)
	{
		// Summary's first text is kept as a format pattern, because RefreshText overwrites
		// Summary.text with the filled-in copy.
		if (string.IsNullOrEmpty (CachedSummary))
		{
			CachedSummary = Summary.text;
		}
		d = (NeedBonesScreen.Data)Data ["d"];
		// This is reset on every open, so closing without paying reports false.
		Completed = false;
		RefreshText ();
	}

	void OnGainFocus ()
	{
		RefreshText();
	}

	void RefreshText ()
	{
		BoneCostText.text = d.cost.ToString ("N0");
		int costToBuy = Calculator.BoneToCrystal (d.cost);
		Summary.text = string.Format (CachedSummary, costToBuy.ToString ("N0"));
		GemCostText.text = costToBuy.ToString ("N0");
		// Red marks a price the player cannot afford.
		GemCostText.color = (PersistantPlayerData.HardTotal < costToBuy) ? Color.red : Color.white;
	}

	public void HitButton ()
	{
		int costToBuy = Calculator.BoneToCrystal (d.cost);
		// When crystals fall short, the store opens on top and this panel stays open.
		if (PersistantPlayerData.HardTotal >= costToBuy)
		{
			PersistantPlayerData.HardTotal -= costToBuy;
			Completed = true;
			CanvasController.self.CloseCurrent ();
		}
		else
			CanvasController.self.OpenPanel (CanvasController.ScreenType.Store, null);
	}

	public void CloseButton ()
	{
		CanvasController.self.CloseCurrent ();
	}

	void Close ()
	{
		d.OnComplete (Completed);
	}

	public class Data
	{
		public System.Action<bool> OnComplete;
		public int cost = 0;
	}
}
