using UnityEngine;
using System;

/// <summary>
/// Forwards the engine messages of the object it sits on (usually a child collider or renderer) as
/// events, and its camera clicks to the two Event_ delegates.
/// </summary>
public class SubscribeEvents : MonoBehaviour, iClickable {
	public delegate bool ReturnBool<T>(T arg);

	public event Action<Collider> Event_OnTriggerEnter;
	public event Action<Collider> Event_OnTriggerExit;
	public event Action Event_OnWillRenderObject;
	public event Action<bool> Event_OnApplicationPause;

	public Func<CameraState, InputEventType, bool> Event_IsValid;
	public ReturnBool<Vector3> Event_RecieveInput_Click;

	void OnTriggerEnter(Collider other) {
		if (Event_OnTriggerEnter != null) Event_OnTriggerEnter(other);
	}

	void OnTriggerExit(Collider other) {
		if (Event_OnTriggerExit != null) Event_OnTriggerExit(other);
	}

	void OnWillRenderObject() {
		if (Event_OnWillRenderObject != null) Event_OnWillRenderObject();
	}

	void OnApplicationPause(bool paused) {
		if (Event_OnApplicationPause != null) Event_OnApplicationPause(paused);
	}

	public bool isValid(CameraState state, InputEventType type) {
		return Event_IsValid != null && Event_IsValid(state, type);
	}

	public bool RecieveInput_Click(Vector3 position) {
		return Event_RecieveInput_Click != null && Event_RecieveInput_Click(position);
	}
}
