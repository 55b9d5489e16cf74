// Stand-in for UnityEngine.Rigidbody (Unity engine): a data holder that makes its colliders report triggers; nothing simulates it.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic, useGravity = true;
		public Vector3 velocity;
	}
}
