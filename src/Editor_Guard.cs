/*
 * Edits, saves and loads a stationary guard placement that holds one position, one yaw and a mask
 * of allowed guard identities. DrawData rebuilds the mask from four toggles on each call. ToDict
 * stores the transform as a single node and writes the mask only when it differs from Default, and
 * FillData reads both back. Dependancy turns the mask into a flag set that the level generator's
 * table looks up, and objects passed to AddTemporary are destroyed with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Guard : MonoBehaviour, CustomInspector {
    /// <summary>
    /// Starts equal to Default, so a loaded dict with no "a" key leaves all four identities
    /// allowed.
    /// </summary>
    private EnemyIdentity AllowedIdentitiesMask = EnemyIdentity.Hunter | EnemyIdentity.Camouflage | EnemyIdentity.Heavy | EnemyIdentity.Trooper;
    private const EnemyIdentity Default = EnemyIdentity.Hunter | EnemyIdentity.Camouflage | EnemyIdentity.Heavy | EnemyIdentity.Trooper;

    public float RectHeight {
        get {
            return 120;
        }
    }

    /// <summary>
    /// If Hunter is allowed, the result is -1 straight away. Otherwise the dependency flags of
    /// every identity whose bits are all in the mask and that has an entry in the map are ORed
    /// together; for example, Trooper and Heavy give the OR of their two mapped values, and -1 if
    /// neither is mapped.
    /// </summary>
    public int Dependancy {
        get {
            int dependancy = 0;

            if((AllowedIdentitiesMask & EnemyIdentity.Hunter) == EnemyIdentity.Hunter) {
                return -1;
            }
            else {
                int[] identities = System.Enum.GetValues(typeof(EnemyIdentity)) as int[];
                for(int i = 0; i < identities.Length; i++) {
                    if((AllowedIdentitiesMask & (EnemyIdentity)identities[i]) == (EnemyIdentity)identities[i]) {
                        if(LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy.ContainsKey((EnemyIdentity)identities[i])) {
                            dependancy = dependancy | ((int)LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy[(EnemyIdentity)identities[i]]);
                        }
                    }
                }
                // A mask with nothing mapped, including the empty mask left when every box is
                // unticked, also gives -1.
                if(dependancy == 0) {
                    dependancy = -1;
                }
                return dependancy;
            }
        }
    }

    public static int TypeID_Static {
        get {
            return 5;
        }
    }

    public int TypeID {
        get {
            return TypeID_Static;
        }
    }

    public virtual bool DrawData() {
        // The mask is rebuilt from the toggles each draw.
        EnemyIdentity allowedIdentitiesMask = this.AllowedIdentitiesMask;
        this.AllowedIdentitiesMask = (EnemyIdentity)0;
        if(GUI.Toggle(new Rect(5, 5, 200, 25), (allowedIdentitiesMask & EnemyIdentity.Trooper) == EnemyIdentity.Trooper, "Allow Foot Soldier")) {
            this.AllowedIdentitiesMask |= EnemyIdentity.Trooper;
        }
        if(GUI.Toggle(new Rect(5, 25, 200, 25), (allowedIdentitiesMask & EnemyIdentity.Camouflage) == EnemyIdentity.Camouflage, "Allow Camouflage")) {
            this.AllowedIdentitiesMask |= EnemyIdentity.Camouflage;
        }
        if(GUI.Toggle(new Rect(5, 50, 200, 25), (allowedIdentitiesMask & EnemyIdentity.Heavy) == EnemyIdentity.Heavy, "Allow Heavy")) {
            this.AllowedIdentitiesMask |= EnemyIdentity.Heavy;
        }
        if(GUI.Toggle(new Rect(5, 75, 200, 25), (allowedIdentitiesMask & EnemyIdentity.Hunter) == EnemyIdentity.Hunter, "Allow Hunter")) {
            this.AllowedIdentitiesMask |= EnemyIdentity.Hunter;
        }
        // Always returns false.
        return false;
    }

    public IDictionary ToDict() {
        Hashtable retVal = new Hashtable();
        // Unlike the path-based editors, "p" holds one node dictionary rather than a list, with a
        // fixed wait time of 2 and the yaw truncated to whole degrees.
        NodeInfo info = new NodeInfo();
        info.position = transform.position;
        info.Rotation = (int)transform.rotation.eulerAngles.y;
        info.WaitTime = 2;
        retVal.Add("p", info.ToDict());
        // Leaving out the default mask keeps the saved data short; FillData relies on the field
        // initializer to bring it back.
        if(AllowedIdentitiesMask != Default) {
            retVal.Add("a", (int)AllowedIdentitiesMask);
        }
        return retVal;
    }

    public void FillData(IDictionary dict) {
        if(dict.Contains("p")) {
            // "p" must be a single node dictionary here; if it is not, "as" gives null, and that
            // null is passed to NodeInfo.FillData.
            IDictionary data = dict["p"] as IDictionary;
            NodeInfo info = new NodeInfo();
            info.FillData(data);
            transform.position = info.position;
            transform.rotation = Quaternion.Euler(0, info.Rotation, 0);
        }
        if(dict.Contains("a")) {
            // Parsing through ToString accepts a boxed number or a numeric string.
            AllowedIdentitiesMask = (EnemyIdentity)int.Parse(dict["a"].ToString());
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
