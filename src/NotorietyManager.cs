using UnityEngine;

/// <summary>
/// Each land's notoriety, 0 to 5: it rises by one for every PackPerNotoriety pack members rescued
/// there. The rescued count is kept in SaveData under "&lt;land&gt;_Noteriety".
/// </summary>
public static class NotorietyManager
{
	const int PackPerNotoriety = 10;
	const int MaxNotoriety = 5;

	public static int GetNoteriety(LandID land)
	{
		return GetNoteriety(land.ToString());
	}

	public static int GetNoteriety(string landId)
	{
		return Mathf.Min(MaxNotoriety, SaveData.Get(landId + "_Noteriety", 0) / PackPerNotoriety);
	}

	public static void AddNoteriety(string landId, int amount)
	{
		SaveData.Set(landId + "_Noteriety", SaveData.Get(landId + "_Noteriety", 0) + amount);
	}
}
