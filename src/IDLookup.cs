/*
 * Holds static app and user identifiers, plus a one-time start-up that initializes the store,
 * social, analytics and ad managers in that order.
 */
using UnityEngine;

public static class IDLookup {
	public static bool hasInit = false;

	public static string UserID = string.Empty;

	public static string AppSKU = "selrolinLBF08";
	public static string BundleID = "com.torlanex.littlebigfoot";
	public static string AppleID = "YOUR_APPLE_APP_ID";

	public static string AndroidID = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	public static string GooglePlayID = "YOUR_GOOGLE_PLAY_APP_ID";
    public static string AmazonVID = "YOUR_AMAZON_VENDOR_ID";
	public static string AmazonAppKey = "YOUR_AMAZON_APP_KEY";
	public static string AmazonMPID = string.Empty;

	public static void MasterInit() {
		if (hasInit) {
			return;
		}
		OnScreenDebug.Log("Initing Managers");
		StoreManager.Init();
		SocialManager.Init();
		AnalyticsManager.Init();
		AdManager.Init();
		// Set only after every manager's Init has returned, so later calls to MasterInit do
		// nothing.
		hasInit = true;
	}
}
