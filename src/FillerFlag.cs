/*
 * Places decorative filler prefabs in two stages. SetupBlocker runs during generation: it picks a
 * prefab variant and rotation for a filler footprint and rewrites the placement dictionary into
 * short keys. EnvironmentPass later reads those keys, loads the prefab from Resources and places
 * it under this object. Variants come from a per-folder pool kept in the level data, so none
 * repeats until the pool runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using UnityEngine;

public class FillerFlag : MonoBehaviour, iEnvironmentPass
{
    public static void SetupBlocker(Matrix4x4 transform, IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        string FB;
        // "b" selects the Background or Foreground subfolder.
        bool bg = (bool)dict["b"];
        if (bg)
            FB = "Background";
        else
            FB = "Foreground";

        float rot = 0;       
        int x = Convert.ToInt32(dict["x"]);
        int y = Convert.ToInt32(dict["y"]);
        int Type = Convert.ToInt32(dict["t"]);           
        // Each grid unit is 8 world units, so a 3x2 filler is centred at (12, 0, 8).
        Vector3 Centre = new Vector3(x * 8 / 2f, 0, y * 8 / 2f);
        // Smaller side first, so 2x3 and 3x2 footprints share one folder of prefabs.
        string Path = Mathf.Min(y, x) + "x" + Mathf.Max(y, x);
        if (x == y)
        {
            // Square footprints take any multiple of 90 degrees.
            rot = LBF_Tools.Range(Data.Random, 0, 4) * 90;
        }
        else
        {
            // Non-square ones turn 0 or 180 degrees, plus 90 when y exceeds x, since both
            // orientations use the same folder.
            rot = LBF_Tools.Range(Data.Random, 0, 2) * 180;
            if (y > x)
                rot += 90;
        }

        // Number of variants the resource summary records for this folder.
        int Max = ResourceSummary.GetMaxCount("Prefabs/Environment/" + Data.LandID + "/Fillers/" + Path + "/" + FB + "/Type" + Type);
        var list = Data.GetGenObject<Dictionary<string, List<int>>>("Filler");
        string PathKeyA = Path + "/" + FB + "/Type" + Type;
        if (!list.ContainsKey(PathKeyA))
        {
            list.Add(PathKeyA, new List<int>());
        }
        int rin = 0;
        // An empty pool is refilled with 0 to Max-1, so each variant is used once before any
        // repeats.
        if (list[PathKeyA].Count == 0)
        {
            for (int o = 0; o < Max; o++)
            {
                list[PathKeyA].Add(o);
            }
        }
        rin = LBF_Tools.Range(Data.Random, 0, list[PathKeyA].Count);
        rin = list[PathKeyA][rin];
        // Removing by value is exact because pool entries are unique.
        list[PathKeyA].Remove(rin);

        // Prefab names are 1-based: index 6 becomes 7 and loads as "007" through the D3 format in
        // EnvironmentPass.
        rin += 1;
        // The input keys are replaced by the ones EnvironmentPass reads.
        dict.Clear();
        dict.Add("c", new List<object>() { Centre.x, Centre.y, Centre.z });
        dict.Add("f", FB);
        dict.Add("p", Path);
        dict.Add("t", Type);
        dict.Add("i", rin);
        dict.Add("r", rot);

    }
    public System.Collections.IEnumerator EnvironmentPass(string LandID, IDictionary Data)
    {

        string Path = "Prefabs/Environment/" + LandID + "/Fillers/" + Data["p"].ToString() + "/" + Data["f"].ToString() + "/Type" + Data["t"].ToString() + "/" + int.Parse(Data["i"].ToString()).ToString("D3");
        ResourceRequest rr = Resources.LoadAsync<GameObject>(Path);

        // Yielding the request resumes the coroutine once the asynchronous load completes.
        yield return rr;


        GameObject go = null;
        try
        {
            if (rr.asset == null)
            {
                Debug.Log("Cannot Find asset at Path : " + Path);
                yield break;
            }
            go = GameObject.Instantiate(rr.asset) as GameObject;
            go.transform.SetParent(transform);

            IList Cen = (IList)Data["c"];
            // Centre components are whole numbers, since x*8/2 is 4x, so int.Parse accepts them.
            go.transform.localPosition = new Vector3(int.Parse(Cen[0].ToString()), int.Parse(Cen[1].ToString()), int.Parse(Cen[2].ToString()));
            go.transform.eulerAngles = new Vector3(0, float.Parse(Data["r"].ToString()), 0);


        }
        catch (Exception e)
        {
            Debug.Log(Path + ":" + e);
        }

        if (go)
        {
            // State 0 shows the Normal child and 1 the Socks child; other values hide both.
            int state = LevelGenerator.RandomGenerator.GetFirst<int>("SocksEnv", LevelGenerator.CurrentLevelData.GeneratedNotoriety + 1, LevelGenerator.CurrentLevelData.Random);
            var envData = go.GetComponent<EnvironmentData>();
            if (envData)
            {
                envData.Normal.SetActive(state == 0);
                envData.Socks.SetActive(state == 1);
            }
            // Passes on the new prefab run in turn with the same data, each step yielding the
            // fraction of passes started, e.g. 0.25 while the second of four runs.
            List<MonoBehaviour> li = go.GetInterfaces<iEnvironmentPass>();
            for (int i = 0; i < li.Count; i++)
            {
                var e = ((iEnvironmentPass)li[i]).EnvironmentPass(LandID, Data);

                while (e.MoveNext())
                {
                    yield return ((float)i / (float)li.Count);
                }
            }
        }

    }
}
