/// <summary>
/// A press target, checked against the camera state, then begun and ended or canceled.
/// </summary>
public interface iPressable {
	bool isValid(CameraState state, InputEventType type);
	void BeginPress();
	void EndPress(bool Canceled);
}
