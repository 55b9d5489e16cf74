/*
 * Builds and then reshapes a ribbon mesh with four rows of vertices along a list of scanner
 * points. BuildMesh sizes the arrays for a point count and joins each point's four vertices to the
 * next point's with three quads, plus two end-cap quads when the mesh is open. UpdateMesh only
 * moves vertices, so it must follow a BuildMesh call made with the same point count and WrapMesh
 * setting.
 */
using UnityEngine;

public class FourPointScannerRenderer : BasicScannerHandler
{

    public override void BuildMesh(int VertexCount)
    {
        int lWrapOuts = (WrapMesh ? 0 : 8); // Extra vertices for the two end caps of an open mesh
        int lWrapTris = (WrapMesh ? 0 : 12); // Extra triangle indices for the two end caps of an open mesh
        int lVertexCount = (VertexCount * 4) + lWrapOuts;
        uvs = new Vector2[lVertexCount];        //Build an array to hold UVS for each position in the mesh
        vertices = new Vector3[lVertexCount];     //Build an array to hold the points of the mesh.

        Mesh_Colors = new Color32[lVertexCount]; //We're coloring on the vertices now..

        // An open mesh has one fewer segment than points, and each segment is three quads of six
        // indices, so 10 points give 9*18+12 = 174. A count of zero on an open mesh gives a
        // negative size, which throws, so the catch logs and returns.
        try
        {
            triangles = new int[(VertexCount - (WrapMesh ? 0 : 1)) * 18 + lWrapTris];     //Build an array to hold the triangle indicies, to draw the mesh quads..
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex + ":" + VertexCount);
            Debug.Log(ex.Message);
            return;
        }

        // Clearing drops the old triangles, so a shorter vertex array cannot leave indices
        // pointing past its end.
        mesh.Clear();   //Actually Clear() is required sometimes. 
        mesh.vertices = vertices;

        //New! Automated Tiling!

        for (int i = 0; i < vertices.Length - lWrapOuts; i++)
        {
            // Integer division gives each point its own U, so the texture repeats once per
            // segment, while V spreads the four rows over 0, 1/3, 2/3 and 1; for example, i = 6
            // gives (1, 2/3).
            uvs[i].x = i / 4;
            uvs[i].y = (i % 4) / 3f;
        }


        if (!WrapMesh)
        {
            //Add extra UV's here...
            for (int i = vertices.Length - lWrapOuts; i < vertices.Length; i++)
            {
                uvs[i] = new Vector2(1f, 1f);
            }
        }

        //Create triangles..
        int n = -1;
        for (int i = 0; i < triangles.Length - lWrapTris; )
        {
            // Each point's fourth row is skipped because quad n joins rows n and n+1 of one point
            // to rows n+4 and n+5 of the next.
            n++;
            if (n % 4 == 3)
                n++;
            // On a wrapped mesh the modulo folds the last point's quads back onto the first point,
            // closing the loop.
            triangles[i++] = (n + 0) % vertices.Length;
            triangles[i++] = (n + 1) % vertices.Length;
            triangles[i++] = (n + 4) % vertices.Length;
            triangles[i++] = (n + 1) % vertices.Length;
            triangles[i++] = (n + 5) % vertices.Length;
            triangles[i++] = (n + 4) % vertices.Length;
        }

        //Create last mesh section..
        if (!WrapMesh)
        {
            // Each cap is one quad of two triangles over four cap vertices that UpdateMesh fills.
            int b = (triangles.Length - lWrapTris);
            n = vertices.Length - lWrapOuts;
            triangles[b++] = (n);
            triangles[b++] = (n + 1);
            triangles[b++] = (n + 2);
            triangles[b++] = (n);
            triangles[b++] = (n + 3);
            triangles[b++] = (n + 2);
            n += 4;
            triangles[b++] = (n);
            triangles[b++] = (n + 1);
            triangles[b++] = (n + 2);
            triangles[b++] = (n);
            triangles[b++] = (n + 3);
            triangles[b++] = (n + 2);
        }

