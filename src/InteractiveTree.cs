/*
 * Builds and runs one generated level blocker. At generation time SetupBlocker picks a prefab
 * variant, a rotation and a footprint, then rewrites its dictionary into the short keys c, p, t,
 * i, r and b. At load time EnvironmentPass reads those keys plus "I_id", registers the object
 * under that ID, and loads and places the prefab. It then runs the prefab's own environment
 * passes. A thrown object only makes a noise, and both destruction paths remove the ID again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InteractiveTree : Destoryable, iRecieveThrows, IHaveID, iEnvironmentPass, iClickable {
	private bool containsItem = false; 
    private bool spawnTreeItem = false;
    public string animName = string.Empty;
	public int I_ID {get;private set;}	//ID of the tree
	private float timer = 0;
    private Vector3 BcSize;
    private List<string> treeItems = new List<string>();
    private static Action<GameObject> pj;
    private float TimeToMoveItem = 1f;

    public override void Start()
    {
        // A palette is added only when no SmashableColorLink exists on this object or its
        // children, so a link already on the prefab takes priority.
        if (!GetComponentInChildren<SmashableColorLink>())
        {
            SmashableColorLink s = gameObject.AddComponent<SmashableColorLink>();
            s.colors = new Color[]
            {
                new Color32(95,108,61,255),
                new Color32(92,115,67,255),
                new Color32(111,69,50,255),
                new Color32(146,130,112,255),
                new Color32(58,70,33,255)
            };
        }
        AutoInitGUO = false;
        base.Start();
    }

	//Unregister tree on destroy
	public void OnDestroy()
	{
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
	}

	//Create a node blocker for trees
    public static void SetupBlocker(Matrix4x4 transform, IDictionary dict, LG_V3.LevelGenerator.LevelInstanceData Data)
    {
        //Type of set
        int type = Convert.ToInt32(dict["t"]);
        float Rotation = 0f;
        int x = Convert.ToInt32(dict["x"]);
        int z = Convert.ToInt32(dict["y"]);
        bool Even = (bool)dict["f"];
        // Grid cells are 8 units and integer division halves the footprint to find its centre:
        // x=2, z=1 gives centre (8, 0, 4), prefix "1x2" and box size (16, 16, 8).
        Vector3 Center = new Vector3((x * 8) / 2, 0, (z * 8) / 2);
        Vector3 BcSize = new Vector3(8, 8, 8);
        string prefix = Mathf.Min(z, x) + "x" + Mathf.Max(z, x);
        // Square footprints may take any quarter turn. Oblong ones turn by 180 degree steps, plus
        // 90 when z is the longer side, because the prefix always puts the smaller side first.
        if (x == z)
        {
            Rotation = LBF_Tools.Range(Data.Random, 0, 4)*90;
        }
        else
        {
            Rotation = LBF_Tools.Range(Data.Random, 0, 2)*180;
            if (z > x)
            {
                Rotation+=90;
            }
        }
        BcSize = new Vector3(x*8,16,z*8);
        int iMax = ResourceSummary.GetMaxCount("Prefabs/Environment/" + Data.LandID + "/Blockers/" + prefix + "/Type" + type);

        // The pool for each key lives in the level data, so blockers of the same size and type
        // draw variants without repeats until the pool is empty and refilled.
        Dictionary<string, List<int>> Indices = Data.GetGenObject<Dictionary<string, List<int>>>("Blocker");

        string Key = prefix + "/Type" + type;
        if (!Indices.ContainsKey(Key))
        {
            Indices.Add(Key, new List<int>());
        }
        int Index = 0;
        do
        {
            if (Indices[Key].Count == 0)
            {
                for (int i = 0; i < iMax; i++)
                {
                    Indices[Key].Add(i);
                }
            }
            // Draws a random remaining entry, removes it by value and makes it 1-based: with pool
            // [0,1,2,3], drawing 2 gives Index 3. When Even is set, an odd result is dropped and
            // another is drawn, and the dropped entry stays used.
            Index = LBF_Tools.Range(Data.Random, 0, Indices[Key].Count);
            Index = Indices[Key][Index];
            Indices[Key].Remove(Index);
            Index++;
        } while (Even && Index % 2 != 0);
        int t = Convert.ToInt32(dict["t"]);
        // The dictionary is replaced by the keys that EnvironmentPass parses; t is read first
        // because Clear would erase it.
        dict.Clear();
        dict.Add("c", new List<object>() { Center.x, Center.y, Center.z});
        dict.Add("p", prefix);
        dict.Add("t", t);
        dict.Add("i", Index);
        dict.Add("r", Rotation);
        dict.Add("b", new List<object>() { BcSize.x, BcSize.y, BcSize.z});
    }
    //Called on interaction with a tree
    public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
	{
        // The noise ring takes the hit's x and z but a fixed small height, whatever height the
        // throwable struck at.
        Vector3 setPos = collisionPoint;
        setPos.y = 0.01f;
        //Create sound
        CreateAudioRing.CreateRingWithRadius(20, setPos, true, SoundType.RockThrown);
	}

	//Cleanup on destoryed
	public override void Destroyed()
	{
        LG_V3.LevelGenerator.CurrentLevelData.RemoveData(I_ID);
        base.Destroyed(true);
    }

    public override void TriggerEntered(Collider other)
    {
        // Items are only granted from tutorial level 100 up, to a player with IsHulking set; base
        // trigger handling runs in every case.
        if(TutorialManager.Level >= 100)
        {
            Player p = other.gameObject.GetComponent<Player>();
            if (p && p.IsHulking && containsItem && treeItems.Count > 0)
            {
                Debug.Log("Should spawn item on destory");
                int range = UnityEngine.Random.Range(0, treeItems.Count);
                LBF_Tools.LevelPump.StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>("Prefabs/Items/" + treeItems[range], (res) =>
                {
                    res.GetComponent<Item>().PickupItem();
                }));
            }
        }
        base.TriggerEntered(other);
    }

    public bool RecieveInput_Click(Vector3 position)
    {
        return true;
    }
	/// <summary>
	/// Only clicks in Follow camera state count, and RecieveInput_Click consumes them without doing
	/// anything else.
	/// </summary>
	public bool isValid(CameraState cs, InputEventType type)
	{
		return type == InputEventType.Click && cs == CameraState.Follow;
	}
	public IEnumerator EnvironmentPass(string LandID, IDictionary Data)
	{
        //Generate ID
        I_ID = int.Parse(Data["I_id"].ToString());
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        //Center
        IList Temp = Data["c"] as IList;
        Vector3 Center = new Vector3(float.Parse(Temp[0].ToString()), float.Parse(Temp[1].ToString()), float.Parse(Temp[2].ToString()));
        Temp = Data["b"] as IList;
        BcSize = new Vector3(float.Parse(Temp[0].ToString()), float.Parse(Temp[1].ToString()), float.Parse(Temp[2].ToString()));
        //Index
        int id = int.Parse(Data["i"].ToString());
        //Type
        int Type = int.Parse(Data["t"].ToString());
        //Prefix
        string Prefix = Data["p"].ToString();
        //Rotation
        float Rotation = float.Parse(Data["r"].ToString());

        //Start loading blocker
        ResourceRequest rr = Resources.LoadAsync<GameObject>("Prefabs/Environment/" + LandID + "/Blockers/" + Prefix + "/Type" + Type + "/" + id.ToString("D3"));
		// Variant files are named by the 1-based index padded to three digits, so i=3 loads "003".
		yield return rr;
		//Check if failed
		if (!rr.asset)
		{
            Debug.LogError("Unable to find asset at "+"Prefabs/Environment/" + LandID + "/Blockers/" + Prefix + "/Type" + Type + "/" + id.ToString("D3"));
			yield break;
		}
		//Instantiate blocker
		GameObject go = Instantiate (rr.asset) as GameObject;
		go.transform.SetParent (this.transform);
        go.transform.localPosition = Center;
        go.transform.eulerAngles = new Vector3(0, Rotation, 0);

        //Set collider props
        BoxCollider bc = GetComponent<BoxCollider>();
        bc.size = Vector3.zero;
        bc.center = Vector3.zero;

        // state picks which child of an EnvironmentData is shown: 0 shows Normal, 1 shows Socks,
        // and any other value hides both.
        int state = LG_V3.LevelGenerator.RandomGenerator.GetFirst<int>("SocksEnv", LG_V3.LevelGenerator.CurrentLevelData.GeneratedNotoriety+1, LG_V3.LevelGenerator.CurrentLevelData.Random);
        EnvironmentData ed = go.GetComponent<EnvironmentData>();
        if (ed)
        {
            ed.Normal.SetActive(state == 0);
            ed.Socks.SetActive(state == 1);
        }
        // Each nested pass gets the same Data and is stepped inline, yielding progress i/count:
        // with three passes that is 0, then 1/3, then 2/3.
        List<MonoBehaviour> list = go.GetInterfaces<iEnvironmentPass> ();
		for (int i = 0; i < list.Count; i++) {
			var e = (list[i] as iEnvironmentPass).EnvironmentPass (LandID,Data);
			while(e.MoveNext())
			{
				yield return (float)i / (float)list.Count;
			}
		}
    }
    GameObject IHaveID.gameObject { get { return this.gameObject; } }
}
