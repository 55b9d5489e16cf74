// Stand-in for UnityEngine.Resources, TextAsset, AsyncOperation and ResourceRequest (Unity engine): reads the Resources folder;
// Path.prefab is a JSON prefab (an inactive template outside the scene), text files are TextAssets, and any file loads as a blank art asset of the asked type
// (a mesh file holding JSON vertices gets them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Load takes the files whose name matches the last path segment, ignoring case, and returns
	/// the first one FromFile can turn into an asset. Assets are cached per file and type, while
	/// prefabs and text files are cached per file, so repeated loads return the same object. Prefab
	/// builds the whole template tree before setting any component fields, so "#Path" references
	/// can reach any node in it.
	/// </summary>
	public class TextAsset : Object
	{
		readonly byte[] siBytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { siBytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { siBytes = bytes; }
		public string text => Encoding.UTF8.GetString(siBytes);
		public byte[] bytes => siBytes;
		public override string ToString() => text;
	}

	/// Loads finish at once.
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone => true;
		public float progress => 1f;
		public int priority { get; set; }
		/// <summary>
		/// Both setters are ignored here, and isDone stays true even with allowSceneActivation
		/// false, unlike Unity, which holds such an operation short of done until it is set true
		/// again.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object siResult;
		public Object asset => siResult;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] texts = { ".txt", ".json", ".bytes", ".csv", ".xml" };
		static readonly Dictionary<string, string> artByEnding = new Dictionary<string, string> {
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".wav", "AudioClip" }, { ".ogg", "AudioClip" }, { ".mp3", "AudioClip" },
			{ ".anim", "AnimationClip" }, { ".mat", "Material" }, { ".controller", "RuntimeAnimatorController" } };

		internal static void SiClear() => cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (string f in Files(path))
			{
				Object o = FromFile(f, systemTypeInstance ?? typeof(Object));
				if (o != null) return o;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { siResult = Load(path, type) };

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		/// Every asset of the type in the folder and its subfolders (or the one at path).
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var l = new List<Object>();
			string dir = Dir(path), root = StandIn.ResourcesRoot;
			if (dir == null) { Object o = Load(path, systemTypeInstance); if (o != null) l.Add(o); return l.ToArray(); }
			var seen = new HashSet<string>();
			string[] fs = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
			Array.Sort(fs, StringComparer.Ordinal);
			foreach (string f in fs)
			{
				string rel = Path.ChangeExtension(Path.GetRelativePath(root, f), null).Replace('\\', '/');
				if (f.EndsWith(".meta") || !seen.Add(rel)) continue;
				Object o = Load(rel, systemTypeInstance);
				if (o != null) l.Add(o);
			}
			return l.ToArray();
		}

		/// <summary>
		/// Nothing is unloaded and the cache is kept, unlike Unity, which unloads assets that are
		/// no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		/// The folder at path, matched without regard to case as on a device.
		static string Dir(string path)
		{
			string d = StandIn.ResourcesRoot;
			if (d == null) return null;
			foreach (string part in path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				string n = null;
				foreach (string x in Directory.GetDirectories(d)) if (string.Equals(Path.GetFileName(x), part, StringComparison.OrdinalIgnoreCase)) { n = x; if (Path.GetFileName(x) == part) break; }
				if ((d = n) == null) return null;
			}
			return d;
		}

		static List<string> Files(string path)
		{
			var l = new List<string>();
			path = path.Replace('\\', '/').Trim('/');
			int cut = path.LastIndexOf('/');
			string dir = Dir(cut < 0 ? "" : path.Substring(0, cut)), name = path.Substring(cut + 1);
			if (dir == null) return l;
			foreach (string f in Directory.GetFiles(dir))
				if (!f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) l.Add(f);
			l.Sort(StringComparer.Ordinal);
			return l;
		}

		static Object FromFile(string f, Type t)
		{
			string ext = Path.GetExtension(f).ToLowerInvariant(), key = f + "|" + t.FullName;
			if (ext == ".prefab" && (t.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(t) || t.IsInterface))
			{
				if (!cache.TryGetValue(f, out Object g)) cache[f] = g = Prefab.Template(f);
				return t.IsInstanceOfType(g) ? g : ((GameObject)g).GetComponent(t);
			}
			bool text = Array.IndexOf(texts, ext) >= 0 && t.IsAssignableFrom(typeof(TextAsset));
			if (text) key = f;
			if (cache.TryGetValue(key, out Object o)) return o;
			if (text) o = new TextAsset(File.ReadAllBytes(f));
			else
			{
				// Any file can load as a blank object of the asked type, so Load<Texture2D> of a
				// .txt file gives an empty texture here, where Unity gives null.
				Type art = t == typeof(Object) && artByEnding.TryGetValue(ext, out string tn) ? Prefab.FindType(tn) : t;
				if (art == null || art == typeof(Object) || art.IsAbstract || art == typeof(GameObject) || art == typeof(TextAsset) || typeof(Component).IsAssignableFrom(art) || !typeof(Object).IsAssignableFrom(art)) return null;
				o = (Object)Prefab.New(art);
				if (o.siId == 0) o.siId = Object.SiNextId();
				if (o is AnimationClip clip && File.ReadAllText(f).TrimStart().StartsWith("{")) clip.StandInRead(File.ReadAllText(f));
				if (o is Mesh mesh && File.ReadAllText(f).TrimStart().StartsWith("{")) { mesh.vertices = Vertices(File.ReadAllText(f)); mesh.RecalculateBounds(); }
				if (o is RuntimeAnimatorController rc && File.ReadAllText(f).TrimStart().StartsWith("{")) rc.StandInRead(File.ReadAllText(f));
			}
			o.siName ??= Path.GetFileNameWithoutExtension(f);
			o.siAsset = true;
			return cache[key] = o;
		}

		/// A mesh file's {"vertices": [[x,y,z], …]}.
		static Vector3[] Vertices(string json)
		{
			using JsonDocument doc = JsonDocument.Parse(json);
			var l = new List<Vector3>();
			foreach (JsonElement v in doc.RootElement.GetProperty("vertices").EnumerateArray()) l.Add(new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle()));
			return l.ToArray();
		}
	}

	/// Reads the JSON prefab format (README, Prefabs): name, active, layer, tag, position, rotation, scale, components [{type, fields}], children.
	static class Prefab
	{
		static Dictionary<string, Type> types;

		/// An engine or game type deriving from UnityEngine.Object, by simple or full name.
		internal static Type FindType(string name)
		{
			if (types == null)
			{
				types = new Dictionary<string, Type>();
				try { Assembly.Load("Game"); } catch (Exception) { }
				var asms = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				asms.Sort((a, b) => (a.GetName().Name == "Game" ? 0 : 1) - (b.GetName().Name == "Game" ? 0 : 1));
				foreach (Assembly a in asms)
				{
					Type[] ts;
					try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
					foreach (Type t in ts)
						if (t != null && typeof(Object).IsAssignableFrom(t)) { types.TryAdd(t.FullName, t); types.TryAdd(t.Name, t); }
				}
			}
			return types.TryGetValue(name, out Type r) ? r : null;
		}

		internal static object New(Type t)
		{
			ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return c != null ? c.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static GameObject Template(string file)
		{
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			var fields = new List<(object, JsonElement)>();
			GameObject g = Build(doc.RootElement, null, Path.GetFileNameWithoutExtension(file), fields);
			foreach (var (c, e) in fields) SetMembers(c, e, g);
			return g;
		}

		/// An asset object (a controller's state behaviour) from {"type", "fields"}.
		internal static object Make(JsonElement e)
		{
			object o = New(FindType(e.GetProperty("type").GetString()));
			if (e.TryGetProperty("fields", out JsonElement fs)) SetMembers(o, fs, null);
			return o;
		}

		static GameObject Build(JsonElement e, Transform parent, string name, List<(object, JsonElement)> fields)
		{
			var g = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : name, true);
			Transform t = g.transform;
			if (parent != null) t.Attach(parent);
			foreach (JsonProperty p in e.EnumerateObject())
			{
				JsonElement v = p.Value;
				switch (p.Name)
				{
					case "active": g.siActive = v.GetBoolean(); break;
					case "layer": g.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32(); break;
					case "tag": g.tag = v.GetString(); break;
					case "position": t.siPos = (Vector3)Conv(v, typeof(Vector3), null); break;
					case "rotation": t.siRot = (Quaternion)Conv(v, typeof(Quaternion), null); break;
					case "scale": t.siScale = (Vector3)Conv(v, typeof(Vector3), null); break;
				}
			}
			var claimed = new List<Component>();
			if (e.TryGetProperty("components", out JsonElement cs))
				foreach (JsonElement ce in cs.EnumerateArray())
				{
					string tn = ce.GetProperty("type").GetString();
					Type ct = FindType(tn);
					if (ct == null || !typeof(Component).IsAssignableFrom(ct)) { Debug.LogError("prefab " + name + ": no component type " + tn); continue; }
					Component c = g.siComps.Find(x => x.GetType() == ct && !claimed.Contains(x)) ?? g.AddComponent(ct);
					claimed.Add(c);
					if (ce.TryGetProperty("fields", out JsonElement fs)) fields.Add((c, fs));
				}
			if (e.TryGetProperty("children", out JsonElement ch))
				foreach (JsonElement x in ch.EnumerateArray()) Build(x, g.transform, "GameObject", fields);
			return g;
		}

		static void SetMembers(object target, JsonElement obj, GameObject root)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo f = null;
				PropertyInfo pr = null;
				for (Type x = target.GetType(); x != null && f == null; x = x.BaseType) f = x.GetField(p.Name, all);
				for (Type x = target.GetType(); x != null && f == null && pr == null; x = x.BaseType) { pr = x.GetProperty(p.Name, all); if (pr != null && !pr.CanWrite) pr = null; }
				try
				{
					if (f != null) f.SetValue(target, Conv(p.Value, f.FieldType, root));
					else if (pr != null) pr.SetValue(target, Conv(p.Value, pr.PropertyType, root));
					else Debug.LogError("prefab " + root?.name + ": " + target.GetType().Name + " has no field " + p.Name);
				}
				catch (Exception e) { Debug.LogError("prefab " + root?.name + ": " + target.GetType().Name + "." + p.Name + ": " + e.Message); }
			}
		}

		/// A UnityEvent's inspector calls: [{"target": "#Path", "method": "Name", "arg": value}]; the target is the first
		/// component at that path with a public method of that name, else the GameObject (SetActive).
		static Events.UnityEvent Calls(JsonElement v, Type t, GameObject root)
		{
			var e = (Events.UnityEvent)New(t);
			foreach (JsonElement c in v.EnumerateArray())
			{
				var g = (GameObject)Conv(c.GetProperty("target"), typeof(GameObject), root);
				string m = c.GetProperty("method").GetString();
				Object target = g.siComps.Find(x => Events.UnityEvent.Method(x, m) != null) ?? (Object)g;
				MethodInfo mi = Events.UnityEvent.Method(target, m) ?? throw new ArgumentException("no method " + m + " at " + g.name);
				object arg = c.TryGetProperty("arg", out JsonElement a) && mi.GetParameters().Length == 1 ? Conv(a, mi.GetParameters()[0].ParameterType, root) : null;
				e.persistent.Add((target, m, arg));
			}
			return e;
		}

		static object Conv(JsonElement v, Type t, GameObject root)
		{
			JsonValueKind k = v.ValueKind;
			if (k == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t) || t.IsInterface)
			{
				string s = v.GetString();
				if (s.StartsWith("#"))
				{
					Transform tr = s == "#" ? root.transform : root.transform.Find(s.Substring(1).TrimStart('/'));
					if (tr == null) throw new ArgumentException("no object at " + s);
					return t.IsInstanceOfType(tr.siGo) ? tr.siGo : t.IsInstanceOfType(tr) ? tr : (object)tr.siGo.GetComponent(t);
				}
				if (!s.StartsWith("res:")) throw new ArgumentException("expected \"#Path\" or \"res:Path\", not " + s);
				Object o = Resources.Load(s.Substring(4), t.IsInterface ? typeof(GameObject) : t);
				return o is GameObject g && !t.IsInstanceOfType(g) ? g.GetComponent(t) : o;
			}
			if (typeof(Events.UnityEvent).IsAssignableFrom(t)) return Calls(v, t, root);
			if (t == typeof(string)) return k == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return k == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive) return Convert.ChangeType(v.TryGetInt64(out long l) ? l : v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(LayerMask)) return (LayerMask)(k == JsonValueKind.String ? 1 << LayerMask.NameToLayer(v.GetString()) : v.GetInt32());
			if (t == typeof(object)) return k == JsonValueKind.String ? v.GetString() : k == JsonValueKind.Number ? v.GetDouble() : k == JsonValueKind.True || k == JsonValueKind.False ? v.GetBoolean() : (object)v.GetRawText();
			if (k == JsonValueKind.Array)
			{
				Type et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
				if (et != null)
				{
					var items = new List<object>();
					foreach (JsonElement x in v.EnumerateArray()) items.Add(Conv(x, et, root));
					IList r = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
					for (int i = 0; i < items.Count; i++) if (t.IsArray) r[i] = items[i]; else r.Add(items[i]);
					return r;
				}
				var f = new List<float>();
				foreach (JsonElement x in v.EnumerateArray()) f.Add(x.GetSingle());
				float F(int i) => i < f.Count ? f[i] : 0f;
				if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
				if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
				if (t == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
				if (t == typeof(Quaternion)) return f.Count == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
				if (t == typeof(Color)) return new Color(F(0), F(1), F(2), f.Count > 3 ? F(3) : 1f);
				if (t == typeof(Color32)) return new Color32((byte)F(0), (byte)F(1), (byte)F(2), f.Count > 3 ? (byte)F(3) : (byte)255);
				if (t == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
			}
			if (k == JsonValueKind.Object)
			{
				object o = t.IsValueType ? Activator.CreateInstance(t) : New(t);
				SetMembers(o, v, root);
				return o;
			}
			throw new FormatException("cannot read " + v.GetRawText() + " as " + t.Name);
		}
	}
}
