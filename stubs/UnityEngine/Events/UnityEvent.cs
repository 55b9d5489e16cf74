// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with runtime listeners and
// the calls set in the inspector (persistent calls, read from a prefab and kept by Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		readonly List<UnityAction> calls = new List<UnityAction>();
		internal List<(Object target, string method, object arg)> persistent = new List<(Object, string, object)>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.RemoveAll(c => c == call); }
		public void RemoveAllListeners() { calls.Clear(); }

		/// The inspector's calls first, then the listeners present when Invoke starts, as Unity does.
		public void Invoke() {
			foreach (var p in persistent.ToArray()) {
				if (!p.target) continue;
				MethodInfo m = Method(p.target, p.method);
				m.Invoke(p.target, m.GetParameters().Length == 0 ? null : new[] { p.arg });
			}
			foreach (UnityAction c in calls.ToArray()) c();
		}

		internal static MethodInfo Method(Object target, string name) {
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
				if (m.Name == name && m.GetParameters().Length <= 1) return m;
			return null;
		}

		/// A copy for Instantiate: the inspector's calls with their targets remapped; runtime listeners are not copied.
		internal UnityEvent StandInCopy(Func<Object, Object> remap) {
			var e = (UnityEvent)Activator.CreateInstance(GetType());
			foreach (var p in persistent) e.persistent.Add((remap(p.target), p.method, p.arg));
			return e;
		}
	}
}
