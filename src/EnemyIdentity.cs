using System;

/// <summary>
/// Enemy kinds as bits of the "a" mask in level pieces, in the order of the editor type ids.
/// 64 (Editor_Roamer) and 512 (Editor_NativeWalker) are written as raw masks and have no name.
/// </summary>
[Flags]
public enum EnemyIdentity : int {
	Trooper = 1,
	Camouflage = 2,
	Heavy = 4,
	Hunter = 8,
	ShockTrooper = 16,
	NativeShooter = 32,
	NativeDog = 128,
	SocksDog = 256
}
