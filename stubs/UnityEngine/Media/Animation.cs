// Stand-in for the UnityEngine animation types (Unity engine): the Animator plays a controller's states, clips, transitions
// and animation events (without a controller it reports one state name); the legacy Animation plays its clips' stepped
// curves on fields. No pose is computed.
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>A controller's states and transitions come from its file when it holds JSON (README): "default" (the
	/// entry state, else the first), "states" [{"name", "clip" (a Resources path), "loop", "speed", "behaviours"
	/// [{"type", "fields"}]}], "transitions" [{"from" (a state or "Any"), "to", "exitTime" (normalized), "duration" (s),
	/// "conditions" [{"param", "mode" (If, IfNot, Greater, Less, Equals, NotEqual), "value"}]}].</summary>
	public class RuntimeAnimatorController : Object
	{
		internal class State { internal string name; internal AnimationClip clip; internal bool loop; internal float speed = 1; internal List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>(); }
		internal class Condition { internal int id; internal string mode; internal float value; }
		internal class Transition { internal string from, to; internal float exitTime = -1, duration; internal List<Condition> conditions = new List<Condition>(); }

		internal string siDefault;
		internal List<State> siStates = new List<State>();
		internal List<Transition> siTransitions = new List<Transition>();

		internal void StandInRead(string json)
		{
			using var doc = JsonDocument.Parse(json);
			var r = doc.RootElement;
			foreach (var e in r.GetProperty("states").EnumerateArray())
			{
				var s = new State { name = e.GetProperty("name").GetString() };
				if (e.TryGetProperty("clip", out var c)) s.clip = Resources.Load<AnimationClip>(c.GetString());
				s.loop = e.TryGetProperty("loop", out var l) ? l.GetBoolean() : s.clip != null && s.clip.loop;
				if (e.TryGetProperty("speed", out var sp)) s.speed = sp.GetSingle();
				if (e.TryGetProperty("behaviours", out var bs))
					foreach (var b in bs.EnumerateArray()) s.behaviours.Add((StateMachineBehaviour)Prefab.Make(b));
				siStates.Add(s);
			}
			siDefault = r.TryGetProperty("default", out var d) ? d.GetString() : siStates.Count > 0 ? siStates[0].name : null;
			if (!r.TryGetProperty("transitions", out var ts)) return;
			foreach (var e in ts.EnumerateArray())
			{
				var t = new Transition { from = e.GetProperty("from").GetString(), to = e.GetProperty("to").GetString() };
				if (e.TryGetProperty("exitTime", out var x)) t.exitTime = x.GetSingle();
				if (e.TryGetProperty("duration", out var du)) t.duration = du.GetSingle();
				if (e.TryGetProperty("conditions", out var cs))
					foreach (var c in cs.EnumerateArray())
						t.conditions.Add(new Condition { id = Animator.StringToHash(c.GetProperty("param").GetString()),
							mode = c.TryGetProperty("mode", out var m) ? m.GetString() : "If", value = c.TryGetProperty("value", out var v) ? v.GetSingle() : 0 });
				siTransitions.Add(t);
			}
		}

		internal State Find(string name) { return siStates.Find(s => s.name == name || "Base Layer." + s.name == name); }
	}

	/// <summary>Plays its controller once a frame after the Updates: the current state's time runs by deltaTime * speed *
	/// the state's speed, each event whose time it passes is sent to the object's scripts, then the first transition
	/// whose conditions hold starts (triggers it uses are consumed); a transition with a duration keeps both states
	/// playing until it ends. A state without a clip lasts a second.</summary>
	public class Animator : Behaviour
	{
		public float speed = 1;
		public bool applyRootMotion;
		RuntimeAnimatorController ctrl;
		public RuntimeAnimatorController runtimeAnimatorController { get { return ctrl; } set { ctrl = value; Restart(); } }
		/// <summary>Without a controller, the state reported (stand-in data, set by a prefab).</summary>
		[SerializeField] string entryState = "";
		string played;
		Dictionary<int, float> p = new Dictionary<int, float>();
		HashSet<int> triggers = new HashSet<int>();
		RuntimeAnimatorController.State cur, next;
		float curTime, nextTime, fade, fadeLength;
		/// <summary>This animator's own copies of its states' behaviours, as Unity makes them.</summary>
		Dictionary<RuntimeAnimatorController.State, List<StateMachineBehaviour>> own;
		static readonly List<Animator> all = new List<Animator>();

		/// Frame steps run in one order whatever is made first: physics triggers, legacy animations, animators.
		static Animator()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Animation).TypeHandle);
			StandIn.FrameSteps.Add(() => { foreach (Animator a in all.ToArray()) a.Advance(); });
			StandIn.ResetSteps.Add(all.Clear);
		}

		protected internal override void OnStandInAdded() { all.Add(this); }
		protected internal override void OnStandInDestroyed() { all.Remove(this); }
		protected internal override void OnStandInCopied(Component original) { p = new Dictionary<int, float>(); Restart(); }

		public bool isInitialized { get { return true; } }

		/// <summary>CRC-32 of the UTF-8 name.</summary>
		public static int StringToHash(string name) { return (int)Crc(Encoding.UTF8.GetBytes(name)); }
		internal static uint Crc(byte[] d)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in d) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320 : c >> 1; }
			return ~c;
		}

		float Get(int id) { float v; return p.TryGetValue(id, out v) ? v : 0; }
		/// <summary>A trigger stays set (GetBool reads it) until a transition uses it, or Rebind.</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { p[id] = 1; triggers.Add(id); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { p[id] = value ? 1 : 0; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return Get(id) != 0; }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { p[id] = value; }
		public float GetFloat(string name) { return Get(StringToHash(name)); }
		public float GetFloat(int id) { return Get(id); }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { p[id] = value; }
		public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
		public int GetInteger(int id) { return (int)Get(id); }

		/// <summary>Goes to the state at once (a name the controller lacks changes nothing).</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (ctrl == null) { played = stateName; return; }
			RuntimeAnimatorController.State s = ctrl.Find(stateName);
			if (s == null) return;
			Go(s, float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * Length(s));
		}
		/// <summary>Back to the entry state with every parameter cleared.</summary>
		public void Rebind() { played = null; p.Clear(); Restart(); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (ctrl == null) return new AnimatorStateInfo(played ?? entryState, 0);
			RuntimeAnimatorController.State s = cur ?? ctrl.Find(ctrl.siDefault ?? "");
			return s == null ? new AnimatorStateInfo("", 0) : Info(s, cur != null ? curTime : 0);
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return next == null ? new AnimatorStateInfo("", 0) : Info(next, nextTime); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
		public bool IsInTransition(int layerIndex) { return next != null; }

		void Restart() { cur = next = null; own = null; triggers = new HashSet<int>(); }

		static float Length(RuntimeAnimatorController.State s) { return s.clip != null && s.clip.length > 0 ? s.clip.length : 1; }
		static AnimatorStateInfo Info(RuntimeAnimatorController.State s, float time) { return new AnimatorStateInfo(s.name, time / Length(s)); }

		List<StateMachineBehaviour> Behaviours(RuntimeAnimatorController.State s)
		{
			own ??= new Dictionary<RuntimeAnimatorController.State, List<StateMachineBehaviour>>();
			if (!own.TryGetValue(s, out var l)) own[s] = l = s.behaviours.ConvertAll(b => Instantiate(b));
			return l;
		}

		void Enter(RuntimeAnimatorController.State s, float time)
		{
			foreach (StateMachineBehaviour b in Behaviours(s)) b.OnStateEnter(this, Info(s, time), 0);
		}

		void Exit(RuntimeAnimatorController.State s, float time)
		{
			foreach (StateMachineBehaviour b in Behaviours(s)) b.OnStateExit(this, Info(s, time), 0);
		}

		void Go(RuntimeAnimatorController.State s, float time)
		{
			if (next != null) Exit(next, nextTime);
			if (cur != null) Exit(cur, curTime);
			next = null;
			cur = s;
			curTime = time;
			Enter(s, time);
		}

		void Advance()
		{
			if (!this || ctrl == null || !isActiveAndEnabled) return;
			if (cur == null)
			{
				RuntimeAnimatorController.State d = ctrl.Find(ctrl.siDefault ?? "");
				if (d == null) return;
				Go(d, 0);
			}
			float dt = Time.deltaTime * speed;
			Run(cur, ref curTime, dt);
			if (next != null)
			{
				Run(next, ref nextTime, dt);
				fade += dt;
				if (fade >= fadeLength) { Exit(cur, curTime); cur = next; curTime = nextTime; next = null; }
			}
			if (!this) return;
			foreach (StateMachineBehaviour b in Behaviours(cur)) b.OnStateUpdate(this, Info(cur, curTime), 0);
			if (next == null) Transit();
		}

		/// The first transition (from any state, then from the current one) whose exit time is passed and whose
		/// conditions hold.
		void Transit()
		{
			float n = curTime / Length(cur);
			foreach (bool any in new[] { true, false })
				foreach (RuntimeAnimatorController.Transition t in ctrl.siTransitions)
				{
					if (any ? t.from != "Any" || t.to == cur.name : t.from != cur.name) continue;
					if (t.exitTime >= 0 && n < t.exitTime) continue;
					if (!t.conditions.TrueForAll(Holds)) continue;
					RuntimeAnimatorController.State s = ctrl.Find(t.to);
					if (s == null) continue;
					foreach (RuntimeAnimatorController.Condition c in t.conditions)
						if (triggers.Remove(c.id)) p.Remove(c.id);
					if (t.duration <= 0) Go(s, 0);
					else { next = s; nextTime = 0; fade = 0; fadeLength = t.duration; Enter(s, 0); }
					return;
				}
		}

		bool Holds(RuntimeAnimatorController.Condition c)
		{
			float v = Get(c.id);
			switch (c.mode)
			{
				case "IfNot": return v == 0;
				case "Greater": return v > c.value;
				case "Less": return v < c.value;
				case "Equals": return v == c.value;
				case "NotEqual": return v != c.value;
				default: return v != 0;
			}
		}

		/// Runs the state's time on by dt: its clip's curves take their values and each event passed is sent.
		void Run(RuntimeAnimatorController.State s, ref float time, float dt)
		{
			float from = time, to = time + dt * s.speed, len = Length(s);
			time = to;
			if (s.clip == null) return;
			int last = s.loop ? (int)(to / len) : 0;
			for (int k = s.loop ? (int)(from / len) : 0; k <= last; k++)
				foreach (AnimationEvent e in s.clip.events)
				{
					float at = e.time + k * len;
					if ((from == 0 ? at >= from : at > from) && at <= to) Send(e);
				}
			s.clip.Apply(gameObject, s.loop ? to % len : Mathf.Min(to, len));
		}

		/// To each script of the object with a method of that name, taking nothing, the event's argument of its type,
		/// or the AnimationEvent.
		void Send(AnimationEvent e)
		{
			bool any = false;
			foreach (Component c in gameObject.GetComponents<Component>())
			{
				if (!(c is MonoBehaviour) || !c) continue;
				for (System.Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = null;
					foreach (MethodInfo x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (x.Name == e.functionName && x.GetParameters().Length <= 1) { m = x; break; }
					if (m == null) continue;
					System.Type pt = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
					object arg = pt == null ? null : pt == typeof(AnimationEvent) ? e : pt == typeof(string) ? e.stringParameter : pt == typeof(int) ? e.intParameter : pt == typeof(float) ? (object)e.floatParameter : null;
					try { m.Invoke(c, pt == null ? null : new[] { arg }); }
					catch (TargetInvocationException x) { Debug.LogException(x.InnerException ?? x); }
					any = true;
					break;
				}
			}
			if (!any) Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + name + "' has no receiver!");
		}
	}

	public struct AnimatorStateInfo
	{
		string n;
		public float normalizedTime;
		internal AnimatorStateInfo(string name, float normalizedTime) { n = name; this.normalizedTime = normalizedTime; }
		public bool IsName(string name) { return !string.IsNullOrEmpty(n) && (name == n || name == "Base Layer." + n); }
		public int shortNameHash { get { return string.IsNullOrEmpty(n) ? 0 : Animator.StringToHash(n); } }
	}

	public struct AnimatorTransitionInfo
	{
		public bool IsName(string name) { return false; }
	}

	/// <summary>A clip's curves and events come from its file when it holds JSON: {"length", "loop", "curves": [{"type",
	/// "field", "keys": [[time, value], …]}], "events": [{"time", "function", "string" / "int" / "float"}]}; curves are
	/// stepped values on a field of a component of the animated object.</summary>
	public class AnimationClip : Object
	{
		public float length;
		internal bool loop;
		internal List<(string type, string field, float[][] keys)> curves = new List<(string, string, float[][])>();
		public AnimationEvent[] events = new AnimationEvent[0];

		internal void StandInRead(string json)
		{
			using var doc = JsonDocument.Parse(json);
			var r = doc.RootElement;
			length = r.GetProperty("length").GetSingle();
			loop = r.TryGetProperty("loop", out var l) && l.GetBoolean();
			if (r.TryGetProperty("curves", out var cs))
				foreach (var c in cs.EnumerateArray())
				{
					var keys = new List<float[]>();
					foreach (var k in c.GetProperty("keys").EnumerateArray()) keys.Add(new[] { k[0].GetSingle(), k[1].GetSingle() });
					curves.Add((c.GetProperty("type").GetString(), c.GetProperty("field").GetString(), keys.ToArray()));
				}
			var es = new List<AnimationEvent>();
			if (r.TryGetProperty("events", out var evs))
				foreach (var e in evs.EnumerateArray())
					es.Add(new AnimationEvent {
						time = e.GetProperty("time").GetSingle(), functionName = e.GetProperty("function").GetString(),
						stringParameter = e.TryGetProperty("string", out var s) ? s.GetString() : "",
						intParameter = e.TryGetProperty("int", out var i) ? i.GetInt32() : 0,
						floatParameter = e.TryGetProperty("float", out var f) ? f.GetSingle() : 0 });
			es.Sort((a, b) => a.time.CompareTo(b.time));
			events = es.ToArray();
		}

		/// Sets each curve's value at time t on the object's components.
		internal void Apply(GameObject go, float t)
		{
			foreach (var (type, field, keys) in curves)
			{
				float v = keys[0][1];
				foreach (float[] k in keys) if (k[0] <= t) v = k[1];
				foreach (Component c in go.GetComponents<Component>())
				{
					if (c.GetType().Name != type) continue;
					var f = c.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					f?.SetValue(c, f.FieldType == typeof(bool) ? v != 0f : System.Convert.ChangeType(v, f.FieldType));
				}
			}
		}
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
		public int intParameter;
		public float floatParameter;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
	}

	/// <summary>The legacy animation component: a playing clip's time runs with the frames and its curves set their
	/// fields; a clip that does not loop stops at its end and rewinds. A state without a clip plays nothing.</summary>
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();
		string playing;
		static readonly List<Animation> all = new List<Animation>();

		static Animation()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Collider).TypeHandle);
			StandIn.FrameSteps.Add(() => { foreach (Animation a in all.ToArray()) a.Advance(); });
			StandIn.ResetSteps.Add(all.Clear);
		}

		protected internal override void OnStandInAdded() { all.Add(this); }
		protected internal override void OnStandInDestroyed() { all.Remove(this); }

		void Advance()
		{
			if (!this || playing == null || !isActiveAndEnabled) return;
			AnimationState s = this[playing];
			if (s.clip.length <= 0f) return;
			s.time += Time.deltaTime;
			if (s.time >= s.clip.length && !s.clip.loop) { s.clip.Apply(gameObject, s.clip.length); s.time = 0; playing = null; return; }
			s.time %= s.clip.length;
			s.clip.Apply(gameObject, s.time);
		}

		public bool isPlaying { get { return playing != null; } }
		public AnimationState this[string name]
		{
			get
			{
				var s = states.Find(x => x.name == name);
				if (s == null && clip != null && clip.name == name) { AddClip(clip, name); s = states[states.Count - 1]; }
				return s;
			}
		}
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(x => x.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip });
		}
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			if (this[animation]?.clip == null) return false;
			playing = animation;
			return true;
		}
		/// <summary>Sets the playing clip's values at its current time.</summary>
		public void Sample() { if (playing != null) { AnimationState s = this[playing]; s.clip.Apply(gameObject, s.time); } }

		protected internal override void OnStandInCopied(Component original)
		{
			states = states.ConvertAll(x => new AnimationState { name = x.name, clip = x.clip, time = x.time });
		}
	}
}
