using UnityEngine;

public class InteractableObjectIndex : MonoBehaviour {

	//All of the types of "tamper" available
	public enum TamperType
	{
		None,	//No tamper
		Sight,	//Hide the player
		Sound,	//RING RING
		Smell,	//Unused
	}

	//Main Values

	//The tamper type to use
	public TamperType tamperType = TamperType.None;
	//True if this object can be hit
	public bool canHit = true;
	//True if the hit will cause the tamper effect
	public bool hitIsTamper = false;

	//Tamper Values

	//(Sound): The radius of the sound made on hit tamper
	public float onHitSoundRadius = 35f;
	//(Sound):The sound power of the sound made on hit tamper
	public float onHitSoundPower = 4f;

	//The radius of the tamper effect
	public float tamperEffectRadius = 1f;
	//How long the tamper effect lasts (also the power of the tamper sound)
	public float tamperEffectTime = 1f;

	//(Sound): The amount of time it will take for the bad thing to activate from the sound
	public float tamperToActivateTime = 4f;

	//True if the tamper has already been triggered
	private bool hasTampered = false;

	//True if the tamper is actively running
	private bool doHide = false;
	//True if the tamper has only hidden the player
	private bool hidingPlayer = false;

	//The main timer that this uses to update
	private float tamperTimer = 0f;

	//The collider that triggers on "hit" from throwables
	public BoxCollider hitCollider;
	//The collider that triggers the timer for the tampering effect
	public BoxCollider tamperCollider;

	//(Optional): The item that will be enabled when the trap is sprung
	public GameObject activateOnTamper;

	//True if the player is currently in the collider for tampering
	private bool isTampering = false;

	//Setup the object to be active
	public void Init()
	{
		//If (Hitting it makes a sound)
		if (onHitSoundRadius > 0f)
		{
			//Add a tamper receiver for objects
			hitCollider.gameObject.AddComponent<InteractableObjectThrowReciever> ().index = this;
			// Throwables only reach this object through the receiver component on this layer, so
			// both the component and the layer must be set on the hit collider.
			hitCollider.gameObject.layer = LayerMask.NameToLayer ("ItemThrowReciever");
		}
	}

	//Update things
	void Update() 
	{
		//Check if tampering is happening and if not tampered yet
		if (isTampering && !hasTampered)
		{
			//Increase tamper time
			this.tamperTimer += TimeController.DeltaTime (TimeController.AI);

			//When tampering has reached it's max then Tamper
			if (this.tamperTimer >= this.tamperToActivateTime)
			{
				//Tamper with player
				this.Tamper ();
			}
		}
		//Check if actively run tamper
		else if (this.doHide)
		{
			//Increase timer for tamper time
			this.tamperTimer += TimeController.DeltaTime (TimeController.Game);

			//Check if tamper is done
			if (this.tamperTimer >= this.tamperEffectTime)
			{
				//Reset and cleanup
				tamperTimer = 0f;
				// The hide effect runs only once, because hasTampered stays true and Tamper is
				// never reached again.
				doHide = false;

				//If player is hidden, then uhide them
				if (this.hidingPlayer)
				{
					// Clears sneaking only if this object set it, so a player hidden by something
					// else is not revealed here.
					Player.Instance.IsSneaking = false;
				}
				this.hidingPlayer = false;

				//Disable bonus item
				if (this.activateOnTamper != null)
				{
					this.activateOnTamper.SetActive (false);
				}

				//Done
				return;
			}

			//Not currently hiding player
			if (!this.hidingPlayer)
			{
				//Check if the player is close enough to hide
				if (Vector3.Distance (tamperCollider.transform.position, Player.Instance.transform.position) <= tamperEffectRadius)
				{
					//Hide the player
					hidingPlayer = true;
					// Hiding is applied each time the player re-enters the radius while the effect
					// is running, not only at the start.
					Player.Instance.IsSneaking = true;
				}
			}
			else
			{
				//Check if the player has moved out of the radius
				if (Vector3.Distance (tamperCollider.transform.position, Player.Instance.transform.position) > tamperEffectRadius)
				{
					//Reveal the player
					this.hidingPlayer = false;
					Player.Instance.IsSneaking = false;
				}
			}
		}
	}

	//Called to tamper with the player
	void Tamper()
	{
		//Check what the tamper type is
		switch (this.tamperType)
		{
		//Tamper with sight
		case TamperType.Sight:
			//Do sight things
			this.doHide = true;
			// Sight only starts the hide effect; the timer in Update decides when it ends.
			break;
		//Tamper with sound
		case TamperType.Sound:
			//Make a sound
			CreateAudioRing.CreateRingWithRadius (this.tamperEffectRadius, this.tamperCollider.transform.position, true, SoundType.PlayerWhistle, this.tamperEffectTime);
			// For Sound, tamperEffectTime is passed as the ring's power, and the timer is not used
			// for duration.
			break;
		}

		//Set that it has tampered
		this.hasTampered = true;
		//Reset the tamper timer
		this.tamperTimer = 0f;

		//Check if there's any optional objects to activate
		if (this.activateOnTamper != null)
		{
			//Enable optional object
			this.activateOnTamper.SetActive (true);
		}
	}

	//When enabled, modify all external components
	void OnEnable()
	{
		//Get the subscriptions
		SubscribeEvents s = this.tamperCollider.GetComponent<SubscribeEvents>();
		//Setup the enter and exit events
		s.Event_OnTriggerEnter += this.TamperEnter;
		// The tamper collider must carry SubscribeEvents, or enabling this object throws.
		s.Event_OnTriggerExit += this.TamperExit;
	}

	//When disabled, unmodify all external components
	void OnDisable()
	{
		//Get the subscriptions
		SubscribeEvents s = this.tamperCollider.GetComponent<SubscribeEvents>();
		//Remove the enter and exit events
		s.Event_OnTriggerEnter -= this.TamperEnter;
		// Unsubscribes the same handlers so a disabled object no longer counts the player as
		// tampering.
		s.Event_OnTriggerExit -= this.TamperExit;
	}

	//Called when the player enters the collider for tampering
	void TamperEnter(Collider col)
	{
		//Get player component
		Player p = col.GetComponent<Player> ();

		//Check if actually player entered
		if (p)
		{
			//Set that the player is in the collider
			isTampering = true;
		}
	}

	//Called when the player exits the collider for tampering
	void TamperExit(Collider col)
	{
		//Get player component
		Player p = col.GetComponent<Player> ();

		//Check if actually player exited
		if (p)
		{
			//Player is no longer in collider
			isTampering = false;
		}
	}

	//Called on when something is thrown into the object
	public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
	{
		//If this object is a sound only
		if (!hitIsTamper)
		{
			//If it makes a sound
			if (onHitSoundRadius > 0f)
			{
				//Make it make a sound
				CreateAudioRing.CreateRingWithRadius (this.onHitSoundRadius, this.hitCollider.transform.position, true, SoundType.RockThrown, this.onHitSoundPower);
			}
		}
		//Check if the hit is the tamper
		else if (!hasTampered)
		{
			//Tamper with player
			Tamper ();
		}
	}
}
