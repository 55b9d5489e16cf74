// Stand-in for UnityEngine.Object and HideFlags (Unity engine): Unity's null (a destroyed object equals null), Instantiate with reference remapping, Destroy at the end of the frame, DontDestroyOnLoad, FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates UnityEngine.Object: a destroyed object compares equal to null. Instantiate rebuilds
	/// a GameObject tree first and only then copies component fields, remapping references into the
	/// copy through one shared map. Destroy queues the object on StandIn. The Find methods scan
	/// only active GameObjects and their components.
	/// </summary>
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int lastId;
		internal int siId = ++lastId;
		internal bool siDestroyed, siAsset;
		internal string siName;
		public HideFlags hideFlags;

		public string name
		{
			get { return this is Component c ? (c.siGo != null ? c.siGo.siName : null) : siName; }
			set { if (this is Component c) { if (c.siGo != null) c.siGo.siName = value; } else siName = value; }
		}

		public int GetInstanceID() => siId;
		public override int GetHashCode() => siId;
		public override bool Equals(object o) => o is Object x ? this == x : o == null && IsNull(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static int SiNextId() => ++lastId;
		internal static void SiResetIds() => lastId = 0;
		internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.siDestroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		// ---- Instantiate ----
		public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Clone(original, parent, worldPositionStays, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

		static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.siGo;
			if (src == null)
			{
				var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				Object o = (Object)original.MemberwiseClone();
				o.siId = ++lastId; o.siAsset = false; o.siName = original.siName + "(Clone)";
				// An original that is neither a GameObject nor a Component, such as a
				// ScriptableObject, has every field copied here because stub is true, whereas
				// Unity's Instantiate copies only its serialized fields.
				CopyFields(original, o, original.GetType(), typeof(Object), map0, true);
				return o;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject g = CloneTree(src, null, map, pairs);
			foreach (var (a, b) in pairs)
			{
				Type stop = a is MonoBehaviour ? typeof(MonoBehaviour) : a is Transform ? typeof(Transform) : a is Behaviour ? typeof(Behaviour) : typeof(Component);
				CopyFields(a, b, a.GetType(), stop, map, false);
				if (a is Behaviour ab) ((Behaviour)b).siEnabled = ab.siEnabled;
				b.OnStandInCopied(a);
			}
			g.siName = src.siName + "(Clone)";
			Transform t = g.transform, st = src.transform;
			if (parent != null) t.SetParent(parent, false);
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			else if (parent == null || stays) { t.position = st.position; t.rotation = st.rotation; }
			StandIn.Wake(g);
			return original is GameObject ? g : (Object)map[original];
		}

		static GameObject CloneTree(GameObject o, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(o.siName, false) { layer = o.layer, tag = o.tag, hideFlags = o.hideFlags };
			g.siActive = o.siActive;
			map[o] = g;
			foreach (Component c in o.siComps)
			{
				Component n;
				if (c is Transform ct)
				{
					if (ct.GetType() != typeof(Transform)) g.ReplaceTransform(ct.GetType());
					n = g.transform;
					var nt = (Transform)n;
					nt.siPos = ct.siPos; nt.siRot = ct.siRot; nt.siScale = ct.siScale;
				}
				else n = g.AddInternal(c.GetType(), false);
				map[c] = n;
				pairs.Add((c, n));
			}
			if (parent != null) g.transform.Attach(parent);
			foreach (Transform ch in o.transform.siChildren) CloneTree(ch.siGo, g.transform, map, pairs);
			return g;
		}

		/// Copies the fields declared between type t and stop (exclusive). Stand-in types: every field (arrays, lists,
		/// dictionaries and sets copied one level); the game's types: Unity's serialization rule.
		internal static void CopyFields(object src, object dst, Type t, Type stop, Dictionary<object, object> map, bool stub)
		{
			for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
			{
				bool st = stub || t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!st && !Serialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, st, 0));
				}
			}
		}

		static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType, 0);

		static bool SerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (depth > 1) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0], depth + 1);
			if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
			if (t.Assembly == typeof(Object).Assembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool stub, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object r) ? r : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, stub, depth + 1), i);
				return n;
			}
			if (t.IsGenericType)
			{
				Type d = t.GetGenericTypeDefinition();
				if (d == typeof(List<>))
				{
					var n = (IList)Activator.CreateInstance(t);
					foreach (object e in (IList)v) n.Add(CopyValue(e, map, stub, depth + 1));
					return n;
				}
				if (stub && (d == typeof(Dictionary<,>) || d == typeof(HashSet<>))) return Activator.CreateInstance(t, v);
			}
			if (v is Events.UnityEvent ev) return ev.StandInCopy(x => map.TryGetValue(x, out object r) ? (Object)r : x);
			if (stub || t.Assembly == typeof(Object).Assembly || typeof(Delegate).IsAssignableFrom(t)) return v;
			// a [Serializable] class or struct of the game: a copy of its serialized fields
			object c = t.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			if (!t.IsValueType) { ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null); if (ci != null) c = ci.Invoke(null); }
			for (Type x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(c, CopyValue(f.GetValue(v), map, false, depth + 1));
			return c;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (IsAsset(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			StandIn.doomed.Add((obj, Time.siTime + t));
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			if (IsAsset(obj) && !allowDestroyingAssets) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			if (obj is GameObject g) StandIn.Kill(g);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c) StandIn.Kill(c);
			else obj.siDestroyed = true;
		}

		static bool IsAsset(Object o) => o.siAsset || (o is Component c && c.siGo != null && c.siGo.siAsset);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.siGo;
			// For a child object, the root of its hierarchy is marked with no message, unlike
			// Unity, which warns that DontDestroyOnLoad only works for root GameObjects.
			if (g != null) g.transform.root.siGo.siKeep = true;
		}

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) { foreach (Object o in Scan(type)) return o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object => new List<Object>(Scan(typeof(T))).ConvertAll(o => (T)o).ToArray();
		public static Object[] FindObjectsOfType(Type type) => new List<Object>(Scan(type)).ToArray();

		static IEnumerable<Object> Scan(Type type)
		{
			foreach (GameObject g in StandIn.AllObjects)
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.siComps.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}
	}
}