        for (int i = 0; i < Mesh_Colors.Length; i++)
            Mesh_Colors[i] = TintColor;

        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.colors32 = Mesh_Colors;
    }

    public override void UpdateMesh(ref EdgeScanner.BetterList<EdgeScanner.Point> Points)
    {
        // An open mesh needs two points to form a segment, and its start cap reads vertex 4.
        if (!WrapMesh && Points.Count == 1)
            return;
        if (Points.Count == 0)
            return;

        int n = 0;

        Matrix4x4 WorldToLocalMatrix = transform.worldToLocalMatrix;

        Vector3 SurfaceNormal = Vector3.up;

        Vector3 YOffset = (Vector2.up * LBF_Tools.GetLayerOffset(Layer));
        Vector3 RootPoint = transform.position;
        Vector3 Nullo = Vector3.zero;

        Vector3 MiddlePointDir = Nullo;
        Vector3 TruePosLastIndex = Nullo;

        RootPoint.y = 0;
        Vector3 TargetNormDirection = Vector3.Cross(Vector3.zero, SurfaceNormal);

        Vector3 LastPosition = Vector3.zero;

        for (int i = 0; i < Points.Count; i++)
        {

            EdgeScanner.Point Point = Points[i];

            Vector3 TruePos = Point.Position.World;
            Vector3 TrueDir = Point.Direction.World;

            // The inner edge sits DeadZone out from the transform along the point's direction, at
            // ground height.
            RootPoint = transform.position + (TrueDir * DeadZone);
            RootPoint.y = 0;

            // Crossing the step to the next point with up gives a horizontal perpendicular; the
            // last point uses the step back to its root.
            if (i != Points.Count - 1)
            {
                TargetNormDirection = Vector3.Cross(Points[i + 1].Position.World - TruePos, SurfaceNormal).normalized;
            }
            else
            {
                TargetNormDirection = Vector3.Cross(RootPoint - TruePos, SurfaceNormal).normalized;
                TruePosLastIndex = (LastPosition + TargetNormDirection).normalized;
            }

            if (i == 0) //First, secondary iteration task
            {
                Vector3 FirstPDir = Vector3.Cross(TrueDir, SurfaceNormal) + TargetNormDirection;
                MiddlePointDir = TargetNormDirection = FirstPDir.normalized;
            }

            vertices[n++] = WorldToLocalMatrix.MultiplyPoint3x4(YOffset + RootPoint);
            vertices[n++] = WorldToLocalMatrix.MultiplyPoint3x4(YOffset + RootPoint + (TrueDir * 0.1f));

            vertices[n++] = WorldToLocalMatrix.MultiplyPoint3x4(YOffset + TruePos);
            // Averaging the previous and current perpendiculars bends this offset between
            // segments.
            vertices[n++] = WorldToLocalMatrix.MultiplyPoint3x4(YOffset + TruePos - ((LastPosition + TargetNormDirection).normalized * 0.1f));

            LastPosition = TargetNormDirection;
        }

        // Cap both ends of an open mesh.

        if (!WrapMesh)
        {
            vertices[n + 0] = vertices[0];
            vertices[n + 1] = vertices[2];
            vertices[n + 2] = vertices[2] - MiddlePointDir * 0.1f;
            vertices[n + 3] = vertices[n + 0] - ((vertices[0] - vertices[4]).normalized * 0.1f);

            n += 4;

            // This is the last point's fourth vertex; minus 3 is its root and minus 7 the previous
            // root, so 3 points give 11, 8 and 4.
            int TerminusPoint = ((Points.Count - 1) * 4) + 3;

            vertices[n + 0] = vertices[TerminusPoint];
            vertices[n + 1] = vertices[n + 0] + TruePosLastIndex * 0.1f;
            vertices[n + 2] = vertices[TerminusPoint - 3];
            vertices[n + 3] = vertices[n + 2] + (((vertices[TerminusPoint - 3]) - (vertices[TerminusPoint - 7])).normalized * 0.1f);
        }

        mesh.vertices = vertices;
    }
}
