/*
 * Cage pickup that a level generator places and `SetData` configures from a dictionary entry
 * `"t"`. That entry picks one of five visual roots and wires its colliders, through
 * `SubscribeEvents`, to open on touch, on time spent in a trigger, or on a carried `Key`. Each
 * route sets `grabbed` and calls `PickupItem`, except a hulking player entering the timed trigger,
 * which calls `PickupItem` without setting `grabbed`. `Destroyed` then plays effects and, for
 * Glass and Alarmed cages, emits audio rings through `CreateAudioRing`. Clicks send the player to
 * the cage centre, or to the nearest edge of the blocking box for Timed cages and keyless Locked
 * cages. Indicator UI reads state through `FillChange`, `OnStateChange` and `ShouldFade`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LG_V3;
using UnityEngine;

public class Cage : Item, iIndicatorData
{
	public enum Type
	{
		Basic,
		Timed,
		Glass,
		Locked,
		Alarmed,
		Evidence

	}

	/// <summary>
	/// Set by `SetData`. `GetColors`, `Destroyed`, `ShouldFade` and `RecieveInput_Click` all branch
	/// on it.
	/// </summary>
	public Cage.Type myType;

	public GameObject Basic;

	public GameObject Timed;

	public GameObject Glass;

	public GameObject Locked;

	public GameObject Alarmed;

	private Player PlayerInTimed;

	/// <summary>
	/// `LBFRoar` works as the "no ring" value: `Destroyed` emits a ring only when this differs from
	/// it. Only `SetUpGlass` and `SetUpAlarmed` change it.
	/// </summary>
	private SoundType AudioRingType = SoundType.LBFRoar;

	private float AudioRingRadius;

	/// <summary>
	/// Seconds of `TimeController.AI` time the player must spend in the timed trigger before the
	/// cage opens.
	/// </summary>
	private float MaxTime = 1.5f;

	/// <summary>
	/// Latch that stops a second pickup once any opening path has fired.
	/// </summary>
	private bool grabbed;

	/// <summary>
	/// Broken-cage model, taken from a child of the active visual root during setup. It is shown
	/// and re-parented on destruction.
	/// </summary>
	[HideInInspector]
	public GameObject DestroyedCage;

	/// <summary>
	/// Not reset when the player leaves the timed trigger, so progress carries over between visits.
	/// </summary>
	private float CurrentTimer;

	private bool PlayerInRange;

	/// <summary>
	/// Box of the blocking collider, re-centred on the origin so it can be used in the cage's local
	/// space.
	/// </summary>
	private Bounds EdgeBounds;

	/// <summary>
	/// Runs at generation time, before any instance exists. It registers a pathing modifier at the
	/// placement origin, and for a Locked cage it adds a `Key` to the enemy inventory modifiers.
	/// </summary>
	public static void PreProccess(Matrix4x4 transform, IDictionary dict, LevelGenerator.LevelInstanceData Data)
	{
		LevelGenerator.AddModifier(LevelGenerator.ModStage.PathingPass, transform.MultiplyPoint3x4(Vector3.zero), Data);
		Cage.Type type = (Cage.Type)Convert.ToInt32(dict["t"]);
		if (type == Cage.Type.Locked)
		{
			LevelGenerator.AddModifier(LevelGenerator.ModStage.EnemyInventory, new Key(), Data);
		}
	}

	public override void SetData(IDictionary o)
	{
		base.SetData(o);
		// Same `"t"` field that `PreProccess` reads, parsed from its string form. `Evidence`
		// activates none of the roots below and runs no setup.
		Cage.Type type = (Cage.Type)int.Parse(o["t"].ToString());
		this.myType = type;
		this.Basic.SetActive(type == Cage.Type.Basic);
		this.Timed.SetActive(type == Cage.Type.Timed);
		this.Glass.SetActive(type == Cage.Type.Glass);
		this.Locked.SetActive(type == Cage.Type.Locked);
		this.Alarmed.SetActive(type == Cage.Type.Alarmed);
		if (type == Cage.Type.Basic)
		{
			this.SetUpBasic();
		}
		else if (type == Cage.Type.Timed)
		{
			this.SetUpTimed();
		}
		else if (type == Cage.Type.Glass)
		{
			this.SetUpGlass();
		}
		else if (type == Cage.Type.Locked)
		{
			this.SetUpLocked();
		}
		else if (type == Cage.Type.Alarmed)
		{
			this.SetUpAlarmed();
		}
		if (this.DestroyedCage)
		{
			this.DestroyedCage.SetActive(false);
		}
		// Random yaw in [0, 360) degrees, applied after setup so each placed cage faces a
		// different way.
		base.transform.Rotate(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		this.AutoInitGUO = false;
		this.Init();
	}

	/// <summary>
	/// Maps each type to a colour link from "Cage1" to "Cage5". `Evidence` falls through and yields
	/// an empty array.
	/// </summary>
	public Color[] GetColors()
	{
		Color[] result = new Color[0];
		switch (this.myType)
		{
		case Cage.Type.Basic:
			result = SmashableColorLink.LookupLink("Cage1");
			break;
		case Cage.Type.Timed:
			result = SmashableColorLink.LookupLink("Cage2");
			break;
		case Cage.Type.Glass:
			result = SmashableColorLink.LookupLink("Cage3");
			break;
		case Cage.Type.Locked:
			result = SmashableColorLink.LookupLink("Cage4");
			break;
		case Cage.Type.Alarmed:
			result = SmashableColorLink.LookupLink("Cage5");
			break;
		}
		return result;
	}

	public override void Update()
	{
		// Only a player standing in a Timed cage's trigger drives the countdown.
		if (this.PlayerInTimed)
		{
			this.UpdateTimed();
		}
		base.Update();
	}

	public override void Destroyed(bool colorsmash)
	{
		// Glass uses a single yellow ring with power 1, since its type is `ItemGotten` and not
		// `TripWire`. Alarmed runs `MultiAlarm` on the player's `MonoBehaviour`, so the
		// coroutine's lifetime follows the player, not this cage.
		if (this.AudioRingType != SoundType.LBFRoar)
		{
			if (this.myType == Cage.Type.Glass)
			{
				CreateAudioRing.CreateRingWithRadius(this.AudioRingRadius, base.transform.position, true, this.AudioRingType, (float)((this.AudioRingType != SoundType.TripWire) ? 1 : 200), null, 0, null);
			}
			else if (this.myType == Cage.Type.Alarmed)
			{
				Player.Instance.StartCoroutine(this.MultiAlarm(base.transform.position, this.AudioRingRadius));
			}
		}
		GameObject birthEffect = AssetCatalog.Instantiate("Boost01 Birth", base.transform.position, -1f);
		if (birthEffect)
		{
			foreach (ParticleSystem particleSystem in birthEffect.GetComponentsInChildren<ParticleSystem>(true))
			{
				// Scales start size, shape radius and cone angle of the shared effect down to 35 %
				// for a cage-sized burst.
				particleSystem.startSize *= 0.35f;
				ParticleSystem.ShapeModule shape = particleSystem.shape;
				shape.radius *= 0.35f;
				shape.angle *= 0.35f;
			}
		}
		// Captured now because the delegate runs only when the asynchronous load finishes.
		Vector3 CachedPos = base.transform.position;
		LBF_Tools.LevelPump.StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>("Prefabs/Misc/CageRunner", delegate(GameObject o)
		{
			UnityEngine.Object.Instantiate(o, CachedPos, Quaternion.identity);
		}));
		if (this.DestroyedCage)
		{
			this.DestroyedCage.SetActive(true);
			// Moves the broken model to the cage's parent so it no longer follows this object's
			// hierarchy.
			this.DestroyedCage.transform.parent = base.transform.parent;
		}
		// `Evidence` matches no case and plays with an empty name.
		string soundEffect = string.Empty;
		switch (this.myType)
		{
		case Cage.Type.Basic:
		case Cage.Type.Timed:
			soundEffect = "CageBreakNormalSFX";
			break;
		case Cage.Type.Glass:
			soundEffect = "CageBreakGlassSFX";
			break;
		case Cage.Type.Locked:
		case Cage.Type.Alarmed:
			soundEffect = "CageBreakLockedSFX";
			break;
		}
		AudioManager.PlaySoundEffect(soundEffect, base.transform.position, 1f);
		// Listeners are notified before the base destruction logic runs.
		if (this.OnDeath != null)
		{
			this.OnDeath();
		}
		base.Destroyed(colorsmash);
	}

	public override void OnEnable()
	{
		base.OnEnable();
		// Indices run over -1 and 0 only, so four cells at offsets (-1,-1), (-1,0), (0,-1) and
		// (0,0) around the cage are marked. `OnDisable` walks the same cells with its own
		// arguments.
		for (int i = -1; i < 1; i++)
		{
			for (int j = -1; j < 1; j++)
			{
				LevelGenerator.ModifyCollisionMask(Matrix4x4.TRS(base.transform.position, Quaternion.identity, Vector3.one).MultiplyPoint3x4(new Vector3((float)i, 0f, (float)j)), true, LevelGenerator.CurrentLevelData, 0, false, 3U);
			}
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		for (int i = -1; i < 1; i++)
		{
			for (int j = -1; j < 1; j++)
			{
				LevelGenerator.ModifyCollisionMask(Matrix4x4.TRS(base.transform.position, Quaternion.identity, Vector3.one).MultiplyPoint3x4(new Vector3((float)i, 0f, (float)j)), false, LevelGenerator.CurrentLevelData, 1, true, 4U);
			}
		}
	}

	public Action<float> FillChange { get; set; }

	public Action OnDeath { get; set; }

	public Action<string, string> OnStateChange { get; set; }

	/// <summary>
	/// Locked: fades for any keyword other than empty or "Key", and otherwise when the player is
	/// out of range or already carries a key. Timed: fades for any keyword other than empty or
	/// "Timed", or when no player is in the trigger. Every other type always fades.
	/// </summary>
	public bool ShouldFade(string keyword)
	{
		Cage.Type type = this.myType;
		switch (type)
		{
		case Cage.Type.Locked:
			if (!string.IsNullOrEmpty(keyword) && keyword != "Key")
			{
				return true;
			}
			iCollectable iCollectable;
			return !this.PlayerInRange || Player.Instance.InventoryContains<Key>(out iCollectable);
		case Cage.Type.Timed:
			return (!string.IsNullOrEmpty(keyword) && keyword != "Timed") || !this.PlayerInTimed;
		default:
			return true;
		}
	}

	/// <summary>
	/// Anchor sits 6 units above the cage with offset 4. If the transform is gone, the position
	/// stays at zero.
	/// </summary>
	public void GetAnchorData(string keyword, out Vector3 pos, out float offset)
	{
		offset = 4f;
		pos = Vector2.zero;
		if (!base.transform)
		{
			return;
		}
		pos = base.transform.position + Vector3.up * 6f;
	}

	/// <summary>
	/// Shared touch handler for the solid collider of every type. `grabbed` makes repeated contacts
	/// harmless.
	/// </summary>
	private void TriggerEnterBasic(Collider other)
	{
		Debug.Log(other);
		if (this.grabbed)
		{
			return;
		}
		Player player = other.gameObject.GetComponent<Player>();
		if (player)
		{
			this.grabbed = true;
			this.PickupItem();
		}
	}

	private void SetUpBasic()
	{
		base.ModFlags(this.Basic.GetComponent<BoxCollider>(), Item.DestoryableFlags.Ignore);
		SubscribeEvents subscribeEvents = LBF_Tools.Subscriber(this.Basic.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TriggerEnterBasic);
		subscribeEvents.Event_IsValid = delegate(CameraState a, InputEventType b)
		{
			return b == InputEventType.Click;
		};
		subscribeEvents.Event_RecieveInput_Click = new SubscribeEvents.ReturnBool<Vector3>(this.RecieveInput_Click);
		// Child 1 is treated as the broken model only when the root has at least two children.
		if (this.Basic.transform.childCount >= 2)
		{
			this.DestroyedCage = this.Basic.transform.GetChild(1).gameObject;
		}
	}

	private void UpdateTimed()
	{
		if (this.grabbed)
		{
			return;
		}
		// Example: after 0.75 s the fill is 0.75 / 1.5 = 0.5. On the frame the timer reaches 1.5
		// the cage opens, and `FillChange` receives a value of 1 or slightly above.
		this.CurrentTimer += TimeController.DeltaTime(TimeController.AI);
		if (this.CurrentTimer >= this.MaxTime)
		{
			this.grabbed = true;
			if (Player.Instance)
			{
				Player.Instance.SetTimedAnim(false);
			}
			this.PickupItem();
		}
		if (this.FillChange != null)
		{
			this.FillChange(this.CurrentTimer / this.MaxTime);
		}
	}

	private void SetUpTimed()
	{
		// Expects two box colliders. The one named "Trigger" becomes the sensing trigger and the
		// other becomes the player-blocking edge, whichever order they are found in.
		BoxCollider[] componentsInChildren = this.Timed.GetComponentsInChildren<BoxCollider>();
		BoxCollider boxCollider;
		BoxCollider boxCollider2;
		if (componentsInChildren[0].name == "Trigger")
		{
			boxCollider = componentsInChildren[0];
			boxCollider2 = componentsInChildren[1];
		}
		else
		{
			boxCollider = componentsInChildren[1];
			boxCollider2 = componentsInChildren[0];
		}
		this.EdgeBounds = boxCollider2.bounds;
		this.EdgeBounds.center = Vector3.zero;
		SubscribeEvents subscribeEvents = LBF_Tools.Subscriber(boxCollider2.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TriggerEnterBasic);
		subscribeEvents.Event_IsValid = delegate(CameraState a, InputEventType b)
		{
			return b == InputEventType.Click;
		};
		subscribeEvents.Event_RecieveInput_Click = new SubscribeEvents.ReturnBool<Vector3>(this.RecieveInput_Click);
		base.ModFlags(boxCollider2, Item.DestoryableFlags.BlockPlayer);
		base.ModFlags(boxCollider, Item.DestoryableFlags.Ignore);
		subscribeEvents = LBF_Tools.Subscriber(boxCollider.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TimedTriggerEnter);
		subscribeEvents.Event_OnTriggerExit += new Action<Collider>(this.TimedTriggerExit);
		boxCollider.isTrigger = true;
		// Registers `ShowTimedIndicator` as the callback for the shared "CageIndicator" indicator.
		base.StartCoroutine(IndicatorHelper.Claim("CageIndicator", this, new Action(this.ShowTimedIndicator)));
		if (this.Timed.transform.childCount >= 3)
		{
			this.DestroyedCage = this.Timed.transform.GetChild(2).gameObject;
		}
	}

	/// <summary>
	/// A normal player starts the countdown. A hulking player opens the cage at once.
	/// </summary>
	private void TimedTriggerEnter(Collider other)
	{
		Player player = other.gameObject.GetComponent<Player>();
		if (player && !player.IsHulking)
		{
			this.PlayerInTimed = player;
			player.SetTimedAnim(true);
		}
		else if (player && player.IsHulking)
		{
			this.PickupItem();
			player.SetTimedAnim(false);
		}
	}

	private void TimedTriggerExit(Collider other)
	{
		Player player = other.gameObject.GetComponent<Player>();
		if (player)
		{
			this.PlayerInTimed = null;
			player.SetTimedAnim(false);
		}
	}

	private void SetUpGlass()
	{
		// Only Glass and Alarmed set a ring type, so only they emit audio on destruction.
		this.AudioRingType = SoundType.ItemGotten;
		this.AudioRingRadius = 40f;
		base.ModFlags(this.Glass.GetComponent<BoxCollider>(), Item.DestoryableFlags.Ignore);
		SubscribeEvents subscribeEvents = LBF_Tools.Subscriber(this.Glass.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TriggerEnterBasic);
		subscribeEvents.Event_IsValid = delegate(CameraState a, InputEventType b)
		{
			return b == InputEventType.Click;
		};
		subscribeEvents.Event_RecieveInput_Click = new SubscribeEvents.ReturnBool<Vector3>(this.RecieveInput_Click);
		if (this.Glass.transform.childCount >= 2)
		{
			this.DestroyedCage = this.Glass.transform.GetChild(1).gameObject;
		}
	}

	private void SetUpAlarmed()
	{
		this.AudioRingType = SoundType.TripWire;
		this.AudioRingRadius = 60f;
		base.ModFlags(this.Alarmed.GetComponent<BoxCollider>(), Item.DestoryableFlags.Ignore);
		SubscribeEvents subscribeEvents = LBF_Tools.Subscriber(this.Alarmed.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TriggerEnterBasic);
		subscribeEvents.Event_IsValid = delegate(CameraState a, InputEventType b)
		{
			return b == InputEventType.Click;
		};
		subscribeEvents.Event_RecieveInput_Click = new SubscribeEvents.ReturnBool<Vector3>(this.RecieveInput_Click);
		if (this.Alarmed.transform.childCount >= 2)
		{
			this.DestroyedCage = this.Alarmed.transform.GetChild(1).gameObject;
		}
	}

	/// <summary>
	/// Emits three `TripWire` rings: one immediately, then one after 1 s and one after 2 s. Trace:
	/// iterations 3 → 2 (ring), wait, 1 (ring), wait, 0 (ring), exit.
	/// </summary>
	private IEnumerator MultiAlarm(Vector3 posistion, float size)
	{
		int iterations = 3;
		float interval = 1f;
		CreateAudioRing.CreateRingWithRadius(size, posistion, true, SoundType.TripWire, 200f, null, 2, null);
		iterations--;
		while (iterations > 0)
		{
			yield return new WaitForSeconds(interval);
			CreateAudioRing.CreateRingWithRadius(size, posistion, true, SoundType.TripWire, 200f, null, 2, null);
			iterations--;
		}
		yield break;
	}

	private void SetUpLocked()
	{
		// Same "Trigger" split as `SetUpTimed`. Here the trigger decides key use, and the edge
		// blocks the player.
		BoxCollider[] componentsInChildren = this.Locked.GetComponentsInChildren<BoxCollider>();
		BoxCollider boxCollider;
		BoxCollider boxCollider2;
		if (componentsInChildren[0].name == "Trigger")
		{
			boxCollider = componentsInChildren[0];
			boxCollider2 = componentsInChildren[1];
		}
		else
		{
			boxCollider = componentsInChildren[1];
			boxCollider2 = componentsInChildren[0];
		}
		this.EdgeBounds = boxCollider2.bounds;
		this.EdgeBounds.center = Vector3.zero;
		SubscribeEvents subscribeEvents = LBF_Tools.Subscriber(boxCollider2.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.TriggerEnterBasic);
		subscribeEvents.Event_IsValid = delegate(CameraState a, InputEventType b)
		{
			return b == InputEventType.Click;
		};
		subscribeEvents.Event_RecieveInput_Click = new SubscribeEvents.ReturnBool<Vector3>(this.RecieveInput_Click);
		base.ModFlags(boxCollider, Item.DestoryableFlags.Ignore);
		base.ModFlags(boxCollider2, Item.DestoryableFlags.BlockPlayer);
		subscribeEvents = LBF_Tools.Subscriber(boxCollider.gameObject);
		subscribeEvents.Event_OnTriggerEnter += new Action<Collider>(this.LockedTriggerEnter);
		subscribeEvents.Event_OnTriggerExit += new Action<Collider>(this.LockedTriggerExit);
		boxCollider.isTrigger = true;
		base.StartCoroutine(IndicatorHelper.Claim("CageIndicator", this, new Action(this.ShowKeyIndicator)));
		if (this.Locked.transform.childCount >= 3)
		{
			this.DestroyedCage = this.Locked.transform.GetChild(2).gameObject;
		}
	}

	private void LockedTriggerExit(Collider other)
	{
		Player player = other.gameObject.GetComponent<Player>();
		if (player)
		{
			this.PlayerInRange = false;
		}
	}

	private void LockedTriggerEnter(Collider other)
	{
		if (this.grabbed)
		{
			return;
		}
		Player player = other.gameObject.GetComponent<Player>();
		Debug.Log(player);
		if (player)
		{
			this.PlayerInRange = true;
			iCollectable iCollectable;
			// A carried key is consumed to open the cage. Without one, only a hulking player can
			// open it.
			if (player.InventoryContains<Key>(out iCollectable))
			{
				this.grabbed = true;
				player.RemoveFromInventory(iCollectable);
				this.PickupItem();
			}
			else if (player.IsHulking)
			{
				this.grabbed = true;
				this.PickupItem();
			}
		}
	}

	/// <summary>
	/// Accepts click events only, the same test as the delegates set in each setup method.
	/// </summary>
	public bool isValid(CameraState state, InputEventType type)
	{
		return type == InputEventType.Click;
	}

	public bool RecieveInput_Click(Vector3 position)
	{
		Vector3 position2 = base.transform.position;
		// Example: cage at (10,0,0) with yaw 0, edge extents 1, player at (20,0,0). The player
		// maps to local (10,0,0), clamps to (1,0,0), and the destination becomes (11,0,0).
		if (this.myType == Cage.Type.Timed || (this.myType == Cage.Type.Locked && Player.Instance.CountInv<Key>() == 0))
		{
			Matrix4x4 cageToWorld = Matrix4x4.TRS(base.transform.position, base.transform.rotation, Vector3.one);
			position2 = cageToWorld.MultiplyPoint3x4(this.EdgeBounds.ClosestPoint(cageToWorld.inverse.MultiplyPoint3x4(Player.Instance.transform.position)));
		}
		Player.Instance.SetDestination(position2, true, 2, true, false, true);
		return true;
	}

	/// <summary>
	/// Timed indicator starts idle with an empty fill. The key indicator below starts full.
	/// </summary>
	private void ShowTimedIndicator()
	{
		this.OnStateChange("Idle", "Timed");
		this.FillChange(0f);
	}

	private void ShowKeyIndicator()
	{
		this.OnStateChange("Idle", "Key");
		this.FillChange(1f);
	}
}
