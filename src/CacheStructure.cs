/*
 * Builds and runs loot caches in two phases. During level generation, PreProccessData picks a
 * cache variant id and draws one weighted spawn arrangement. It rolls one to three weighted items
 * from that arrangement, stores each as level object data, and rewrites dict to hold only the
 * variant id "i" and the returned item ids "s". At load, SetData registers the instance and keeps
 * those item ids. EnvironmentPass then instantiates the variant prefab and either smashes it at
 * once if a "dedstruct" flag was saved, or hooks its trigger to fade the roof; when the level
 * finishes loading, each registered item is moved into the variant's spawn area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using LG_V3;
using Pathfinding;
using Random = UnityEngine.Random;

/*
 * Caches spawn with default amount
 * Environment data creates a cache with a set amount of items (ints serialized along with positions)
 */
public class CacheStructure : MonoBehaviour, IHaveID, iEnvironmentPass
{
    //inspector variables (use serializable little classes to implement items)
    [Serializable]
    public class CacheSpawn
    {
        //dictionary of prefab paths and their respective odds
        public Dictionary<string, float> possibleObjects = new Dictionary<string, float>();
        //use this array to preset objects that will necessarily spawn
        public SpawnItem[] presetItems = new SpawnItem[] { };

        //odds of this spawn arrangement spawning
        //garaunteed when only one arrangement exists 
        public float spawnOdds = 0.5f;

        //CONSTRUCTOR
        public CacheSpawn()
        {
        }
        //YAML CTORION
        public CacheSpawn(Editor_Cache.Editor_CacheSpawn spawnData)
        {
            // An item whose prefabLookup is already present keeps its first odds; later duplicates
            // are dropped.
            spawnOdds = spawnData.spawnOdds;
            foreach (Editor_Cache.Editor_CacheSpawn.CacheSpawn_Item item in spawnData.items)
            {
                if (!possibleObjects.ContainsKey(item.prefabLookup))
                {
                    possibleObjects.Add(item.prefabLookup, item.spawnOdds);
                }
            }
        }

        //initialize spawn variables
        public void CacheInit()
        {
            // Preset items join the weighted pool like any other entry; an existing key keeps its
            // odds rather than being replaced.
            if (presetItems.Length > 0)
            {
                for (int i = 0; i < presetItems.Length; i++)
                {
                    if (!possibleObjects.ContainsKey(presetItems[i].prefabPath))
                    {
                        possibleObjects.Add(presetItems[i].prefabPath, presetItems[i].spawnOdds);
                    }
                }
            }
        }

        //spawn data to save on out of area cache clean up
        public List<object> GenerateSpawnData()
        {
            //list of hashes
            List<object> ps = new List<object>();

            //we can spawn between 1 and three items
            int rand = Random.Range(1, 4);

            //total same of oddsheld in dictionary
            float totOdds = 0;
            // The summed weights form the top of the random draw; with an empty dictionary the sum
            // is 0 and no item is picked.
            foreach(string k in possibleObjects.Keys)
            {
                totOdds += possibleObjects[k];
            }
            
            for(int i = 0; i < rand; i++)
            {
                Hashtable hash = new Hashtable();
                // The offsets lie in -0.5..0.5 on x and z; when items are placed after loading,
                // they are read as fractions of the spawn area's size.
                Vector3 pos = new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.5f, 0.5f));
                float sum = 0f;

