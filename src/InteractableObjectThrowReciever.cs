using UnityEngine;

/// <summary>
/// Sits on the hit collider and forwards throws to the index, which may sit on another object.
/// </summary>
public class InteractableObjectThrowReciever : MonoBehaviour, iRecieveThrows {

	//The main object that this takes its thrown callback from
	public InteractableObjectIndex index;

	//Called when recieving a throw
	public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
	{
		//Make it call the correct event
		this.index.ObjectThrown (sent, collisionPoint);
	}
}
