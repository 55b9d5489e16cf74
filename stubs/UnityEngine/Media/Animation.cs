// Stand-in for the UnityEngine animation types (Unity engine): Animator keeps its parameters and a current state name; the legacy Animation plays its clips' stepped curves on fields. No pose is computed.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public float speed = 1;
		public bool applyRootMotion;
		public RuntimeAnimatorController runtimeAnimatorController;
		/// <summary>The state the controller starts in (stand-in data, set by a prefab).</summary>
		[SerializeField] string entryState = "";
		string cur;
		Dictionary<int, float> p = new Dictionary<int, float>();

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
		/// <summary>Triggers stay set (GetBool reads them) until Rebind: no state machine consumes them.</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { p[id] = 1; }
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

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { cur = stateName; }
		/// <summary>Back to the entry state with every parameter cleared.</summary>
		public void Rebind() { cur = null; p.Clear(); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(cur ?? entryState); }
		/// <summary>There are no transitions: the next state and the transition match nothing.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(""); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
	}

	public struct AnimatorStateInfo
	{
		string n;
		public float normalizedTime;
		internal AnimatorStateInfo(string name) { n = name; normalizedTime = 0; }
		public bool IsName(string name) { return !string.IsNullOrEmpty(n) && (name == n || name == "Base Layer." + n); }
		public int shortNameHash { get { return string.IsNullOrEmpty(n) ? 0 : Animator.StringToHash(n); } }
	}

	public struct AnimatorTransitionInfo
	{
		public bool IsName(string name) { return false; }
	}

	/// <summary>A clip's curves come from its file when it holds JSON: {"length", "loop", "curves": [{"type", "field",
	/// "keys": [[time, value], …]}]}, stepped values on a field of a component of the animated object.</summary>
	public class AnimationClip : Object
	{
		public float length;
		internal bool loop;
		internal List<(string type, string field, float[][] keys)> curves = new List<(string, string, float[][])>();

		internal void StandInRead(string json)
		{
			using var doc = System.Text.Json.JsonDocument.Parse(json);
			var r = doc.RootElement;
			length = r.GetProperty("length").GetSingle();
			loop = r.TryGetProperty("loop", out var l) && l.GetBoolean();
			foreach (var c in r.GetProperty("curves").EnumerateArray())
			{
				var keys = new List<float[]>();
				foreach (var k in c.GetProperty("keys").EnumerateArray()) keys.Add(new[] { k[0].GetSingle(), k[1].GetSingle() });
				curves.Add((c.GetProperty("type").GetString(), c.GetProperty("field").GetString(), keys.ToArray()));
			}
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
		public int intParameter;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
	}

	/// <summary>The legacy animation component: a playing clip's time runs with the frames and its curves set their
	/// fields; a clip that does not loop stops at its end.</summary>
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();
		string playing;
		static readonly List<Animation> all = new List<Animation>();

		static Animation()
		{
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
			if (s.time >= s.clip.length) { if (s.clip.loop) s.time %= s.clip.length; else { s.time = s.clip.length; playing = null; } }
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
			if (this[animation] == null) return false;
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
