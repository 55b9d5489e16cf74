/*
 * Saves and loads a fixed native placement whose only option is a button that turns it a quarter
 * turn. ToDict writes the position truncated to whole units and the yaw as a whole number when it
 * is nonzero. FillData parses both back. The preview placement, dependency and type id are
 * constants, and objects passed to AddTemporary are destroyed with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Native : MonoBehaviour, IHandleCustom, ICustomPreview, CustomInspector {
    /// <summary>
    /// Constant preview offset and scale values handed to ICustomPreview callers.
    /// </summary>
    public Vector3 PreviewPosition {
        get {
            return new Vector3(12.0f, 0.5f, 12.0f);
        }
    }

    public Vector3 PreviewScale {
        get {
            return new Vector3(24, 24, 24);
        }
    }

    public float RectHeight {
        get {
            return 25;
        }
    }

    public void DrawTools(bool Selected) {

    }

    public int Dependancy {
        get {
            return 1024;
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

    public virtual bool DrawData() {
        // Each click turns the object 90 degrees about its Y axis, so four clicks bring it back to
        // where it started.
        if(GUI.Button(new Rect(5, 5, 200, 20), "Rotate")) {
            transform.Rotate(0, 90, 0);
        }

        return false;
    }

    public IDictionary ToDict() {
        Hashtable dict = new Hashtable();

        // Each coordinate is cast to int, truncating toward zero, so 2.9 is saved as 2.
        dict.Add("p", new List<object>() { (int)transform.position.x, (int)transform.position.y, (int)transform.position.z });
        // The yaw is skipped when it is 0 and cast to int otherwise, for example 270.0 is saved as
        // 270.
        if(transform.eulerAngles.y != 0)
            dict.Add("r", (int)transform.eulerAngles.y);

        return dict;
    }

    public void FillData(IDictionary dict) {
        if(dict.Contains("p")) {
            List<object> pos = (List<object>)dict["p"];
            // Parsing each ToString result accepts ints, floats or numeric strings; the list needs
            // at least three entries.
            transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
        }
        if(dict.Contains("r")) {
            // Sets eulerAngles directly, so pitch and roll are reset to 0.
            transform.eulerAngles = new Vector3(0, float.Parse(dict["r"].ToString()), 0);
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
