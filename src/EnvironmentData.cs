using UnityEngine;

/// <summary>
/// The normal and the Socks art of an environment prefab; the level turns one of them on.
/// </summary>
public class EnvironmentData : MonoBehaviour {
	public GameObject Normal;
	public GameObject Socks;
}
