/*
 * Drives a fixed camera hazard. In Idle it sweeps a Rotator back and forth, and while chasing it
 * rings an alarm at the seen player. OnSetData snaps it to an 8-unit grid and sets the sweep
 * limits and start facing. OnEnable and OnDisable set and clear the same four collision cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ICU : AIBase
{
	private bool Left = true;
	private Vector3 StartForward;
	private float maxAngle = 90f;
	/// <summary>
	/// Pause countdown, in AI time, used at each end of the sweep; the sweep advances only while
	/// this is exactly 0.
	/// </summary>
	private float CWAAT;
	public Transform Rotator;
	public float WaitAtAngleTime = 1f;
	public float AlertRadius = 65f;
	public float AlarmTimer = 1f;
	public float AngleSpeedPerSecond = 45f;
	private float alarmTimer;

	private Vector3 VisualTarget { get; set; }

	public override void Start()
	{
		// The lambda reads VisualTarget on every call, so the anchor tracks the latest player
		// position stored by RunScannerTargets.
		this.AddAnchorData("Target", () => {
                return this.VisualTarget;
            }, 0f);
		base.StartCoroutine(IndicatorHelper.Claim("TargetingV2", this, () =>
		{
			this.UpdateIndicatorFill();
			if (this.OnStateChange != null)
			{
                this.OnStateChange.Invoke("Idle", State.ToString());
			}
		}));
		base.Start();
	}

	public override void OnUpdate()
	{
		if (!this.HasTarget)
		{
			this.AddPressure(-1f * TimeController.DeltaTime(TimeController.AI));
		}
		if (this.alarmTimer > 0f)
		{
			this.alarmTimer -= TimeController.DeltaTime(TimeController.AI);
		}
		// A maxAngle of 0 stops the sweep, but the pressure and alarm timers above still tick.
		if (this.maxAngle == 0f)
		{
			return;
		}
		if (this.State == AIBase.GenericStateAI.Idle)
		{
			if (this.CWAAT > 0f)
			{
				this.CWAAT -= TimeController.DeltaTime(TimeController.AI);
				if (this.CWAAT < 0f)
				{
					// The clamp is required: a negative value would fail both tests and freeze the
					// sweep for good.
					this.CWAAT = 0f;
				}
			}
			if (this.CWAAT == 0f)
			{
				this.Rotator.Rotate(Vector3.up, this.AngleSpeedPerSecond * TimeController.DeltaTime(TimeController.AI) * (float)((!this.Left) ? 1 : -1));
				// The limit works out to 1 - maxAngle / 180. With 90 the limit is 0.5, so the
				// rotator turns until it is 60 degrees off StartForward.
				float dotThreshold = -(this.maxAngle - 360f) / 360f * 2f - 1f;
				if (Vector3.Dot(this.Rotator.forward, this.StartForward) <= dotThreshold)
				{
					bool left = this.Left;
					this.Left = (LBF_Tools.AngleDir(this.Rotator.forward, this.StartForward, Vector2.up) == -1f);
					// The pause restarts only when the direction actually flips, not on every
					// frame spent past the limit.
					if (left != this.Left)
					{
						this.CWAAT = this.WaitAtAngleTime;
					}
				}
			}
		}
	}

	public static void PreProccessData(Matrix4x4 transform, IDictionary dict, LG_V3.LevelGenerator.LevelInstanceData Data)
	{
		Vector3 pos = transform.MultiplyPoint3x4(new Vector3(0f, 0f, 0f));
		LG_V3.LevelGenerator.ModifyPathingMask(pos, LG_V3.GroundType.GrassTileUncarvable, Data);
		LG_V3.LevelGenerator.ModifyRoamingMask(pos, false, Data);
	}

	public override void OnSetData(IDictionary dict)
	{
		base.OnSetData(dict);
		if (dict.Contains("m"))
		{
			this.maxAngle = float.Parse(dict["m"].ToString());
		}
		if (dict.Contains("l"))
		{
			this.Left = false;
		}
		Vector3 position = base.transform.position;
		// This snaps to an 8-unit cell centre: x = 21.3 gives 2 * 8 + 4 = 20. The int cast
		// truncates toward zero, so x = -3 gives 4.
		position.x = (float)((int)(position.x / 8f) * 8 + 4);
		position.z = (float)((int)(position.z / 8f) * 8 + 4);
		base.transform.position = position;
		// StartForward is captured before the "s" rotation, so the sweep is measured from the
		// facing the object had before that offset.
		this.StartForward = base.transform.forward;
		if (dict.Contains("s"))
		{
			base.transform.Rotate(new Vector3(0f, float.Parse(dict["s"].ToString()), 0f));
		}
	}

	public override void RunScannerTargets(Scanner c, List<iDetectable> Targets)
	{
		base.RunScannerTargets(c, Targets);
		for (int i = 0; i < Targets.Count; i++)
		{
			if (Targets[i] is Player)
			{
				this.VisualTarget = Targets[i].transform.position;
				// Rings are at least AlarmTimer seconds of AI time apart, because alarmTimer
				// counts down only in OnUpdate.
				if (this.State == AIBase.GenericStateAI.Chasing && this.alarmTimer <= 0f)
				{
					CreateAudioRing.CreateRingWithRadius(this.AlertRadius, Targets[i].transform.position, true, SoundType.TripWire, 100f, null, 2, null);
                    this.alarmTimer = this.AlarmTimer;
				}
			}
		}
	}

	public override void OnEnable()
	{
		var positions = new List<Vector3>();
		Matrix4x4 cameraToWorld = Matrix4x4.TRS(base.transform.position, Quaternion.identity, Vector3.one);
		// i and j take only -1 and 0, giving four cells at offsets (-1,-1), (-1,0), (0,-1) and
		// (0,0).
		for (int i = -1; i < 1; i++)
		{
			for (int j = -1; j < 1; j++)
			{
				positions.Add(cameraToWorld.MultiplyPoint3x4(new Vector3((float)i, 0f, (float)j)));
                LG_V3.LevelGenerator.ModifyCollisionMask(positions[positions.Count - 1], true, LG_V3.LevelGenerator.CurrentLevelData, 1, true, 4u);
			}
		}
		this.Scanners[0].Visual.Ignores = positions;
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Matrix4x4 cameraToWorld = Matrix4x4.TRS(base.transform.position, Quaternion.identity, Vector3.one);
		for (int i = -1; i < 1; i++)
		{
			for (int j = -1; j < 1; j++)
			{
                // This clears the cells OnEnable set only if the position has not moved since
                // then.
                LG_V3.LevelGenerator.ModifyCollisionMask(cameraToWorld.MultiplyPoint3x4(new Vector3((float)i, 0f, (float)j)), false, LG_V3.LevelGenerator.CurrentLevelData, 1, true, 4u);
			}
		}
		base.OnDisable();
	}

	public override void OnKill(CauseOfDeath cod, Hashtable Data)
	{
		base.OnKill(cod, Data);
		if (GetComponentInChildren<SmashableColorLink>())
		{
			ColorDestroy(GetComponentInChildren<SmashableColorLink>().colors);
		}
		Destroy(base.gameObject);
	}

	private void ColorDestroy(params Color[] colors)
	{
		// The effect spawns at the child BoxCollider's centre offset when there is one, otherwise
		// one unit above the object.
		Vector3 position = base.transform.position + Vector3.up;
		if (GetComponentInChildren<BoxCollider>())
		{
			position = base.transform.position + GetComponentInChildren<BoxCollider>().center;
		}
		var camera = AssetCatalog.Instantiate("CameraSmash", position, Quaternion.identity, -1f);
		var emitter = camera.GetComponentInChildren<ParticleSystemMeshEmitter>();
		if (emitter == null)
		{
			return;
		}
		emitter.prefabs = SmashablePrefabLink.LookupPieces("Camera_Shards");
		Destroy(camera, 2f);
	}

	public override string ModelResource
	{
		get
		{
			return "Camera";
		}
	}

	public override string ModelGroup
	{
		get
		{
			return "Hazards";
		}
	}
}
