/*
 * A shock mine thrown onto a projectile arc that lasts Maxtime (0.5 s scaled by the distance
 * ratio). On landing it arms. If a player is already inside it shocks them at once; otherwise it
 * shows an idle effect. A shock immobilises the player for 2 seconds, shows the active effect, and
 * destroys the mine 2 seconds later.
 */
using UnityEngine;
using System.Collections;

public class Shocker : MonoBehaviour {
	private Vector3 destination;
	private Vector3 start;
	private Vector3 Velocity;
	private float Time;
	private float Maxtime = 0.5F;
	private bool armed = false;
	private Player reg;
	private GameObject activePS;

	public void SetData(Vector3 start,Vector3 destination,float DistanceRatio){
		this.start = start;
		this.destination = destination;
		this.transform.position = start;
		// Each call scales Maxtime again, so repeated calls compound.
		this.Maxtime *= DistanceRatio;

		Velocity = LBF_Tools.calculateBestThrowSpeed (start, destination, Maxtime);

	}
	
	// Update is called once per frame
	void Update () {
		if (Time != Maxtime) {
			float t = TimeController.DeltaTime(TimeController.AI);
			// The last step is clamped so Time lands exactly on Maxtime, which makes the equality
			// test below succeed and stops further movement.
			if(t > Maxtime - Time){
				t = Maxtime - Time;
			}
			this.transform.position += Velocity * t + 0.5f * LBF_Tools.a * t * t;
			Velocity += LBF_Tools.a*t;
			Time += t;

			if(Time == Maxtime)
			{
				Arm();
			}
		}

	}

	void Arm(){
		armed = true;
		if(reg != null)
			Trigger (reg);
		else{
			activePS = AssetCatalog.Instantiate("Shock mine idle",transform.position);
			activePS.transform.parent = transform;
		}
	}

	public void OnTriggerEnter(Collider other){
		// Only an entering player overwrites reg.
		Player entering = other.gameObject.GetComponent<Player>();
		// reg is tracked even before arming so Arm can shock a player who is already standing
		// there.
		if (entering != null)
			reg = entering;

		if (!armed)
			return;

		if (reg) {
			Trigger(reg);
		}
	}

	public void OnTriggerExit(Collider other){
		Player p = other.gameObject.GetComponent<Player>();
		if (p == reg)
		{
			reg = null;
			
		}
	}

	void Trigger(Player p){
		// Disarming prevents another shock during the 2-second destroy delay.
		armed = false;
		p.ImmobilityTimer = 2.0F;
		Debug.Log ("Triggered!!!!");
        activePS = AssetCatalog.Instantiate("Shock mine active", transform.position);
        activePS.transform.parent = transform;
		StartCoroutine(DelayedDestroy(2.0F));
	}

	IEnumerator DelayedDestroy(float time){
		yield return new WaitForSeconds (time);
        AssetCatalog.Instantiate("Shock mine destroy", transform.position);
		Destroy (this.gameObject);
	}
}
