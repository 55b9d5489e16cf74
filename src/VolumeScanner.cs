/*
 * Builds and refreshes a flat, coloured cone or ring mesh from a grid scan each frame. Start
 * creates a VolumeScannerGenerator, hooks this object's box and point callbacks into it and
 * registers ignored cells. Update lets the first instance that sees the shared rebuild request
 * rebuild the collision boxes, then runs a full scan. The resulting cone points go to Build when
 * their count changes and to Update(points) every frame. Build allocates vertex, uv, colour and
 * triangle arrays for the chosen MeshType, and the matching Update* method later rewrites only
 * positions and uvs, so both must agree on the array layout for a given point count.
 */
using System.Collections.Generic;
using UnityEngine;

public class VolumeScanner : MonoBehaviour
{


    /// <summary>
    /// Box types as stored in the generator's integer box.Type: None is 0, Blocker 1 and Ducker 2,
    /// which is why BaseDoesBoxBlock tests for 2.
    /// </summary>
    public enum VolumeType
    {
        None,Blocker,
        Ducker
    }

    internal VolumeScannerGenerator Gen;



    /// <summary>
    /// Selects the mesh layout. FourPoint (the default branch) uses four vertices per cone point
    /// plus end caps, OnePoint uses two per point (centre and rim), and TwoPoint uses one vertex
    /// per point joined as a strip.
    /// </summary>
    public enum MeshType
    {
        FourPoint,
        OnePoint,
        TwoPoint
    }


    /// <summary>
    /// Shared by every scanner. The first instance whose Update runs while it is set clears it and
    /// rebuilds the boxes, so setting it to true requests one rebuild for all instances.
    /// </summary>
    public static bool RebuildFlag = true;


    /// <summary>
    /// Selects the vertical offset from LBF_Tools.GetLayerOffset that is added to four-point
    /// vertices.
    /// </summary>
    public LBF_Tools.GroundLayer Layer;


    /// <summary>
    /// World positions whose grid cells the generator should ignore. They are converted to table
    /// coordinates in Start, or in the Ignores setter once Start has run.
    /// </summary>
    private List<Vector3> _Ignores = new List<Vector3>();
    private Mesh _mesh;


    private Color32 _Color = Color.white;
    private float _DeadZone;


    private float _Radius = 24f, _Alpha = 1f, _Angle = 110f;

    private MeshType _Type;
    /// <summary>
    /// Point count the current arrays were built for. DoUpdate rebuilds whenever it differs from
    /// the scan's count, so -1 or 0 forces a rebuild on the next frame that returns points.
    /// </summary>
    internal int LastVertexCount;


    private Color32[] Mesh_Colors = new Color32[0];
    /// <summary>
    /// True when Angle is at least 360. In that case no edge rays are added, no end-cap vertices
    /// are allocated, and the four-point layout wraps its last column onto the first.
    /// </summary>
    private bool WrapModel = false;

    /// <summary>
    /// Created lazily on first access. Unity's bool conversion also treats a destroyed mesh as
    /// missing, so a fresh one is made in that case.
    /// </summary>
    private Mesh mesh
    {
        get
        {
            if (!_mesh)
            {
                _mesh = new Mesh();
            }
            return _mesh;
        }
    }

