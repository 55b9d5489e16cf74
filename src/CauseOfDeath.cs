/// <summary>
/// Eight causes of death, numbered 0 (BadSpawn) to 7 (Squashed).
/// </summary>
public enum CauseOfDeath {
	BadSpawn,
	BearTrap,
	Hulk,
	NativeShooter,
	Pitfall,
	Shout,
	SockFootCapture,
	Squashed
}
