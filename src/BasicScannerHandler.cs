/*
 * Each frame, casts rays from the object's position through an EdgeScanner, limited to a cone of
 * Angle degrees around the flat forward direction, and passes the ordered result points to
 * overridable mesh hooks. Start creates the scanner with two callbacks: ValidScanPoint filters
 * rays to the cone and IsPointValid picks which hit along a ray is kept. Update refreshes the
 * cached forward, the two cone-edge rays and the cone cosine before scanning, because
 * ValidScanPoint reads them during the scan. BuildMesh runs only when the point count changes,
 * UpdateMesh runs every frame, and the base UpdateMesh only draws debug lines.
 */
using UnityEngine;
using System;

public class BasicScannerHandler : MonoBehaviour
{
    EdgeScanner.BetterList<EdgeScanner.Double2> AdditionalRays = new EdgeScanner.BetterList<EdgeScanner.Double2>();
    EdgeScanner Generator;
    DORBEDEX_SortedList<EdgeScanner.Point, double> PointList = new DORBEDEX_SortedList<EdgeScanner.Point, double>(DORBEDEX_SortedList<EdgeScanner.Point, double>.SortOrder.Acending);
    public DORBEDEX_Tools.GroundLayer Layer;
    float CalculatedAngle;
    Vector2 CacheForward;

    int LastVertexCount;

    internal Color32[] Mesh_Colors = new Color32[0];
    private Color32 _Color = Color.white;

    Mesh _mesh;
    /// <summary>
    /// Created on first access, so OnDestroy destroys it only if something asked for it.
    /// </summary>
    internal Mesh mesh { get { if (!_mesh) _mesh = new Mesh(); return _mesh; } }
    internal Vector2[] uvs;
    internal Vector3[] vertices;
    internal int[] triangles;
    /// <summary>
    /// Only exactly 360 counts, which the clamped Angle setter can produce; then no edge rays are
    /// added and ValidScanPoint accepts every ray.
    /// </summary>
    internal bool WrapMesh { get { return Angle == 360; } }

    private float _Radius = 24;
    private float _DeadZone;
    private float _Alpha = 1;
    private float _Angle = 110;

    public Color TintColor
    {
        get { return _Color; }
        set
        {
            _Color = value;
            // Alpha reads this field, so setting the tint keeps Alpha in step with the colour's
            // alpha.
            _Alpha = value.a;

            if (mesh)
            {
                // Colours are written only once a subclass has sized Mesh_Colors to the vertex
                // array, since the mesh takes one colour per vertex.
                if (Mesh_Colors == null || vertices == null || Mesh_Colors.Length != vertices.Length)
                    return;

                for (int i = 0; i < Mesh_Colors.Length; i++)
                {
                    Mesh_Colors[i] = _Color;
                }
                try
                {
                    mesh.colors32 = Mesh_Colors;
                }
                catch (Exception)
                {
                    Debug.LogError("Happened Again " + Mesh_Colors + ":" + vertices + ":" + Mesh_Colors.Length + ":" + vertices.Length);
                }
            }
        }
    }
    public float Radius
    {
        get { return _Radius; }
        set { _Radius = value; }
    }
    public float DeadZone
    {
        get { return _DeadZone; }
        set { _DeadZone = value; }
    }
    public float Alpha
    {
        get { return _Alpha; }
        set
        {
            if (_Alpha != value)
            {
                // Goes through TintColor so the new alpha reaches every vertex colour; unchanged
                // values skip that work.
                Color c = TintColor;
                c.a = value;
                TintColor = c;
            }
        }
    }
    public float Angle
    {
        get { return _Angle; }
        set
        {
            value = Mathf.Clamp(value, 0, 360);
            bool pa = WrapMesh;
            _Angle = value;
            // Switching into or out of the full circle zeroes LastVertexCount, so the next Update
            // calls BuildMesh even if the point count is the same.
            if (pa != WrapMesh)
                LastVertexCount = 0;
            CreateAdditionalRays();
        }
    }
    /// <summary>
    /// Static, so it is shared by all handlers; the first Update after it is set does the rebuild
    /// and clears it for the rest.
    /// </summary>
    public static bool RebuildFlag = true;

    void OnDestroy()
    {
        if (_mesh)
            Destroy(_mesh);
    }