    /// <summary>
    /// Meshes created with new Mesh are native objects that are not released with the component, so
    /// this one is destroyed explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (_mesh)
        {
            Destroy(_mesh);
        }
    }

    private void Start()
    {
        Vector3 v = transform.localPosition;
        v.y = .03f;
        transform.localPosition = v;

        // The generator calls back into this object's virtual DoesBoxBlock, IsBoxValid and
        // DoesAllowPoint, so subclasses can change scan results by overriding them.
        Gen = new VolumeScannerGenerator();
        Gen.DoesBoxBlock += DoesBoxBlock;
        Gen.IsBoxValid += IsBoxValid;
        Gen.DoesAllowPoint += DoesAllowPoint;

        // Ignores set before Start are only stored; they reach the generator here, converted with
        // the level's collision mask size and the same factor 4 that Update passes to BuildBoxes.
        for (int i = 0; i < _Ignores.Count; i++)
        {
            Gen.AddIgnoreCollision(LG_V3.LevelGenerator.TableCoordinate.FromWorld(_Ignores[i], LG_V3.LevelGenerator.CurrentLevelData.CollisionMaskSize, 4));
        }

        GenerateNewArrays();
        // Expects a MeshFilter on the same GameObject. Alpha 0 here only stores the colour,
        // because vertices is still null; the first Build then fills every vertex colour with it.
        GetComponent<MeshFilter>().mesh = mesh;
        Alpha = 0;
    }



    public List<Vector3> Ignores
    {
        get { return _Ignores; }
        // Replaces the list. Once Start has created the generator, it clears the generator's
        // ignored cells and re-adds every entry.
        set
        {
            _Ignores = value;

            if (Gen != null)
            {
                Gen.IgnoreCollisionsClear();
                for (int i = 0; i < value.Count; i++)
                {
                    Gen.AddIgnoreCollision(LG_V3.LevelGenerator.TableCoordinate.FromWorld(value[i], LG_V3.LevelGenerator.CurrentLevelData.CollisionMaskSize, 4));
                }
            }
        }
    }

    /// <summary>
    /// Returns the same result as DoesBoxBlock for every box type; it only skips the
    /// SmallBlockerVolumeScan call for type 2.
    /// </summary>
    public virtual bool IsBoxValid(VolumeScannerGenerator.Box box,VolumeScannerGenerator.RayInfo r)
    {
        return BaseDoesBoxBlock(box, r, true);
    }

    public virtual bool DoesBoxBlock(VolumeScannerGenerator.Box box, VolumeScannerGenerator.RayInfo r)
    {

        return BaseDoesBoxBlock(box, r, false);
    }

    /// <summary>
    /// When called from DoesBoxBlock for a Ducker box, first passes the box's Wr and Wc to
    /// SmallBlockerVolumeScan. Blocker and any other unknown type return true; Ducker returns
    /// false.
    /// </summary>
    private bool BaseDoesBoxBlock(VolumeScannerGenerator.Box box, VolumeScannerGenerator.RayInfo r, bool ValidCheck)
    {
        if (!ValidCheck)
        {
            if (box.Type == 2)
            {
                SmallBlockerVolumeScan.CheckForSub(this, box.Wr, box.Wc);
            }

        }
        
        switch ((VolumeType)box.Type)
        {
            case VolumeType.Blocker:
                return true;
            case VolumeType.Ducker:
                return false;
            default:
                return true;


        }

        
    }

   

    public virtual bool DoesAllowPoint(VolumeScannerGenerator.RayInfo r)
    {

        return true;
    }

    /// <summary>
    /// Passed to RunFullScan. Sets D to Radius / GridWidth and returns whether x2 exceeds D
    /// squared. With Radius 24 and GridWidth 4, D is 6 and the result is true for x2 above 36.
    /// </summary>
    public bool MaxChecker(float x2, int GridWidth,out float D)
    {
        float length = Radius / GridWidth;
        D = length;
        return x2 > length * length;

    }
    
    private void GenerateNewArrays()
    {
        Gen.ClearRays();

        if (!WrapModel)
        {
            float angle = Angle * Mathf.Deg2Rad;
            // For Angle 110, startAngle is -55 degrees, giving rays near (-0.82, 0, 0.57) and
            // (0.82, 0, 0.57), symmetric about +Z.
            float startAngle = -angle / 2f;
            Gen.AddRay(new Vector3(Mathf.Sin(startAngle), 0, Mathf.Cos(startAngle)));
            Gen.AddRay(new Vector3(Mathf.Sin(-startAngle), 0, Mathf.Cos(-startAngle)));
        }

    }

    public void Update()
    {
        if (RebuildFlag)
        {
            RebuildFlag = false;
            VolumeScannerGenerator.BuildBoxes(ref LG_V3.LevelGenerator.CurrentLevelData.CollisionMask, 4);
        }

        DoUpdate();
    }


    /// <summary>
    /// OnePoint meshes are held at identity rotation. The scan refreshes Gen.ConePoints. Arrays are
    /// reallocated only when the point count changes, and positions are rewritten whenever a
    /// non-empty mesh exists.
    /// </summary>
    public virtual void DoUpdate()
    {
        if (Type == MeshType.OnePoint)
        {
            transform.rotation = Quaternion.identity;
        }

        Gen.RunFullScan(transform, MaxChecker, Radius, Angle, DeadZone);
        if (LastVertexCount != Gen.ConePoints.Count)
        {
            Build(Gen.ConePoints.Count);
        }

        if (LastVertexCount != 0)
            Update(Gen.ConePoints);
    }

    /// <summary>
    /// Alpha is applied first, then overwritten by the alpha of vc's TintColor. Angle is copied
    /// last, so the rays are regenerated with the copied value.
    /// </summary>
    public void CopyProperties(VolumeScanner vc)
    {
        Alpha = vc.Alpha;
        TintColor = vc.TintColor;
        Radius = vc.Radius;
        DeadZone = vc.DeadZone;
        Angle = vc.Angle;

    }

    public Color TintColor
    {
        get
        {
            return _Color;
        }

        // Stores the colour and its alpha. Mesh colours are rewritten only when Mesh_Colors
        // matches vertices in length; otherwise the colour waits for the next Build. _Color is a
        // Color32, so the getter returns 8-bit channels while _Alpha keeps the float.
        set
        {
            _Color = value;
            _Alpha = value.a;
            if (mesh)
            {
                if (Mesh_Colors == null || vertices == null || Mesh_Colors.Length != vertices.Length)
                {
                    return;
                }

                for (int i = 0; i < Mesh_Colors.Length; i++)
                {
                    Mesh_Colors[i] = _Color;
                }

                try
                {
                    mesh.colors32 = Mesh_Colors;
                }
                catch (System.Exception)
                {


                    Debug.LogError("Happened Again " + Mesh_Colors + ":" + vertices + ":" + Mesh_Colors.Length + ":" + vertices.Length);

                }
            }
        }
    }
    public float Radius
    {

        set
        {
            _Radius = value;
        }
        get
        {
            return _Radius;
        }
    }

    public float DeadZone
    {
        get
        {
            return _DeadZone;
        }
        set
        {
            _DeadZone = value;
        }
    }

    public float Alpha
    {
        get
        {
            return _Alpha;
        }
        // Compares against the float _Alpha and routes through TintColor, so the colour's alpha
        // and _Alpha change together.
        set
        {
            if (_Alpha != value)
            {
                Color c = TintColor;
                c.a = value;
                TintColor = c;
            }
        }
    }
    public float Angle
    {
        get
        {
            return _Angle;
        }
        set
        {
            // Crossing 360 in either direction switches WrapModel, which changes every array
            // layout, so LastVertexCount is reset to force a Build.
            _Angle = value;
            bool x = WrapModel;
            WrapModel = _Angle >= 360;
            if (x != WrapModel)
            {
                LastVertexCount = 0;
            }
            if (Gen != null)
                GenerateNewArrays();
        }
    }


    public MeshType Type
    {
        get
        {
            return _Type;
        }
        set
        {
            if (_Type != value)
            {
                _Type = value;
                // -1 never equals a scan's point count, so the next DoUpdate rebuilds with the new
                // layout even if the count is unchanged.
                LastVertexCount = -1;
            }
        }
    }

    Vector2[] uvs;
    Vector3[] vertices;
    int[] triangles;

    /// <summary>
    /// Each point gets a column of four vertices from the inner to the outer edge, and a cone adds
    /// eight cap vertices. With 3 points and no wrap there are 20 vertices and 2 * 18 + 12 = 48
    /// indices. Wrapped, there are 12 vertices and 54 indices, because the last column also joins
    /// the first.
    /// </summary>
    private void BuildFourStage(int VertexCount)
    {
        LastVertexCount = VertexCount;


        int noneditableSize = WrapModel ? 0 : 8;
        int trisNoneditableSize = WrapModel ? 0 : 12;
        int arrSize = (VertexCount * 4) + noneditableSize;


        uvs = new Vector2[arrSize];
        vertices = new Vector3[arrSize];
        Mesh_Colors = new Color32[arrSize];

        try
        {
            triangles = new int[(VertexCount - (WrapModel ? 0 : 1)) * 18 + trisNoneditableSize];
        }
        catch (System.Exception e)
        {

            Debug.LogError(e + ":" + VertexCount);
            Debug.Log(e.Message);
            return;
        }
        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        mesh.Clear();
        mesh.vertices = vertices;


        //Build UVs
        for (int i = 0; i < vertices.Length - noneditableSize; i++)
        {
            // u is the column index, and v steps through 0, 1/3, 2/3 and 1 down each column. All
            // cap vertices get (1, 1).
            uvs[i].x = i / 4;
            uvs[i].y = ((((i % 4) / 3f)));

        }

        if (!WrapModel)
        {
            for (int i = vertices.Length - noneditableSize; i < vertices.Length; i++)
            {
                uvs[i] = new Vector2(1, 1);

            }
        }



        int s = -1;
        for (int i = 0; i < triangles.Length - trisNoneditableSize; )
        {

            s++;

            // s covers rows 0 to 2 of each column and skips row 3, joining rows s and s+1 with
            // rows s+4 and s+5 of the next column. When wrapped with 12 vertices, s = 10 gives 10,
            // 11, 2, 3, which closes the ring.
            if (s % 4 == 3)
            {
                s++;
            }
            //6

            triangles[i++] = (s + 0) % vertices.Length;
            triangles[i++] = (s + 1) % vertices.Length;
            triangles[i++] = (s + 4) % vertices.Length;
            triangles[i++] = (s + 1) % vertices.Length;
            triangles[i++] = (s + 5) % vertices.Length;
            triangles[i++] = (s + 4) % vertices.Length;
        }

        if (!WrapModel)
        {
            // Each cap is one quad built from its four vertices and split as (0,1,2) and (0,3,2).
            int offset = triangles.Length - trisNoneditableSize;
            s = arrSize - noneditableSize;
            //4
            triangles[offset++] = (s + 0);
            triangles[offset++] = (s + 1);
            triangles[offset++] = (s + 2);
            triangles[offset++] = (s + 0);
            triangles[offset++] = (s + 3);
            triangles[offset++] = (s + 2);
            s += 4;
            //4
            triangles[offset++] = (s + 0);
            triangles[offset++] = (s + 1);
            triangles[offset++] = (s + 2);
            triangles[offset++] = (s + 0);
            triangles[offset++] = (s + 3);
            triangles[offset++] = (s + 2);
        }

        for (int i = 0; i < Mesh_Colors.Length; i++)
        {
            Mesh_Colors[i] = _Color;
        }


        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.colors32 = Mesh_Colors;

    }

    /// <summary>
    /// Rewrites positions only, in the layout BuildFourStage allocated. Per point it places four
    /// vertices in local space, raised by the layer offset: the inner point at DeadZone along the
    /// ray, one 0.1 further out, the outer WorldPosition, and one 0.1 inward along the averaged
    /// neighbouring segment normals.
    /// </summary>
    private void UpdateFourStage(VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo> Points)
    {
        // A single-point cone has no segment to take a normal from, so its vertices are left as
        // allocated.
        if (!WrapModel && Points.Count == 1)
        {
            return;
        }

        int start = 0;
        Matrix4x4 local = transform.worldToLocalMatrix;
        Vector3 up = Vector3.up;
        Vector3 worldOffset = Vector2.up * LBF_Tools.GetLayerOffset(Layer);
        Vector3 CurrPos = transform.position;
        Vector3 startDir = Vector3.zero;
        Vector3 startOut = Vector2.zero;
        CurrPos.y = 0;
        Vector3 outDir = Vector3.Cross(Vector3.zero, up), LastOut = Vector3.zero;
        int i;

        for (i = 0; i < Points.Count; i++)
        {
            CurrPos = transform.position + Points[i].Direction * DeadZone;
            CurrPos.y = 0;
            if (i != Points.Count - 1)
            {
                // outDir is the horizontal normal of the segment to the next point. The last point
                // uses the segment back to its inner position, and the first point also blends in
                // its ray's normal.
                outDir = (Vector3.Cross(Points[i + 1].WorldPosition - Points[i].WorldPosition, up)).normalized;
            }
            else
            {
                outDir = (Vector3.Cross(CurrPos - Points[i].WorldPosition, up)).normalized;

                startOut = (LastOut + outDir).normalized;
            }

            if (i == 0)
            {
                startDir = outDir = (Vector3.Cross(Points[i].Direction, Vector3.up) + outDir).normalized;
            }

            vertices[start++] = local.MultiplyPoint3x4(worldOffset + CurrPos);
            vertices[start++] = local.MultiplyPoint3x4(worldOffset + CurrPos + Points[i].Direction * 0.1f);
            vertices[start++] = local.MultiplyPoint3x4(worldOffset + Points[i].WorldPosition);
            vertices[start++] = local.MultiplyPoint3x4(worldOffset + Points[i].WorldPosition - ((LastOut + outDir).normalized * 0.1f));


            LastOut = outDir;
        }

        if (!WrapModel)
        {
            vertices[start + 0] = vertices[0];
            vertices[start + 1] = vertices[2];
            vertices[start + 2] = vertices[2] + -startDir * .1f;
            vertices[start + 3] = vertices[start] - (vertices[0] - vertices[4]).normalized * .1f;


            start += 4;
            // end is the last column's fourth vertex. With 3 points, end is 11, end - 3 is 8 and
            // end - 7 is 4, and the caps fill vertices 12 to 19.
            int end = ((Points.Count - 1) * 4) + 3;
            vertices[start + 0] = vertices[end];
            vertices[start + 1] = vertices[start] + startOut * 0.1f;
            vertices[start + 2] = vertices[end - 3];
            vertices[start + 3] = vertices[start + 2] + (vertices[end - 3] - vertices[end - 7]).normalized * .1f;


        }



        mesh.vertices = vertices;

    }

    /// <summary>
    /// Joins one vertex per point as a strip of PointCount - 2 triangles, so at least two points
    /// are expected. Winding alternates with parity to keep a single facing; for example, 4 points
    /// give (0,1,2) and (2,1,3).
    /// </summary>
    private void BuildTwoTwoStage(int PointCount)
    {

        int noneditableSize = 0;
        int arrSize = (PointCount) + noneditableSize;


        int VertexCount = PointCount;
        uvs = new Vector2[arrSize];
        vertices = new Vector3[arrSize];
        Mesh_Colors = new Color32[arrSize];

        triangles = new int[(VertexCount - 2) * 3];

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;

        int j = 0;
        for (int i = 2; i < VertexCount; i++)
        {
            if (i % 2 == 0)
            {
                triangles[j++] = i - 2;
                triangles[j++] = i - 1;
                triangles[j++] = i;
            }
            else
            {
                triangles[j++] = i - 1;
                triangles[j++] = i - 2;
                triangles[j++] = i;
            }

        }

        for (int i = 0; i < Mesh_Colors.Length; i++)
        {
            Mesh_Colors[i] = _Color;
        }

        mesh.triangles = triangles;

        mesh.colors32 = Mesh_Colors;
    }

    /// <summary>
    /// Joins centre and rim pairs with a quad per neighbouring pair. Wrapped, one extra pair lets
    /// the seam repeat the first point at u = 1. With 3 points and no wrap there are 10 vertices
    /// and 24 indices, and the loop writes quads starting at 0 and 2.
    /// </summary>
    private void BuildOneTwoStage(int VertexCount)
    {
        VertexCount = VertexCount + (WrapModel ? 1 : 0);

        int noneditableSize = WrapModel ? 0 : 4;
        int trisNoneditableSize = WrapModel ? 0 : 12;
        int arrSize = (VertexCount * 2) + noneditableSize;


        uvs = new Vector2[arrSize];
        vertices = new Vector3[arrSize];
        Mesh_Colors = new Color32[arrSize];

        triangles = new int[(VertexCount - 1) * 2 * 3 + trisNoneditableSize];

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;

        int start = -2;
        for (int i = 0; i < triangles.Length - trisNoneditableSize; )
        {


            start += 2;
            triangles[i + 0] = start;
            triangles[i + 1] = start + 1;
            triangles[i + 2] = start + 2;

            triangles[i + 3] = start + 1;
            triangles[i + 4] = start + 3;
            triangles[i + 5] = start + 2;

            i += 3 * 2;
        }

        for (int i = 0; i < Mesh_Colors.Length; i++)
        {
            Mesh_Colors[i] = _Color;
        }





        mesh.triangles = triangles;

        mesh.colors32 = Mesh_Colors;
    }

    /// <summary>
    /// Vertex 2i is the scanner's flattened position and vertex 2i+1 is the point, both raised 0.1.
    /// u is i / Count, so 4 points give 0, 0.25, 0.5 and 0.75; the rim's v is the span length
    /// divided by 6.
    /// </summary>
    private void UpdateOneToTwoStage(VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo> Points)
    {
        int start = 0;
        Matrix4x4 local = transform.worldToLocalMatrix;
        float cu_x = 0;
        float maxU = 1;
        Vector3 up = (Vector2.up * .1f);
        Vector3 CurrPos = transform.position;
        CurrPos.y = 0;
        int i = 0;
        for (i = 0; i < Points.Count; i++)
        {

            start = i * 2;
            cu_x = ((float)i) / ((float)Points.Count);
            cu_x = cu_x * maxU;
            vertices[start] = local.MultiplyPoint3x4(up + CurrPos);
            uvs[start].x = cu_x;
            uvs[start].y = 0;

            vertices[start + 1] = local.MultiplyPoint3x4(up + Points[i].WorldPosition);
            uvs[start + 1].x = cu_x;
            uvs[start + 1].y = Vector3.Distance(vertices[start], vertices[start + 1]) / 6f;
        }
        // After the loop, start equals 2 * Points.Count, which is the index of the extra pair
        // allocated when wrapped.
        start += 2;
        //Additional Verts

        if (WrapModel)
        {
            vertices[start] = local.MultiplyPoint3x4(up + CurrPos);
            uvs[start].x = maxU;
            uvs[start].y = 0;

            vertices[start + 1] = local.MultiplyPoint3x4(up + Points[0].WorldPosition);
            uvs[start + 1].x = maxU;
            uvs[start + 1].y = Vector3.Distance(vertices[start], vertices[start + 1]) / 6f;
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;

        // uv2 copies u and sets v to 0 for even (inner) vertices and 1 for odd (outer) ones.
        Vector2[] uvs2 = new Vector2[uvs.Length];
        for (i = 0; i < uvs2.Length; i++)
        {
            uvs2[i].x = uvs[i].x;
            uvs2[i].y = i % 2;
        }
        mesh.uv2 = uvs2;


    }

    /// <summary>
    /// Points become strip vertices raised 0.2. Even vertices get u = i / (Count / 2), using
    /// integer Count / 2, and each odd vertex reuses that u with v = 1. With 4 points, vertices 0
    /// and 1 get u 0 and vertices 2 and 3 get u 1.
    /// </summary>
    private void UpdateTwoToTwoStage(VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo> Points)
    {
        Matrix4x4 local = transform.worldToLocalMatrix;
        float cu_x = 0;
        float maxU = 1;
        Vector3 up = (Vector2.up * .2f);
        Vector3 CurrPos = transform.position;
        CurrPos.y = 0;
        int i = 0;
        for (i = 0; i < Points.Count; i++)
        {

            vertices[i] = local.MultiplyPoint3x4(up + Points[i].WorldPosition);
            if (i % 2 == 0)
            {
                cu_x = (((float)i) / ((float)(Points.Count / 2)));
                cu_x = cu_x * maxU;
                uvs[i].x = cu_x;
                uvs[i].y = 0;
            }
            else
            {
                
                uvs[i].x = cu_x;
                uvs[i].y = (float)1;
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;

        Vector2[] uvs2 = new Vector2[uvs.Length];
        for (i = 0; i < uvs2.Length; i++)
        {
            uvs2[i].x = uvs[i].x;
            uvs2[i].y = i % 2;
        }
        mesh.uv2 = uvs2;


    }

    /// <summary>
    /// Records the count first so DoUpdate treats it as current. An empty scan hides the mesh
    /// through Alpha 0 and empties the arrays, so Update(points) then returns early.
    /// </summary>
    internal void Build(int PointCount)
    {
        LastVertexCount = PointCount;
        if (PointCount == 0)
        {
            Alpha = 0;
            mesh.Clear();
            vertices = new Vector3[0];
            Mesh_Colors = new Color32[0];
            uvs = new Vector2[0];
            mesh.RecalculateBounds();
            return;
        }

        switch (Type)
        {
            case MeshType.TwoPoint:
                BuildTwoTwoStage(PointCount);
                break;
            case MeshType.OnePoint:
                BuildOneTwoStage(PointCount);
                break;
            default:
                BuildFourStage(PointCount);
                break;

        }


        // This parameterless Update is the frame method. It re-enters DoUpdate and scans again,
        // writing positions before the bounds are recalculated when the count still matches.
        Update();
        mesh.RecalculateBounds();

    }

    internal void Update(VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo> Points)
    {
        if (vertices == null || vertices.Length == 0)
        {
            return;
        }
        switch (Type)
        {
            case MeshType.TwoPoint:
                UpdateTwoToTwoStage(Points);
                break;
            case MeshType.OnePoint:
                UpdateOneToTwoStage(Points);
                break;
            default:
                UpdateFourStage(Points);
                break;

        }
    }

}
