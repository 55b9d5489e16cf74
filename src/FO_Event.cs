/// <summary>
/// Two event kinds: BoneCollect is 0 and Click is 1.
/// </summary>
public enum FO_Event {
	BoneCollect,
	Click
}
