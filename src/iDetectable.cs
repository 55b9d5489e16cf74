using UnityEngine;

/// <summary>
/// Something a scanner can see; registered with LevelController while it can be detected.
/// </summary>
public interface iDetectable {
	Transform transform { get; }
	GameObject gameObject { get; }
	void SubscribeDetectable();
	void UnsubscribeDetectable();
}
