/*
 * Told which collectable was thrown at it and where it hit.
 */
using UnityEngine;

public interface iRecieveThrows {
	void ObjectThrown(iCollectable sent, Vector3 collisionPoint);
}
