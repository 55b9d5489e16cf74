/*
 * Bends the text onto an arc: the rect's width spans a half circle, and each vertex's height above
 * the anchor point becomes its radius. The anchor sits half the rect's height below the pivot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CurvedText : Text 
{
    public Vector3 Anchor;
    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        base.OnPopulateMesh(toFill);

        List<UIVertex> verts = new List<UIVertex>();
        toFill.GetUIVertexStream(verts);

        Vector3 CustomAnchor = new Vector2(0, -rectTransform.sizeDelta.y / 2.0f);

        for (int i = 0; i < verts.Count; i++)
        {
            UIVertex vertex = verts[i];
            vertex.position -= CustomAnchor;

            float rad = vertex.position.y;
            // Angle in radians: x at the centre gives 90° and x at the right edge gives 0°; for a
            // width of 200, x = 50 gives 67.5°.
            float dot = ((-vertex.position.x / (rectTransform.sizeDelta.x / 2.0f)) * 90.0f + 90) * Mathf.Deg2Rad;
            vertex.position = new Vector2(Mathf.Cos(dot), Mathf.Sin(dot)) * rad;
            vertex.position += CustomAnchor;

            verts[i] = vertex;
        }

        toFill.Clear();
        toFill.AddUIVertexTriangleStream(verts);
    }
}
