// Stand-in for UnityEngine.Component, Behaviour, SendMessageOptions and the script attributes (Unity engine).
using System;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Component : Object
	{
		internal GameObject siGo;

		public GameObject gameObject => siGo;
		public Transform transform => siGo?.transform;
		public string tag { get { return siGo.tag; } set { siGo.tag = value; } }
		public bool CompareTag(string tag) => siGo.tag == tag;

		/// Stand-in hooks: after gameObject is set; when destroyed; after Instantiate copied the fields from original.
		protected internal virtual void OnStandInAdded() { }
		protected internal virtual void OnStandInDestroyed() { }
		protected internal virtual void OnStandInCopied(Component original) { }

		public T GetComponent<T>() => siGo.GetComponent<T>();
		public Component GetComponent(Type type) => siGo.GetComponent(type);
		public Component GetComponent(string type) => siGo.GetComponent(type);
		public T[] GetComponents<T>() => siGo.GetComponents<T>();
		public Component[] GetComponents(Type type) => siGo.GetComponents(type);
		public T GetComponentInChildren<T>() => siGo.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => siGo.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => siGo.GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive) => siGo.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => siGo.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => siGo.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type) => siGo.GetComponentsInChildren(type, false);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => siGo.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => siGo.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => siGo.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>() => siGo.GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) => siGo.GetComponentsInParent<T>(includeInactive);

		public void SendMessage(string methodName) => siGo.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => siGo.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => siGo.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => siGo.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName) => siGo.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => siGo.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => siGo.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => siGo.BroadcastMessage(methodName, parameter, options);
		public void SendMessageUpwards(string methodName) => siGo.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, object value) => siGo.SendMessageUpwards(methodName, value);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => siGo.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => siGo.SendMessageUpwards(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool siEnabled = true;

		/// For a MonoBehaviour on an active object, switching sends OnEnable / OnDisable.
		public bool enabled
		{
			get { return siEnabled; }
			set
			{
				if (siEnabled == value) return;
				siEnabled = value;
				if (this is MonoBehaviour m && siGo != null && !StandIn.loading && siGo.activeInHierarchy) { if (value) m.SiWake(); else m.SiSleep(false); }
			}
		}

		public bool isActiveAndEnabled => siEnabled && siGo != null && siGo.activeInHierarchy;
	}

	// ---- attributes ----
	public sealed class SerializeField : Attribute { }
	/// <summary>
	/// These attributes carry no data and change nothing in this stub, and AddComponentMenu ignores
	/// its arguments; in Unity they steer the Inspector, edit-mode running, Scene view picking and
	/// the Add Component menu.
	/// </summary>
	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class SelectionBase : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }

	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
	public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }

	/// AddComponent adds the required components first when missing.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}
}
