/*
 * Wraps Unity Ads: ShowAd keeps the caller's callback in a static field, and OnAdComplete logs
 * analytics and reports whether the ad finished or was skipped.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public static class AdManager
{
	public static void Init()
	{
	}

	public static bool AdAvailable()
	{
		return Advertisement.IsReady();
	}

	static UnityEngine.Events.UnityAction<bool> cachedAction;
	static string zoneID = string.Empty;
	public static void ShowAd(UnityEngine.Events.UnityAction<bool> onComplete)
	{
		cachedAction = onComplete;
		if(string.IsNullOrEmpty(zoneID))
			zoneID = null;
		ShowOptions so = new ShowOptions();
		so.resultCallback = OnAdComplete;
		Advertisement.Show(zoneID, so);
	}

	static void OnAdComplete(ShowResult result)
	{
		AnalyticsManager.LogAdPurchase();
		// Failed reports false, and the callback is cleared once it has been called.
		cachedAction((result == ShowResult.Finished || result == ShowResult.Skipped));
		cachedAction = null;
	}
}
