// Stand-in for the core-namespace UI hosts of the Unity engine: RectTransform, RectTransformUtility, Canvas, CanvasGroup, RenderMode, CanvasRenderer, UIVertex.
namespace UnityEngine {
	/// Keeps localPosition as the truth; anchoredPosition is read and written through it.
	/// rect comes from sizeDelta, the anchors' share of the parent rect and the pivot.
	public class RectTransform : Transform {
		public enum Axis { Horizontal, Vertical }

		public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
		Vector2 m_SizeDelta = new Vector2(100, 100);

		/// A screen-space canvas drives its own size to the screen's, as Unity does.
		public Vector2 sizeDelta {
			get {
				Canvas c = GetComponent<Canvas>();
				return c && c.renderMode != RenderMode.WorldSpace ? new Vector2(Screen.width / c.scaleFactor, Screen.height / c.scaleFactor) : m_SizeDelta;
			}
			set { m_SizeDelta = value; }
		}

		Vector2 ParentSize {
			get { RectTransform p = parent as RectTransform; return p ? p.rect.size : Vector2.zero; }
		}

		public Rect rect {
			get {
				Vector2 ps = ParentSize, d = sizeDelta;
				float w = d.x + ps.x * (anchorMax.x - anchorMin.x), h = d.y + ps.y * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		Vector2 AnchorPoint {
			get {
				RectTransform p = parent as RectTransform;
				if (!p) return Vector2.zero;
				Rect r = p.rect;
				return new Vector2(r.x + r.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), r.y + r.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
			}
		}

		public Vector2 anchoredPosition {
			get { Vector3 l = localPosition; Vector2 a = AnchorPoint; return new Vector2(l.x - a.x, l.y - a.y); }
			set { Vector2 a = AnchorPoint; localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			Vector2 d = sizeDelta, ps = ParentSize;
			if (axis == Axis.Horizontal) d.x = size - ps.x * (anchorMax.x - anchorMin.x);
			else d.y = size - ps.y * (anchorMax.y - anchorMin.y);
			sizeDelta = d;
		}
	}

	public static class RectTransformUtility {
		/// Casts the screen point through cam (or straight along z when cam is null, as for
		/// an overlay canvas where screen and world space agree) onto the rect's plane.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
			localPoint = Vector2.zero;
			Vector3 o = new Vector3(screenPoint.x, screenPoint.y, 0), dir = Vector3.forward;
			if (cam != null) { Ray ray = cam.ScreenPointToRay(screenPoint); o = ray.origin; dir = ray.direction; }
			Vector3 n = rect.rotation * Vector3.back;
			float den = Vector3.Dot(dir, n);
			if (Mathf.Abs(den) < 1e-6f) return false;
			float t = Vector3.Dot(rect.position - o, n) / den;
			if (cam != null && t < 0) return false;
			localPoint = rect.InverseTransformPoint(o + dir * t);
			return true;
		}
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour {
		public RenderMode renderMode;
		public Camera worldCamera;
		public float planeDistance = 100, scaleFactor = 1;
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

		/// A Canvas needs a RectTransform (Unity's RequireComponent).
		protected internal override void OnStandInAdded() {
			base.OnStandInAdded();
			if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
		}
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
	}

	/// Keeps the mesh a Graphic built (Graphic.Rebuild).
	public class CanvasRenderer : Component {
		Mesh mesh;
		public void SetMesh(Mesh mesh) { this.mesh = mesh; }
		public Mesh GetMesh() { return mesh; }
	}

	public struct UIVertex {
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
	}
}
