// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag and layer, Find, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> siComps = new List<Component>();
		internal bool siActive = true, siKeep;
		/// <summary>
		/// Any layer number and any tag string are taken as set; Unity rejects a layer outside 0 to
		/// 31 with an error and throws for a tag not defined in the Tag Manager.
		/// </summary>
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false) { foreach (Type t in components) AddComponent(t); }

		/// A template (a prefab loaded from Resources) stays outside the scene and never receives messages.
		internal GameObject(string name, bool template)
		{
			siName = name;
			siAsset = template;
			AddInternal(typeof(Transform), false);
			if (!template) StandIn.objects.Add(this);
		}

		public Transform transform => (Transform)siComps[0];
		public GameObject gameObject => this;
		public bool activeSelf => siActive;
		/// Active and in its parents' chain, ignoring whether it is in the scene (a template's children are found by GetComponentsInChildren).
		internal bool siChain => siActive && (transform.siParent == null || transform.siParent.siGo.siChain);
		public bool activeInHierarchy => !siDestroyed && !siAsset && siChain;
		public Scene scene => siAsset ? default : transform.root.siGo.siKeep ? new Scene(-1, "DontDestroyOnLoad") : SceneManager.GetActiveScene();

		public void SetActive(bool value)
		{
			// On a destroyed object this returns quietly, while Unity throws
			// MissingReferenceException.
			if (siActive == value || siDestroyed) return;
			bool was = activeInHierarchy;
			siActive = value;
			if (was != activeInHierarchy) StandIn.Live(this, !was);
		}

		public bool CompareTag(string tag) => this.tag == tag;

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (siDestroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{ Debug.LogError("AddComponent asking for invalid type " + componentType); return null; }
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (q != null && GetComponent(q) == null) AddComponent(q);
			return AddInternal(componentType, true);
		}

		internal Component AddInternal(Type t, bool wake)
		{
			if (typeof(Transform).IsAssignableFrom(t) && siComps.Count > 0)
				return t.IsInstanceOfType(siComps[0]) ? siComps[0] : ReplaceTransform(t);
			var c = (Component)Activator.CreateInstance(t, true);
			c.siGo = this;
			siComps.Add(c);
			if (c is MonoBehaviour m && !siAsset) StandIn.behaviours.Add(m);
			c.OnStandInAdded();
			if (wake && c is MonoBehaviour mb && !StandIn.loading && activeInHierarchy) mb.SiWake();
			return c;
		}

		/// A component deriving from Transform (RectTransform) takes the Transform's place, keeping parent, children and pose.
		internal Transform ReplaceTransform(Type t)
		{
			Transform old = transform, n = (Transform)Activator.CreateInstance(t, true);
			n.siGo = this;
			n.siPos = old.siPos; n.siRot = old.siRot; n.siScale = old.siScale;
			n.siParent = old.siParent;
			if (n.siParent != null) n.siParent.siChildren[n.siParent.siChildren.IndexOf(old)] = n;
			n.siChildren.AddRange(old.siChildren);
			foreach (Transform ch in n.siChildren) ch.siParent = n;
			siComps[0] = n;
			old.siDestroyed = true;
			n.OnStandInAdded();
			return n;
		}

		public T GetComponent<T>() { foreach (Component c in siComps) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (Component c in siComps) if (type.IsInstanceOfType(c)) return c; return null; }
		public Component GetComponent(string type) { foreach (Component c in siComps) if (c.GetType().Name == type) return c; return null; }
		public T[] GetComponents<T>() => siComps.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();
		public Component[] GetComponents(Type type) => siComps.FindAll(type.IsInstanceOfType).ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) { foreach (Component c in Below(includeInactive)) if (c is T t) return t; return default; }
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive) { foreach (Component c in Below(includeInactive)) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); foreach (Component c in Below(includeInactive)) if (c is T t) l.Add(t); return l.ToArray(); }
		public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Typed(type, Below(includeInactive));

		public T GetComponentInParent<T>() { foreach (Component c in Above()) if (c is T t) return t; return default; }
		public Component GetComponentInParent(Type type) { foreach (Component c in Above()) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); foreach (Component c in Above(includeInactive)) if (c is T t) l.Add(t); return l.ToArray(); }

		/// Like Unity, the array has the asked element type (so `as T[]` works) when it is a component type.
		static Component[] Typed(Type type, IEnumerable<Component> all)
		{
			var l = new List<Component>();
			foreach (Component c in all) if (type.IsInstanceOfType(c)) l.Add(c);
			if (!typeof(Component).IsAssignableFrom(type)) return l.ToArray();
			var a = (Component[])Array.CreateInstance(type, l.Count);
			l.CopyTo(a);
			return a;
		}

		IEnumerable<Component> Below(bool inactive)
		{
			if (!inactive && !siChain) yield break;
			foreach (Component c in siComps.ToArray()) yield return c;
			foreach (Transform ch in transform.siChildren.ToArray())
				foreach (Component c in ch.siGo.Below(inactive)) yield return c;
		}

		IEnumerable<Component> Above(bool inactive = false)
		{
			for (Transform t = transform; t != null; t = t.siParent)
				if (inactive || t.siGo.siChain)
					foreach (Component c in t.siGo.siComps.ToArray()) yield return c;
		}

		// ---- messages ----
		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Require(Send(methodName, value), methodName, options);

		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Require(Broadcast(methodName, parameter), methodName, options);

		public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = transform; t != null; t = t.siParent) any |= t.siGo.Send(methodName, value);
			Require(any, methodName, options);
		}

		static void Require(bool received, string name, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		/// To every MonoBehaviour of this object, enabled or not; an inactive object receives nothing.
		internal bool Send(string name, object value)
		{
			bool any = false;
			if (!activeInHierarchy) return false;
			foreach (Component c in siComps.ToArray())
				if (c is MonoBehaviour m && !m.siDestroyed) any |= StandIn.Call(m, name, value, true, out _);
			return any;
		}

		bool Broadcast(string name, object value)
		{
			bool any = Send(name, value);
			foreach (Transform ch in transform.siChildren.ToArray()) any |= ch.siGo.Broadcast(name, value);
			return any;
		}

		// ---- finding ----
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in StandIn.AllObjects)
			{
				if (g.siName != parts[0] || !g.activeInHierarchy || (name.StartsWith("/") && g.transform.siParent != null)) continue;
				if (parts.Length == 1) return g;
				Transform t = g.transform.Find(parts[1]);
				if (t != null && t.siGo.activeInHierarchy) return t.siGo;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// An undefined tag just finds nothing here (null, or an empty array below), whereas Unity
		/// throws an exception for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { foreach (GameObject g in StandIn.AllObjects) if (g.tag == tag && g.activeInHierarchy) return g; return null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) { var l = new List<GameObject>(); foreach (GameObject g in StandIn.AllObjects) if (g.tag == tag && g.activeInHierarchy) l.Add(g); return l.ToArray(); }
	}
}
