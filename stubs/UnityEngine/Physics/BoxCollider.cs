// Stand-in for UnityEngine.BoxCollider (Unity engine): a box (center, size) in the object's local space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds => Box(center, size);
	}
}
