// Stand-in for Unbiased Time (a plugin giving a clock that device clock changes can't fool): Now is the machine's clock.
using System;

public class UnbiasedTime
{
	static UnbiasedTime instance;
	public static UnbiasedTime Instance { get { return instance ?? (instance = new UnbiasedTime()); } }

	/// <summary>Stand-in only, for tests: added to Now (e.g. to reach night on the level select). StandIn.Reset sets it back to zero.</summary>
	public static TimeSpan StandInOffset;

	static UnbiasedTime() { UnityEngine.StandIn.ResetSteps.Add(() => StandInOffset = TimeSpan.Zero); }

	public DateTime Now { get { return DateTime.Now + StandInOffset; } }
}
