using UnityEngine;

/// <summary>
/// A level object registered under its id in LevelInstanceData.RegisteredObjects.
/// </summary>
public interface IHaveID {
	int I_ID { get; }
	GameObject gameObject { get; }
}