    // Use this for initialization
    void Start()
    {
        Generator = new EdgeScanner(ValidScanPoint, IsPointValid);

        MeshFilter fi = GetComponent<MeshFilter>();
        if (!fi)
            fi = gameObject.AddComponent<MeshFilter>();

        fi.mesh = mesh;

        if (!GetComponent<MeshRenderer>())
            gameObject.AddComponent<MeshRenderer>();

        CreateAdditionalRays();
    }
    EdgeScanner.BetterList<EdgeScanner.Point> temp;
    // Update is called once per frame
    void Update()
    {
        if (RebuildFlag)
        {
            RebuildFlag = false;
            EdgeScanner.Config.UpdateBoxes(ref LG_V3.LevelGenerator.CurrentLevelData.CollisionMask, 4);
        }

        PointList.Clear();

        // Debug path: pauses the editor and tests one point instead of scanning, but FinalizeList
        // and the mesh hooks still run below.
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            Debug.Break();
            EdgeScanner.Config.DrawBoxes();
            Generator.TestPoint(transform.position, new Vector3(16, 0, 24), Radius);
        }
        else
        {

            CacheForward = new Vector2(transform.forward.x, transform.forward.z);
            CreateAdditionalRays();
            // Rotating forward toward back by half the angle and dotting with forward gives
            // cos(Angle/2); for 110 degrees that is cos 55 ≈ 0.574, the threshold ValidScanPoint
            // compares against.
            CalculatedAngle = Vector3.Dot(Quaternion.RotateTowards(Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.back), _Angle / 2f) * Vector3.forward, Vector3.forward);

            Generator.BasicEdgeScan(Radius, transform.position);
            // The two edge rays are cast on top of the basic scan so the cone's boundaries are
            // always sampled.
            for (int i = 0; i < AdditionalRays.Count; i++)
                Generator.RunRay(Radius, transform.position, AdditionalRays[i]);
        }

        temp = Generator.FinalizeList(new EdgeScanner.Double2(transform.position.x, transform.position.z));

        // Mesh arrays are rebuilt only when the number of points changes; otherwise only their
        // contents are refreshed.
        if (LastVertexCount != temp.Count)
        {
            LastVertexCount = temp.Count;
            BuildMesh(LastVertexCount);
        }
        UpdateMesh(ref temp);
    }

    public virtual void OnUpdate() { }

    public virtual void BuildMesh(int VertexCount)
    {

    }

    public virtual void UpdateMesh(ref EdgeScanner.BetterList<EdgeScanner.Point> Points)
    {

        for (int i = 0; i < Points.Count; i++)
        {
            // Shade runs from 0 toward 1 across the list, so the drawn lines show the point order
            // from dark to light.
            float v = (float)i / (float)Points.Count;
            Debug.DrawLine(transform.position, Points[i].Position.World, new Color(v, v, v));
        }
    }

    bool ValidScanPoint(EdgeScanner.ScannerRay r)
    {
        if (_Angle == 360) return true;
        // A ray is inside the cone when its dot with the flat forward is at least the cosine of
        // half the angle (less a small tolerance, so the edge rays on the boundary pass).
        return Vector2.Dot(CacheForward, (Vector2)r.Direction) >= CalculatedAngle - 1e-5f;
    }
    /// <summary>
    /// Walks the hits in list order and emits points through AddPoint. A hit whose distance equals
    /// the previous one ends the walk with nothing more added; as LastHit starts at 0, a first hit
    /// at distance 0 does too. A positive-type hit that is not a destination is added and ends the
    /// walk; a destination is added and ends it unless it is a corner, letting the ray continue
    /// past corners. If the loop runs out, the last hit is added.
    /// </summary>
    void IsPointValid(ref DORBEDEX_SortedList<EdgeScanner.Point, double> Hits, Action<EdgeScanner.Point> AddPoint)
    {
        double LastHit = 0;
        foreach (var hit in Hits)
        {
            if (LastHit == hit.Distance)
                return;

            LastHit = hit.Distance;

            if (hit.Type > 0)
            {
                if (!hit.isDestination )
                {
                    AddPoint(hit);
                    return;
                } 
                else
                {
                    AddPoint(hit);
                    if (!hit.isCorner)
                    {
                        return;
                    }
                }

            }
        }
        AddPoint(Hits.Last);
    }
    /// <summary>
    /// Builds two unit directions at yaw minus and plus half the angle. Atan2(x, z) gives the yaw
    /// from +Z toward +X, and sin/cos turn it back into (x, z). Example: forward (0, 1) and Angle
    /// 90 give yaw 0 and rays (-0.707, 0.707) and (0.707, 0.707). Before the first Update
    /// CacheForward is zero, Atan2 returns 0, and the rays sit around +Z.
    /// </summary>
    void CreateAdditionalRays()
    {
        AdditionalRays.Clear();
        if (!WrapMesh)
        {
            double Rad = Angle * Mathf.Deg2Rad;
            double x1 = -(Rad / 2);

            double Yaw = Mathf.Atan2(CacheForward.x, CacheForward.y);

            AdditionalRays.Add(new EdgeScanner.Double2(Mathf.Sin((float)(x1 + Yaw)), Mathf.Cos((float)(x1 + Yaw))));
            AdditionalRays.Add(new EdgeScanner.Double2(Mathf.Sin((float)(-x1 + Yaw)), Mathf.Cos((float)(-x1 + Yaw))));
        }
    }
}
