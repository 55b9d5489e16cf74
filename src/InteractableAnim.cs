/*
 * Unless Paused, grows CurrentScale toward BaseScale by a fifth of the game-time delta each frame,
 * clamping so growth stops exactly at BaseScale.
 */
using UnityEngine;

public class InteractableAnim : MonoBehaviour {
	public bool consistantSize;
	public bool Paused;

	public float CurrentScale = 0.03f;

	public float BaseScale = 0.03f;
	public float AnimScale = 1f;

	private void Update () {
		if (Paused) return;
		if (CurrentScale < BaseScale) {
			CurrentScale += TimeController.DeltaTime(TimeController.Game) / 5;
			if (CurrentScale > BaseScale) {
				CurrentScale = BaseScale;
			}
		}
		consistantSize = true;
		float t = consistantSize ? 1 : 1 - Mathf.Clamp((Vector3.Distance(transform.position, Player.Instance.transform.position) - 8) / 8,0, 1);
	}

}
