/*
 * Post-processes a finished waypoint path by funnelling it. The portals between consecutive nodes
 * form left and right edge lists, bracketed by the path's start and end points, and
 * FunnelModifier.RunFunnel turns them into a shortened vectorPath.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class WaypointPathTester : MonoBehaviour {
	public static void OnPathComplete (WaypointPath p) {
		if (p.HasError()) {
			Debug.LogError("Noes, could not find the path!");
			return;
		}

		List<GraphNode> nodes = p.nodePath;
		List<Vector3> path = p.vectorPath;

		// Paths whose vector and node counts differ are left unchanged.
		if (nodes == null || nodes.Count == 0 || path == null || path.Count != nodes.Count) return;

		List<Vector3> funneledPath = Pathfinding.Util.ListPool<Vector3>.Claim();

		List<Vector3> left = Pathfinding.Util.ListPool<Vector3>.Claim(nodes.Count + 1);
		List<Vector3> right = Pathfinding.Util.ListPool<Vector3>.Claim(nodes.Count + 1);

		left.Add(path[0]);
		right.Add(path[0]);

		for (int i = 0; i < nodes.Count - 1; i++) {
			bool portalSucceeded = nodes[i].GetPortal(nodes[i + 1], left, right, false);
			// When two nodes share no portal, both node centres are added to each side, pinning
			// the funnel through them.
			if (!portalSucceeded) {
				// Add just the node's position
				left.Add((Vector3)nodes[i].position);
				right.Add((Vector3)nodes[i].position);

				left.Add((Vector3)nodes[i + 1].position);
				right.Add((Vector3)nodes[i + 1].position);
			}
		}

		left.Add(path[path.Count - 1]);
		right.Add(path[path.Count - 1]);

		if (!FunnelModifier.RunFunnel(left, right, funneledPath)) {
			// If funnelling failed (e.g start or end point not inside navmesh), at least return the start and end points
			funneledPath.Add(path[0]);
			funneledPath.Add(path[path.Count - 1]);
		}

		// The old vectorPath goes back to the pool, so nothing else may keep a reference to it.
		Pathfinding.Util.ListPool<Vector3>.Release(p.vectorPath);
		p.vectorPath = funneledPath;
		Pathfinding.Util.ListPool<Vector3>.Release(left);
		Pathfinding.Util.ListPool<Vector3>.Release(right);
	}
}
