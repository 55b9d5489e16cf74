// Stand-in for UnityEngine.Random (Unity engine): System.Random from a seed drawn at each start, or from StandIn.RandomSeed when set (so a run repeats).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng;
		static int s_Seed;

		static Random() { StandInReset(); }

		internal static void StandInReset() => InitState(StandIn.RandomSeed ?? System.Random.Shared.Next());

		public static void InitState(int seed) { s_Seed = seed; rng = new System.Random(seed); }
		public static int seed { get => s_Seed; set => InitState(value); }

		public static float value => (float)rng.NextDouble();
		// Float range includes both ends; int range excludes max (and gives min when they are equal).
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => min == max ? min : (int)(min + (long)(rng.NextDouble() * ((long)max - min)));

		public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
