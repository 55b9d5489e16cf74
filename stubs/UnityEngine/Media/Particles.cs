// Stand-in for the UnityEngine particle types (Unity engine): ParticleSystem with the 5.x legacy properties and the modules the scripts use, and a plain emission (a steady rate, random directions inside the shape's radius) so that GetParticles has live particles; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public float startSize = 1;
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;
		// Emission settings under their 5.x legacy names, Unity's defaults (stand-in data: the scripts only read particles).
		public bool playOnAwake = true, loop = true;
		public float duration = 5, startLifetime = 5, startSpeed = 5, emissionRate = 10;

		float radius = 1, angle = 25, time, due;
		int tilesX = 1, tilesY = 1;
		MinMaxCurve frame;
		MinMaxGradient colors = new MinMaxGradient(new Gradient());
		bool playing;
		List<Particle> ps = new List<Particle>();

		static List<ParticleSystem> all = new List<ParticleSystem>();
		static System.Random rnd = new System.Random(1);
		static ParticleSystem()
		{
			StandIn.FrameSteps.Add(() =>
			{
				for (int i = all.Count - 1; i >= 0; i--)
					if (all[i] == null) all.RemoveAt(i);
					else if (all[i].gameObject.activeInHierarchy) all[i].Step(Time.deltaTime);
			});
			StandIn.ResetSteps.Add(() => rnd = new System.Random(1));
		}

		protected internal override void OnStandInAdded() { Begin(); }
		protected internal override void OnStandInCopied(Component original) { ps = new List<Particle>(); Begin(); }
		void Begin()
		{
			playing = playOnAwake; time = due = 0;
			if (!all.Contains(this)) all.Add(this);
		}

		void Step(float dt)
		{
			for (int i = ps.Count - 1; i >= 0; i--)
			{
				var q = ps[i];
				q.lifetime -= dt;
				q.position += q.velocity * dt;
				if (q.lifetime <= 0) ps.RemoveAt(i); else ps[i] = q;
			}
			if (!playing) return;
			for (due += emissionRate * dt; due >= 1; due--)
				if (ps.Count < maxParticles)
				{
					Vector3 d;
					// Directions are uniform over a sphere, and the shape's angle is stored but
					// never read. Unity's default cone shape instead aims particles within that
					// angle.
					do d = new Vector3(R(), R(), R()); while (d.sqrMagnitude > 1 || d.sqrMagnitude < 1e-6f);
					d = d.normalized;
					var q = new Particle { position = d * radius * (float)rnd.NextDouble(), velocity = d * startSpeed, lifetime = startLifetime, size = startSize };
					if (simulationSpace == ParticleSystemSimulationSpace.World) { q.position = transform.TransformPoint(q.position); q.velocity = transform.rotation * q.velocity; }
					ps.Add(q);
				}
			time += dt;
			if (time >= duration) { if (loop) time -= duration; else playing = false; }
		}
		static float R() { return (float)rnd.NextDouble() * 2 - 1; }

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, ps.Count);
			ps.CopyTo(0, particles, 0, n);
			return n;
		}

		public ShapeModule shape { get { return new ShapeModule { s = this }; } }
		public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule { s = this }; } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule { s = this }; } }

		public struct ShapeModule
		{
			internal ParticleSystem s;
			public float radius { get { return s.radius; } set { s.radius = value; } }
			public float angle { get { return s.angle; } set { s.angle = value; } }
		}
		public struct TextureSheetAnimationModule
		{
			internal ParticleSystem s;
			public int numTilesX { get { return s.tilesX; } set { s.tilesX = value; } }
			public int numTilesY { get { return s.tilesY; } set { s.tilesY = value; } }
			public MinMaxCurve frameOverTime { get { return s.frame; } set { s.frame = value; } }
		}
		public struct ColorOverLifetimeModule
		{
			internal ParticleSystem s;
			public MinMaxGradient color { get { return s.colors; } set { s.colors = value; } }
		}
		public struct MinMaxCurve
		{
			public float constantMax;
			public MinMaxCurve(float constant) { constantMax = constant; }
		}
		public struct MinMaxGradient
		{
			public Gradient gradient;
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
		}
		public struct Particle
		{
			public Vector3 position, velocity;
			public float rotation, lifetime, size;
		}
	}
}
