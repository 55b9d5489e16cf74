/*
 * Kills every detectable that is also killable inside a cube around the trap. It fires every MaxCD
 * seconds of AI time, after a random first delay that staggers traps.
 */
using UnityEngine;

public class IntervalTrap : MonoBehaviour {

	private float CD = 5;
    public float MaxCD = 5;

	// Use this for initialization
	private void Start () {
		CD = Random.Range (0, MaxCD);
	}
	
	// Update is called once per frame
	private void Update () {
		CD -= TimeController.DeltaTime (TimeController.AI);
		if (CD <= 0) {
			CD = MaxCD;
			TriggerTrap ();
		}
	}

	private void TriggerTrap()
	{
		// Bounds takes the full size, so the cube reaches 4 units each way.
		Bounds b = new Bounds (transform.position, new Vector3(8,8,8));
		LevelController.Iterate<iDetectable> ((iDetectable iter) => {
			if(b.Contains(iter.transform.position) && iter is iKillable)
			{
				(iter as iKillable).Kill(CauseOfDeath.BearTrap, Vector3.zero);
			}
		});
	}
}
