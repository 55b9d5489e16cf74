using UnityEngine;
using System.Collections;

/// <summary>
/// Sends its AI to Point once the tutorial reaches step OnLevel.
/// </summary>
public class RunToPointOnLevel : MonoBehaviour {
	public Vector3 Point;
	public int OnLevel;

	void Update() {
		if (TutorialManager.Level != OnLevel)
			return;
		GetComponent<AIBase>().InjectBehaviour(new Hashtable { { "VT", Point } });
		enabled = false;
	}
}
