// Stand-in for UnityEngine.Transform and Space (Unity engine): the hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform siParent;
		internal readonly List<Transform> siChildren = new List<Transform>();
		internal Vector3 siPos, siScale = Vector3.one;
		internal Quaternion siRot = Quaternion.identity;

		protected Transform() { }

		public Vector3 localPosition { get { return siPos; } set { siPos = value; } }
		public Quaternion localRotation { get { return siRot; } set { siRot = value; } }
		public Vector3 localScale { get { return siScale; } set { siScale = value; } }
		public Vector3 localEulerAngles { get { return siRot.eulerAngles; } set { siRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return siParent == null ? siPos : siParent.TransformPoint(siPos); }
			set { siPos = siParent == null ? value : siParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return siParent == null ? siRot : siParent.rotation * siRot; }
			set { siRot = siParent == null ? value : Quaternion.Inverse(siParent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => siParent == null ? siScale : Vector3.Scale(siParent.lossyScale, siScale);

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get { Matrix4x4 m = Matrix4x4.TRS(siPos, siRot, siScale); return siParent == null ? m : siParent.localToWorldMatrix * m; }
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = siRot * Vector3.Scale(p, siScale) + siPos;
			return siParent == null ? v : siParent.TransformPoint(v);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(siRot) * ((siParent == null ? p : siParent.InverseTransformPoint(p)) - siPos);
			return new Vector3(Div(v.x, siScale.x), Div(v.y, siScale.y), Div(v.z, siScale.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
		public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo ? relativeTo.TransformDirection(translation) : translation;

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) siRot = siRot * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) siRot = siRot * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
		}

		// ---- hierarchy ----
		public Transform parent { get { return siParent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == siParent) return;
			for (Transform x = p; x != null; x = x.siParent) if (x == this) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = siGo.activeInHierarchy;
			Detach();
			if (p != null) Attach(p);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				siScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (was != siGo.activeInHierarchy) StandIn.Live(siGo, !was);
		}

		internal void Attach(Transform p) { siParent = p; p.siChildren.Add(this); }
		internal void Detach() { siParent?.siChildren.RemoveAll(x => ReferenceEquals(x, this)); siParent = null; }

		public Transform root { get { Transform t = this; while (t.siParent != null) t = t.siParent; return t; } }
		public int childCount => siChildren.Count;
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
		/// Unity throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) => siChildren[index];
		public IEnumerator GetEnumerator() => siChildren.ToArray().GetEnumerator();
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.siParent) if (t == p) return true; return false; }

		public void DetachChildren() { foreach (Transform c in siChildren.ToArray()) c.SetParent(null, true); }

		/// A path of child names separated by '/', inactive children included.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.siChildren) if (c.siGo.siName == part) { next = c; break; }
				if ((t = next) == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);

		List<Transform> Siblings => siParent != null ? siParent.siChildren : null;
		/// <summary>
		/// A root object, one with no parent, gets index 0 here, and SetSiblingIndex,
		/// SetAsFirstSibling and SetAsLastSibling leave it where it is, unlike Unity, which orders
		/// root objects among the scene's other roots.
		/// </summary>
		public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			if (s == null) return;
			s.RemoveAll(x => ReferenceEquals(x, this));
			s.Insert(Mathf.Clamp(index, 0, s.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}
}
