/*
 * UI mesh effect that widens or tightens the gaps between characters of a sibling Text. ModifyMesh
 * copies the glyph vertices, shifts each character's quad sideways by its index along the line,
 * and writes them back. The shift is corrected by the text's horizontal alignment, so centred and
 * right-aligned lines stay anchored.
 */
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/Letter Spacing", 14)]
	public class LetterSpacing : BaseMeshEffect
	{
		[SerializeField]
		float m_spacing;

		protected LetterSpacing() { }

		public float spacing
		{
			get { return m_spacing; }
			set
			{
				// Only a real change marks the mesh dirty, which triggers ModifyMesh again.
				if (m_spacing == value) {
					return;
				}
				m_spacing = value;
	            
				if (graphic != null) {
					graphic.SetVerticesDirty();
				}
			}
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			// The vertices are copied into a list because UIVertex is a struct and must be written
			// back by index.
			List<UIVertex> verts = new List<UIVertex>();
			UIVertex v = new UIVertex();
			for (int i = 0; i < vh.currentVertCount; i++) { vh.PopulateUIVertex(ref v, i); verts.Add(v); }

			ModifyVertices(verts);

			for (int i = 0; i < verts.Count; i++)
				vh.SetUIVertex(verts[i], i);
		}

		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;

			var text = GetComponent<Text>();

			if (text == null) {
				Debug.LogWarning("LetterSpacing: Missing Text component");
				return;
			}

			string[] lines = text.text.Split('\n');

			Vector3 letter;

			// Spacing is in hundredths of the font size: spacing 10 at size 40 adds 4 units per
			// character.
			float realSpacing = (spacing * text.fontSize) / 100.0f;

			float alignmentOffset = 0;
			switch (text.alignment)
			{
				case TextAnchor.UpperLeft:
				case TextAnchor.MiddleLeft:
				case TextAnchor.LowerLeft:
					alignmentOffset = 0.0f;
					break;
				case TextAnchor.UpperCenter:
				case TextAnchor.MiddleCenter:
				case TextAnchor.LowerCenter:
					alignmentOffset = 0.5f;
					break;
				case TextAnchor.UpperRight:
				case TextAnchor.MiddleRight:
				case TextAnchor.LowerRight:
					alignmentOffset = 1.0f;
					break;
			}

			int currentChar = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				var line = lines[i];

				// Centred text moves back half of the added width: "abc" with 4-unit spacing gives
				// lineOffset 4 and shifts of -4, 0 and 4.
				float lineOffset = (line.Length - 1) * realSpacing * alignmentOffset;
				for (int j = 0; j < line.Length; j++)
				{
					// The code expects four vertices per character in top-left, bottom-left,
					// bottom-right, top-right order.
					int TLi = currentChar*4+0;
					int BLi = currentChar*4+1;
					int BRi = currentChar*4+2;
					int TRi = currentChar*4+3;

					// Stops once the mesh holds fewer quads than the string has characters.
					if (TRi > verts.Count-1)
					{
						return;
					}

					UIVertex TL = verts[TLi];
					UIVertex BL = verts[BLi];
					UIVertex BR = verts[BRi];
					UIVertex TR = verts[TRi];
					
					// Every vertex of a glyph gets the same shift, so the glyph moves without
					// distorting.
					letter = Vector3.right * (realSpacing*j - lineOffset);

					TL.position += letter;
					BL.position += letter;
					BR.position += letter;
					TR.position += letter;

					verts[TLi] = TL;
					verts[BLi] = BL;
					verts[BRi] = BR;
					verts[TRi] = TR;

					currentChar++;
				}

				// Skips the quad the code counts for the '\n' between lines, so each new line
				// stays aligned with its glyphs.
				currentChar++;
			}
		}
	}
}
