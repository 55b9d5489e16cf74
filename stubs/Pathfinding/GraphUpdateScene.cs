// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): GraphUpdateScene.
using UnityEngine;

namespace Pathfinding {
	/// <summary>Changes the grid nodes of AstarPath.active whose centres lie inside ColliderBounds on X and Z.</summary>
	public class GraphUpdateScene : MonoBehaviour {
		/// <summary>Kept for the callers; erosion is not modelled.</summary>
		public bool updateErosion = true;
		public bool modifyWalkability, setWalkability;
		/// <summary>Local change: the area to update (the package reads its collider's bounds).</summary>
		public Bounds ColliderBounds;

		/// <summary>With modifyWalkability, sets the nodes' Walkable to setWalkability.</summary>
		public void Apply () {
			if (!AstarPath.active || !modifyWalkability) return;
			Vector3 c = ColliderBounds.center, e = ColliderBounds.size * 0.5f;
			foreach (NavGraph g in AstarPath.active.graphs) {
				GridGraph gg = g as GridGraph;
				if (gg == null) continue;
				foreach (GridNode n in gg.nodes) {
					Vector3 p = n.position;
					if (System.Math.Abs(p.x - c.x) <= e.x && System.Math.Abs(p.z - c.z) <= e.z) n.Walkable = setWalkability;
				}
			}
		}
	}
}
