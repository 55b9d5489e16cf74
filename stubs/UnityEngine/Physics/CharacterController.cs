// Stand-in for UnityEngine.CharacterController, ControllerColliderHit and CollisionFlags (Unity engine): moves its transform with no collision response.
using System;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f, slopeLimit = 45f, stepOffset = 0.3f;
		public bool detectCollisions = true;
		Vector3 lastVelocity;

		/// Always grounded: nothing here falls.
		public bool isGrounded => true;
		public Vector3 velocity => lastVelocity;

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			lastVelocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
			return CollisionFlags.None;
		}

		/// Moves by speed × deltaTime; as in Unity the y speed is ignored, and no gravity is added.
		public bool SimpleMove(Vector3 speed)
		{
			speed.y = 0f;
			Move(speed * Time.deltaTime);
			return true;
		}

		/// An upright capsule: radius scaled by the larger of x and z scale, height by y scale; rotation is ignored.
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), h = Math.Max(height * Math.Abs(s.y), 2f * r);
				return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
			}
		}
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Transform transform => collider != null ? collider.transform : null;
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
	}
}
