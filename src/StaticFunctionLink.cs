/*
 * Provides parameterless instance methods that forward to the social, ad, push notification and
 * popup managers. The screenshot path is a static field shared by every instance, so PreparePost
 * shares whichever path was set last.
 */
using UnityEngine;
using System.Collections;

public class StaticFunctionLink : MonoBehaviour {

	private static string filepath = string.Empty;
	void Awake ()
	{
		// Only the first Awake sets the default path; later instances keep any path already set.
		if(filepath == string.Empty)
			filepath = Application.persistentDataPath + "/TestImage.png";
	}
	
	public void ScreenAndShare()
	{
		filepath = Application.persistentDataPath + "/Screenie.png";
		Application.CaptureScreenshot("Screenie.png");
		SocialManager.PrepareShare(filepath);
	}
	
	public void StartFacebookLogin()
	{
		SocialManager.LoginFacebook(false);
	}
	
	public void ScreenCap()
	{
		filepath = Application.persistentDataPath + "/Screenie.png";
		Application.CaptureScreenshot("Screenie.png");
	}
	
	public void PreparePost()
	{
		SocialManager.PrepareShare(filepath);
	}
	
	public void DoPlayLogin()
	{
		SocialManager.VisibleLogin();
	}

	public void ShowPlatformAchievements()
	{
		SocialManager.ShowPlatformAchievements();
	}

	public void CheckIfAdIsReady()
	{
		OnScreenDebug.Log("Ad is ready? "+AdManager.AdAvailable());
	}

	static UnityEngine.Events.UnityAction<bool> cache;
	public void ShowAd()
	{
		// The delegate is built once and reused on every call, logging the ad outcome.
		if(cache == null)
			cache = delegate(bool succeeded) {
				if(succeeded)
					OnScreenDebug.Log("Ad shown?");
				else
					OnScreenDebug.LogError("Ad failed :(");
			};
		AdManager.ShowAd(cache);
	}

	public void RegisterForPushNotifications()
	{
		BrainCloudManager.RegisterForPushNotifications();
	}

	public void DoTestRewardScreen()
	{
		PopupController.RewardData rdata = new PopupController.RewardData();
		rdata.bonesToReward = 30;
		rdata.crystalsToReward = 5;
		CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowRewards, new Hashtable(){{"rData", rdata}});
	}

	public void SetName()
	{
		// Uses this GameObject's name as the user name.
		BrainCloudManager.UserName = this.name;
	}

	public void GetLeaderboardData()
	{
		SocialManager.ShowLeaderBoard(SocialManager.PackLeaderBoardID, false);
	}
}
