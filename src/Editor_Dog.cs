/*
 * Edits, saves and loads a dog placement that follows a path: the object's own position and yaw
 * form the path's start node, and the points list holds the nodes after it. DrawData draws
 * immediate-mode controls for the reverse flag and the two allowed dog identities, rebuilding the
 * identity mask on each call. ToDict writes the start node, path, reverse flag and mask under
 * short keys, and FillData reads the same keys back and moves the transform to the first node.
 * Objects passed to AddTemporary are destroyed along with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Dog : MonoBehaviour, IHavePoints, CustomInspector {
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

    public float RectHeight {
        get {
            return 150;
        }
    }

    [SerializeField]
    private bool _ReversePath = false;
    [SerializeField]
    private List<NodeInfo> _points = new List<NodeInfo>();
    /// <summary>
    /// Wait time stamped on the generated start node in ToDict; nothing here edits it, and loaded
    /// nodes keep their own wait times.
    /// </summary>
    private float InitalWaitTime = 2;

    /// <summary>
    /// FillData can load any bits here, but the next DrawData keeps only NativeDog and SocksDog.
    /// </summary>
    private EnemyIdentity AllowedIdentitiesMask = EnemyIdentity.NativeDog | EnemyIdentity.SocksDog;
    private const EnemyIdentity Default = EnemyIdentity.NativeDog | EnemyIdentity.SocksDog;

    /// <summary>
    /// Goes through every EnemyIdentity value and ORs in the dependency flag of each one whose bits
    /// are all set in the mask and that has an entry in the generator's map. If the mask is
    /// NativeDog alone and only NativeDog is mapped, the result is that single flag.
    /// </summary>
    public int Dependancy {
        get {
            int dependancy = 0;
            int[] identities = System.Enum.GetValues(typeof(EnemyIdentity)) as int[];
            for(int i = 0; i < identities.Length; i++) {
                if((AllowedIdentitiesMask & (EnemyIdentity)identities[i]) == (EnemyIdentity)identities[i]) {
                    if(LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy.ContainsKey((EnemyIdentity)identities[i])) {
                        dependancy = dependancy | ((int)LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy[(EnemyIdentity)identities[i]]);
                    }
                }
            }
            // If no allowed identity has a mapped dependency, the result is -1 rather than 0.
            if(dependancy == 0) {
                dependancy = -1;
            }
            return dependancy;
        }
    }

    public static int TypeID_Static {
        get {
            return 4;
        }
    }

    public int TypeID {
        get {
            return TypeID_Static;
        }
    }

    public virtual bool DrawData() {

        GUI.Label(new Rect(5, 5, 200, 20), "Points: " + points.Count + " valid points");
        // Greys out the reverse toggle when there are no path points; GUI.enabled is set back to
        // true so the identity toggles stay usable.
        GUI.enabled = points.Count > 0;
        _ReversePath = GUI.Toggle(new Rect(5, 25, 200, 25), _ReversePath, "Reverse Path");
        GUI.enabled = true;

        // The old mask decides which boxes appear checked, and the field is cleared so that only
        // the boxes still ticked after this draw add their bits back.
        EnemyIdentity allowedIdentitiesMask = this.AllowedIdentitiesMask;
        this.AllowedIdentitiesMask = (EnemyIdentity)0;

        if(GUI.Toggle(new Rect(5, 50, 200, 25), (allowedIdentitiesMask & EnemyIdentity.NativeDog) == EnemyIdentity.NativeDog, "Allow Native Dog")) {
            this.AllowedIdentitiesMask = this.AllowedIdentitiesMask | EnemyIdentity.NativeDog;
        }

        if(GUI.Toggle(new Rect(5, 75, 200, 25), (allowedIdentitiesMask & EnemyIdentity.SocksDog) == EnemyIdentity.SocksDog, "Allow Socks Dog")) {
            this.AllowedIdentitiesMask = this.AllowedIdentitiesMask | EnemyIdentity.SocksDog;
        }

        // Always returns false.
        return false;
    }

    public IDictionary ToDict() {
        Hashtable dict = new Hashtable();

        List<object> pts = new List<object>();

        // The start node is built from the live transform: position as is, yaw truncated to whole
        // degrees (e.g. 89.9 becomes 89), plus the fixed initial wait time.
        NodeInfo initialNode = new NodeInfo();
        initialNode.position = this.transform.position;
        initialNode.WaitTime = this.InitalWaitTime;
        initialNode.Rotation = (int)this.transform.eulerAngles.y;

        pts.Add(initialNode.ToDict());

        for(int i = 0; i < _points.Count; i++) {
            pts.Add(_points[i].ToDict());
        }

        // pts always holds at least the start node, so "p" is always written.
        if(pts.Count > 0)
            dict.Add("p", pts);
        if(_ReversePath)
            dict.Add("r", _ReversePath);
        // The mask is written on every save, even when it equals Default.
        dict.Add("a", (int)AllowedIdentitiesMask);

        return dict;
    }

    /// <summary>
    /// Keys that are absent leave the current values unchanged; "r" must hold a boxed bool for the
    /// cast to succeed.
    /// </summary>
    public void FillData(IDictionary dict) {
        if(dict.Contains("r")) {
            _ReversePath = (bool)dict["r"];
        }

        if(dict.Contains("p")) {
            List<object> pts = (List<object>)dict["p"];
            List<NodeInfo> nodeinfos = new List<NodeInfo>();

            for(int i = 0; i < pts.Count; i++) {
                IDictionary pair = (IDictionary)pts[i];
                NodeInfo node = new NodeInfo();
                node.FillData(pair);
                nodeinfos.Add(node);
            }

            // Index 0 is read without a check, so a "p" list must hold at least one node; that
            // node becomes the transform rather than a path point.
            this.transform.position = nodeinfos[0].position;
            this.transform.rotation = Quaternion.Euler(0, nodeinfos[0].Rotation, 0);
            // The path is replaced only when "p" is present, and nodes 1 onward become the new
            // points.
            points.Clear();

            for(int i = 1; i < nodeinfos.Count; i++) {
                points.Add(nodeinfos[i]);
            }
        }

        if(dict.Contains("a")) {
            // Going through ToString lets "a" arrive as a boxed number or as a numeric string.
            AllowedIdentitiesMask = (EnemyIdentity)int.Parse(dict["a"].ToString());
        }
    }

    public string IconName {
        get {
            return "Dog";
        }
    }

    public List<Object> Temporaries = new List<Object>();
    public void AddTemporary(Object o) {
        Temporaries.Add(o);
    }

    /// <summary>
    /// Every object registered through AddTemporary is destroyed immediately along with this
    /// component.
    /// </summary>
    public void OnDestroy() {
        for(int i = 0; i < Temporaries.Count; i++) {
            DestroyImmediate(Temporaries[i]);
        }
    }

    /// <summary>
    /// The explicit interface members return this component's own transform and GameObject.
    /// </summary>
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
