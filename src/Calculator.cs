/*
 * Turns the player's level, derived from experience, and a few inputs into prices and rewards. It
 * uses power curves that are floored at 1, and most results are rounded up to multiples of ten.
 */
using UnityEngine;


public class Calculator
{
	public static int GetCritterReward(float Power, int LevelIncrease)
	{
		return (int)(EvaluateReward(SelleTra.GetLevel(PersistantPlayerData.Experience) + LevelIncrease) * Power);		
	}
	

	public static int AbilityCDCost(AbilityManager.AbilityID ID)
	{
		AbilityManager.AbilityInfo ai = AbilityManager.GetInfo(ID);
		if (ai.ThisID == AbilityManager.AbilityID.NotFound)
			return 1;

		// The curve input is level times 60 plus CookTime, scaled by the bone multiplier and by
		// the unfilled share of the ability, with a floor of 1.
		float time = GetTimedCost(SelleTra.GetLevel(PersistantPlayerData.Experience) * 60 + ai.CookTime) * (float)ai.RefreshBoneCostMult;
		return EvalutateRound((int)Mathf.Max(1, time * (1 - AbilityManager.GetFillRatio(ID))));
	}

	public static int GetCheckPointCost(int l = 0)
	{
		// Rounding happens twice: at level 1 the curve gives about 23.3, the inner rounding gives
		// 30 and the outer gives 40.
		return EvalutateRound (GetTimedCost ( (SelleTra.GetLevel (PersistantPlayerData.Experience)+l) * 60));
	}

	public static int GetLevelEnterCost(int l = 0)
	{
		return EvalutateRound (GetTimedCost ((SelleTra.GetLevel (PersistantPlayerData.Experience)+l) * 30));
	}
	public static bool AddPack(int Current, float Random)
	{
		return (EvaluatePack(Current) > Random);
	}

	public static int GetCrystalCost(float Seconds)
	{
		return EvalutateRound((int)EvaluateCrystal(Seconds));
	}

	public static int BoneToCrystal(int Bones)
	{
		// Bone counts go through the same curve as seconds.
		return 2 * EvalutateRound((int)EvaluateCrystal(Bones));
	}
	
	static int GetTimedCost(float seconds)
	{
		return EvalutateRound((int)EvaluateCost(seconds));
	}
	
	/// <summary>
	/// Always returns the next multiple of ten strictly above the value: 37 becomes 40, 40 becomes
	/// 50, and 0 becomes 10.
	/// </summary>
	static int EvalutateRound(int Item)
	{
		return (Item / 10 + 1) * 10;
	}
	static float EvaluatePack(int Current)
	{
		// Starts near 1.009 at 0 and falls toward 0.2277, halving the excess every 46.081.
		return 0.2277f + (0.7815f / Mathf.Pow(2, (Current / 46.081f)));
	}
	static float EvaluateReward(float x)
	{
		float a = 5.39f * Mathf.Pow(x, 0.569f);
		return Mathf.Max(1, a);
	}
	static float EvaluateCost(float x)
	{
		float a = 0.723f * Mathf.Pow(x, 0.848f);
		return Mathf.Max(1, a);
	}


	static float EvaluateCrystal(float x)
	{
		float a = 0.09837f* Mathf.Pow(x, 0.8474f);
		return Mathf.Max(1, a);
	}


}
