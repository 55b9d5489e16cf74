/*
 * Keeps a static table of ability definitions, each with a list of per-level growth rows, and
 * tracks each ability's current level, cooldown readiness and upgrade state. The static
 * constructor runs Init, which loads saved levels from SaveData into the shared AbilityInfo
 * objects and hooks Save onto SaveData.PreSave. Cooldowns and upgrades are both timed through
 * GlobalTimer under string keys built from the ability id. Use stamps the cooldown key, and
 * RunBakeCheck later flips IsReady once the elapsed time exceeds CookTime. BeginUpgrade stamps the
 * upgrade key, and polling UpgradeTimeLeft calls FinishUpgrade once the next row's UpgradeTime has
 * passed, which removes the key and raises the level by one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AbilityManager
{
	/// <summary>
	/// One row of an ability's growth table; its index in AbilityGrowthStats is the ability level
	/// it describes, and row 0 is the starting level. UpgradeTime, BoneCostForUpgrade,
	/// LevelUnlockedAt and ExpGainedOnLevel on row n apply to the step from level n-1 to level n,
	/// because every reader indexes AbilityLevel + 1.
	/// </summary>
	public class AbilityGrowthStat
	{
		/// <summary>
		/// Cooldown length, compared against GlobalTimer elapsed time for the cooldown key; 60 is
		/// what a default row, such as CurrentInfo at level -1, reports.
		/// </summary>
		public float CookTime = 60f;
		public float Duration = 0;
		public float UpgradeTime = 0;
		public int BoneCostForUpgrade = 0;
		/// <summary>
		/// Multiplier shown as a bonus percentage by some displays, as (SpecialNumber - 1) * 100.
		/// </summary>
		public float SpecialNumber = 1;
		public float RefreshBoneCostMult = 1;
		public int LevelUnlockedAt = 0;
		public int ExpGainedOnLevel = 0;
	}

	/// <summary>
	/// The integer values are used in timer keys and as save-data keys, so renumbering members
	/// would detach existing timers and saved levels. NotFound and Unused have no definition, so
	/// they never enter InfoLookup.
	/// </summary>
	public enum AbilityID
	{
		NotFound = -2,
		Throwable = -1,
		Hulk = 0,
		CallOfWild,
		Invisible,
		Decoy,
		Unused,
		IceSlick,
	}

	/// <summary>
	/// Turns one value taken from a growth row into display text, with a unit suffix and an icon
	/// name for the UI.
	/// </summary>
	public class AbilityInfoDisplay
	{
		public delegate float GetInfo(AbilityGrowthStat ai);
		public GetInfo RetrieveData;

		public string BaseString;
		public string Metric = string.Empty;
		public string InfoIconLookupName;

		public string GetSummary(AbilityGrowthStat ai)
		{
			// RetrieveData(ai) + Metric joins the float and the suffix into one string before
			// formatting, so {0} receives both; Hulk row 0 gives Duration 4 and "4 sec", which
			// becomes "4 sec Effective Time".
			return string.Format(BaseString, RetrieveData(ai) + Metric);
		}

		public string GetMetricOnly(AbilityGrowthStat ai)
		{
			// Value and suffix with no surrounding text, for example "4 sec".
			return string.Format("{0}{1}", RetrieveData(ai), Metric);
		}
	}

	/// <summary>
	/// Combines an ability's fixed definition with its live state (AbilityLevel and IsReady); the
	/// same instances are reached through InfoDefinitions, InfoLookup and GetInfo.
	/// </summary>
	public class AbilityInfo
	{
		/// <summary>
		/// Player level below which CanUpgrade reports Locked, whatever the next row's
		/// LevelUnlockedAt is.
		/// </summary>
		public int LevelRequirement;
		public AbilityID ThisID = AbilityID.NotFound;
		public string Name;
		public string LockedBio;
		public string UnlockedBio;
		/// <summary>
		/// Some entries hold a "{0}" placeholder, so the value can be a format string rather than a
		/// ready path.
		/// </summary>
		public string PreviewPath;
		public Matrix4x4 PreviewTRS = Matrix4x4.identity;
		/// <summary>
		/// Set by RunReadyCheck once the cooldown has elapsed and cleared again by
		/// AbilityManager.Use.
		/// </summary>
		public bool IsReady;

		public string SpeciesType = string.Empty;
		public string ShortAndWitty = "Need Short and Witty";

		/// <summary>
		/// -1 means no level has been loaded yet; CurrentInfo then hands out a default row.
		/// LoadHash replaces it with the saved level, or 0.
		/// </summary>
		private int AbilityLevel = -1;

		/// <summary>
		/// Defaults to a single default row, so an AbilityInfo built without a table, such as the
		/// one GetInfo returns for unknown ids, is already at its last level.
		/// </summary>
		internal List<AbilityGrowthStat> AbilityGrowthStats = new List<AbilityGrowthStat>() { new AbilityGrowthStat() };

		internal List<AbilityInfoDisplay> InfoDisplays = new List<AbilityInfoDisplay>();

		public enum CanUpgradeResult
		{
			CanUpgrade = 0,
			Locked,
			NotEnoughLevel,
			MaxLevel,
			Upgrading,
		}

		/// <summary>
		/// Cooldown seconds still left, floored at 0; for example a CookTime of 180 with 50 elapsed
		/// gives 130.
		/// </summary>
		public float RemainingCookTime
		{
			get { return Mathf.Max(0, CookTime - GlobalTimer.GetTimeSinceLastSet(AbilityManager.GetCDKey(ThisID))); }
		}

		/// <summary>
		/// The order of the checks matters: a running upgrade is reported before anything else, and
		/// the MaxLevel test comes before any read of AbilityGrowthStats[AbilityLevel + 1], which
		/// keeps that index inside the list. For example Hulk at level 0 with player level 3
		/// passes, because row 1 needs level 2, while at level 1 row 2 needs 4 and the result is
		/// NotEnoughLevel.
		/// </summary>
		public CanUpgradeResult CanUpgrade
		{
			get
			{
				if (AbilityManager.IsUpgrading(ThisID))
					return CanUpgradeResult.Upgrading;

				if (AbilityLevel >= AbilityGrowthStats.Count - 1)
					return CanUpgradeResult.MaxLevel;

				// Player level derived from the stored experience; it is checked first against the
				// ability's own LevelRequirement and then against the next row.
				int currentLevel = SelleTra.GetLevel(PersistantPlayerData.Experience);
				if (currentLevel < LevelRequirement)
					return CanUpgradeResult.Locked;

				if (AbilityGrowthStats[AbilityLevel + 1].LevelUnlockedAt > currentLevel)
					return CanUpgradeResult.NotEnoughLevel;

				return CanUpgradeResult.CanUpgrade;
			}
		}

		/// <summary>
		/// Raises the level by one and returns the experience that the new row grants. Only the
		/// upgrade range checks made elsewhere, for example in CanUpgrade, keep the new level
		/// inside the table.
		/// </summary>
		public int Upgrade()
		{
			if (ThisID == AbilityID.Hulk)
			{
				// Upgrading Hulk while the tutorial is at step 510 moves it on to step 550.
				if (TutorialManager.Level == 510)
				{
					TutorialManager.Level = 550;
				}
			}

			// The level is raised before CurrentInfo is read, so the value returned comes from the
			// row just reached; Hulk going from 0 to 1 returns 25.
			AbilityLevel++;
			return CurrentInfo.ExpGainedOnLevel;
		}

		/// <summary>
		/// Clamps only the upper bound to the last row, so a saved 20 on Hulk's 13-row table
		/// becomes 12; values below the top pass through unchanged.
		/// </summary>
		public void SetData(int level)
		{
			AbilityLevel = level;
			if (AbilityLevel >= AbilityGrowthStats.Count)
				AbilityLevel = AbilityGrowthStats.Count - 1;
		}

		/// <summary>
		/// Returns null when the index is past the end of InfoDisplays, and callers such as
		/// ToString treat that as "nothing to show".
		/// </summary>
		public AbilityInfoDisplay GetDisplayID(int ID)
		{
			if (InfoDisplays.Count <= ID)
				return null;

			return InfoDisplays[ID];
		}

		/// <summary>
		/// Text of the chosen display line, evaluated against the current level's row; an empty
		/// string when no such display exists.
		/// </summary>
		public string ToString(int ID)
		{
			AbilityInfoDisplay aid = GetDisplayID(ID);
			if (aid == null)
				return string.Empty;

			return aid.GetSummary(CurrentInfo);
		}

		/// <summary>
		/// This and the following stat properties read through CurrentInfo, so at level -1 they
		/// report default-row values (CookTime 60, Duration 0, multipliers 1).
		/// </summary>
		public float CookTime
		{
			get { return CurrentInfo.CookTime; }
		}

		/// <summary>
		/// Widened to double on the way out, and SpecialNumber is treated the same way.
		/// </summary>
		public double RefreshBoneCostMult
		{
			get { return CurrentInfo.RefreshBoneCostMult; }
		}

		public float Duration
		{
			get { return CurrentInfo.Duration; }
		}

		public float ExpGainedOnLevel
		{
			get
			{
				return CurrentInfo.ExpGainedOnLevel;
			}
		}

		public double SpecialNumber
		{
			get { return CurrentInfo.SpecialNumber; }
		}

		/// <summary>
		/// While an upgrade is running, this reads the row being upgraded into. Otherwise it reads
		/// the next row.
		/// </summary>
		public float UpgradeTime
		{
			get
			{
				// The Upgrading check must come before the CanUpgrade test below, which would
				// otherwise turn a running upgrade into float.MaxValue.
				if (CanUpgrade == CanUpgradeResult.Upgrading)
					return AbilityGrowthStats[AbilityLevel + 1].UpgradeTime;

				// float.MaxValue serves as a "cannot upgrade" value for the Locked, NotEnoughLevel
				// and MaxLevel cases.
				if (CanUpgrade != CanUpgradeResult.CanUpgrade)
					return float.MaxValue;

				return AbilityGrowthStats[AbilityLevel + 1].UpgradeTime;
			}
		}

		/// <summary>
		/// Bone cost of the next row, or int.MaxValue whenever CanUpgrade is anything but
		/// CanUpgrade, including while an upgrade is already running. Hulk at level 0 that is
		/// eligible gives 100.
		/// </summary>
		public int UpgradeCost
		{
			get
			{
				if (CanUpgrade != CanUpgradeResult.CanUpgrade)
					return int.MaxValue;

				return AbilityGrowthStats[AbilityLevel + 1].BoneCostForUpgrade;
			}
		}

		public int CurrentLevel
		{
			get { return AbilityLevel; }
		}

		/// <summary>
		/// At level -1 every call builds a new default row, so changes written to the returned
		/// object are not kept.
		/// </summary>
		public AbilityGrowthStat CurrentInfo
		{
			get
			{
				if (AbilityLevel == -1)
					return new AbilityGrowthStat();
				else
					return AbilityGrowthStats[AbilityLevel];
			}
		}

		/// <summary>
		/// Null only at the last row. During a running upgrade CanUpgrade returns Upgrading before
		/// it checks MaxLevel, so this still reads the row being upgraded into.
		/// </summary>
		public AbilityGrowthStat NextUpgradeInfo
		{
			get
			{
				if (CanUpgrade == CanUpgradeResult.MaxLevel)
					return null;

				return AbilityGrowthStats[AbilityLevel + 1];
			}
		}

		/// <summary>
		/// Returns true only on the call that switches IsReady from false to true; an ability that
		/// is already ready returns false. The comparison is strict, so with CookTime 180 exactly
		/// 180 elapsed is not yet ready.
		/// </summary>
		public bool RunReadyCheck()
		{
			if (!IsReady)
			{
				if (GlobalTimer.GetTimeSinceLastSet(AbilityManager.GetCDKey(ThisID)) > AbilityManager.InfoLookup[ThisID].CookTime)
				{
					IsReady = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Drops the cooldown timer entry for this ability instead of changing IsReady directly.
		/// </summary>
		public void InstantFinish()
		{
			GlobalTimer.Remove(AbilityManager.GetCDKey(ThisID));
		}
	}

	/// <summary>
	/// Filled by LoadHash with the same AbilityInfo instances that InfoDefinitions holds, one per
	/// enum value that has a definition, so Throwable is included.
	/// </summary>
	private static Dictionary<AbilityID, AbilityInfo> InfoLookup = new Dictionary<AbilityID, AbilityInfo>();
	/// <summary>
	/// Init returns early when this is non-null.
	/// </summary>
	private static IDictionary AbilityData = null;

	/// <summary>
	/// Invoked by Use with the ability's definition before the cooldown timer is stamped.
	/// </summary>
	public static Action<AbilityInfo> OnAbilityUse;

	/// <summary>
	/// Per-ability definitions and growth tables; the row count sets the maximum level, for example
	/// 13 rows for Hulk mean levels 0 to 12, and Throwable's single row keeps it at MaxLevel. The
	/// percentage displays show (multiplier - 1) * 100 through LBF_Tools.Round with 1, so Hulk row
	/// 2's RefreshBoneCostMult of 1.03 feeds 3 into "+{0} Refresh Cost", which reads "+3% Refresh
	/// Cost". Abilities whose rows have UpgradeTime 0 finish on the first UpgradeTimeLeft poll.
	/// </summary>
	private static Dictionary<AbilityID, AbilityInfo> InfoDefinitions = new Dictionary<AbilityManager.AbilityID, AbilityManager.AbilityInfo>()
	{
		{ AbilityID.Throwable, new AbilityInfo() {
			ThisID = AbilityID.Throwable,
			Name = "Throw",
			PreviewPath = "{0}Hulk",
			LevelRequirement = 0,
			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { BoneCostForUpgrade = 0, CookTime = 10f, Duration = 3f },
			},
			LockedBio = string.Empty,
			UnlockedBio = string.Empty,
			} },

		{ AbilityID.Hulk, new AbilityInfo() {
			ThisID = AbilityID.Hulk,
			Name = "Inner Beast",
			LevelRequirement = 0,
			InfoDisplays = new List<AbilityInfoDisplay>()
			{
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return ai.Duration; }, BaseString = "{0} Effective Time", Metric = " sec", InfoIconLookupName = "Time" },
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.SpecialNumber - 1) * 100, 1); }, BaseString = "+{0} Bonus Rewards", Metric = "%", InfoIconLookupName = "Rewards" },
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.RefreshBoneCostMult - 1) * 100, 1); }, BaseString = "+{0} Refresh Cost ", Metric = "%", InfoIconLookupName = "Bones"  },
			},

			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { CookTime = 180f, Duration = 4, RefreshBoneCostMult = 1.01f, },
				new AbilityGrowthStat() { LevelUnlockedAt = 2, BoneCostForUpgrade = 100, CookTime = 180f, Duration = 5, RefreshBoneCostMult = 1.02f, UpgradeTime = 300, SpecialNumber = 1.01f, ExpGainedOnLevel = 25, },
				new AbilityGrowthStat() { LevelUnlockedAt = 4, BoneCostForUpgrade = 200, CookTime = 180f, Duration = 6, RefreshBoneCostMult = 1.03f, UpgradeTime = 3600, SpecialNumber = 1.02f, ExpGainedOnLevel = 50, },
				new AbilityGrowthStat() { LevelUnlockedAt = 5, BoneCostForUpgrade = 400, CookTime = 180f, Duration = 7, RefreshBoneCostMult = 1.04f, UpgradeTime = 21600, SpecialNumber = 1.03f, ExpGainedOnLevel = 100, },
				new AbilityGrowthStat() { LevelUnlockedAt = 7, BoneCostForUpgrade = 1000, CookTime = 180f, Duration = 8, RefreshBoneCostMult = 1.05f, UpgradeTime = 28800, SpecialNumber = 1.04f, ExpGainedOnLevel = 150, },
				new AbilityGrowthStat() { LevelUnlockedAt = 8, BoneCostForUpgrade = 2000, CookTime = 180f, Duration = 9, RefreshBoneCostMult = 1.06f, UpgradeTime = 43200, SpecialNumber = 1.05f, ExpGainedOnLevel = 200, },
				new AbilityGrowthStat() { LevelUnlockedAt = 9, BoneCostForUpgrade = 4000, CookTime = 180f, Duration = 10, RefreshBoneCostMult = 1.07f, UpgradeTime = 57600, SpecialNumber = 1.06f, ExpGainedOnLevel = 250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 10, BoneCostForUpgrade = 6000, CookTime = 180f, Duration = 11, RefreshBoneCostMult = 1.08f, UpgradeTime = 86400, SpecialNumber = 1.07f, ExpGainedOnLevel = 300, },
				new AbilityGrowthStat() { LevelUnlockedAt = 13, BoneCostForUpgrade = 8000, CookTime = 180f, Duration = 12, RefreshBoneCostMult = 1.09f, UpgradeTime = 108000, SpecialNumber = 1.08f, ExpGainedOnLevel = 500, },
				new AbilityGrowthStat() { LevelUnlockedAt = 14, BoneCostForUpgrade = 8000, CookTime = 180f, Duration = 13, RefreshBoneCostMult = 1.10f, UpgradeTime = 129600, SpecialNumber = 1.09f, ExpGainedOnLevel = 750, },
				new AbilityGrowthStat() { LevelUnlockedAt = 15, BoneCostForUpgrade = 8000, CookTime = 180f, Duration = 14, RefreshBoneCostMult = 1.11f, UpgradeTime = 172800, SpecialNumber = 1.1f, ExpGainedOnLevel = 1000, },
				new AbilityGrowthStat() { LevelUnlockedAt = 16, BoneCostForUpgrade = 8000, CookTime = 180f, Duration = 15, RefreshBoneCostMult = 1.12f, UpgradeTime = 180000, SpecialNumber = 1.11f, ExpGainedOnLevel = 1250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 20, BoneCostForUpgrade = 8000, CookTime = 180f, Duration = 16, RefreshBoneCostMult = 1.13f, UpgradeTime = 194400, SpecialNumber = 1.12f, ExpGainedOnLevel = 1500, },
			},

			PreviewTRS = Matrix4x4.TRS(new Vector3(19f, -88f, -80f), Quaternion.Euler(2.475f, -54.250f, -3.3f), new Vector3(0.67f, 0.67f, 0.67f)),
			PreviewPath = "{0}Hulk",
			LockedBio = "Big, mean, and will make you wish you wore your brown pants.",
			UnlockedBio = "Big, mean, and will make you wish you wore your brown pants.",
			ShortAndWitty = "Smash and Crash!",
		} },

		{ AbilityID.Invisible, new AbilityInfo() {
			ThisID = AbilityID.Invisible,
			Name = "Sneaky Shhhrub",
			SpeciesType = "Forest",
			LevelRequirement = 4,
			InfoDisplays = new List<AbilityInfoDisplay>()
			{
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return ai.Duration; }, BaseString = " {0} of Sneakiness", Metric = " sec" , InfoIconLookupName = "Time" },
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.RefreshBoneCostMult - 1) * 100, 1); }, BaseString = "+{0} Refresh Cost", Metric = "%", InfoIconLookupName = "Bones"  },
			},

			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { CookTime = 420f, Duration = 5f, RefreshBoneCostMult = 1f, },
				new AbilityGrowthStat() { LevelUnlockedAt = 4, BoneCostForUpgrade = 100, CookTime = 420f, Duration = 6, RefreshBoneCostMult = 1.01f, UpgradeTime = 300, ExpGainedOnLevel = 25,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 5, BoneCostForUpgrade = 200, CookTime = 420f, Duration = 7, RefreshBoneCostMult = 1.02f, UpgradeTime = 3600, ExpGainedOnLevel = 50, },
				new AbilityGrowthStat() { LevelUnlockedAt = 7, BoneCostForUpgrade = 400, CookTime = 420f, Duration = 8, RefreshBoneCostMult = 1.03f, UpgradeTime = 21600, ExpGainedOnLevel = 100, },
				new AbilityGrowthStat() { LevelUnlockedAt = 8, BoneCostForUpgrade = 1000, CookTime = 420f, Duration = 9, RefreshBoneCostMult = 1.04f, UpgradeTime = 28800, ExpGainedOnLevel = 150, },
				new AbilityGrowthStat() { LevelUnlockedAt = 10, BoneCostForUpgrade = 2000, CookTime = 420f, Duration = 10, RefreshBoneCostMult = 1.05f, UpgradeTime = 43200, ExpGainedOnLevel = 200, },
				new AbilityGrowthStat() { LevelUnlockedAt = 12, BoneCostForUpgrade = 4000, CookTime = 420f, Duration = 11, RefreshBoneCostMult = 1.06f, UpgradeTime = 57600, ExpGainedOnLevel = 250,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 14, BoneCostForUpgrade = 6000, CookTime = 420f, Duration = 12, RefreshBoneCostMult = 1.07f, UpgradeTime = 86400, ExpGainedOnLevel = 300, },
				new AbilityGrowthStat() { LevelUnlockedAt = 16, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 13, RefreshBoneCostMult = 1.08f, UpgradeTime = 108000, ExpGainedOnLevel = 500, },
				new AbilityGrowthStat() { LevelUnlockedAt = 18, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 14, RefreshBoneCostMult = 1.09f, UpgradeTime = 129600, ExpGainedOnLevel = 750, },
				new AbilityGrowthStat() { LevelUnlockedAt = 20, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 15, RefreshBoneCostMult = 1.10f, UpgradeTime = 172800, ExpGainedOnLevel = 1000, },
				new AbilityGrowthStat() { LevelUnlockedAt = 23, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 16, RefreshBoneCostMult = 1.11f, UpgradeTime = 180000, ExpGainedOnLevel = 1250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 27, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 17, RefreshBoneCostMult = 1.12f, UpgradeTime = 194400, ExpGainedOnLevel = 1500, },
			},

			PreviewTRS = Matrix4x4.TRS(new Vector3(43.41f, -50.83433f, -42.55185f), Quaternion.Euler(-9.119f, -32.999f, 6.213f), new Vector3(1f, 1f, 1f)),
			PreviewPath = "AbilityInfo/Invisible/Model_LS",
			LockedBio = "The S.O.C.K.S. database says all Forest creatures can use their surroundings as a kind of camouflage. Although, I've never seen it in person.",
			UnlockedBio = "Don't be fooled by the goofy looking nature of this natural camouflage. The Sneaky Shhhrub will mask your movements and sounds, allowing you to sneak around any enemy.",
			ShortAndWitty = "Silly Camouflage",
		} },

		{ AbilityID.Decoy, new AbilityInfo() {
			ThisID = AbilityID.Decoy,
			Name = "Wacky Distraction",
			SpeciesType = "Experiments",
			LevelRequirement = 5,
			InfoDisplays = new List<AbilityInfoDisplay>()
			{
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return ai.Duration; }, BaseString = "{0} Distraction Time", Metric = " sec" , InfoIconLookupName = "Time" },
			new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.RefreshBoneCostMult - 1) * 100, 1); }, BaseString = "+{0} Refresh Cost", Metric = "%", InfoIconLookupName = "Bones"  },
			},

			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { CookTime = 420f, Duration = 5f, RefreshBoneCostMult = 1f, },
				new AbilityGrowthStat() { LevelUnlockedAt = 6, BoneCostForUpgrade = 100, CookTime = 420f, Duration = 6, RefreshBoneCostMult = 1.01f, UpgradeTime = 0, ExpGainedOnLevel = 25,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 7, BoneCostForUpgrade = 200, CookTime = 420f, Duration = 7, RefreshBoneCostMult = 1.02f, UpgradeTime = 0, ExpGainedOnLevel = 50, },
				new AbilityGrowthStat() { LevelUnlockedAt = 8, BoneCostForUpgrade = 400, CookTime = 420f, Duration = 8, RefreshBoneCostMult = 1.03f, UpgradeTime = 0, ExpGainedOnLevel = 100, },
				new AbilityGrowthStat() { LevelUnlockedAt = 9, BoneCostForUpgrade = 1000, CookTime = 420f, Duration = 9, RefreshBoneCostMult = 1.04f, UpgradeTime = 0, ExpGainedOnLevel = 150, },
				new AbilityGrowthStat() { LevelUnlockedAt = 11, BoneCostForUpgrade = 2000, CookTime = 420f, Duration = 10, RefreshBoneCostMult = 1.05f, UpgradeTime = 0, ExpGainedOnLevel = 200, },
				new AbilityGrowthStat() { LevelUnlockedAt = 13, BoneCostForUpgrade = 4000, CookTime = 420f, Duration = 11, RefreshBoneCostMult = 1.06f, UpgradeTime = 0, ExpGainedOnLevel = 250,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 15, BoneCostForUpgrade = 6000, CookTime = 420f, Duration = 12, RefreshBoneCostMult = 1.07f, UpgradeTime = 0, ExpGainedOnLevel = 300, },
				new AbilityGrowthStat() { LevelUnlockedAt = 18, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 13, RefreshBoneCostMult = 1.08f, UpgradeTime = 0, ExpGainedOnLevel = 500, },
				new AbilityGrowthStat() { LevelUnlockedAt = 20, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 14, RefreshBoneCostMult = 1.09f, UpgradeTime = 0, ExpGainedOnLevel = 750, },
				new AbilityGrowthStat() { LevelUnlockedAt = 23, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 15, RefreshBoneCostMult = 1.10f, UpgradeTime = 0, ExpGainedOnLevel = 1000, },
				new AbilityGrowthStat() { LevelUnlockedAt = 27, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 16, RefreshBoneCostMult = 1.11f, UpgradeTime = 0, ExpGainedOnLevel = 1250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 30, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 17, RefreshBoneCostMult = 1.12f, UpgradeTime = 0, ExpGainedOnLevel = 1500, },
			},

			PreviewTRS = Matrix4x4.TRS(new Vector3(49.5f, -107.2f, -90.7f), Quaternion.Euler(0f, -40.89f, 0f), new Vector3(1.471225f, 1.471225f, 1.471225f)),
			PreviewPath = "AbilityInfo/Decoy/Model_LS",
			LockedBio = "There is no entry in the S.O.C.K.S. database on this ability. What I do know is that those poor creatures we experimented on deserve a chance for a little payback. Maybe you and I can help with that.",
			UnlockedBio = "Looks like I have a bigger part to play in this game afterall. I'll give your enemies a distraction they won't soon forget.",
			ShortAndWitty = "Catch me if you can!",
		} },

		{ AbilityID.IceSlick, new AbilityInfo() {
			ThisID = AbilityID.IceSlick,
			Name = "Cold Feet",
			SpeciesType = "Snow",
			LevelRequirement = 6,
			InfoDisplays = new List<AbilityInfoDisplay>()
			{
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return ai.Duration; }, BaseString = "{0} of Ice", Metric = " sec" , InfoIconLookupName = "Time" },
			new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.RefreshBoneCostMult - 1) * 100, 1); }, BaseString = "+{0} Refresh Cost", Metric = "%", InfoIconLookupName = "Bones"  },
			},

			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { CookTime = 420f, Duration = 5f, RefreshBoneCostMult = 1f, },
				new AbilityGrowthStat() { LevelUnlockedAt = 7, BoneCostForUpgrade = 100, CookTime = 420f, Duration = 6, RefreshBoneCostMult = 1.01f, UpgradeTime = 0, ExpGainedOnLevel = 25,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 8, BoneCostForUpgrade = 200, CookTime = 420f, Duration = 7, RefreshBoneCostMult = 1.02f, UpgradeTime = 0, ExpGainedOnLevel = 50, },
				new AbilityGrowthStat() { LevelUnlockedAt = 9, BoneCostForUpgrade = 400, CookTime = 420f, Duration = 8, RefreshBoneCostMult = 1.03f, UpgradeTime = 0, ExpGainedOnLevel = 100, },
				new AbilityGrowthStat() { LevelUnlockedAt = 10, BoneCostForUpgrade = 1000, CookTime = 420f, Duration = 9, RefreshBoneCostMult = 1.04f, UpgradeTime = 0, ExpGainedOnLevel = 150, },
				new AbilityGrowthStat() { LevelUnlockedAt = 13, BoneCostForUpgrade = 2000, CookTime = 420f, Duration = 10, RefreshBoneCostMult = 1.05f, UpgradeTime = 0, ExpGainedOnLevel = 200, },
				new AbilityGrowthStat() { LevelUnlockedAt = 14, BoneCostForUpgrade = 4000, CookTime = 420f, Duration = 11, RefreshBoneCostMult = 1.06f, UpgradeTime = 0, ExpGainedOnLevel = 250,  },
				new AbilityGrowthStat() { LevelUnlockedAt = 17, BoneCostForUpgrade = 6000, CookTime = 420f, Duration = 12, RefreshBoneCostMult = 1.07f, UpgradeTime = 0, ExpGainedOnLevel = 300, },
				new AbilityGrowthStat() { LevelUnlockedAt = 20, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 13, RefreshBoneCostMult = 1.08f, UpgradeTime = 0, ExpGainedOnLevel = 500, },
				new AbilityGrowthStat() { LevelUnlockedAt = 22, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 14, RefreshBoneCostMult = 1.09f, UpgradeTime = 0, ExpGainedOnLevel = 750, },
				new AbilityGrowthStat() { LevelUnlockedAt = 30, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 15, RefreshBoneCostMult = 1.10f, UpgradeTime = 0, ExpGainedOnLevel = 1000, },
				new AbilityGrowthStat() { LevelUnlockedAt = 30, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 16, RefreshBoneCostMult = 1.11f, UpgradeTime = 0, ExpGainedOnLevel = 1250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 30, BoneCostForUpgrade = 8000, CookTime = 420f, Duration = 17, RefreshBoneCostMult = 1.12f, UpgradeTime = 0, ExpGainedOnLevel = 1500, },
			},

			PreviewTRS = Matrix4x4.TRS(new Vector3(69f, -64.8f, -110.1f), Quaternion.Euler(-12.284f, -24.184f, 0), new Vector3(0.749825f, 0.749825f, 0.749825f)),
			PreviewPath = "AbilityInfo/IceSlick/Model_LS",
			LockedBio = "My S.O.C.K.S. database tells me this has something to do with ice production. It says: When the light is blinking the filter must be replaced. Not sure what they meant by this.",
			UnlockedBio = "Those big blue feet can freeze anything. Use those Cold Feet and watch your pursuers fall flat on their backs!",
			ShortAndWitty = "Chill Out",
		} },

		{ AbilityID.CallOfWild, new AbilityInfo() {
			ThisID = AbilityID.CallOfWild,
			Name = "Call of the Wild",
			LevelRequirement = 13,
			InfoDisplays = new List<AbilityInfoDisplay>()
			{
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return ai.Duration; }, BaseString = "{0} Explosive Range", Metric = " ft", InfoIconLookupName = "Time" },
				new AbilityInfoDisplay() { RetrieveData = (AbilityGrowthStat ai) => { return LBF_Tools.Round((ai.RefreshBoneCostMult - 1) * 100, 1); }, BaseString = "+{0} Refresh Cost", Metric = "%", InfoIconLookupName = "Bones"  },
			},

			AbilityGrowthStats = new List<AbilityGrowthStat>()
			{
				new AbilityGrowthStat() { LevelUnlockedAt = 15, BoneCostForUpgrade = 500, CookTime = 3600, Duration = 3f, SpecialNumber = 50f, RefreshBoneCostMult = 1f, UpgradeTime = 60, ExpGainedOnLevel = 100, },
				new AbilityGrowthStat() { LevelUnlockedAt = 20, BoneCostForUpgrade = 1000, CookTime = 3600, Duration = 4, SpecialNumber = 60f, RefreshBoneCostMult = 1.02f, UpgradeTime = 3600, ExpGainedOnLevel = 150, },
				new AbilityGrowthStat() { LevelUnlockedAt = 25, BoneCostForUpgrade = 2000, CookTime = 3600, Duration = 5, SpecialNumber = 70f, RefreshBoneCostMult = 1.03f, UpgradeTime = 21600, ExpGainedOnLevel = 200, },
				new AbilityGrowthStat() { LevelUnlockedAt = 30, BoneCostForUpgrade = 3000, CookTime = 3600, Duration = 6, SpecialNumber = 80f, RefreshBoneCostMult = 1.04f, UpgradeTime = 28800, ExpGainedOnLevel = 250, },
				new AbilityGrowthStat() { LevelUnlockedAt = 35, BoneCostForUpgrade = 5000, CookTime = 3600, Duration = 7, SpecialNumber = 100f, RefreshBoneCostMult = 1.05f, UpgradeTime = 43200, ExpGainedOnLevel = 300, },
			},

			PreviewTRS = Matrix4x4.TRS(new Vector3(19f, -88f, -80f), Quaternion.Euler(2.475f, -54.250f, -3.3f), new Vector3(0.67f, 0.67f, 0.67f)),
			PreviewPath = "{0}Hulk",
			LockedBio = "The S.O.C.K.S. have little information on this ability. It seems to be a rare gift. There are few who've seen this deadly call in action, and fewer still who've lived to tell the tale.",
			UnlockedBio = "Summon the Call of the Wild from within the dark depths of the beast and watch the fireworks explode! A great way to eliminate all nearby threats in one fell swoop.",
			ShortAndWitty = "Dang Nature...",
		} },
	};
	
	/// <summary>
	/// Ids with no definition get a new detached AbilityInfo whose ThisID is NotFound, and
	/// FinishUpgrade turns that into a no-op returning 0.
	/// </summary>
	public static AbilityInfo GetInfo(AbilityID id)
	{
		if(!InfoDefinitions.ContainsKey(id))
			return new AbilityInfo();

		return InfoDefinitions[id];
	}

	/// <summary>
	/// Runs once from the static constructor; it loads saved levels into the shared definitions and
	/// registers Save so that levels are written before each save.
	/// </summary>
	private static void Init()
	{
		if(null != AbilityData)
			return;

		// An empty Hashtable is passed as the fallback, so on a first run every ability starts at
		// level 0 through LoadHash.
		LoadHash(SaveData.Get("AbilityData", new Hashtable()));
		SaveData.PreSave += Save;
	}

	private static void Save()
	{
		SaveData.Set("AbilityData", CreateHash());
	}

	/// <summary>
	/// Maps each ability's integer id to its current level; Hulk at level 3 adds the entry 0 -&gt;
	/// 3, and Throwable is stored under -1.
	/// </summary>
	private static IDictionary CreateHash()
	{
		Hashtable newHash = new Hashtable();
		foreach(KeyValuePair<AbilityID, AbilityInfo> kvp in InfoLookup)
		{
			newHash.Add((int)kvp.Key, kvp.Value.CurrentLevel);
		}
		return newHash;
	}

	/// <summary>
	/// For every enum value that has a definition, it looks up the saved level under the id's
	/// string form (for example "0" for Hulk), parses it through ToString and int.Parse, defaults
	/// to 0 when the key is absent, and registers the definition in InfoLookup.
	/// </summary>
	private static void LoadHash(IDictionary hash)
	{
		// Cleared first because Dictionary.Add throws on a duplicate key, so reloading into a
		// filled dictionary would fail.
		InfoLookup.Clear();
		AbilityID[] allItems = (AbilityID[])Enum.GetValues(typeof(AbilityID));
		for(int i = 0; i < allItems.Length; ++i)
		{
			string keyString = ((int)allItems[i]).ToString();
			if(InfoDefinitions.ContainsKey(allItems[i]))
			{
				InfoDefinitions[allItems[i]].SetData(false == hash.Contains(keyString) ? 0 : int.Parse(hash[keyString].ToString()));
				InfoLookup.Add(allItems[i], InfoDefinitions[allItems[i]]);
			}
		}
	}

	/// <summary>
	/// The runtime runs this before the first access to any static member, which makes loading from
	/// SaveData happen on first use.
	/// </summary>
	static AbilityManager()
	{
		Init();
	}

	/// <summary>
	/// Does nothing for ids without a definition or while the player is dead. Otherwise it notifies
	/// listeners, restarts the cooldown from now, logs the use and marks the ability not ready
	/// until RunBakeCheck sees the cooldown expire.
	/// </summary>
	public static void Use(AbilityID id)
	{
		if(!InfoDefinitions.ContainsKey(id))
			return;

		if(Player.Instance.isDead)
			return;

		if(null != OnAbilityUse)
			OnAbilityUse(InfoDefinitions[id]);

		//Begin Global CoolDown
		GlobalTimer.SetUseTime(GetCDKey(id));
		AnalyticsManager.LogEvent("Ability Used", id.ToString(), "Count");
		InfoLookup[id].IsReady = false;		
	}

	/// <summary>
	/// True as soon as any character in CharacterManager.AllCharacters reports this ability as
	/// trained.
	/// </summary>
	public static bool IsAbilityTrained(AbilityID ID)
	{
		foreach(CharacterManager.CharacterInfo ci in CharacterManager.AllCharacters)
		{
			if(ci.TrainedAbility(ID))
				return true;
		}

		return false;
	}

	/// <summary>
	/// True if at least one loaded ability can start an upgrade now; Throwable never qualifies
	/// because its single row leaves it at MaxLevel.
	/// </summary>
	public static bool IsUpgradeAvailable
	{
		get
		{
			foreach(KeyValuePair<AbilityID, AbilityInfo> kvp in InfoLookup)
			{
				if(kvp.Value.CanUpgrade == AbilityInfo.CanUpgradeResult.CanUpgrade)
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Throwable readiness depends only on holding at least one Throwable in inventory; every other
	/// id uses the IsReady flag, and ids missing from InfoLookup give false.
	/// </summary>
	public static bool IsReady(AbilityID id)
	{
		if(AbilityID.Throwable == id)
		{
			return (null != Player.Instance) && (Player.Instance.CountInv<Throwable>() > 0);
		}
		return InfoLookup.ContainsKey(id) && InfoLookup[id].IsReady;
	}

	/// <summary>
	/// Updates readiness for every non-Throwable ability and returns true if any of them became
	/// ready during this pass.
	/// </summary>
	public static bool RunBakeCheck()
	{
		bool foundAny = false;
		foreach(AbilityInfo ai in InfoLookup.Values)
		{
			// foundAny stays out of the condition, so RunReadyCheck still runs for every ability
			// after the first one returns true.
			if(ai.ThisID != AbilityID.Throwable && ai.RunReadyCheck())
				foundAny = true;
		}
		return foundAny;
	}

	/// <summary>
	/// Cooldown progress from 0 to 1; 90 seconds into Hulk's 180-second CookTime gives 0.5.
	/// Throwable always reads as full, and unknown ids read as empty.
	/// </summary>
	public static float GetFillRatio(AbilityID id)
	{
		if(AbilityID.Throwable == id)
			return 1f;

		if(InfoLookup.ContainsKey(id))
			return Mathf.Clamp(GlobalTimer.GetTimeSinceLastSet(GetCDKey(id))/InfoLookup[id].CookTime, 0f, 1f);
		return 0f;
	}

	/// <summary>
	/// Unknown ids report 0 rather than throwing.
	/// </summary>
	public static float RemainingCookTime(AbilityID id)
	{
		if(InfoLookup.ContainsKey(id))
			return InfoLookup[id].RemainingCookTime;

		return 0f;
	}

	/// <summary>
	/// Hulk's key is "Ability_0"; the prefix differs from GetUpgradeKey, so the cooldown and
	/// upgrade timers of the same ability can run at the same time.
	/// </summary>
	public static string GetCDKey(AbilityID id)
	{
		return "Ability_" + (int)id;
	}

	public static string GetUpgradeKey(AbilityID id)
	{
		return "AbilityUpgrade_" + (int)id;
	}

	/// <summary>
	/// The presence of the upgrade timer key is the only record of an upgrade in progress:
	/// BeginUpgrade adds it and FinishUpgrade removes it.
	/// </summary>
	public static bool IsUpgrading(AbilityID id)
	{
		return GlobalTimer.Has(GetUpgradeKey(id));
	}

	/// <summary>
	/// Polling this completes the upgrade as a side effect once the elapsed time reaches the next
	/// row's UpgradeTime, and the experience returned by FinishUpgrade is discarded here. Hulk at
	/// level 0 with 120 elapsed of 300 returns 180. NextUpgradeInfo has to be non-null, so the
	/// ability must not be on its last row.
	/// </summary>
	public static float UpgradeTimeLeft(AbilityID id)
	{
		AbilityInfo aid = GetInfo(id);
		float timeSince = GlobalTimer.GetTimeSinceLastSet(GetUpgradeKey(id));
		if(timeSince >= aid.NextUpgradeInfo.UpgradeTime)
		{
			FinishUpgrade(aid);
			return 0f;
		}
		return aid.NextUpgradeInfo.UpgradeTime - timeSince;
	}

	/// <summary>
	/// Only starts the upgrade timer; it checks no CanUpgrade state and charges no UpgradeCost
	/// itself.
	/// </summary>
	public static void BeginUpgrade(AbilityID id)
	{
		GlobalTimer.SetUseTime(GetUpgradeKey(id));
	}

	/// <summary>
	/// Returns the experience granted by the new level, or 0 for a NotFound placeholder from
	/// GetInfo.
	/// </summary>
	public static int FinishUpgrade(AbilityInfo ai)
	{
		if(ai.ThisID == AbilityID.NotFound)
			return 0;

		// The timer is removed before Upgrade runs, so CanUpgrade stops reporting Upgrading and
		// the following upgrade step can be offered.
		GlobalTimer.Remove(GetUpgradeKey(ai.ThisID));
		return ai.Upgrade();
	}

	public static string GetSelectionLocation(AbilityID ID)
	{
		// Built from the enum member name, for example "AbilityInfo/Hulk/Icon".
		return string.Format("AbilityInfo/{0}/Icon", ID.ToString());
	}

	/// <summary>
	/// Returns the bone cost of the next level when an upgrade can start now, otherwise -1; Hulk at
	/// level 0 with player level 2 or higher gives 100.
	/// </summary>
	public static int UpgradeAvailable(AbilityID ID)
	{
		AbilityInfo ai = GetInfo(ID);
		if(ai.CanUpgrade == AbilityInfo.CanUpgradeResult.CanUpgrade)
			return ai.UpgradeCost;
		return -1;
	}
}
