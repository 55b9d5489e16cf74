/// <summary>
/// Names three camera states: Follow, Minimap and Path; Follow is 0.
/// </summary>
public enum CameraState {
	Follow,
	Minimap,
	Path
}
