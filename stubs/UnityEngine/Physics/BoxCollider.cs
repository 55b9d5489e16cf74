// Stand-in for UnityEngine.BoxCollider (Unity engine): a box (center, size) in the object's local space, so it turns and scales with its transform.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds => Box(center, size);

		/// Against the box itself in the object's space (the world bounds only enclose a turned box). A box flattened by
		/// a zero scale is its world bounds.
		internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			Vector3 s = transform.lossyScale;
			if (s.x == 0f || s.y == 0f || s.z == 0f) return base.Cast(origin, direction, maxDistance, out hit);
			hit = default(RaycastHit);
			Vector3 half = new Vector3(System.Math.Abs(size.x), System.Math.Abs(size.y), System.Math.Abs(size.z)) * 0.5f;
			Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformVector(direction);
			if (!Slab(o, d, center - half, center + half, maxDistance, out float t, out Vector3 normal)) return false;
			hit = new RaycastHit { point = transform.TransformPoint(o + d * t), normal = transform.TransformDirection(normal), distance = t, collider = this };
			return true;
		}
	}
}
