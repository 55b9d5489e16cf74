// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): a UI mesh under construction as real vertex and index lists.
using System.Collections.Generic;

namespace UnityEngine.UI {
	public class VertexHelper {
		readonly List<UIVertex> verts = new List<UIVertex>();
		readonly List<int> indices = new List<int>();

		public void Clear() { verts.Clear(); indices.Clear(); }

		public int currentVertCount { get { return verts.Count; } }

		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }

		public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }

		/// Four corners in order; two triangles 0-1-2 and 2-3-0.
		public void AddUIVertexQuad(UIVertex[] quad) {
			int s = verts.Count;
			verts.AddRange(quad);
			indices.AddRange(new[] { s, s + 1, s + 2, s + 2, s + 3, s });
		}

		public void AddUIVertexTriangleStream(List<UIVertex> stream) {
			foreach (UIVertex v in stream) { indices.Add(verts.Count); verts.Add(v); }
		}

		/// One vertex per triangle corner (six per quad).
		public void GetUIVertexStream(List<UIVertex> stream) {
			stream.Clear();
			foreach (int i in indices) stream.Add(verts[i]);
		}

		public void FillMesh(Mesh mesh) {
			int n = verts.Count;
			Vector3[] p = new Vector3[n];
			Color32[] c = new Color32[n];
			Vector2[] uv = new Vector2[n];
			for (int i = 0; i < n; i++) { p[i] = verts[i].position; c[i] = verts[i].color; uv[i] = verts[i].uv0; }
			mesh.Clear();
			mesh.vertices = p;
			mesh.colors32 = c;
			mesh.uv = uv;
			mesh.triangles = indices.ToArray();
		}
	}
}
