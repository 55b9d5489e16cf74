// Stand-in for UnityEngine.UI.Graphic, Image, Text and CanvasUpdate (Unity UI): data holders; the mesh is built only when Rebuild(CanvasUpdate.PreRender) is called, and Text lays out a fixed half-em per character.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

	public abstract class Graphic : UIBehaviour {
		static Material s_Default;
		[SerializeField] Material m_Material;
		public Color color = Color.white;
		public bool raycastTarget = true;

		/// Never null: without its own material a Graphic uses the shared default UI material.
		public virtual Material material {
			get {
				if (m_Material) return m_Material;
				if (!s_Default) s_Default = new Material { shader = Shader.Find("UI/Default") };
				return s_Default;
			}
			set { m_Material = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer {
			get { CanvasRenderer r = GetComponent<CanvasRenderer>(); return r ? r : gameObject.AddComponent<CanvasRenderer>(); }
		}

		/// A Graphic needs a RectTransform (Unity's RequireComponent).
		protected internal override void OnStandInAdded() {
			base.OnStandInAdded();
			if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
		}

		public virtual void SetVerticesDirty() { }

		/// Builds the mesh: OnPopulateMesh, then every BaseMeshEffect on the object, into canvasRenderer.GetMesh().
		public virtual void Rebuild(CanvasUpdate update) {
			if (update != CanvasUpdate.PreRender) return;
			VertexHelper vh = new VertexHelper();
			OnPopulateMesh(vh);
			foreach (BaseMeshEffect e in GetComponents<BaseMeshEffect>()) e.ModifyMesh(vh);
			Mesh mesh = new Mesh();
			vh.FillMesh(mesh);
			canvasRenderer.SetMesh(mesh);
		}

		/// Takes the quads of the older OnFillVBO, so a subclass overriding either is honoured.
		protected virtual void OnPopulateMesh(VertexHelper vh) {
			vh.Clear();
			List<UIVertex> vbo = new List<UIVertex>();
			OnFillVBO(vbo);
			for (int i = 0; i + 3 < vbo.Count; i += 4) vh.AddUIVertexQuad(vbo.GetRange(i, 4).ToArray());
		}

		/// Engine 5.1 form: four vertices per quad; the default is the rect.
		protected virtual void OnFillVBO(List<UIVertex> vbo) {
			Rect r = rectTransform.rect;
			vbo.AddRange(Quad(r.xMin, r.yMin, r.xMax, r.yMax, color));
		}

		internal static UIVertex[] Quad(float x0, float y0, float x1, float y1, Color32 c) {
			return new[] {
				new UIVertex { position = new Vector3(x0, y0, 0), color = c, uv0 = new Vector2(0, 0) },
				new UIVertex { position = new Vector3(x0, y1, 0), color = c, uv0 = new Vector2(0, 1) },
				new UIVertex { position = new Vector3(x1, y1, 0), color = c, uv0 = new Vector2(1, 1) },
				new UIVertex { position = new Vector3(x1, y0, 0), color = c, uv0 = new Vector2(1, 0) } };
		}
	}

	public class Image : Graphic {
		public Sprite sprite;
		[SerializeField] float m_FillAmount = 1;

		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp(value, 0, 1); }
		}

		public void SetNativeSize() {
			if (!sprite) return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = sprite.rect.size;
		}
	}

	/// Each character is fontSize/2 wide and each line fontSize high.
	public class Text : Graphic {
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;

		/// Height of the text word-wrapped at the rect's width.
		public virtual float preferredHeight {
			get {
				int lines = 0;
				float w = rectTransform.rect.width, cw = fontSize * .5f;
				if (!string.IsNullOrEmpty(text))
					foreach (string para in text.Split('\n')) {
						lines++;
						int len = -1;
						foreach (string word in para.Split(' ')) {
							if (len > 0 && (len + 1 + word.Length) * cw > w) { lines++; len = word.Length; }
							else len += 1 + word.Length;
						}
					}
				return lines * fontSize;
			}
		}

		public virtual void CalculateLayoutInputVertical() { }

		/// One quad per character in text order, a newline included (with no width); lines are
		/// placed in the rect by alignment and not wrapped.
		protected override void OnPopulateMesh(VertexHelper vh) {
			vh.Clear();
			string[] lines = (text ?? "").Split('\n');
			Rect r = rectTransform.rect;
			float cw = fontSize * .5f, h = (int)alignment % 3 * .5f;
			float y = r.yMax - (r.height - lines.Length * fontSize) * ((int)alignment / 3 * .5f);
			int li = 0;
			float x = r.xMin + (r.width - lines[0].Length * cw) * h;
			foreach (char ch in text ?? "") {
				bool nl = ch == '\n';
				vh.AddUIVertexQuad(Quad(x, y - fontSize, nl ? x : x + cw, y, color));
				if (nl) { y -= fontSize; x = r.xMin + (r.width - lines[++li].Length * cw) * h; }
				else x += cw;
			}
		}
	}
}
