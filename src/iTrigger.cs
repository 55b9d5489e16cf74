using UnityEngine;

/// <summary>
/// Receives trigger enter and exit forwarded from another object's collider.
/// </summary>
public interface iTrigger {
	void TriggerEnter(Collider other);
	void TriggerExit(Collider other);
}
