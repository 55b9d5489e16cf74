/*
 * Edits, saves and loads a native that walks a path, whose start node is its own transform and
 * whose later nodes are in points. DrawData edits the reverse, guard and roamer flags. ToDict
 * always writes a fixed "a" value beside the node list and writes each flag only when it differs
 * from its default. FillData restores the path first, moving the transform to the first node, and
 * then the flags. Objects passed to AddTemporary are destroyed with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_NativeWalker : MonoBehaviour, IHavePoints, CustomInspector {
    public List<NodeInfo> points {
        get {
            return _points;
        }
        set {
            _points = value;
        }
    }

    public bool ReversePath {
        get {
            return _ReversePath;
        }
        set {
            _ReversePath = value;
        }
    }

    public bool IsRoamer {
        get {
            return _IsRoamer;
        }
        set {
            _IsRoamer = value;
        }
    }

    /// <summary>
    /// Fixed height reported through CustomInspector.
    /// </summary>
    public float RectHeight {
        get {
            return 225;
        }
    }

    [SerializeField]
    private bool _ReversePath = false;
    [SerializeField]
    private bool _IsRoamer = false;
    [SerializeField]
    private List<NodeInfo> _points = new List<NodeInfo>();
    /// <summary>
    /// Wait time given only to the start node that ToDict builds.
    /// </summary>
    private float InitalWaitTime = 2;

    public bool GuardAllowed = true;

    public int Dependancy {
        get {
            return -1;
        }
    }

    public static int TypeID_Static {
        get {
            return 18;
        }
    }

    public int TypeID {
        get {
            return TypeID_Static;
        }
    }

    /// <summary>
    /// Always returns false.
    /// </summary>
    public virtual bool DrawData() {

        GUI.Label(new Rect(5, 5, 200, 20), "Points: " + points.Count + " valid points");
        // The reverse toggle is disabled with an empty path, and GUI.enabled is restored before
        // the next toggles.
        GUI.enabled = points.Count > 0;
        _ReversePath = GUI.Toggle(new Rect(5, 25, 200, 25), _ReversePath, "Reverse Path");
        GUI.enabled = true;
        // When there are no path points the box shows checked and the trailing OR forces true, so
        // guarding can only be turned off once a path exists.
        GuardAllowed = GUI.Toggle(new Rect(5, 50, 200, 25), (GuardAllowed) || points.Count == 0, "Allow Guarding") || points.Count == 0;
        IsRoamer = GUI.Toggle(new Rect(5, 75, 200, 25), (IsRoamer), "Is a Roamer");
        return false;
    }

    public IDictionary ToDict() {
        Hashtable dict = new Hashtable();

        // Written on every save with the constant 512; FillData never reads this key back.
        dict.Add("a", (int)512);
        
        List<object> pts = new List<object>();

        // The start node takes the current position, the yaw truncated to whole degrees and the
        // fixed initial wait time.
        NodeInfo initialNode = new NodeInfo();
        initialNode.position = this.transform.position;
        initialNode.WaitTime = this.InitalWaitTime;
        initialNode.Rotation = (int)this.transform.eulerAngles.y;

        pts.Add(initialNode.ToDict());

        for(int i = 0; i < _points.Count; i++) {
            pts.Add(_points[i].ToDict());
        }

        // Always true, because the start node is already in pts.
        if(pts.Count > 0)
            dict.Add("p", pts);
        if(_ReversePath)
            dict.Add("r", _ReversePath);
        // "g" is written only when guarding is off and "f" only when the walker roams, so missing
        // keys mean guarding on and not a roamer.
        if(!GuardAllowed)
            dict.Add("g", GuardAllowed);
        if(IsRoamer)
            dict.Add("f", IsRoamer);

        return dict;
    }

    public void FillData(IDictionary dict) {
        if(dict.Contains("p")) {
            List<object> pts = (List<object>)dict["p"];
            List<NodeInfo> nodeinfos = new List<NodeInfo>();

            for(int i = 0; i < pts.Count; i++) {
                IDictionary pair = (IDictionary)pts[i];
                NodeInfo node = new NodeInfo();
                node.FillData(pair);
                nodeinfos.Add(node);
            }

            // The first parsed node becomes the transform, so an empty "p" list throws on index 0.
            this.transform.position = nodeinfos[0].position;
            this.transform.rotation = Quaternion.Euler(0, nodeinfos[0].Rotation, 0);
            points.Clear();

            // Nodes after the first replace the path, which mirrors ToDict putting the start node
            // first.
            for(int i = 1; i < nodeinfos.Count; i++) {
                points.Add(nodeinfos[i]);
            }
        }
        // The flag keys must hold boxed bools; a missing key keeps the current value.
        if(dict.Contains("r")) {
            _ReversePath = (bool)dict["r"];
        }
        if(dict.Contains("g")) {
            GuardAllowed = (bool)dict["g"];
        }
        if(dict.Contains("f")) {
            IsRoamer = (bool)dict["f"];
        }
    }

    public string IconName {
        get {
            return "Native";
        }
    }

    public List<Object> Temporaries = new List<Object>();
    public void AddTemporary(Object o) {
        Temporaries.Add(o);
    }

    /// <summary>
    /// Destroys immediately every object registered through AddTemporary.
    /// </summary>
    public void OnDestroy() {
        for(int i = 0; i < Temporaries.Count; i++) {
            DestroyImmediate(Temporaries[i]);
        }
    }

    Transform IHavePoints.transform {
        get {
            return this.transform;
        }
    }

    GameObject IHavePoints.gameObject {
        get {
            return this.gameObject;
        }
    }
}
