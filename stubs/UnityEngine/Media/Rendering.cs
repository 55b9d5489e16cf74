// Stand-in for the UnityEngine rendering types (Unity engine): renderers, mesh filter, mesh, material, shader, light, text mesh and render settings as data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		List<Material> mine = new List<Material>(); // instances this renderer made, as Unity's material getter does

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { var a = sharedMaterials.Length > 0 ? (Material[])sharedMaterials.Clone() : new Material[1]; a[0] = value; sharedMaterials = a; }
		}
		public Material material
		{
			get { var m = sharedMaterial; if (m != null && !mine.Contains(m)) sharedMaterial = m = Own(m); return m; }
		}
		public Material[] materials
		{
			get
			{
				var a = (Material[])sharedMaterials.Clone();
				for (int i = 0; i < a.Length; i++)
					if (a[i] != null && !mine.Contains(a[i])) a[i] = Own(a[i]);
				sharedMaterials = a;
				return (Material[])a.Clone();
			}
		}
		Material Own(Material m) { m = new Material(m) { name = m.name + " (Instance)" }; mine.Add(m); return m; }
		protected internal override void OnStandInCopied(Component original) { mine = new List<Material>(); }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		Mesh own; // the copy the mesh getter made, as Unity's does

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null) sharedMesh = own = new Mesh();
				else if (!ReferenceEquals(sharedMesh, own)) sharedMesh = own = sharedMesh.Copy();
				return sharedMesh;
			}
			set { sharedMesh = own = value; }
		}
		protected internal override void OnStandInCopied(Component original) { own = null; }
	}

	/// <summary>Keeps its arrays; getters and setters copy them, as Unity's do.</summary>
	public class Mesh : Object
	{
		Vector3[] v = new Vector3[0];
		int[] t = new int[0];
		Vector2[] u = new Vector2[0], u2 = new Vector2[0];
		Color32[] c = new Color32[0];
		public Bounds bounds;

		static T[] C<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public Vector3[] vertices { get { return C(v); } set { v = C(value); } }
		public int[] triangles { get { return C(t); } set { t = C(value); RecalculateBounds(); } }
		public Vector2[] uv { get { return C(u); } set { u = C(value); } }
		public Vector2[] uv2 { get { return C(u2); } set { u2 = C(value); } }
		public Color32[] colors32 { get { return C(c); } set { c = C(value); } }
		public int vertexCount { get { return v.Length; } }

		public void Clear() { v = new Vector3[0]; t = new int[0]; u = new Vector2[0]; u2 = new Vector2[0]; c = new Color32[0]; }
		public void RecalculateBounds()
		{
			if (v.Length == 0) { bounds = new Bounds(); return; }
			Vector3 a = v[0], b = v[0];
			foreach (var p in v)
			{
				a = new Vector3(Mathf.Min(a.x, p.x), Mathf.Min(a.y, p.y), Mathf.Min(a.z, p.z));
				b = new Vector3(Mathf.Max(b.x, p.x), Mathf.Max(b.y, p.y), Mathf.Max(b.z, p.z));
			}
			bounds = new Bounds((a + b) * 0.5f, b - a);
		}
		internal Mesh Copy() { return new Mesh { name = name + " Instance", v = v, t = t, u = u, u2 = u2, c = c, bounds = bounds }; }
	}

	/// <summary>Keeps the properties set on it; HasProperty answers for those.</summary>
	public class Material : Object
	{
		public Shader shader;
		public Vector2 mainTextureScale = new Vector2(1, 1);
		Dictionary<string, object> p = new Dictionary<string, object>();

		public Material() { shader = Shader.Find("Standard"); }
		public Material(Material source)
		{
			shader = source.shader; name = source.name; mainTextureScale = source.mainTextureScale;
			p = new Dictionary<string, object>(source.p);
		}
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// This is true only for names set through this material or copied from its source. Unity
		/// answers from the shader's declared properties, so a property the shader has but nobody
		/// set is false here.
		/// </summary>
		public bool HasProperty(string n) { return p.ContainsKey(n); }
		T Get<T>(string n) { object o; return p.TryGetValue(n, out o) && o is T ? (T)o : default(T); }
		public void SetColor(string n, Color v) { p[n] = v; }
		public Color GetColor(string n) { return Get<Color>(n); }
		public void SetFloat(string n, float v) { p[n] = v; }
		public float GetFloat(string n) { return Get<float>(n); }
		public void SetVector(string n, Vector4 v) { p[n] = v; }
		public Vector4 GetVector(string n) { return Get<Vector4>(n); }
		public void SetTexture(string n, Texture v) { p[n] = v; }
		public Texture GetTexture(string n) { return Get<Texture>(n); }
	}

	/// <summary>Find returns a shader of that name; global properties and keywords are kept.</summary>
	public class Shader : Object
	{
		static List<string> ids = new List<string>();
		static Dictionary<string, object> g = new Dictionary<string, object>();
		static HashSet<string> keys = new HashSet<string>();

		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { int i = ids.IndexOf(name); if (i < 0) { ids.Add(name); i = ids.Count - 1; } return i; }
		/// <summary>
		/// The id is an index into the names PropertyToID has handed out, starting at 0. An id it
		/// did not hand out throws here instead of naming a property as in Unity.
		/// </summary>
		public static void SetGlobalFloat(int id, float v) { g[ids[id]] = v; }
		public static float GetGlobalFloat(string n) { object o; return g.TryGetValue(n, out o) ? (float)o : 0; }
		public static void SetGlobalVector(string n, Vector4 v) { g[n] = v; }
		public static Vector4 GetGlobalVector(string n) { object o; return g.TryGetValue(n, out o) ? (Vector4)o : new Vector4(); }
		public static void EnableKeyword(string k) { keys.Add(k); }
		public static void DisableKeyword(string k) { keys.Remove(k); }
		public static bool IsKeywordEnabled(string k) { return keys.Contains(k); }
	}

	public class Light : Behaviour { }

	public class TextMesh : Component
	{
		public string text;
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}

	public static class QualitySettings
	{
		static int level;
		public static float shadowDistance = 150;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
		public static int GetQualityLevel() { return level; }
	}

	/// <summary>The old UnityEngine.Profiler (later UnityEngine.Profiling.Profiler).</summary>
	public static class Profiler
	{
		/// <summary>A rough figure for meshes (their arrays' bytes); 0 for anything else.</summary>
		public static int GetRuntimeMemorySize(Object o)
		{
			var m = o as Mesh;
			return m == null ? 0 : m.vertexCount * 32 + m.triangles.Length * 4;
		}
	}
}
