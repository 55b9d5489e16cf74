// Stand-in for UnityEngine.MonoBehaviour, coroutines and yield instructions, ScriptableObject and StateMachineBehaviour (Unity engine).
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the MonoBehaviour lifecycle, coroutines and Invoke over the shared
	/// StandIn.coroutines list. SiWake and SiSleep raise Awake, OnEnable and OnDisable. Each
	/// Coroutine's Resume runs its routine to the next yield and records what that yield waits for.
	/// When a routine ends, Finish resumes the coroutine that was waiting on it.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool siAwoken, siLive, siStarted;

		/// Awake once, then OnEnable when enabled, as the object becomes active.
		internal void SiWake()
		{
			if (siDestroyed || !siGo.activeInHierarchy) return;
			if (!siAwoken) { siAwoken = true; StandIn.Call(this, "Awake"); }
			if (siLive || !siEnabled || siDestroyed || !siGo.activeInHierarchy) return;
			siLive = true;
			StandIn.Call(this, "OnEnable");
		}

		/// OnDisable when it was enabled; deactivating the object (not disabling the script) also stops its coroutines.
		internal void SiSleep(bool deactivated)
		{
			if (deactivated) foreach (Coroutine c in StandIn.coroutines.ToArray()) if (c.owner == (object)this && c.invokeName == null) c.done = true;
			if (!siLive) return;
			siLive = false;
			StandIn.Call(this, "OnDisable");
		}

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: the routine is null"); return null; }
			if (!siGo.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
			return Coroutine.Start(this, routine, null);
		}

		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in StandIn.coroutines) if (c.owner == (object)this && c.routine == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in StandIn.coroutines) if (c.owner == (object)this && c.invokeName == null) c.done = true; }

		public void Invoke(string methodName, float time) => Coroutine.Start(this, Invoking(methodName, time, -1f), methodName);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Coroutine.Start(this, Invoking(methodName, time, repeatRate), methodName);
		public void CancelInvoke() => CancelInvoke(null);
		public void CancelInvoke(string methodName) { foreach (Coroutine c in StandIn.coroutines) if (c.owner == (object)this && c.invokeName != null && (methodName == null || c.invokeName == methodName)) c.done = true; }
		public bool IsInvoking(string methodName) => StandIn.coroutines.Exists(c => c.owner == (object)this && !c.done && c.invokeName == methodName);

		IEnumerator Invoking(string methodName, float time, float rate)
		{
			yield return new WaitForSeconds(time);
			while (true)
			{
				StandIn.Call(this, methodName);
				if (rate < 0f) yield break;
				yield return new WaitForSeconds(rate);
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float siSeconds;
		public WaitForSeconds(float seconds) { siSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// A running routine. Yields: null or anything else waits a frame; WaitForSeconds (scaled time); WaitForEndOfFrame;
	/// an AsyncOperation until done (next frame at the earliest); a Coroutine or nested IEnumerator until it ends.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string invokeName;
		internal bool done, endOfFrame, child;
		internal int readyFrame;
		internal double until;
		internal AsyncOperation op;
		internal Coroutine waiter;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string invokeName)
		{
			var c = new Coroutine { owner = owner, routine = routine, invokeName = invokeName };
			StandIn.coroutines.Add(c);
			c.Resume();
			return c;
		}

		internal bool Ready(bool endPhase)
		{
			if (!done && Object.IsNull(owner)) done = true;
			return !done && !child && endOfFrame == endPhase && Time.frameCount >= readyFrame && Time.siTime >= until - 1e-6 && (op == null || op.isDone);
		}

		internal void Resume()
		{
			while (!done)
			{
				object y;
				try
				{
					if (!routine.MoveNext()) { Finish(); return; }
					y = routine.Current;
				}
				catch (Exception e) { Debug.LogException(e); Finish(); return; }
				endOfFrame = child = false; until = 0; op = null;
				readyFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w) until = Time.siTime + w.siSeconds;
				else if (y is WaitForEndOfFrame) { endOfFrame = true; if (!StandIn.endPhase) readyFrame--; }
				else if (y is AsyncOperation a) op = a;
				else if (y is Coroutine c) { if (!c.done) { child = true; c.waiter = this; } }
				else if (y is IEnumerator e)
				{
					Coroutine n = Start(owner, e, null);
					if (n.done) continue;
					child = true; n.waiter = this;
				}
				return;
			}
		}

		void Finish()
		{
			done = true;
			Coroutine w = waiter;
			waiter = null;
			if (w != null && w.child && !w.done) { w.child = false; w.Resume(); }
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		/// <summary>
		/// The instance is made by reflection alone, so Awake and OnEnable are not called, unlike
		/// Unity, which calls them on a ScriptableObject it creates.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
