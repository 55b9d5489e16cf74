using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops in, does all the backend rewarding and refreshes the tooltip display, then drops out.
/// </summary>
public class RewardDistributor : MonoBehaviour
{

    public delegate void DistributerEvent(RewardDistributor rd);

    public static DistributerEvent OnDistributorFinish;

    /// <summary>
    /// Maps an action-reward level to its fixed items. This file never reads the map.
    /// </summary>
    private static Dictionary<int, RewardItem[]> SetActionRewards = new Dictionary<int, RewardItem[]>()
    {
        { 1, new RewardItem[] {
            new RewardItem() {myType =  RewardItem.ItemType.Character, itemData = new Dictionary<string, object>() { {"Character", CharacterManager.CharacterID.L2_1}}}
        }
        },
    };

    //tuning - additoinal return delay
    private static float onReturnRewardDelay = 0.5f;
    private static float rewardTypeSwapDelay = 1;

    //distribution quantities (given to several from levelfinish) (order is min bones, max bones, min crystals, max crystals (all ints)
    private static int giftMinBonesO = 100;
    private static int giftMaxBonesO = 150;
    private static int giftMinBonesB = 50;
    private static int giftMaxBonesB = 75;
    private static int giftMinCrystalsO = 2;
    private static int giftMaxCrystalsO = 4;
    private static int giftMinCrystalsB = 2;
    private static int giftMaxCrystalsB = 4;

    private static int actionMinBonesO = 200;
    private static int actionMaxBonesO = 250;
    private static int actionMinBonesB = 100;
    private static int actionMaxBonesB = 125;
    private static int actionMinCrystalsO = 10;
    private static int actionMaxCrystalsO = 20;
    private static int actionMinCrystalsB = 5;
    private static int actionMaxCrystalsB = 10;

    //(give only order odds - both only assumed to be complement)
    private static float giftBonesOnlyOdds = 0.7f;
    private static float giftCrystalsOnlyOdds = 0.2f;
    private static float giftBothOdds = 0.1f;
    private static float actionBonesOnlyOdds = 0.4f;
    private static float actionCrystalsOnlyOdds = 0.4f;
    private static float actionBothOdds = 0.2f;

    public enum DistributorType
    {
        FreeGift,
        ActionReward,
        LevelFinishReward
    }

    public DistributorType myType;
    //just to see if these has been reused - dupes and unlock counts
    private static int ActionRewardsCount
    {
        get { return SaveData.Get("ActionRewardsLevel", 0); }
        set { SaveData.Set("ActionRewardsLevel", value); }
    }

    //reward out properties
    //level finish rewards
    public static int bonesOnReturn = 0;
    public static int crystalsOnReturn = 0;
    public static int packOnReturn = 0;

    //potential distributors
    public static RewardDistributor ActionRewardDis;
    public static RewardDistributor FreeRewardDis;

    /// <summary>
    /// The finish event fires only on a change from positive to zero or below. Setting zero while
    /// already at zero does not fire it. The stored value never goes below zero.
    /// </summary>
    private int RewardsBeingDistributed
    {
        get
        {
            return rewardsBeingDistributed;
        }
        set
        {
            if(rewardsBeingDistributed > 0 && value <= 0)
            {
                if(OnDistributorFinish != null)
                {
                    OnDistributorFinish(this);
                }
            }

            rewardsBeingDistributed = Mathf.Max(value, 0);
        }
    }

    private int rewardsBeingDistributed = 0;

    public bool RewardsAreBeingDistributed
    {
        get
        {
            return rewardsBeingDistributed > 0;
        }
    }

    private void Awake()
    {
        // Every distributor's Awake clears all finish subscribers, so subscribe only after every
        // distributor has woken.
        OnDistributorFinish = null;

        switch (myType)
        {
            case DistributorType.FreeGift:
                FreeRewardDis = this;
                break;
            case DistributorType.ActionReward:
                ActionRewardDis = this;
                break;
            case DistributorType.LevelFinishReward:
                break;
            //no default
        }
    }

    private void Start()
    {
        switch (myType)
        {
            case DistributorType.FreeGift:
                break;
            case DistributorType.ActionReward:
                break;
            case DistributorType.LevelFinishReward:
                //at level finish (set)
                if (packOnReturn > 0 && !GlobalTimer.Has("LS_LargeCrate") && SaveData.Get("ActionCrateCounter", 0) < 100 && LevelSelectScreen.active != null)
                {
                    LevelSelectScreen.active.UpdateLargeCrate(Mathf.Max(0, SaveData.Get("ActionCrateCounter", 0) - packOnReturn));
                }
                break;
        }
    }

