using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game's own promotion codes. Each code names its reward in StoreManager.PromotionInfo and can
/// be used once. The project issues no codes, so every code answers NotFound.
/// </summary>
public static class PromotionManager
{
	public enum PromotionResponce
	{
		Redeemed,
		NotFound,
		AlreadyUsed,
	}

	static Dictionary<string, string> codes = new Dictionary<string, string>();

	public static PromotionResponce UsePromotion(string code)
	{
		string reward;
		if (!codes.TryGetValue(code.Trim().ToUpperInvariant(), out reward))
			return PromotionResponce.NotFound;
		if (SaveData.Get(reward + "_Promo", false))
			return PromotionResponce.AlreadyUsed;
		SaveData.Set(reward + "_Promo", true);
		SaveData.MarkForSave = true;
		CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowRewards, new Hashtable() { { "rData", StoreManager.PromotionInfo[reward] } });
		return PromotionResponce.Redeemed;
	}
}
