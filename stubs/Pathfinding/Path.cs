// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): Path, WaypointPath, OnPathDelegate, Seeker.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding {
	public delegate void OnPathDelegate (Path p);

	/// <summary>A path on the first graph of AstarPath.active: path holds its nodes, vectorPath one point per node.</summary>
	public class Path {
		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();
		public bool error;

		/// <summary>Paths are not pooled here, so Claim and Release do nothing.</summary>
		public void Claim (object o) { }
		public void Release (object o) { }

		/// <summary>
		/// Searches leg by leg through points. The first and last points of vectorPath are the first and last given
		/// points moved onto their nodes, as the package's default start/end modifier does. error when there is no graph
		/// or no node to start on.
		/// </summary>
		internal void Search (Vector3[] points, int tags) {
			GridGraph g = AstarPath.active && AstarPath.active.graphs.Length > 0 ? AstarPath.active.graphs[0] as GridGraph : null;
			GridNode first = g == null || points.Length == 0 ? null : g.GetNearest(points[0], new NNConstraint { tags = tags }).node as GridNode, last = first;
			if (first == null) { error = true; return; }
			path.Add(first);
			for (int i = 1; i < points.Length; i++) last = g.Search(last, points[i], tags, path);
			foreach (GraphNode n in path) vectorPath.Add(n.position);
			vectorPath[0] = first.ClosestPoint(points[0]);
			vectorPath[vectorPath.Count - 1] = last.ClosestPoint(points[points.Length - 1]);
		}
	}

	/// <summary>Local addition: a path through several points in order, each leg searched as a Seeker path is.</summary>
	public class WaypointPath : Path {
		Vector3[] points;
		Action<WaypointPath> onComplete;

		public WaypointPath (Vector3[] waypoints, Action<WaypointPath> onComplete) { points = waypoints; this.onComplete = onComplete; }

		public List<GraphNode> nodePath { get { return path; } }
		public bool HasError () { return error; }

		/// <summary>Searches at once and calls back before returning; config is not used.</summary>
		public void StartPath (int traversableTags, object config) {
			Search(points, traversableTags);
			if (onComplete != null) onComplete(this);
		}
	}
}

/// <summary>
/// Finds paths for its object. The search runs at once: StartPath calls back before it returns (the package calls back
/// in a later frame), so IsDone is always true. traversableTags is a bit mask of the tags a path may cross.
/// </summary>
public class Seeker : MonoBehaviour {
	public int traversableTags = -1;
	/// <summary>Called for every path this seeker finds, after StartPath's own callback.</summary>
	public OnPathDelegate pathCallback;

	public bool IsDone () { return true; }

	public Path StartPath (Vector3 start, Vector3 end, OnPathDelegate callback = null) {
		Path p = new Path();
		p.Search(new[] { start, end }, traversableTags);
		if (callback != null) callback(p);
		if (pathCallback != null) pathCallback(p);
		return p;
	}
}
