using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Menu screen for level selection: owns the free-gift timer crate, the action-progress crate and
/// the bottom info dock for the focused floating object.
/// </summary>
public class LevelSelectScreen : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one static callers reach.
	/// </summary>
	public static LevelSelectScreen active;
		
	public LS_InfoConfig[] Configs = new LS_InfoConfig[0];
	public bool RunUpdate = true;
	public float SecondsForFreeGift = 14400;//4 hours
	public float SecondsForActionGift = 86400;//24 Hours
	public GameObject FreeGiftCollectGroup, FreeGiftTimerGroup, CaveButton;
	public Text FreeGiftTimer;
	public GameObject ActionGiftCollectGroup, ActionGiftTimerGroup, ActionGiftProgressGroup;
	public GameObject[] ActionProgressCounter = new GameObject[0];
	public GameObject CaveNotification;
	public GameObject MessagesNotification;
	public GameObject AchievementsNotification;
	public GameObject[] NotorietyCounter = new GameObject[0];
	public GameObject[] Favorites = new GameObject[0];
	public GameObject ResetButton;
	public Text ActionGiftTimer;

	public RewardDistributor LevelCompleteRewarder;
	public static PopupController.RewardData notificationRewards;

	private Text ActiveBottomButton, ActiveTopButton;
	private BottomInfoType BottomType = BottomInfoType.None;

	/// <summary>
	/// current object reference.
	/// </summary>
	private FloatingObject Current;
	/// <summary>
	/// The smallcrate ID.  Purposefully not constrained by canvas, as it should always reset based
	/// on logical time since last claim started.
	/// </summary>
	private int SmallCrateState;
	/// <summary>
	/// The largecrate state.  Always constrainted to logical time since last claim started.
	/// </summary>
	private int LargeCrateState;

	void Awake()
	{
		active = this;
		//Make sure all the configs are off
		for (int i = 0; i < Configs.Length; ++i)
			Configs[i].go.SetActive(false);
	}

	/// <summary>
	/// Activation of panel, after initialized.
	/// </summary>
	/// <param name="dict">Dict.</param>
	private void Open(IDictionary dict)
	{
		// The small crate is collectable exactly when no "LS_SmallCrate" timer is running; the two
		// groups are always toggled as opposites.
		FreeGiftCollectGroup.SetActive(!GlobalTimer.Has("LS_SmallCrate"));
		FreeGiftTimerGroup.SetActive(GlobalTimer.Has("LS_SmallCrate"));
		UpdateLargeCrate ();

		if (BrainCloudManager.hasInit) {
			BrainCloudManager.RefreshTimedNotifications ();
			BrainCloudManager.GetMessages ();
		}

		//update favorites
		CharacterManager.CharacterInfo[] cis = CharacterManager.GetFavorites (Favorites.Length);
		for (int i = 0; i < Favorites.Length && i < cis.Length; ++i) {
			StartCoroutine (LoadIcon (cis [i], Favorites [i]));
		}
	}

	void LateUpdate()
	{
		// Fires whenever any reward field is set, and nothing here clears notificationRewards, so
		// the panel opens again every frame until other code resets it.
		if (notificationRewards.bonesToReward > 0 || notificationRewards.crystalsToReward > 0 || notificationRewards.rewardCharacters != null)
		{
			CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowRewards, new Hashtable{{"rData", notificationRewards}});
		}
	}

	IEnumerator LoadIcon(CharacterManager.CharacterInfo ci, GameObject parent)
	{
		Debug.Log (ci);
		ResourceRequest rr = Resources.LoadAsync<GameObject>(ci.GetCharSelection() + "_Unlocked");
		yield return rr;

		if (rr.asset) {
			foreach (Transform child in parent.transform)
				Destroy (child.gameObject);
			GameObject go = Instantiate (rr.asset as GameObject);
			go.transform.SetParent (parent.transform, false);
		}
	}

	void OnGainFocus()
	{
		if (TutorialManager.Level == 550)
		{
			CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial,new Hashtable{{"sLookup","AfterUpgradeAbility"}});
		}
		if (TutorialManager.Level == 2050)
		{
			CanvasController.self.OpenPanel (CanvasController.ScreenType.Tutorial, new Hashtable { { "sLookup", "AfterTrainAbility" } });
		}
	}

	void Update()
	{
		if (ResetButton && Current)
		{
			ResetButton.SetActive(Current.AllowReset);
		}
		if (CaveNotification)
		{
			CaveNotification.SetActive(CharacterManager.IsNewCharacterAvailable 
                || CharacterManager.IsTrainAvailable 
                || AbilityManager.IsUpgradeAvailable);
		}
		if (MessagesNotification)
		{
			MessagesNotification.SetActive(SocialManager.NewMessage);
		}
		if (AchievementsNotification)
		{
			AchievementsNotification.SetActive(SocialManager.NewAchievement);
		}
		if (GlobalTimer.Has("LS_SmallCrate"))
		{
			// Remaining time is clamped at zero, e.g. 15000 seconds since claim gives Max(14400 -
			// 15000, 0) = 0, which ends the wait.
			float secondsLeft = Mathf.Max(SecondsForFreeGift - GlobalTimer.GetTimeSinceLastSet("LS_SmallCrate"),0);
			if (secondsLeft == 0)
			{
				FreeGiftCollectGroup.SetActive(true);
				FreeGiftTimerGroup.SetActive(false);
				// Removing the timer makes the crate collectable again, and Has stops this block
				// running on later frames.
				GlobalTimer.Remove("LS_SmallCrate");
			}
			// On the frame the timer ends, the text still shows the zero time before the collect
			// group takes over.
			FreeGiftTimer.text = string.Format("<color=#f7b5ff>{0}</color>", DORBEDEX_Tools.DateTimeStringFromSeconds(secondsLeft));
		}
		if (GlobalTimer.Has("LS_LargeCrate"))
		{
			float secondsLeft = Mathf.Max(SecondsForActionGift - GlobalTimer.GetTimeSinceLastSet("LS_LargeCrate"),0);
			if (secondsLeft == 0)
			{
				ActionGiftCollectGroup.SetActive(true);
				ActionGiftTimerGroup.SetActive(false);
				GlobalTimer.Remove("LS_LargeCrate");
				// Redraws the progress pips and groups from the saved counter now that the timer
				// is gone.
				UpdateLargeCrate(-1);
			}
			ActionGiftTimer.text = string.Format("{0}", DORBEDEX_Tools.DateTimeStringFromSeconds(secondsLeft));
		}
	}

	/// <summary>
	/// Increment the Action Crate Counter, in between waves, returning true when completed.
	/// Will only work after player reaches lvl 201.
	/// </summary>
	/// <returns><c>true</c>, if the counter was incremented, <c>false</c> otherwise.</returns>
	public static bool AddToActionCounter(int count)
	{
		// The tutorial level value 500 is the gate, whatever the trailing note says.
		if (TutorialManager.Level < 500) //lvl 201
			return false;
		// Progress is not counted while the crate is cooling down, so waves played during the 24
		// hours earn nothing toward the next crate.
		if (GlobalTimer.Has("LS_LargeCrate"))
			return false;
        SaveData.Set("ActionCrateCounter", SaveData.Get<int>("ActionCrateCounter", 0) + count);
		return true;
	}

	public void OpenNews()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.News,null); 
	}

	public void OpenSettings()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Settings,null); 
	}

	public void OpenLeaderboard()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Leaderboards,null);
	}

	public void OpenAchievements()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Achievement,null);
		SocialManager.NewAchievement = false;
	}

	public void OpenStore()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Store,null);
	}

	/// <summary>
	/// Simple way to change from a level to the cave
	/// </summary>
	public void ChangeActiveToCave()
	{
		LS_WorldManager.active.SetIndex(0);
	}

	public void CollectSmallCrate()
	{
		if (!GlobalTimer.Has("LS_SmallCrate"))
		{
			// The timer starts before rewards are given, so a second tap cannot claim twice.
			GlobalTimer.SetUseTime("LS_SmallCrate");
			if (RewardDistributor.FreeRewardDis != null)
				RewardDistributor.FreeRewardDis.GiveRewards();
			FreeGiftCollectGroup.SetActive(false);
			FreeGiftTimerGroup.SetActive(true);
		}
	}

	public void CollectLargeCrate()
	{
        // Needs five or more counted actions and no running cooldown; the counter is reset to zero
        // after the claim.
        if (!GlobalTimer.Has("LS_LargeCrate") && SaveData.Get<int>("ActionCrateCounter", 0) >= 5)
		{
			GlobalTimer.SetUseTime("LS_LargeCrate");
			if (RewardDistributor.ActionRewardDis != null)
				RewardDistributor.ActionRewardDis.GiveRewards();
			ActionGiftCollectGroup.SetActive(false);
			ActionGiftTimerGroup.SetActive(true);
			SaveData.Set("ActionCrateCounter", 0);
			UpdateLargeCrate(-1);
		}
	}

	/// <summary>
	/// Sets the current floating object, and attached to it the InfoDataSet.
	/// </summary>
	/// <param name="obj">Object.</param>
	public void SetCurrentFloatingObject(FloatingObject obj)
	{
		// Prevents re-subscribing SetInfoData to the same object's OnDataChange.
		if (Current == obj)
			return;
		CaveButton.SetActive(!(obj is FO_Cave));
		if (Current)
		{
			// Unsubscribe from the old object before switching so its later changes no longer
			// redraw the dock.
			Current.OnDataChange -= SetInfoData;
			//stop any ambient tracks
			if ((obj is FO_Land && (obj as FO_Land).LandID == LandID.None) || !(obj is FO_Land))
				AudioManager.StopAmbientTrack();
		}
		Current = obj;
		if (Current)
		{
            Current.OnDataChange += SetInfoData;
			SetInfoData(Current.GetInfoData());
			//Play ambient track 
			if (obj is FO_Land && (obj as FO_Land).LandID != LandID.None)
				AudioManager.SetAmbient((obj as FO_Land).LandID.ToString(), LS_WorldManager.active.IsNight);
			else if (obj is FO_Cave)
				AudioManager.SetAmbient(LandID.Land01.ToString(), LS_WorldManager.active.IsNight);
		}
	}

	/// <summary>
	/// Recieve a set of data defining what to put on the bottom right panel.
	/// </summary>
	/// <param name="data">Data.</param>
	public void SetInfoData(IDictionary data)
	{
		for (int i = 0; i < Configs.Length; ++i)
			Configs[i].go.SetActive(false);

		// The data must carry "t" as a boxed int; a missing key or another type throws here.
		BottomInfoType t = (BottomInfoType)((int)data["t"]);

		//Activate desired go's
		GameObject obj = null;
		// The first config whose Type matches wins; later duplicates are ignored.
		for (int i = 0; i < Configs.Length && !obj; ++i)
		{
			if (Configs[i].Type == t)
			{
				obj = Configs[i].go;
			}
		}
		if (obj)
		{
			obj.SetActive(true);
			//Connect to interactivity..
			RecieveDataSet[] rds = obj.GetComponentsInChildren<RecieveDataSet>(true);
			for (int i = 0; i < rds.Length; ++i)
				rds[i].UIDataSet(data);
			if (data.Contains("n"))
			{
				// Lights the first n counters, e.g. n = 2 shows counters 0 and 1 only.
				int notoEarned = (int)data["n"];
				for (int i = 0; i < NotorietyCounter.Length; ++i)
				{
					NotorietyCounter[i].SetActive(notoEarned >= i + 1);
				}
			}
		}
	}

    public void UpdateLargeCrate(int setCount = -1)
	{
        // -1 means read the saved counter; passing 5 or more writes 100 to the save instead of the
        // given value.
        if (setCount == -1)
            setCount = SaveData.Get<int>("ActionCrateCounter", 0);
        else if (setCount >= 5)
            SaveData.Set("ActionCrateCounter", 100);

		// Assumes ActionProgressCounter has at least five entries.
		for (int i = 0; i < 5; ++i)
		{
			ActionProgressCounter [i].SetActive (i + 1 <= setCount);
		}
		// Exactly one of progress, collect or timer is shown: timer while cooling down, otherwise
		// progress below five and collect at five or more.
		ActionGiftProgressGroup.SetActive(!GlobalTimer.Has("LS_LargeCrate") && setCount < 5);
		ActionGiftCollectGroup.SetActive(!GlobalTimer.Has("LS_LargeCrate") && !(setCount < 5));
		ActionGiftTimerGroup.SetActive(GlobalTimer.Has("LS_LargeCrate"));
	}

	/// <summary>
	/// Resets the location to the default, if Current exists
	/// </summary>
	public void ResetButtonHit()
	{
		if (Current)
		{
			Current.SecondaryButtonHit();
		}
	}

	public void MoveLeft()
	{
		if (LS_WorldManager.active)
			LS_WorldManager.active.MoveLeft();
	}

	public void MoveRight()
	{
		if (LS_WorldManager.active)
			LS_WorldManager.active.MoveRight();
	}

	/// <summary>
	/// type of bottom dock... if the palyer has viewed a destination, has not, the cave, or the available but locked thing..
	/// </summary>
	public enum BottomInfoType
	{
		Level,
		Cave,
		Locked,
		None
	}

	[System.Serializable]
	public struct LS_InfoConfig
	{
        public GameObject go;
		public BottomInfoType Type;
	}
}