    private void Update()
    {
        //debug
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.S) && myType == DistributorType.ActionReward)
        {
            CharacterManager.GetInfo(CharacterManager.CharacterID.L1_2, true)._IsUnlocked = false;
            GiveRewards();
        }

        if (myType == DistributorType.LevelFinishReward)
        {
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                SaveData.Set("ActionCrateCounter", 4);
                LevelSelectScreen.active.UpdateLargeCrate(-1);

                packOnReturn = 2;
                LevelSelectScreen.active.UpdateLargeCrate(Mathf.Max(0, SaveData.Get("ActionCrateCounter", 0) - packOnReturn));

                GiveRewards();
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                SaveData.Set("ActionCrateCounter", 4);
                LevelSelectScreen.active.UpdateLargeCrate(-1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                SaveData.Set("ActionCrateCounter", 6);
                LevelSelectScreen.active.UpdateLargeCrate(-1);

                packOnReturn = 2;
                LevelSelectScreen.active.UpdateLargeCrate(Mathf.Max(0, SaveData.Get("ActionCrateCounter", 0) - packOnReturn));

                GiveRewards();
            }
        }
#endif
    }

    public void GiveRewards()
    {
        AudioManager.PlaySoundEffect("UIGetRewardsSFX", transform.position);

        int bonesToReward = 0;
        int crystalsToReward = 0;
        float extraDelay = 0;

        //actually do the rewarding of items
        switch (myType)
        {
            case DistributorType.FreeGift:
                //give out bones and crystals, rest is just used for icon display with sprites per type
                if(SaveData.Get("FreeGift", 0) == 0)
                {
                    crystalsToReward = 250;
                    bonesToReward =   100;
                }
                else
                {
                    float bOdds = giftBonesOnlyOdds;
                    float cOdds = giftCrystalsOnlyOdds;
                    float bcOdds = giftBothOdds;

                    float oddsDistViewer = bOdds + cOdds + bcOdds;
                    // Range(0, sum) on floats can return the sum itself. The >= checks still catch
                    // it in the first two buckets.
                    float randValue = UnityEngine.Random.Range(0, oddsDistViewer);
                    float accValue = 0;

                    for (int i = 0; i < 3; i++)
                    {
                        if (i == 0)
                        {
                            accValue += bOdds;
                            if (accValue >= randValue)
                            {
                                // Random.Range on ints excludes the maximum, so 100 to 150 gives
                                // 100 to 149.
                                bonesToReward = UnityEngine.Random.Range(giftMinBonesO, giftMaxBonesO);
                                break;
                            }
                        }
                        else if (i == 1)
                        {
                            accValue += cOdds;
                            if (accValue >= randValue)
                            {
                                crystalsToReward = UnityEngine.Random.Range(giftMinCrystalsO, giftMaxCrystalsO);
                                break;
                            }
                        }
                        else
                        {
                            bonesToReward = UnityEngine.Random.Range(giftMinBonesB, giftMaxBonesB);
                            crystalsToReward = UnityEngine.Random.Range(giftMinCrystalsB, giftMaxCrystalsB);
                            break;
                        }
                    }
                }

                // The counter goes up on every free gift, so only the very first gift takes the
                // fixed branch.
                SaveData.Set("FreeGift", SaveData.Get("FreeGift", 0) + 1);

                break;
            case DistributorType.ActionReward:
                //give out bones and crystals, rest is just used for icon display with sprites per type
                if (!CharacterManager.GetInfo(CharacterManager.CharacterID.L1_2, true).IsUnlocked)
                {
                    //special character unlock
                    RewardItem.ItemType t = RewardItem.ItemType.Character;

                    Dictionary<string, object> rewardData = new Dictionary<string, object>();

                    rewardData.Add("Count", 1);
                    rewardData.Add("SpriteLookupChild", "Heros/L1_2/Selection_Unlocked");
                    rewardData.Add("EndPosition", CanvasController.self.transform.position);

                    //Create unlock char reward item
                    RewardItem charReward = RewardItem.CreateItem(t, rewardData);
                    charReward.GenerateSprites(true, this);
                    charReward.OnFinish += delegate (RewardItem a)
                    {
                        CanvasController.self.OpenPanel(CanvasController.ScreenType.CharacterSelect, new Dictionary<string, object>() { { "Tab", "Tab1" } });
                        Destroy(charReward);
                    };
                    LS_WorldManager.active.SetIndex(0);
                    CharacterManager.GetInfo(CharacterManager.CharacterID.L1_2, true).Unlock();

                    bonesToReward = 50;
                }
                else
                {
                    float bOdds = actionBonesOnlyOdds;
                    float cOdds = actionCrystalsOnlyOdds;
                    float bcOdds = actionBothOdds;

                    float oddsDistViewer = bOdds + cOdds + bcOdds;
                    float randValue = UnityEngine.Random.Range(0, oddsDistViewer);
                    float accValue = 0;

                    for (int i = 0; i < 3; i++)
                    {
                        if (i == 0)
                        {
                            accValue += bOdds;
                            if (accValue >= randValue)
                            {
                                bonesToReward = UnityEngine.Random.Range(actionMinBonesO, actionMaxBonesO);
                                break;
                            }
                        }
                        else if (i == 1)
                        {
                            accValue += cOdds;
                            if (accValue >= randValue)
                            {
                                crystalsToReward = UnityEngine.Random.Range(actionMinCrystalsO, actionMaxCrystalsO);
                                break;
                            }
                        }
                        else
                        {
                            bonesToReward = UnityEngine.Random.Range(actionMinBonesB, actionMaxBonesB);
                            crystalsToReward = UnityEngine.Random.Range(actionMinCrystalsB, actionMaxCrystalsB);
                            break;
                        }
                    }
                }

                break;
            case DistributorType.LevelFinishReward:
                //hand out packs and rewards (reget crystals, bones)
                if(packOnReturn > 0 && !GlobalTimer.Has("LS_LargeCrate") && SaveData.Get("ActionCrateCounter", 0) < 100)
                {               
                    RewardItem.ItemType tP = RewardItem.ItemType.Package;

                    Dictionary<string, object> rewardData = new Dictionary<string, object>();

                    // Level-finish counts are passed as strings, but the popup passes ints under
                    // the same key.
                    rewardData.Add("Count", packOnReturn.ToString());

                    RewardItem packReward = RewardItem.CreateItem(tP, rewardData);
                    packReward.GenerateSprites(true, this, onReturnRewardDelay);

                    // Each return amount is zeroed as soon as its item is created, so calling this
                    // again does not grant the same amount twice.
                    packOnReturn = 0;

                    extraDelay += rewardTypeSwapDelay;

                    // The count goes up once per pending pickup and down in its OnFinish. The
                    // finish event therefore waits for the last one.
                    RewardsBeingDistributed++;
                    packReward.OnFinish += delegate (RewardItem a)
                        {
                            RewardsBeingDistributed--;
                            Destroy(packReward);
                        };
                }

                if (crystalsOnReturn > 0)
                {
                    RewardItem.ItemType t2 = RewardItem.ItemType.Crystal;

                    Dictionary<string, object> rewardData = new Dictionary<string, object>();

                    rewardData.Add("Count", crystalsOnReturn.ToString());

                    RewardItem crystalReward = RewardItem.CreateItem(t2, rewardData);
                    crystalReward.GenerateSprites(true, this, onReturnRewardDelay + extraDelay);
                    crystalsOnReturn = 0;

                    extraDelay += rewardTypeSwapDelay;

                    RewardsBeingDistributed++;
                    crystalReward.OnFinish += delegate (RewardItem a)
                        {
                            RewardsBeingDistributed--;
                            Destroy(crystalReward);
                        };
                }

                if (bonesOnReturn > 0)
                {
                    RewardItem.ItemType t2 = RewardItem.ItemType.Bone;
                    Dictionary<string, object> rewardData = new Dictionary<string, object>();

                    rewardData.Add("Count", bonesOnReturn.ToString());

                    RewardItem bonesReward = RewardItem.CreateItem(t2, rewardData);
                    bonesReward.GenerateSprites(true, this, onReturnRewardDelay + extraDelay);
                    bonesOnReturn = 0;

                    RewardsBeingDistributed++;
                    bonesReward.OnFinish += delegate (RewardItem a)
                        {
                            RewardsBeingDistributed--;
                            Destroy(bonesReward);
                        };
                }
                // Level-finish rewards skip the rolled-amount section below.
                return;
        }

        //after switch, hand out the rolled amounts with the delay

        if (crystalsToReward > 0)
        {
            RewardItem.ItemType t = RewardItem.ItemType.Crystal;

            Dictionary<string, object> rewardData = new Dictionary<string, object>();

            rewardData.Add("Count", crystalsToReward.ToString());
            RewardItem crystalReward = RewardItem.CreateItem(t, rewardData);
            PersistantPlayerData.HardTotal += crystalsToReward;

            crystalReward.GenerateSprites(true, this);
            extraDelay += rewardTypeSwapDelay;

            RewardsBeingDistributed++;
            crystalReward.OnFinish += delegate (RewardItem a)
                {
                    RewardsBeingDistributed--;
                    Destroy(crystalReward);
                };
        }

        if (bonesToReward > 0)
        {
            RewardItem.ItemType t = RewardItem.ItemType.Bone;

            Dictionary<string, object> rewardData = new Dictionary<string, object>();

            rewardData.Add("Count", bonesToReward.ToString());

            RewardItem bonesReward = RewardItem.CreateItem(t, rewardData);
            // The totals change at once, before the pickup animation, so they are kept even if the
            // animation never finishes.
            PersistantPlayerData.SoftTotal += bonesToReward;

            // The second type waits rewardTypeSwapDelay only when the first type was also given.
            bonesReward.GenerateSprites(true, this, extraDelay);

            RewardsBeingDistributed++;
            bonesReward.OnFinish += delegate (RewardItem a)
                {
                    RewardsBeingDistributed--;
                    Destroy(bonesReward);
                };
        }
    }
}