                // Cumulative pick: weights A=1 and B=3 give a total of 4, and a drop of 2.5 passes
                // A at sum 1 and stops at B with sum 4. The order follows the dictionary's key
                // enumeration.
                float drop = Random.Range(0f, totOdds);
                float n = 100f;
                foreach(string k in possibleObjects.Keys)
                {
                    sum += possibleObjects[k];
                    if(drop <= sum)
                    {
                        //set key,pos and in world rotation
                        hash.Add("p", new List<object>() { (int)(pos.x * n)/n, 0, (int)(pos.z * n) / n } );
                        hash.Add("i", k);
                        ps.Add(hash);
                        break;
                    }
                }
            }
            return ps;
        }

        //preset item with its prefab path and odds
        [Serializable]
        public class SpawnItem
        {
            public string prefabPath = "Prefabs/Collectables/Crystal";
            public float spawnOdds = 0.5f;

            //reverse prefab path serializer - be able to serialize collectable type as int id, much faster
            public static Dictionary<string, int> ReversePrefabPaths = new Dictionary<string, int>()
            {
                {"Prefabs/Misc/Exit", -1 },
                {"Prefabs/Actors/FootSoldier", 1},
                {"Prefabs/Actors/FootSoldierHeavy", 1},
                {"Prefabs/Actors/FootSoldierCamo", 1},
                {"Prefabs/Actors/ShockTrooper", 1},
                {"Prefabs/Actors/NativeShooter", 2},
                {"Prefabs/Actors/CameraCrew", 3},
                {"Prefabs/Actors/NativeHound", 4},
                {"Prefabs/Actors/SOCKSHound", 4},
                {"Prefabs/Hazards/PitFall", 6},
                {"Prefabs/Hazards/BearTrap", 7},
                {"Prefabs/Hazards/Camera", 8},
                {"Prefabs/Hazards/FallTrap", 9},
                {"Prefabs/Collectables/Cage", 10},
                {"Prefabs/Collectables/Evidence", 11},
                {"Prefabs/Collectables/Critter", 13},
                {"Prefabs/Misc/Bush", 14},
                {"Prefabs/Collectables/ThrowableFlag", 15},
                {"Prefabs/Misc/SmallBlocker", 16},
                {"Prefabs/Hazards/TripWire", 17},
                {"Prefabs/Actors/NativeWalker", 18},
                {"Prefabs/Hazards/Audio Satelite", 19},
                {"Prefabs/Collectables/Crystal", 20},
                {"Prefabs/Misc/Cache", 21}
            };
        }
    }

    //serialized for environment data
    [Serializable]
    public class ItemToSpawn
    {
        /// <summary>
        /// spawnPoint is added to the offset passed to Spawn, so it is a position relative to that
        /// offset.
        /// </summary>
        public Vector3 spawnPoint = new Vector3();
        public GameObject spawnedObj;       //dynamically set
        public string prefabPath = string.Empty;
        //READONLY retrieve spawned items id and remove correseponding object if destroyed
        public int getID = -1;

        public void Spawn(Vector3 offset)
        {
            // The replacement is written back to prefabPath, so it persists for later calls on
            // this item.
            if (this.prefabPath == "Prefabs/Collectables/Evidence")
                this.prefabPath = "Prefabs/Collectables/Bones";
            spawnedObj = Instantiate(Resources.Load<GameObject>(this.prefabPath), offset + spawnPoint, Quaternion.identity) as GameObject;
            ThrowablePickup tp = spawnedObj.GetComponent<ThrowablePickup>();
            // A pickup gets its environment pass started on itself, with an empty land id and no
            // data.
            if (tp != null)
                tp.StartCoroutine(tp.EnvironmentPass(string.Empty, null));
        }

        public void RemoveFromData(IDictionary dict)
        {
            // Without a "ps" list there is nothing to remove.
            if (!dict.Contains("ps"))
                return;
            List<object> ps = (List<object>)dict["ps"];
            //find spawn point/id pair
            //if id doesn't exist delete spawn point from data
            //ids are guaranteed to be unique
            for (int i = 0; i < ps.Count; i++)
            {
                IDictionary d = (IDictionary)ps[i];
                // Each entry's "id" is parsed from its text form; only the first match is removed
                // before the loop stops.
                if (int.Parse(d["id"].ToString()) == getID)
                {
                    ps.RemoveAt(i);
                    break;
                }
            }
        }
    }

    //fading cache vars and references
    CacheStructureReferenceIndex activeCacheStructure;
    /// <summary>
    /// alphaFadeMin is the roof alpha while a player is inside; fadeSpeed is the alpha change per
    /// second of game time.
    /// </summary>
    public float alphaFadeMin = 0.2f;
    public float fadeSpeed = 1f;
    float currentAlpha = 1f;
    /// <summary>
    /// True while the roof is faded or fading out; CacheEnter and CacheExit use it to ignore
    /// repeated events from the same side.
    /// </summary>
    bool isFading = false;

    //passed from env data and stored in env data
    IList ids = null;

    /// <summary>
    /// Holds the running fade so the next enter or exit can stop it before starting the opposite
    /// one, leaving one coroutine stepping currentAlpha.
    /// </summary>
    IEnumerator fadeCor = null;
    void CacheEnter(Collider col)
    {
        // Only Player colliders count.
        if (col.GetComponent<Player>() == false)
            return;
        if (isFading)
            return;
        //stop old fading coroutine - if one is active
        //start a new corotine
        if (fadeCor != null)
        {
            StopCoroutine(fadeCor);
        }
        fadeCor = FadeCacheRoof(false);
        StartCoroutine(fadeCor);
    }

    void CacheExit(Collider col)
    {
        if (col.GetComponent<Player>() == false)
            return;
        if (isFading == false)
            return;
        if (fadeCor != null)
        {
            StopCoroutine(fadeCor);
        }
        fadeCor = FadeCacheRoof(true);
        StartCoroutine(fadeCor);
    }

    public void CacheDestroy()
    {
        // Writes the flag into this instance's saved object data, so a later EnvironmentPass
        // rebuilds the cache already smashed.
        IDictionary d = LevelGenerator.CurrentLevelData.GetObjectData(this.I_ID);
        if (d.Contains("dedstruct") == true)
        {
            d["dedstruct"] = true;
        }
        else
        {
            d.Add("dedstruct", true);
        }
    }

    IEnumerator FadeCacheRoof(bool fadeIn)
    {
        // Set before the first step, so an enter or exit arriving mid-fade already sees the new
        // direction.
        isFading = !fadeIn;

        float desFade = 0;
        float deltaFade = 0;
        //normalize fade speed
        //fadeIn to 1
        //fadeOut to lowest
        if (fadeIn)
        {
            desFade = 1f;
            // The step comes from the first frame's delta time and is reused every frame: with
            // fadeSpeed 1 and a 0.02 s frame, alpha moves 0.02 per frame, so going from 1 to 0.2
            // takes 40 frames.
            deltaFade = TimeController.DeltaTime(TimeController.Game) * fadeSpeed;
        }
        else
        {
            desFade = alphaFadeMin;
            deltaFade = -TimeController.DeltaTime(TimeController.Game) * fadeSpeed;
        }
        // An overshoot is clamped to the target, applied once, and ends the loop; if alpha already
        // equals the target, the loop never runs.
        while (currentAlpha != desFade)
        {
            currentAlpha += deltaFade;
            if (fadeIn)
            {
                if (currentAlpha >= desFade)
                {
                    currentAlpha = desFade;
                    activeCacheStructure.Fade(currentAlpha);
                    break;
                }
            }
            else
            {
                if (currentAlpha <= desFade)
                {
                    currentAlpha = desFade;
                    activeCacheStructure.Fade(currentAlpha);
                    break;
                }
            }
            activeCacheStructure.Fade(currentAlpha);
            yield return null;
        }

        isFading = !fadeIn;
    }

    public static void PreProccessData(Matrix4x4 transform, IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        //0 is the default for every cache style
        int maxCount = ResourceSummary.GetMaxCount("Prefabs/Misc/Cache/" + Data.LandID);
        // A max count of -1 returns before dict is touched, so no variant or items are generated.
        if (maxCount == -1)
            return;
        //generate object or load require variables from cache generated data
        //designate spawn amounts here
        //currently all three variants exist for one cache structure
        int spawnID = LBF_Tools.Range(Data.Random, 0, maxCount) + 1;

        #region PREPROCESS
        CacheSpawn[] spawns = new CacheSpawn[] { };

        //process taken cache data
        if (dict.Contains("s") == true)
        {
            List<CacheSpawn> tSpawns = new List<CacheSpawn>();
            List<object> cspawns = (List<object>)dict["s"];
            List<Editor_Cache.Editor_CacheSpawn> objSpawns = new List<Editor_Cache.Editor_CacheSpawn>();
            Debug.Log(cspawns.Count);
            for (int i = 0; i < cspawns.Count; i++)
            {
                IDictionary d = (IDictionary)cspawns[i];
                Editor_Cache.Editor_CacheSpawn eCs = new Editor_Cache.Editor_CacheSpawn();
                eCs.FillData(d);
                objSpawns.Add(eCs);
            }

            foreach (Editor_Cache.Editor_CacheSpawn item in objSpawns)
            {
                tSpawns.Add(new CacheSpawn(item));
            }
            spawns = tSpawns.ToArray();
        }
        //generate spawns
        else //we're creating the level for the first time
        {
            //default all others
            CacheStructureReferenceIndex cacheStructureRef = Resources.Load<GameObject>("Prefabs/Misc/Cache/" + Data.LandID + "/" + spawnID.ToString("D3")).GetComponent<CacheStructureReferenceIndex>();
            spawns = cacheStructureRef.spawns;
        }

        CacheSpawn finalStaticSpawn = null;
        //get total odds
        float totOdds = 0;
        foreach (CacheSpawn item in spawns)
        {
            totOdds += item.spawnOdds;
        }

        //compare random val with odds
        float cRand = Random.Range(0f, totOdds);

        // Weighted pick over arrangements: odds 0.5 and 0.5 total 1, and a cRand of 0.7 passes the
        // first at 0.5 and selects the second at 1.0. An empty spawns array leaves
        // finalStaticSpawn null, so no items are made.
        float plsum = 0f;
        for (int i = 0; i < spawns.Length; i++)
        {
            plsum += spawns[i].spawnOdds;
            if (cRand <= plsum)
            {
                finalStaticSpawn = spawns[i];
                break;
            }
        }
        #endregion //PREPROCESS

        #region REFINE & SERIALIZE

        //pass editor spawns to level serializeable structures
        List<int> eVars_ps = new List<int>();
        if (finalStaticSpawn != null)
        {
            // CacheInit runs before GenerateSpawnData so that preset items are in the pool.
            finalStaticSpawn.CacheInit();
            foreach (object h in finalStaticSpawn.GenerateSpawnData())
            {
                // Each rolled item becomes level object data, and the returned int is kept as that
                // item's id.
                int hash = Data.AddToObjectData(LevelGenerator.LevelObjectData.FromHash((IDictionary)h));
                eVars_ps.Add(hash);
            }
        }

        #endregion //REFINE & SERIALIZE

        ///---DATA SERIALIZATION---///
        dict.Clear();
        // Clearing first replaces the authored "s" with item ids, the form SetData later reads;
        // "i" keeps the variant for EnvironmentPass.
        dict.Add("i", spawnID);
        dict.Add("s", eVars_ps);
    }

    public int I_ID { get; private set; }
    public void SetData(IDictionary o)
    {
        if (o.Contains("I_id") == true)
        {
            // Registering under I_id lets CacheDestroy find this instance's data; OnDestroy
            // removes the entry again.
            I_ID = int.Parse(o["I_id"].ToString());
            LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        }

        //set active spawns
        if (o.Contains("s") == true)
        {
            // Kept for the level-loaded handler in EnvironmentPass, which moves these items into
            // the spawn area.
            ids = (IList)o["s"];
        }
    }

    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    //manage environment search instances individually on all cache structure pieces
    public IEnumerator EnvironmentPass(string LandID, IDictionary Data)
    {
        int id = int.Parse(Data["i"].ToString());
        // Uses the same three-digit path scheme as generation; a missing prefab is logged and the
        // pass ends.
        ResourceRequest rr = Resources.LoadAsync<GameObject>("Prefabs/Misc/Cache/" + LandID + "/" + id.ToString("D3"));
        yield return rr;
        if (rr.asset == null)
        {
            Debug.LogError("Prefabs/Misc/Cache/" + LandID + "/" + id.ToString("D3"));
            yield break;
        }
        GameObject cacheStruct = Instantiate(rr.asset, transform.position, Quaternion.identity) as GameObject;
        cacheStruct.transform.rotation = transform.rotation;
        // Translate works in local space after the rotation is copied, so the 12, 12 offset turns
        // with the cache.
        cacheStruct.transform.Translate(12f, 0f, 12f);
        cacheStruct.transform.parent = transform;
        activeCacheStructure = cacheStruct.GetComponent<CacheStructureReferenceIndex>();

        // A result of 0 shows the Normal child, 1 shows Socks, and any other value hides both.
        int state = LevelGenerator.RandomGenerator.GetFirst<int>("SocksEnv", LevelGenerator.CurrentLevelData.GeneratedNotoriety + 1, LevelGenerator.CurrentLevelData.Random, null, null);

        EnvironmentData ed = cacheStruct.GetComponent<EnvironmentData>();

        if (ed)
        {
            ed.Normal.SetActive(state == 0);
            ed.Socks.SetActive(state == 1);
        }

        if (activeCacheStructure != null)
        {
            // FindInstances runs before the new instance's Start, so Start sees the "HideMe"
            // object found here when it collects roofs.
            activeCacheStructure.FindInstances();

            // A saved "dedstruct" rebuilds the cache smashed and skips the trigger hooks, so its
            // roof never fades.
            if (Data.Contains("dedstruct") && (bool)Data["dedstruct"])
            {
                activeCacheStructure.DestroyStruct(true);
            }
            else
            {
                //retrieve trigger collider controller
                SubscribeEvents se = LBF_Tools.Subscriber(activeCacheStructure.gameObject);

                //subscribe to collider volume events
                se.Event_OnTriggerEnter += CacheEnter;
                se.Event_OnTriggerExit += CacheExit;
            }

            //subscribe event
            LevelLoadMenuController.OnLevelLoaded += () =>
            {
                // After loading, each id found in RegisteredObjects has its current position read
                // as a fraction of the spawn area's scaled size: a scaled size of (10, 1, 8) and
                // position (0.45, 0, -0.2) put the item at the area's position plus (4.5, 0,
                // -1.6). A "Reset" message follows.
                for (int i = 0; i < ids.Count; i++)
                {
                    int objId = Convert.ToInt32(ids[i]);
                    if (LevelGenerator.CurrentLevelData.RegisteredObjects.ContainsKey(objId))
                    {
                        IHaveID el = LevelGenerator.CurrentLevelData.RegisteredObjects[objId];
                        Vector3 scaledColliderSize = Vector3.Scale(activeCacheStructure.spawnArea.size, activeCacheStructure.spawnArea.transform.localScale);
                        el.gameObject.transform.position =
                            activeCacheStructure.spawnArea.transform.position +
                            Vector3.Scale(scaledColliderSize, el.gameObject.transform.position);
                        el.gameObject.BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
                    }
                }
            };
        }
    }

    GameObject IHaveID.gameObject
    {
        get
        {
            // This explicit interface member returns this component's GameObject.
            return gameObject;
        }
    }
}
