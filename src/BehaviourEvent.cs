using UnityEngine;

/// <summary>
/// What an actor sensed: the event type, where, and a payload (tag) that depends on the type.
/// </summary>
public class BehaviourEvent
{
	public BehaviourDefinitions.Type type;
	public Vector3 position;
	public object tag;
	public AIBase Actor;

	public BehaviourEvent(BehaviourDefinitions.Type type)
	{
		this.type = type;
	}
}
