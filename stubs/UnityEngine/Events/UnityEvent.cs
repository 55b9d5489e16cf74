// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with runtime listeners.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		readonly List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.RemoveAll(c => c == call); }
		public void RemoveAllListeners() { calls.Clear(); }

		/// Calls the listeners present when Invoke starts; ones added meanwhile wait for the next Invoke.
		public void Invoke() {
			foreach (UnityAction c in calls.ToArray()) c();
		}
	}
}
