// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): GridGraph, GraphNode, GridNode, Int3.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	/// <summary>Fixed-point position, 1000 units to a world unit.</summary>
	public struct Int3 {
		public const float Precision = 1000;
		public int x, y, z;

		public Int3 (int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

		/// <summary>Local change: implicit (the package's is explicit), so a node position assigns to a Vector3 (Item.cs).</summary>
		public static implicit operator Vector3 (Int3 i) { return new Vector3(i.x / Precision, i.y / Precision, i.z / Precision); }
		public static explicit operator Int3 (Vector3 v) { return new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision)); }
	}

	public abstract class GraphNode {
		public Int3 position;
		public bool Walkable { get; set; }
		/// <summary>0-31; paths and constraints accept a node when bit Tag of their mask is set.</summary>
		public uint Tag { get; set; }
		/// <summary>Added to the cost of entering the node (a step costs 1000 per world unit).</summary>
		public uint Penalty { get; set; }

		/// <summary>Adds the left and right ends of the edge shared with other; false when they share none.</summary>
		public virtual bool GetPortal (GraphNode other, List<Vector3> left, List<Vector3> right, bool backwards) { return false; }
	}

	public class GridNode : GraphNode {
		internal GridGraph graph;
		internal int x, z;
		// Directions 0-3 are straight, 4-7 diagonal.
		static readonly int[] DX = { 0, 1, 0, -1, 1, 1, -1, -1 }, DZ = { 1, 0, -1, 0, 1, -1, -1, 1 };

		/// <summary>The neighbour in direction k if c accepts it; a diagonal also needs both side neighbours (no corner cutting).</summary>
		internal GridNode Step (int k, NNConstraint c) {
			GridNode n = graph.At(x + DX[k], z + DZ[k]);
			if (!c.Suitable(n) || k >= 4 && !(c.Suitable(graph.At(x + DX[k], z)) && c.Suitable(graph.At(x, z + DZ[k])))) return null;
			return n;
		}

		internal Vector3 ClosestPoint (Vector3 p) {
			Vector3 c = position;
			float h = graph.nodeSize / 2;
			return new Vector3(Math.Clamp(p.x, c.x - h, c.x + h), c.y, Math.Clamp(p.z, c.z - h, c.z + h));
		}

		public override bool GetPortal (GraphNode other, List<Vector3> left, List<Vector3> right, bool backwards) {
			if (backwards) return true;
			GridNode o = other as GridNode;
			if (o == null || o.graph != graph) return false;
			int dx = o.x - x, dz = o.z - z;
			if (dx == 0 && dz == 0 || Math.Abs(dx) > 1 || Math.Abs(dz) > 1) return false;
			Vector3 mid = ((Vector3)position + (Vector3)o.position) * 0.5f;
			Vector3 side = new Vector3(dz, 0, -dx).normalized * graph.nodeSize; // points to the right of the step
			if (dx == 0 || dz == 0) {
				left.Add(mid - side * 0.5f);
				right.Add(mid + side * 0.5f);
			} else {
				// A diagonal step passes the shared corner; the portal widens over each walkable side cell.
				GridNode a = graph.At(x + dx, z), b = graph.At(x, z + dz);
				bool aRight = dx * dz > 0;
				bool r = aRight ? a.Walkable : b.Walkable, l = aRight ? b.Walkable : a.Walkable;
				left.Add(l ? mid - side * 1.4142f : mid);
				right.Add(r ? mid + side * 1.4142f : mid);
			}
			return true;
		}
	}

	/// <summary>Square grid on the XZ plane: width by depth nodes of nodeSize, centred on center; node (x, z) is nodes[z * width + x].</summary>
	public class GridGraph : NavGraph {
		public int width, depth;
		public float nodeSize = 1;
		public Vector3 center;
		public GridNode[] nodes = new GridNode[0];

		public int Width { get { return width; } }
		public int Depth { get { return depth; } }

		Vector3 Corner { get { return center - new Vector3(width, 0, depth) * (nodeSize / 2); } }

		/// <summary>Local change: the node at (x, z), unchecked.</summary>
		public GraphNode FastGetNode (int x, int z) { return nodes[z * width + x]; }

		internal GridNode At (int x, int z) { return x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x]; }

		/// <summary>Makes width * depth nodes, all walkable with tag 0 and no penalty.</summary>
		public override void Scan () {
			nodes = new GridNode[width * depth];
			Vector3 o = Corner;
			for (int z = 0; z < depth; z++)
				for (int x = 0; x < width; x++)
					nodes[z * width + x] = new GridNode { graph = this, x = x, z = z, Walkable = true, position = (Int3)(o + new Vector3((x + 0.5f) * nodeSize, 0, (z + 0.5f) * nodeSize)) };
		}

		/// <summary>The node under position if the constraint accepts it, else the accepted node with the nearest centre.</summary>
		public override NNInfo GetNearest (Vector3 position, NNConstraint constraint) {
			NNInfo info = new NNInfo();
			if (nodes.Length == 0) return info;
			Vector3 o = Corner;
			GridNode best = At(Math.Clamp((int)Math.Floor((position.x - o.x) / nodeSize), 0, width - 1), Math.Clamp((int)Math.Floor((position.z - o.z) / nodeSize), 0, depth - 1));
			if (constraint != null && !constraint.Suitable(best)) {
				best = null;
				float d = float.MaxValue;
				foreach (GridNode n in nodes) {
					float e = ((Vector3)n.position - position).sqrMagnitude;
					if (e < d && constraint.Suitable(n)) { d = e; best = n; }
				}
			}
			info.node = best;
			if (best != null) info.clampedPosition = best.ClosestPoint(position);
			return info;
		}

		/// <summary>
		/// A* over the 8-connected grid from start to the accepted node nearest end, through walkable nodes whose tag is in
		/// tags, costs 1000 per unit plus each entered node's Penalty, octile heuristic. When that node can't be reached it
		/// goes to the reachable node nearest end. Appends the nodes after start to into and returns the last node.
		/// </summary>
		internal GridNode Search (GridNode start, Vector3 end, int tags, List<GraphNode> into) {
			NNConstraint c = new NNConstraint { tags = tags };
			GridNode goal = GetNearest(end, c).node as GridNode;
			int n = nodes.Length, s = start.z * width + start.x, best = s;
			int straight = (int)Math.Round(nodeSize * 1000), diagonal = (int)Math.Round(nodeSize * 1414.2136);
			long[] g = new long[n];
			int[] from = new int[n];
			bool[] closed = new bool[n];
			Array.Fill(g, long.MaxValue);
			g[s] = 0;
			float bestD = float.MaxValue;
			PriorityQueue<int, long> open = new PriorityQueue<int, long>();
			open.Enqueue(s, 0);
			while (open.TryDequeue(out int i, out long f)) {
				if (closed[i]) continue;
				closed[i] = true;
				GridNode cur = nodes[i];
				if (cur == goal) { best = i; break; }
				float d = ((Vector3)cur.position - end).sqrMagnitude;
				if (d < bestD) { bestD = d; best = i; }
				for (int k = 0; k < 8; k++) {
					GridNode nb = cur.Step(k, c);
					if (nb == null) continue;
					int j = nb.z * width + nb.x;
					long ng = g[i] + (k < 4 ? straight : diagonal) + nb.Penalty;
					if (ng >= g[j]) continue;
					g[j] = ng;
					from[j] = i;
					long h = 0;
					if (goal != null) {
						int ax = Math.Abs(nb.x - goal.x), az = Math.Abs(nb.z - goal.z);
						h = (long)straight * Math.Abs(ax - az) + (long)diagonal * Math.Min(ax, az);
					}
					open.Enqueue(j, ng + h);
				}
			}
			int at = into.Count;
			for (int i = best; i != s; i = from[i]) into.Insert(at, nodes[i]);
			return nodes[best];
		}
	}
}
