/*
 * Places small blocking scenery and ducking spots during level generation, then builds each one's
 * art in the level scene. The static PreProccessData runs first on the level record: it rolls a
 * size tier, lowers it until art exists, marks the pathing grid and writes the chosen subfolder,
 * tier and variant into the dictionary. EnvironmentPass later reads those keys back and checks
 * that the pathing cell still holds a SmallBlocker. It registers the object under its I_id, loads
 * the matching prefab asynchronously and runs any nested environment passes on it. OnDestroy
 * removes the registration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LG_V3;

public class SmallBlocker : MonoBehaviour, IHaveID, iEnvironmentPass
{
    /// <summary>
    /// Indexed by the "t" type value; EnvironmentPass leaves only the entry whose index equals that
    /// type active.
    /// </summary>
    public GameObject[] TypeToBlocks;
    private int type;
    public bool isDucker;
    public List<Vector3> SnapPositions = new List<Vector3>();

    public int I_ID { get; private set; }
    GameObject IHaveID.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }

    public void Start()
    {
        // Only adds a default smash palette when neither this object nor its children already
        // carry a SmashableColorLink.
        if (!GetComponentInChildren<SmashableColorLink>())
        {
            SmashableColorLink tmp = gameObject.AddComponent<SmashableColorLink>();
            tmp.colors = new Color[5]
                                    {
                                        new Color32(95, 108, 61, 255),
                                        new Color32(92, 115, 67, 255),
                                        new Color32(111, 69, 50, 255),
                                        new Color32(146, 130, 112, 255),
                                        new Color32(58, 70, 33, 255)
                                    };
        }
    }

    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    public static void PreProccessData(Matrix4x4 transform, System.Collections.IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        // Rolls the size tier: below 80 gives Type1, 80 to 94 gives Type2, and anything higher
        // gives Type3.
        int rand = LBF_Tools.Range(Data.Random, 0, 100);
        int MaxType = 1;
        if (rand < 80) MaxType = 1;
        else if (rand < 95) MaxType = 2;
        else MaxType = 3;

        var ducker = false;
        //Ducker
        if (dict.Contains("u"))
        {
            ducker = true;
        }

        var type = 1;
        if (dict.Contains("t"))
        {
            // Type 1 is used when the "t" key is missing; a value outside 0 to 4 leaves the
            // subfolder empty.
            type = int.Parse(dict["t"].ToString());
        }

        var subfilder = string.Empty;
        switch (type)
        {
            case 0:
                subfilder = "L";
                break;
            case 1:
                subfilder = "S";
                break;
            case 2:
                subfilder = "I";
                break;
            case 3:
                subfilder = "M";
                break;
            case 4:
                subfilder = "M2";
                break;
        }

        var ResourceName = !ducker ? "Blocker" : "Ducker";


        // Steps the tier down while its folder has no assets, e.g. a roll of 97 picks Type3, and
        // an empty Type3 folder falls back to Type2. Type1 is never checked here.
        while (MaxType > 1 && ResourceSummary.GetMaxCount("Prefabs/Environment/" + Data.LandID + "/Small/" + subfilder + "/" + ResourceName + "/Type" + MaxType) < 1)
        {
            MaxType--;
        }
        var MaxVariants = ResourceSummary.GetMaxCount("Prefabs/Environment/" + Data.LandID + "/Small/" + subfilder + "/" + ResourceName + "/Type" + MaxType);
        // Returning before "s" is written makes EnvironmentPass destroy this blocker later.
        if (MaxVariants < 1)
            return;

        // Marks the cell under the local point (0.5, 0, 0.5) as blocked. Type 4 also marks a
        // second cell 8 units further along local z.
        LevelGenerator.ModifyPathingMask(transform.MultiplyPoint3x4(new Vector3(0.5f, 0f, 0.5f)), GroundType.SmallBlocker, Data);
        if (type == 4)
        {
            LevelGenerator.ModifyPathingMask(transform.MultiplyPoint3x4(new Vector3(0.5f, 0f, 8.5f)), GroundType.SmallBlocker, Data);
        }

        var Small = Data.GetGenObject<Dictionary<string, List<int>>>("Small");
        var id = 0;

        var key = subfilder + "/" + ResourceName + "/Type" + MaxType;

        // Keeps a pool of unused variant indices per folder key, shared across the level through
        // GetGenObject, so variants don't repeat until all have been used; an empty pool is
        // refilled with 0 to MaxVariants-1.
        if (!Small.ContainsKey(key)) Small.Add(key, new List<int>());
        if (Small[key].Count == 0) for (int q = 0; q < MaxVariants; q++) Small[key].Add(q);
        id = LBF_Tools.Range(Data.Random, 0, Small[key].Count);
        id = Small[key][id];
        Small[key].Remove(id);
        // Shifts to a 1-based number because asset names are formatted with "D3", e.g. pool index
        // 0 becomes "001".
        id++;

        dict.Add("s", subfilder);
        dict.Add("d", MaxType);
        dict["i"] = id;
    }

    public System.Collections.IEnumerator EnvironmentPass(string LandID, System.Collections.IDictionary Data)
    {
        Vector3 Center = transform.TransformPoint(new Vector3(0.5f, 0f, 0.5f));
        LevelGenerator.TableCoordinate TC = LevelGenerator.TableCoordinate.FromWorld(Center, -1, -1);
        // Destroys the blocker if its centre cell is no longer marked SmallBlocker, or if
        // PreProccessData found no art and never wrote "s".
        if (LevelGenerator.CurrentLevelData.GroundData_PathingMask[TC.row, TC.column] != GroundType.SmallBlocker
            || !Data.Contains("s"))
        {
            Destroy(gameObject);
            yield break;
        }

        var SubFolder = Data["s"].ToString();
        var id = int.Parse(Data["i"].ToString());
        var TypeID = int.Parse(Data["d"].ToString());
        I_ID = int.Parse(Data["I_id"].ToString());
        // Registration must come after the early exits; OnDestroy removes this I_ID again.
        LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);

        type = 1;
        if (Data.Contains("t")) type = int.Parse(Data["t"].ToString());

        isDucker = false;
        if (Data.Contains("u"))
        {
            isDucker = true;
        }

        for (int i = 0; i < TypeToBlocks.Length; i++)
        {
            TypeToBlocks[i].SetActive(i == type);
        }


        var rr = Resources.LoadAsync<GameObject>("Prefabs/Environment/" + LandID + "/Small/"
                                                                            + SubFolder + "/"
                                                                            + (!isDucker ? "Blocker" : "Ducker") + "/Type"
                                                                            + TypeID + "/" + id.ToString("D3"));
        yield return rr;

        if (!rr.asset)
        {
            Debug.LogError("Prefabs/Environment/" + LandID + "/Small/"
                                                                            + SubFolder + "/"
                                                                            + (!isDucker ? "Blocker" : "Ducker") + "/Type"
                                                                            + TypeID + "/" + id.ToString("D3"));
            Destroy(gameObject);
            yield break;
        }

        GameObject go = ((GameObject)(Instantiate(rr.asset) as GameObject));
        // Keeps the prefab's own rotation so it can be restored as a local rotation after
        // parenting; SetParent keeps the world rotation and changes the local one.
        Vector3 ueler = go.transform.eulerAngles;
        go.transform.SetParent(transform);
        Vector3 pos = new Vector3(4, 0, 4);
        if (type == 4)
        {
            // Type 4 covers the two cells marked in PreProccessData, so its art is shifted further
            // along z.
            pos = new Vector3(4, 0, 8);
        }
        go.transform.localPosition = pos;
        go.transform.localEulerAngles = ueler;

        // 0 shows the Normal variant and 1 shows the Socks variant; any other result leaves both
        // hidden.
        int state = LevelGenerator.RandomGenerator.GetFirst<int>("SocksEnv", LevelGenerator.CurrentLevelData.GeneratedNotoriety + 1, LevelGenerator.CurrentLevelData.Random, null, null);
        EnvironmentData ed = go.GetComponent<EnvironmentData>();
        if (ed)
        {
            ed.Normal.SetActive(state == 0);
            ed.Socks.SetActive(state == 1);
        }
        var interfaces = LBF_Tools.GetInterfaces<iEnvironmentPass>(go);
        for (int i = 0; i < interfaces.Count; i++)
        {
            var en = ((iEnvironmentPass)interfaces[i]).EnvironmentPass(LandID, Data);
            while (en.MoveNext())
            {
                // Reports progress as the index of the nested pass divided by their count, once
                // for each step that pass takes.
                yield return (float)i / (float)interfaces.Count;
            }
        }
    }
}
