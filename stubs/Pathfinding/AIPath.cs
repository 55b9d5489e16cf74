// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): AIPath.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Walks its object along Seeker paths toward target, searching again every repathRate seconds while canSearch
/// (checked at the start of Update). It moves along its forward axis while turning toward the path, through its
/// CharacterController when it has one. Local changes: target is a point (set to the object's position on Awake) and
/// OnDisable is virtual.
/// </summary>
[RequireComponent(typeof(Seeker))]
public class AIPath : MonoBehaviour {
	public Vector3 target;
	public float speed = 3, turningSpeed = 5, repathRate = 0.5f, endReachedDistance = 0.2f, pickNextWaypointDist = 2;
	public bool canSearch = true, canMove = true;
	protected Transform tr;
	protected Seeker seeker;
	protected Path path;
	CharacterController controller;
	int waypoint;
	float lastRepath = -9999;
	bool targetReached;

	/// <summary>True once within endReachedDistance of the current path's end.</summary>
	public bool TargetReached { get { return targetReached; } }

	protected virtual void Awake () {
		tr = transform;
		target = tr.position;
		seeker = GetComponent<Seeker>();
		if (!seeker) seeker = gameObject.AddComponent<Seeker>();
		controller = GetComponent<CharacterController>();
	}

	protected virtual void Start () { }
	protected virtual void OnEnable () { lastRepath = -9999; }
	public virtual void OnDisable () { path = null; }

	public virtual void SearchPath () {
		lastRepath = Time.time;
		seeker.StartPath(tr.position, target, OnPathComplete);
	}

	public virtual void OnTargetReached () { }

	void OnPathComplete (Path p) {
		if (p.error) return;
		path = p;
		waypoint = 0;
		targetReached = false;
	}

	public virtual void Update () {
		if (canSearch && Time.time - lastRepath >= repathRate) SearchPath();
		if (!canMove) return;
		Vector3 look;
		Vector3 v = CalculateVelocity(tr.position, out look);
		RotateTowards(look);
		if (controller) controller.SimpleMove(v);
		else tr.position += v * Time.deltaTime;
	}

	Vector3 CalculateVelocity (Vector3 pos, out Vector3 look) {
		look = Vector3.zero;
		if (path == null || path.vectorPath.Count == 0) return Vector3.zero;
		List<Vector3> vp = path.vectorPath;
		if (vp.Count == 1) vp.Insert(0, pos);
		waypoint = Math.Clamp(waypoint, 1, vp.Count - 1);
		while (waypoint < vp.Count - 1 && XZSqr(vp[waypoint] - pos) < pickNextWaypointDist * pickNextWaypointDist) waypoint++;
		Vector3 dir = TargetPoint(pos, vp[waypoint - 1], vp[waypoint]) - pos;
		dir.y = 0;
		look = dir;
		float dist = dir.magnitude;
		if (waypoint == vp.Count - 1 && dist <= endReachedDistance) {
			if (!targetReached) { targetReached = true; OnTargetReached(); }
			return Vector3.zero;
		}
		// Slower while facing away and within 0.6 of the point; never more than half the distance a frame.
		float sp = speed * Math.Max(Vector3.Dot(dir.normalized, tr.forward), 0.05f) * Math.Min(dist / 0.6f, 1);
		if (Time.deltaTime > 0) sp = Math.Min(sp, dist / (Time.deltaTime * 2));
		return tr.forward * sp;
	}

	static float XZSqr (Vector3 d) { return d.x * d.x + d.z * d.z; }

	/// <summary>The point on segment a-b closest to p, moved up to 1 unit further along it, less the distance off the line.</summary>
	static Vector3 TargetPoint (Vector3 p, Vector3 a, Vector3 b) {
		a.y = p.y;
		b.y = p.y;
		float m = (a - b).magnitude;
		if (m == 0) return a;
		float t = AstarMath.Clamp01(AstarMath.NearestPointFactor(a, b, p));
		float ahead = Math.Clamp(1 - ((b - a) * t + a - p).magnitude, 0, 1);
		return (b - a) * Math.Clamp(t + ahead / m, 0, 1) + a;
	}

	void RotateTowards (Vector3 dir) {
		if (dir == Vector3.zero) return;
		Vector3 e = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(dir), turningSpeed * Time.deltaTime).eulerAngles;
		tr.rotation = Quaternion.Euler(0, e.y, 0);
	}
}
