/*
 * Maps smashable object names to arrays of piece prefabs used when those objects break. The static
 * table is built lazily: the first read of PieceLookup loads the SmashablePrefabLink asset from
 * Resources and calls FillDictionary on it. FillDictionary turns each prefab under the Smashables
 * folder into a tag named after that prefab, with its children as the pieces. LookupPieces
 * normalizes a name by family and land before matching it against those tags by substring.
 */
using UnityEngine;
using System.Collections.Generic;
using LG_V3;

public class SmashablePrefabLink : MonoBehaviour
{
    [SerializeField]
    private SmashableTagLink[] links;

    [System.Serializable]
    public class SmashableTagLink
    {
        public string tag = string.Empty;
        public GameObject[] prefabPieces = new GameObject[0];
    }

    private static Dictionary<string, GameObject[]> pieceLookup;
    public static string PrefabPath = "Particles/Prefabs/SmashablePrefabLink";

    public static Dictionary<string, GameObject[]> PieceLookup
    {
        get
        {
            // While pieceLookup stays null, every read tries Import again.
            if (pieceLookup == null) Import();
            return pieceLookup;
        }
    }

    /// <summary>
    /// Land-specific name per land, indexed from Land01 to Land06.
    /// </summary>
    public static Dictionary<string, string[]> StringLandMod = new Dictionary<string, string[]>()
    {
        {"Rock", new string[]{ "Rock_L1", "Rock_L2", "Rock", "Rock", "Rock", "Rock"} }
    };

    public static GameObject[] LookupPieces(string goName)
    {
        // Trees and bushes share the "Wood" pieces. A Cage without its own exact entry uses "Cage"
        // if that exists, and "Item" otherwise.
        if (goName.Contains("Tree") || goName.Contains("Bush"))
        {
            goName = "Wood";
        }
        else if (goName.Contains("Cage") && !PieceLookup.ContainsKey(goName) && PieceLookup.ContainsKey("Cage"))
        {
            goName = "Cage";
        }
        else if (goName.Contains("Cage") && !PieceLookup.ContainsKey(goName))
        {
            goName = "Item";
        }

        foreach (string key in StringLandMod.Keys)
        {
            if (goName.Contains(key))
            {
                // Rewrites any name containing the key, e.g. "BigRock" in Land02 becomes
                // "Rock_L2". Unlisted lands keep the name.
                switch (LevelGenerator.CurrentLevelData.LandID)
                {
                    case "Land01":
                        goName = StringLandMod[key][0];
                        break;
                    case "Land02":
                        goName = StringLandMod[key][1];
                        break;
                    case "Land03":
                        goName = StringLandMod[key][2];
                        break;
                    case "Land04":
                        goName = StringLandMod[key][3];
                        break;
                    case "Land05":
                        goName = StringLandMod[key][4];
                        break;
                    case "Land06":
                        goName = StringLandMod[key][5];
                        break;
                }
            }
        }

        foreach (string key in PieceLookup.Keys)
        {
            // Substring match in dictionary enumeration order, so the first tag contained in the
            // name wins; null when none match.
            if (goName.Contains(key))
            {
                return PieceLookup[key];
            }
        }
        return null;
    }

    void FillDictionary()
    {
        GameObject[] resourcesPieces = Resources.LoadAll<GameObject>("Particles/Prefabs/Smashables");

        List<SmashableTagLink> Links = new List<SmashableTagLink>();
        foreach (var g in resourcesPieces)
        {
            // Prefabs without children give no pieces and get no tag.
            if (g.transform.childCount > 0)
            {
                GameObject[] child = new GameObject[g.transform.childCount];
                for (int i = 0; i < child.Length; i++)
                {
                    child[i] = g.transform.GetChild(i).gameObject;
                }
                Links.Add(
                    new SmashableTagLink
                     {
                         tag = g.name,
                         prefabPieces = child
                     });
            }
        }

        if (Links.Count > 0)
        {
            // The serialized links are replaced only when the folder yields at least one tag;
            // otherwise the inspector-assigned links are used.
            links = Links.ToArray();
        }

        if (links != null)
        {
            pieceLookup = new Dictionary<string, GameObject[]>();
            foreach (SmashableTagLink smashableTagLink in links)
            {
                // On a duplicate tag, the first entry is kept.
                if (!pieceLookup.ContainsKey(smashableTagLink.tag))
                    pieceLookup.Add(smashableTagLink.tag, smashableTagLink.prefabPieces);
            }
        }
    }

    public static void Import()
    {
        Resources.Load<SmashablePrefabLink>(PrefabPath).FillDictionary();
    }
}
