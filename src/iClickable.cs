using UnityEngine;

/// <summary>
/// Receives a tap from the camera input when isValid accepts the camera state and event.
/// </summary>
public interface iClickable {
	bool isValid(CameraState state, InputEventType type);
	bool RecieveInput_Click(Vector3 position);
}
