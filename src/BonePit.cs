/*
 * Bone pit that accumulates bones over real time, scaled by tribe size. BonesToAward derives the
 * amount from the "pitBonesTimer" global timer; Update shows a small, medium or large pile for
 * that amount; and CollectBones spawns a bone reward at the pit and advances the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonePit : MonoBehaviour {

	public const float packMultiplier = 1;
	public const float minBonesCanCollect = 5;
	
	public const float mediumVisual = 100;
	public const float largeVisual = 1000;

	
	public Transform spawnPoint;

	public Transform bonesSmall;
	public Transform bonesMeduim;
	public Transform bonesLarge;

	/// <summary>
	/// Set in Start; CollectBones does nothing while no pit has started.
	/// </summary>
	private static BonePit active;

	private void Start()
	{
		active = this;
	}
	
	private void Update()
	{
		int pit = BonesToAward;

		if(bonesSmall != null)
		{
			// Piles by amount: 5–99 small, 100–999 medium, 1000 or more large, and none below 5.
			bonesSmall.gameObject.SetActive(pit >= minBonesCanCollect && pit < mediumVisual);
		}

		if(bonesMeduim != null)
		{
			bonesMeduim.gameObject.SetActive(pit >= mediumVisual && pit < largeVisual);
		}

		if(bonesLarge != null)
		{
			bonesLarge.gameObject.SetActive(pit >= largeVisual);
		}
	}

	public static bool CanCollectBones
	{
		get
		{
			return BonesToAward >= minBonesCanCollect;
		}
	}

	public static int BonesToAward
	{
		get
		{
			float PitTime = GlobalTimer.GetTimeSinceLastSet ("pitBonesTimer");
			
			// A timer that was never set reports float.MaxValue; the getter starts it now and
			// awards nothing.
			if (PitTime == float.MaxValue) 
			{
				GlobalTimer.SetUseTime ("pitBonesTimer");
				PitTime = 0;
			}
			
			PitTime = (int)PitTime;
			// Whole hours times (1 + tribe count), truncated: with 2 tribe members and 5400 s, 1 ×
			// 3 × 1.5 = 4.5 gives 4.
			return (int)(packMultiplier * (1+PersistantPlayerData.TribeCount) * (PitTime / 3600));
		}
	}
	public static int MaxBones
	{
		get
		{
			// 120 hours' worth; with no tribe members the cap is 120 bones, with 2 it is 360.
			float seconds = 12 * 3600 * 10;
			return (int)(packMultiplier * (1+PersistantPlayerData.TribeCount) * (seconds / 3600));
		}
	}

	public static void CollectBones()
	{
		if(BonesToAward < minBonesCanCollect)
		{
			return;
		}

		if(!active)
		{
			return;
		}

		// The pit's world position is mapped to the screen, then onto the canvas plane, so reward
		// sprites start over the pit.
		Vector3 Pos = Camera.main.WorldToScreenPoint(active.spawnPoint.transform.position);
		Canvas Can = CanvasController.self.GetComponent<Canvas>();
		Pos = Can.worldCamera.ScreenToWorldPoint(new Vector3(Pos.x, Pos.y, Can.planeDistance));
		

		// The payout is capped at MaxBones even when more time has built up.
		int Count = Mathf.Min(BonesToAward,MaxBones);
		RewardItem NewReward = RewardItem.CreateItem(RewardItem.ItemType.Bones,new Dictionary<string,object>{
			{"Count",Count.ToString()},
			{"StartPosition",Pos}
		});
		NewReward.GenerateSprites(false,LBF_Tools.LevelPump,0.0f);

		AudioManager.PlaySoundEffect("UIGetRewardsBonePitSFX",CanvasController.self.transform.position);

		// The elapsed whole seconds are passed to the timer so accrual restarts from collection.
		float PitTime = GlobalTimer.GetTimeSinceLastSet("pitBonesTimer");
		PitTime = (int)PitTime;
		GlobalTimer.AddSeconds("pitBonesTimer",PitTime);
	}
}
