// Stand-in for UnityEngine.Keyframe and UnityEngine.AnimationCurve (Unity engine): Hermite curve evaluation, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// The curve's own array is a public field here, so changing an element changes the curve.
		/// Unity's keys property hands back a copy instead.
		/// </summary>
		public Keyframe[] keys;

		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public int length => keys.Length;
		public Keyframe this[int index] => keys[index];

		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key)
		{
			List<Keyframe> l = new List<Keyframe>(keys);
			int i = 0;
			while (i < l.Count && l[i].time < key.time) i++;
			if (i < l.Count && l[i].time == key.time) return -1;
			l.Insert(i, key);
			keys = l.ToArray();
			return i;
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			int n = keys.Length - 1;
			if (time >= keys[n].time) return keys[n].value;
			int i = 0;
			while (keys[i + 1].time < time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (t3 - t2) * b.inTangent * dt + (-2f * t3 + 3f * t2) * b.value;
		}
	}
}
