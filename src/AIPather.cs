/*
 * Moves an actor along A* paths from its Seeker: SetDestination requests a path, OnPathComplete
 * claims it, sets PathTarget to its end and draws a dotted line mesh, and each update
 * CalculateVelocity steers toward a point one unit ahead on the current segment before the
 * CharacterController moves and OnTargetReached fires once. Movement waits until the animator is
 * in one of the listed movement states, which RunAnim records. The actor also hears whistles and
 * stuns, reports its first render to OnVisible, and can be clicked so the player follows it.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
public class AIPather : AIBase, iClickable, iCanHear
{
	/// <summary>
	/// Handles all pathing
	/// </summary>
 	[HideInInspector]
	public bool CanMove = true;

    [HideInInspector]
    public bool LookingForTargets = true; 

	float turningSpeed = 5f;

	[HideInInspector]
	public float speed;

	public bool ErrorInPath = false;
    [HideInInspector]
	public Vector3 PathTarget { get; private set; }

	Vector3 LastDestSet = Vector3.one;

	/// <summary>
	/// Reach radius is 4 with a target and extra space, 0.1 with a target otherwise, 2 without;
	/// LastPointDistance uses 0.2 instead when idle. IsAtTarget compares squared 3D distance, so an
	/// idle actor 0.15 units away has arrived.
	/// </summary>
	float pickNextWaypointDist { get { return HasTarget ? HasExtraSpaceIfTarget ? 4f : 0.1f : 2f; } }
	float LastPointDistance { get { return State != GenericStateAI.Idle ? pickNextWaypointDist : 0.2f; } }

	int currentWaypointIndex = 0;

	Path CurrentPath;

	CharacterController controller;

	bool targetReached = false;

	private Seeker seeker;

	/// <summary>
	/// Movement runs only while the animator is in, or transitioning into, one of these states.
	/// </summary>
	List<int> AnimationHashAllowMovement = new List<int>()
	{
		Animator.StringToHash("GTFO"),
		Animator.StringToHash("Chase Move"),
		Animator.StringToHash("Seek Move"),
		Animator.StringToHash("Walk")
	};

	int CurrentAnimationState;

	public override void Start()
	{
		base.Start();

		PathTarget = transform.position;

		controller = GetComponent<CharacterController>();

		seeker = GetComponent<Seeker>();

		// Mask value 1 leaves only tag 0 traversable for this seeker.
		seeker.traversableTags = 1;

		StartCoroutine(DORBEDEX_Tools.StandardLoadRoutine<MeshFilter>("Prefabs/Indicators/PathLiner", OnLoadLiner));
	}

	MeshFilter Liner;
	void OnLoadLiner(MeshFilter Object)
	{
		// A liner loaded after death would be left behind, because OnKill only destroys one that
		// already exists.
		if (IsDead)
		{
			return;
		}

		Liner = Instantiate(Object, new Vector3(0, 0.5f, 0), Quaternion.identity) as MeshFilter;
		Liner.name = gameObject.name + "'s liner";
	}

	bool ShowLine = true;
	public override void OnUpdate()
	{
		if (!CanMove)
		{
			return;
		}

		if (Anim != null)
		{
			if (!AnimationHashAllowMovement.Contains(CurrentAnimationState))
			{
				return;
			}
		}

		Vector3 dir;
		Vector3 velocity = CalculateVelocity(transform.position, out dir);
		RotateTowards(dir);

		if (controller != null)
		{
			controller.SimpleMove(velocity);
		}

		// targetReached limits OnTargetReached to one call per path; OnPathComplete resets it.
		if (CurrentPath != null && !targetReached && IsAtTarget(PathTarget))
		{
			targetReached = true;
			OnTargetReached();
		}
	}

	public override void InjectBehaviour(System.Collections.IDictionary Injection)
	{
		base.InjectBehaviour(Injection);
		// Path requests show their line unless idle and are ignored while LookingForTargets is
		// off.
		if (Injection.Contains("Path") && LookingForTargets)
		{
			SetDestination((Vector3)Injection["Path"], State != GenericStateAI.Idle);
		}
		if (Injection.Contains("ClearP"))
		{
			ClearPath();
		}
	}

	public override void RunAnim()
	{
		if (Anim == null)
		{
			return;
		}

		if (IsAtTarget(PathTarget) || ErrorInPath)
		{
			Anim.SetFloat(DistanceToTargetHash, 0);
		}
		else
		{
			Anim.SetFloat(DistanceToTargetHash, Vector3.Distance(transform.position, PathTarget));
		}

		if (Anim.IsInTransition(0))
		{
			CurrentAnimationState = Anim.GetNextAnimatorStateInfo(0).shortNameHash;
		}
		else
		{
			CurrentAnimationState = Anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		}

		base.RunAnim();
	}

	public override void OnKill(CauseOfDeath cod, System.Collections.Hashtable Data)
	{
		base.OnKill(cod, Data);

		if (!(this is Dog) && !(this is SOCKSDog) && PassiveData.instance != null)
		{
			PassiveData.instance.humanKillCount++;
		}

		// The liner is instantiated without a parent, so it is destroyed here along with the
		// actor.
		if (Liner)
		{
			Destroy(Liner.gameObject);
		}

	}

	public void SetDestination(Vector3 pos, bool showLine)
	{
		// Requests are dropped, not queued, while the seeker is busy or the actor is already at
		// pos; repeating the last destination is ignored until ClearPath resets LastDestSet.
		if (!IsAtTarget(pos) && seeker.IsDone())
		{
			if (LastDestSet == pos)
			{
				return;
			}

			LastDestSet = pos;
			ShowLine = showLine;
			PathTarget = pos;

			seeker.StartPath(transform.position, pos, OnPathComplete);
		}
	}

	public bool IsAtTarget(Vector3 target)
	{
		Vector3 toTarget = (target - transform.position);
		return (toTarget.sqrMagnitude <= LastPointDistance * LastPointDistance);
	}

	public virtual void OnTargetReached()
	{
		ClearLineRenderer();
	}

	void ClearPath()
	{
		if (CurrentPath != null)
		{
			CurrentPath.Release(this);
			CurrentPath = null;
		}
		PathTarget = transform.position;
		// Resets the repeat check so the previous destination can be requested again.
		LastDestSet = -Vector3.one;

		ClearLineRenderer();
	}

	void OnPathComplete(Path _p)
	{
		// Paths are claimed and released; the old one is released before a new one is claimed.
		if (CurrentPath != null)
		{
			CurrentPath.Release(this);
		}
		CurrentPath = null;

		// A failed or empty path leaves CurrentPath null, so CalculateVelocity returns zero and
		// the actor stands still.
		ErrorInPath = _p.error || _p.vectorPath.Count == 0;
		if (ErrorInPath)
		{
			return;
		}

		CurrentPath = _p;
		CurrentPath.Claim(this);
		targetReached = false;
		currentWaypointIndex = 0;
		// PathTarget moves to the path's actual end, which can differ from the requested point.
		PathTarget = CurrentPath.vectorPath[CurrentPath.vectorPath.Count - 1];

		if (!IsAtTarget(PathTarget) && ShowLine)
		{
			DrawDottedLine(CurrentPath.vectorPath, State != GenericStateAI.Chasing ? Color.yellow : Color.red);
		}
		else
		{
			ClearLineRenderer();
		}

		return;
	}

	Vector3 CalculateVelocity(Vector3 currentPosition, out Vector3 Direction)
	{
		Direction = Vector3.zero;

		if (CurrentPath == null || CurrentPath.vectorPath == null || CurrentPath.vectorPath.Count == 0)
		{
			return Vector3.zero;
		}

		List<Vector3> vp = CurrentPath.vectorPath;

		// A single waypoint gets the current position inserted before it, inside the claimed
		// path's own list, so there is always a segment.
		if (vp.Count == 1)
		{
			vp.Insert(0, currentPosition);
		}


		// The index is kept within 1..Count-1 so vp[index - 1] always exists.
		if (currentWaypointIndex >= vp.Count)
		{
			currentWaypointIndex = vp.Count - 1;
		}

		if (currentWaypointIndex <= 1)
		{
			currentWaypointIndex = 1;
		}

		// Skips waypoints already within reach on the XZ plane, never past the last one.
		while (currentWaypointIndex < vp.Count - 1)
		{
			if (XZSqrMagnitude(vp[currentWaypointIndex], currentPosition) < LastPointDistance * LastPointDistance)
			{
				currentWaypointIndex++;
			}
			else
			{
				break;
			}
		}

		Vector3 dir = (vp[currentWaypointIndex] - vp[currentWaypointIndex - 1]);
		Vector3 TargetPosition = CalculateTargetPoint(currentPosition, vp[currentWaypointIndex - 1], vp[currentWaypointIndex]);

		dir = TargetPosition - currentPosition;

		dir.y = 0;

		Direction = dir;

		// Stops only on the final segment once PathTarget is reached; Direction is still set for
		// turning.
		if (currentWaypointIndex == vp.Count - 1 && IsAtTarget(PathTarget))
		{
			return Vector3.zero;
		}

		Vector3 localTarget = transform.forward;
		float z = Vector3.Dot(dir.normalized, localTarget);
		float sp = speed * TimeController.AI;
		float deltatime = TimeController.DeltaTime(TimeController.AI);

		// Caps speed so one AI frame covers at most half the distance to the look-ahead point: 0.5
		// units away at an AI delta of 0.02 allows 12.5. A zero delta skips the cap.
		if (deltatime > 0f)
		{
			sp = Mathf.Clamp(sp, 0, dir.magnitude / (deltatime * 2));
		}

		return dir.normalized * sp;
	}

	float XZSqrMagnitude(Vector3 a, Vector3 b)
	{
		float dx = b.x - a.x;
		float dz = b.z - a.z;
		return dx * dx + dz * dz;
	}

	/// <summary>
	/// Projects p onto segment a-b flattened to p's height, then moves along it by 1 minus p's
	/// distance from the line. With a=(0,0,0), b=(0,0,4), p=(0.6,0,1): factor 0.25, distance 0.6, t
	/// = 0.25 + 0.4/4 = 0.35, giving (0,0,1.4). At distance 1 or more the result is the projection
	/// itself.
	/// </summary>
	Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
	{
		float r = 1f;
		a.y = p.y;
		b.y = p.y;

		float magnitude = (a - b).magnitude;

		if (magnitude == 0f) return a;

		float circleIntersectionPoint = Pathfinding.AstarMath.Clamp01(Pathfinding.AstarMath.NearestPointFactor(a, b, p));
		Vector3 closestPoint = (b - a) * circleIntersectionPoint + a;
		float dist = (closestPoint - p).magnitude;

		float t = Mathf.Clamp(r - dist, 0f, r);

		// The \a t value should be proportional to the distance along the line segment that this position corresponds to
		t = t / magnitude;
		t = Mathf.Clamp(t + circleIntersectionPoint, 0.0f, 1);

		return (b - a) * t + a;
	}

	void RotateTowards(Vector3 dir)
	{
		if (dir == Vector3.zero)
		{
			return;
		}

		Quaternion rotation = transform.rotation;
		Quaternion targetRotation = Quaternion.LookRotation(dir);
		// Eases toward the direction and keeps only yaw, so the actor never tilts.
		rotation = Quaternion.Slerp(rotation, targetRotation, turningSpeed * Time.deltaTime);
		Vector3 euler = rotation.eulerAngles;
		euler.z = 0;
		euler.x = 0;
		rotation = Quaternion.Euler(euler);

		transform.rotation = rotation;
	}


	public override void OnEnable()
	{
		base.OnEnable();
		// The node check stops repeated enables from subscribing to hearing twice.
		if(ThisICanHearNode == null)
			ThisICanHearNode = LevelController.Subscribe<iCanHear>(this);
	}

	public override void OnDisable()
	{
		base.OnDisable();

		if (ThisICanHearNode != null)
		{
			LevelController.Unsubscribe<iCanHear>(ThisICanHearNode);
			ThisICanHearNode = null;
		}
	}

	LinkedListNode<object> ThisICanHearNode;
	public void RecieveWhistle(Vector3 position, float power, SoundType sType)
	{
		if (power == 0)
			return;

		// A quarter of the seek-to-chase gap times power, plus whatever lifts pressure to the seek
		// threshold: with thresholds 10 and 30, power 1 and pressure 4, that is 5 + 6 = 11.
		float Constant = 0.25f * (SeekToChasePressure - IdleToSeekPressure) * power;
		if (CurrentPressure < IdleToSeekPressure)
		{
			Constant += IdleToSeekPressure - CurrentPressure;
		}

		// Decoy calls win regardless of state; other sounds use the chase variant only while
		// chasing.
		if (sType == SoundType.DecoyCall)
		{
			RecieveEvent(BehaviourDefinitions.Type.DecoyAudio, position, Constant);
		}
		else if (State != GenericStateAI.Chasing)
		{
			RecieveEvent(BehaviourDefinitions.Type.HearAudio, position, Constant);
		}
		else
		{
			RecieveEvent(BehaviourDefinitions.Type.HearAudioInChase, position, Constant);
		}
	}

	public void AudioStun(Vector3 position, float killRadius, float time)
	{
		// Inside killRadius the shout kills outright; otherwise a stun event carries the source
		// and duration.
		if ((Vector3.Distance(position, transform.position) <= killRadius))
		{
			Kill(CauseOfDeath.Shout, position);
		}
		else
		{
			RecieveEvent(BehaviourDefinitions.Type.AudioStun, transform.position, new System.Collections.Hashtable
			{
				{"Source", position},
				{"Time", time}
			});
		}
	}

	public void SurfaceStun(Vector3 position, string animation, float time)
	{
		RecieveEvent(BehaviourDefinitions.Type.AudioStun, transform.position, new System.Collections.Hashtable
		{
			{"Source", position},
			{"Time", time},
			{"AnimVariant", animation}
		});
	}

	public float RecievingRadius
	{
		get
		{
			return 0;
		}
	}

	Transform iCanHear.transform
	{
		get
		{
			return transform;
		}
	}

	public ActorStateChange OnVisible;
	public override void OnWillRenderObject()
	{
		// Cleared after the first render, so each subscription fires once.
		if(OnVisible != null)
		{
			OnVisible(new AIBaseEvent(this, State));
			OnVisible = null;
		}

		base.OnWillRenderObject();
	}

	public virtual float FollowDistance
	{
		get
		{
			return 6f;
		}
	}

	public bool isValid(CameraState state, InputEventType type)
	{
		return type == InputEventType.Click;
	}

	public bool RecieveInput_Click(Vector3 position)
	{
        Player.Instance.SetFollow(this);
		return true;
	}


	protected void ClearLineRenderer()
	{
		if (Liner && Liner.mesh)
		{
			Liner.mesh.Clear();
		}
	}

	/// <summary>
	/// Buffers reused across draws and cleared at the start of each one.
	/// </summary>
	private List<Vector3> verts = new List<Vector3>();
	private List<Vector2> uv = new List<Vector2>();
	private List<int> tris = new List<int>();
	private List<Color32> Colors = new List<Color32>();

	Matrix4x4 Matrix;

	Vector3 dir;
	Vector3 calc;

	Vector3 dis;

	private Vector3 lastTargetDrawn = Vector3.zero;

	void DrawDottedLine(List<Vector3> vectorPath, Color32 color)
	{
		if (!Liner)
			return;

		// Lines are only drawn from tutorial step 30 on.
		if (TutorialManager.Level < 30)
			return;

		Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

		verts.Clear();
		uv.Clear();
		tris.Clear();
		Colors.Clear();

		Quaternion q = Quaternion.identity;
		Quaternion lastQ = Quaternion.identity;

		// Walks the path from its end back to the start, turning each section toward the previous
		// waypoint; at index 0 the dir field keeps the last segment's direction.
		for (int i = vectorPath.Count - 1; i >= 0; i--)
		{
			if (i > 0)
				dir = vectorPath[i - 1] - vectorPath[i];

			if (dir != Vector3.zero)
				q = Quaternion.LookRotation(dir);
			else
				q = Quaternion.identity;

			if (i == vectorPath.Count - 1)
				lastQ = q;
			else
			{
				// At a bend, an extra section with the old rotation is added at the same point, so
				// the corner has cross-sections for both directions.
				if (q != lastQ)
					AddSection(vectorPath, lastQ, i, color);
			}

			AddSection(vectorPath, q, i, color);

			lastQ = q;
		}

		int l = verts.Count;

		float length = 0;
		float tileLength = 5;

		Vector3 lastPosition = Vector3.zero;

		float length2 = (float)(l - 6);
		// V grows with distance along the path divided by tileLength, so the texture repeats every
		// 5 units; left vertices within 0.5 of the final vertex skip accumulation and take v just
		// below the next whole tile.
		for (int i = 0; i < l; i += 2)
		{
			if (i == 0)
			{
				uv.Add(new Vector2(0, 0));
				uv.Add(new Vector2(1, 0));

				lastPosition = verts[i];
			}
			else
			{
				if (Vector3.Distance(verts[verts.Count - 1], verts[i]) <= 0.5f)
				{
					uv.Add(new Vector2(0, ((int)(length / tileLength + 1)) - 0.1f));
					uv.Add(new Vector2(1, ((int)(length / tileLength + 1)) - 0.1f));
					continue;
				}

				length += Vector3.Distance(verts[i], lastPosition);

				lastPosition = verts[i];

				uv.Add(new Vector2(0, length / tileLength));
				uv.Add(new Vector2(1, length / tileLength));
			}
		}

		if (verts.Count > 0)
		{
			Mesh mesh = Liner.mesh;

			mesh.Clear();

			mesh.vertices = verts.ToArray();
			mesh.uv = uv.ToArray();
			mesh.triangles = tris.ToArray();
			mesh.colors32 = Colors.ToArray();

			Liner.mesh = mesh;
		}
	}

	/// <summary>
	/// Adds a cross-section 1 unit wide at waypoint i, lifted by the pathing layer offset, and from
	/// the second section on, two triangles joining it to the previous pair.
	/// </summary>
	void AddSection(List<Vector3> vectorPath, Quaternion q, int i, Color32 color)
	{
		Matrix = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);

		Matrix.SetColumn(3, new Vector4(vectorPath[i].x,
										(vectorPath[i].y + DORBEDEX_Tools.GetLayerOffset(DORBEDEX_Tools.GroundLayer.Pathing)), 
										vectorPath[i].z, 
										1));

		verts.Add(Matrix.MultiplyPoint3x4(Vector3.left * 0.5f));
		verts.Add(Matrix.MultiplyPoint3x4(Vector3.right * 0.5f));

		Colors.Add(color);
		Colors.Add(color);

		int l = verts.Count;

		if (l > 2)
		{
			tris.Add(l - 2);
			tris.Add(l - 3);
			tris.Add(l - 4);

			tris.Add(l - 3);
			tris.Add(l - 2);
			tris.Add(l - 1);
		}
	}
}
