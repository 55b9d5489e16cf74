// Stand-in for the A* Pathfinding Project (3.x, with the local changes the scripts use): AstarMath, FunnelModifier.RunFunnel, Util.ListPool.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public static class AstarMath {
		public static float Clamp01 (float v) { return v < 0 ? 0 : v > 1 ? 1 : v; }

		/// <summary>Where on the line start-end the point nearest point lies: 0 at start, 1 at end.</summary>
		public static float NearestPointFactor (Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
			Vector3 d = lineEnd - lineStart;
			float m = d.sqrMagnitude;
			return m == 0 ? 0 : Vector3.Dot(point - lineStart, d) / m;
		}
	}

	public static class FunnelModifier {
		/// <summary>
		/// String pulling on the XZ plane (simple stupid funnel): left[i] and right[i] are the ends of portal i, seen
		/// walking from portal 0 (the start) to the last (the end). Adds the shortest path's corners to result.
		/// </summary>
		public static bool RunFunnel (List<Vector3> left, List<Vector3> right, List<Vector3> result) {
			if (left.Count != right.Count || left.Count < 2) return false;
			Vector3 apex = left[0], pl = left[0], pr = right[0];
			int ai = 0, li = 0, ri = 0;
			result.Add(apex);
			for (int i = 1; i < left.Count; i++) {
				Vector3 l = left[i], r = right[i];
				if (Area(apex, pr, r) <= 0) {
					if (apex == pr || Area(apex, pl, r) > 0) { pr = r; ri = i; }
					else { result.Add(pl); apex = pr = pl; ai = ri = li; i = ai; continue; }
				}
				if (Area(apex, pl, l) >= 0) {
					if (apex == pl || Area(apex, pr, l) < 0) { pl = l; li = i; }
					else { result.Add(pr); apex = pl = pr; ai = li = ri; i = ai; continue; }
				}
			}
			if (result[result.Count - 1] != left[left.Count - 1]) result.Add(left[left.Count - 1]);
			return true;
		}

		static float Area (Vector3 a, Vector3 b, Vector3 c) { return (c.x - a.x) * (b.z - a.z) - (b.x - a.x) * (c.z - a.z); }
	}
}

namespace Pathfinding.Util {
	public static class ListPool<T> {
		static readonly List<List<T>> pool = new List<List<T>>();

		public static List<T> Claim () { return Claim(0); }

		public static List<T> Claim (int capacity) {
			if (pool.Count == 0) return new List<T>(capacity);
			List<T> l = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			return l;
		}

		public static void Release (List<T> list) {
			list.Clear();
			if (!pool.Contains(list)) pool.Add(list);
		}
	}
}
