using System;

namespace LG_V3
{
	/// <summary>
	/// Unlock bits; level pieces and editor markers carry them as int ("D", Dependancy).
	/// The editors write 1 (TripWire), 2 (BearTrap), 4 (Camera) and 8 (Pitfall); 512, 1024 and 2048
	/// (Roamer, Native and Cache, AudioSatelite) are written raw and have no name.
	/// </summary>
	[Flags]
	public enum LevelGenerationDependanies : int
	{
		UnlockedTrooper = 1,
		UnlockedBearTrap = 2,
		UnlockedCamera = 4,
		UnlockedPitfall = 8,
		UnlockedTimedCage = 16,
		UnlockedGlassCage = 32,
		UnlockedLockedCage = 64,
		UnlockedDog = 128,
		UnlockedSocksDog = 256
	}
}
