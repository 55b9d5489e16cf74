using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Named real-time stamps (ability cooldowns, training, crates, the bone pit) that run on while the
/// game is closed. They are kept in SaveData under "GlobalTimer" as clock ticks of
/// UnbiasedTime.Instance.Now.
/// </summary>
public static class GlobalTimer
{
	const string SaveKey = "GlobalTimer";

	static IDictionary Stamps
	{
		get { return SaveData.Get<IDictionary>(SaveKey, null) ?? new Dictionary<string, object>(); }
	}

	static long Now
	{
		get { return UnbiasedTime.Instance.Now.Ticks; }
	}

	static void Store(IDictionary stamps)
	{
		SaveData.Set(SaveKey, stamps);
		SaveData.MarkForSave = true;
	}

	public static void SetUseTime(string key)
	{
		IDictionary stamps = Stamps;
		stamps[key] = Now;
		Store(stamps);
	}

	public static bool Has(string key)
	{
		return Stamps.Contains(key);
	}

	/// <summary>
	/// Seconds since SetUseTime, or float.MaxValue for a key never set.
	/// </summary>
	public static float GetTimeSinceLastSet(string key)
	{
		IDictionary stamps = Stamps;
		if (!stamps.Contains(key))
			return float.MaxValue;
		return (float)TimeSpan.FromTicks(Now - Convert.ToInt64(stamps[key])).TotalSeconds;
	}

	public static void Remove(string key)
	{
		IDictionary stamps = Stamps;
		if (!stamps.Contains(key))
			return;
		stamps.Remove(key);
		Store(stamps);
	}

	/// <summary>
	/// Moves the stamp later, so the time since it was set shrinks by that many seconds.
	/// </summary>
	public static void AddSeconds(string key, float seconds)
	{
		IDictionary stamps = Stamps;
		long stamp = stamps.Contains(key) ? Convert.ToInt64(stamps[key]) : Now;
		stamps[key] = stamp + TimeSpan.FromSeconds(seconds).Ticks;
		Store(stamps);
	}
}
