/*
 * Saves and loads a single secret placement, with position and yaw only. ToDict writes the
 * position truncated to whole units and the yaw only when it is nonzero. FillData parses both
 * back. There are no options, and objects passed to AddTemporary are destroyed with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Secret : MonoBehaviour, IHandleCustom, CustomInspector {
    public float RectHeight {
        get {
            return 150;
        }
    }

    public void DrawTools(bool Selected) {

    }

    public int Dependancy {
        get {
            return -1;
        }
    }

    public static int TypeID_Static {
        get {
            return 12;
        }
    }

    public int TypeID {
        get {
            return TypeID_Static;
        }
    }

    /// <summary>
    /// Shows a fixed label and always returns false.
    /// </summary>
    public virtual bool DrawData() {
        GUI.Label(new Rect(5, 5, 200, 20), "No Options available for Secrets");
        return false;
    }

    public IDictionary ToDict() {
        Hashtable dict = new Hashtable();

        // Coordinates are cast to int, truncating toward zero, so -0.8 is saved as 0.
        dict.Add("p", new List<object>() { (int)transform.position.x, (int)transform.position.y, (int)transform.position.z });
        // The yaw is saved as a float and left out at 0, so a missing "r" means no rotation.
        if(transform.eulerAngles.y != 0)
            dict.Add("r", transform.eulerAngles.y);

        return dict;
    }

    public void FillData(IDictionary dict) {
        if(dict.Contains("p")) {
            List<object> pos = (List<object>)dict["p"];
            // Parsing each ToString result accepts boxed ints, floats or numeric strings; the list
            // needs at least three entries.
            transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
        }
        if(dict.Contains("r")) {
            // Only the yaw is restored, and pitch and roll become 0.
            transform.rotation = Quaternion.Euler(0, float.Parse(dict["r"].ToString()), 0);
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
}
