using System.Collections.Generic;

/// <summary>
/// One-shot game events: FireEvent raises one, and LookForEvent answers whether it is raised and
/// clears it, so each event is handled once.
/// </summary>
public static class EventTracker
{
	public enum EventType
	{
		None,
		SocksLevelComplete,
	}

	static HashSet<int> fired = new HashSet<int>();

	public static void FireEvent(EventType type)
	{
		fired.Add((int)type);
	}

	public static bool LookForEvent(int id)
	{
		return fired.Remove(id);
	}
}
