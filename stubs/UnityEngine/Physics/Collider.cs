// Stand-in for UnityEngine.Collider (Unity engine): world bounds, rays against them, and trigger messages from bounds overlap checked every frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// Trigger pairs follow Unity's rule: at least one side is a trigger and at least one side has a Rigidbody
	/// (on it or a parent) or is a CharacterController; the player and every AIPather carry a CharacterController.
	public class Collider : Component
	{
		public bool enabled = true, isTrigger;

		static readonly List<Collider> all = new List<Collider>();
		static readonly List<(Collider a, Collider b, long k)> pairs = new List<(Collider, Collider, long)>();

		static Collider()
		{
			StandIn.FrameSteps.Add(StepTriggers);
			StandIn.ResetSteps.Add(() => { all.Clear(); pairs.Clear(); });
		}

		protected internal override void OnStandInAdded() { if (!all.Exists(c => ReferenceEquals(c, this))) all.Add(this); }
		protected internal override void OnStandInCopied(Component original) => OnStandInAdded();
		protected internal override void OnStandInDestroyed() => all.RemoveAll(c => ReferenceEquals(c, this));

		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		/// World-space axis-aligned box.
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

		/// Against the world bounds, as ClosestPointOnBounds.
		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray.origin, ray.direction.normalized, maxDistance, out hitInfo);

		/// The local box (center, size) through the transform, as the world box around its 8 corners.
		protected Bounds Box(Vector3 center, Vector3 size)
		{
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
				lo = i == 0 ? p : Vector3.Min(lo, p);
				hi = i == 0 ? p : Vector3.Max(hi, p);
			}
			var b = new Bounds();
			b.SetMinMax(lo, hi);
			return b;
		}

		/// Slab test against the world bounds; misses when the origin is inside. direction is normalized.
		internal virtual bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Bounds b = bounds;
			if (!Slab(origin, direction, b.min, b.max, maxDistance, out float t, out Vector3 normal)) return false;
			hit = new RaycastHit { point = origin + direction * t, normal = normal, distance = t, collider = this };
			return true;
		}

		/// The ray's entry into the box lo..hi, at t along d (t counts in d's lengths), and the normal of the face it
		/// enters by; false when it misses, starts inside, or enters beyond maxDistance.
		internal static bool Slab(Vector3 origin, Vector3 direction, Vector3 lo, Vector3 hi, float maxDistance, out float t0, out Vector3 normal)
		{
			normal = Vector3.zero;
			float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z }, l = { lo.x, lo.y, lo.z }, h = { hi.x, hi.y, hi.z };
			t0 = float.NegativeInfinity;
			float t1 = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < l[i] || o[i] > h[i]) return false;
					continue;
				}
				float a = (l[i] - o[i]) / d[i], c = (h[i] - o[i]) / d[i];
				if (a > c) (a, c) = (c, a);
				if (a > t0) { t0 = a; axis = i; }
				if (c < t1) t1 = c;
			}
			if (axis < 0 || t0 > t1 || t0 < 0f || t0 > maxDistance) return false;
			float[] n = new float[3];
			n[axis] = -Math.Sign(d[axis]);
			normal = new Vector3(n[0], n[1], n[2]);
			return true;
		}

		/// Enabled colliders on active objects, registry order.
		internal static List<Collider> Live()
		{
			all.RemoveAll(c => c == null);
			return all.FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
		}

		static void StepTriggers()
		{
			List<Collider> cs = Live();
			int n = cs.Count;
			var bs = new Bounds[n];
			var xs = new float[n];
			var ix = new int[n];
			for (int i = 0; i < n; i++)
			{
				bs[i] = cs[i].bounds;
				xs[i] = bs[i].min.x;
				ix[i] = i;
			}
			Array.Sort(xs, ix);
			var now = new List<(Collider a, Collider b, long k)>();
			var nowKeys = new HashSet<long>();
			for (int p = 0; p < n; p++)
			{
				Bounds bi = bs[ix[p]];
				for (int q = p + 1; q < n && xs[q] <= bi.max.x; q++)
				{
					Collider a = cs[ix[p]], b = cs[ix[q]];
					if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !bi.Intersects(bs[ix[q]])) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra == null && rb == null && !(a is CharacterController) && !(b is CharacterController)) continue;
					if (ra != null && ra == rb) continue;
					if (a.GetInstanceID() > b.GetInstanceID()) (a, b) = (b, a);
					long k = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
					now.Add((a, b, k));
					nowKeys.Add(k);
				}
			}
			var old = pairs.ToArray();
			var oldKeys = new HashSet<long>();
			foreach (var o in old) oldKeys.Add(o.k);
			pairs.Clear();
			pairs.AddRange(now);
			// No exit for a destroyed side, as in Unity; a disabled or deactivated side does get one.
			foreach (var o in old)
				if (!nowKeys.Contains(o.k) && o.a != null && o.b != null) Both(o.a, o.b, "OnTriggerExit");
			foreach (var o in now)
				if (!oldKeys.Contains(o.k)) Both(o.a, o.b, "OnTriggerEnter");
		}

		static void Both(Collider a, Collider b, string message)
		{
			Send(a, b, message);
			Send(b, a, message);
		}

		/// To the collider's object and, when different, its Rigidbody's object.
		static void Send(Collider self, Collider other, string message)
		{
			if (self == null || other == null) return;
			self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
