// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): AstarPath, NavGraph, NNConstraint, NNInfo.
using Pathfinding;
using UnityEngine;

/// <summary>
/// The scene's pathfinding object; Awake makes it active. graphs[0] is a grid graph: whoever builds the level sets
/// its width, depth, nodeSize and center, calls Scan, then sets each node's Walkable, Tag and Penalty (FastGetNode).
/// </summary>
public class AstarPath : MonoBehaviour {
	public static AstarPath active;
	public NavGraph[] graphs = { new GridGraph() };

	void Awake () { active = this; }
	void OnDestroy () { if ((object)active == this) active = null; }

	public void Scan () { foreach (NavGraph g in graphs) g.Scan(); }

	/// <summary>Nearest node of any kind (NNConstraint.None, as the package does).</summary>
	public NNInfo GetNearest (Vector3 position) { return GetNearest(position, NNConstraint.None); }

	public NNInfo GetNearest (Vector3 position, NNConstraint constraint) {
		NNInfo best = new NNInfo();
		float d = float.MaxValue;
		foreach (NavGraph g in graphs) {
			NNInfo i = g.GetNearest(position, constraint);
			if (i.node != null && (i.clampedPosition - position).sqrMagnitude < d) { d = (i.clampedPosition - position).sqrMagnitude; best = i; }
		}
		return best;
	}
}

namespace Pathfinding {
	public abstract class NavGraph {
		public abstract void Scan ();
		public abstract NNInfo GetNearest (Vector3 position, NNConstraint constraint);
	}

	/// <summary>Which nodes a nearest-node query accepts. tags is a bit mask of the accepted tags.</summary>
	public class NNConstraint {
		public bool constrainWalkability = true, walkable = true, constrainTags = true;
		public int tags = -1;

		public static NNConstraint None { get { return new NNConstraint { constrainWalkability = false, constrainTags = false }; } }

		public bool Suitable (GraphNode n) {
			return n != null && (!constrainWalkability || n.Walkable == walkable) && (!constrainTags || ((tags >> (int)n.Tag) & 1) != 0);
		}
	}

	public struct NNInfo {
		public GraphNode node;
		/// <summary>The query point moved onto the node's square.</summary>
		public Vector3 clampedPosition;
	}
}
