/*
 * Runs a wandering critter on A* pathing that keeps snapping to the ground and drops bone rewards
 * when squashed. PreProccess rolls its size type and bone value into the level data, and SetData
 * reads them back and registers the critter under its I_id. EnvironmentPass then loads the art for
 * that size and takes the Animator from it. Update wanders to random points around the start
 * position, pausing after each arrival. Touching the player, or a hulking player's child collider,
 * calls Kill, which spawns effects, drops the bones and unregisters the critter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LG_V3;

public class SquirrelController : AIPath, IHaveID, iEnvironmentPass
{
    /// <summary>
    /// Vertical offsets for the art, keyed by land and size name.
    /// </summary>
    static private Dictionary<string, float> HeightFix = new Dictionary<string, float>()
    {
        {"Land02_Large", 0.53f }
    };

    public Animator anim;
    int TargetReachedHash = Animator.StringToHash("TargetReached");
    int SpecialHash1 = Animator.StringToHash("SpecialIdle1");
    int SpecialHash2 = Animator.StringToHash("SpecialIdle2");
    public bool IsHeld { get; set; }
    public int type;
    [HideInInspector] public int state;
    public float CurrentWaitTime;

    private float TriggerTime = 3f;

    /// <summary>
    /// -1 means no bone value came from the level data; Kill then rolls one itself.
    /// </summary>
    private int bones = -1;

    public float PathZoneRadius = 7f;

    /// <summary>
    /// The x value of -100 marks that Start hasn't run; the gizmo checks it.
    /// </summary>
    Vector3 StartPosition = new Vector3(-100, -100, -100);

    void FixedUpdate()
    {
        if (IsHeld) return;

        Vector3 p = this.transform.position;
        // Distance fallen in one fixed step at full gravity; it is zero when game time is stopped,
        // which skips the snap.
        float rt = Mathf.Abs(TimeController.FixedDeltaTime(TimeController.Game) * Physics.gravity.y);

        if (rt == 0) return;

        RaycastHit hit;
        // Casts from just above the feet down by one step's fall, e.g. 0.02 s × 9.81 ≈ 0.196
        // units: a hit snaps to the ground, a miss drops by that distance.
        if (Physics.Raycast(transform.position + Vector3.up * 0.01f, Vector3.down, out hit, rt))
        {
            // Landing on a collider on layer 4 removes the critter.
            if (hit.collider.gameObject.layer == 4)
            {
                Destroy(this.gameObject);
            }
            else
            {
                p.y = hit.point.y;
            }
        }
        else
        {
            p.y -= rt;
        }
        if (p.y != transform.position.y)
            transform.position = p;
    }

    public static void PreProccess(Matrix4x4 transform, System.Collections.IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        int type = 0;
        float rand = LBF_Tools.Range(Data.Random, 0, 100);

        // Above 40 gives Small (type 0), 11 to 40 gives Medium (type 1), and 10 or less gives
        // Large (type 2).
        if (rand > 40)
        {
            type = 0;
        }
        else if (rand > 10)
        {
            type = 1;
        }
        else
        {
            type = 2;
        }

        // Clears every key already in the dictionary, so only T and b remain.
        dict.Clear();
        dict.Add("T", type);
        //Bones
        float bonemod = 1;
        switch (type)
        {
            case 1:
                bonemod = 1.2f;
                break;
            case 2:
                bonemod = 1.4f;
                break;
            default:
                bonemod = 1f;
                break;
        }
        // Bone reward scaled by size, plus an extra 0 to 9 from UnityEngine.Random.
        dict.Add("b", Calculator.GetCritterReward(bonemod, 0) + UnityEngine.Random.Range(0, 10));
    }

    #region Controller/Kill
    public void Kill()
    {
        try
        {
            GameObject go = AssetCatalog.Instantiate("Enemydeath03", transform.position, Quaternion.identity, -1);
            if (go != null)
            {
                ColorSmashTintIndex pi = go.GetComponentInChildren<ColorSmashTintIndex>();
                if (pi) pi.Tint(gameObject.name);
            }
        }
        catch 
        {
            Debug.LogError("somthings screwy with the AssetCatalog, its returning null for the EnemyDeath03 prefab");
        }
        AudioManager.PlaySoundEffect("CritterSquashSFX", transform.position);

        if (IsHeld)
        {
            // Ends a camera drag that is holding this critter before it disappears.
            CameraController.Instance.ForceEndDrag(transform.position);
        }

        GameAchievement ga = SocialManager.GetAchievement("Hunter");
        if (ga != null)
        {
            ga.Value += 1f;
        }
        else
        {
            Debug.LogError("Hunter achievement is null? Double check Achievement retrieval");
        }

        this.canMove = this.canSearch = false;
        LevelGenerator.CurrentLevelData.RemoveData(I_ID);
        // Destroy takes effect at the end of the frame, so the transform position read below is
        // still valid.
        Destroy(this.gameObject);
        // Drops 1 to 3 items, since the integer Random.Range excludes its upper bound.
        int amt = UnityEngine.Random.Range(1, 4);
        // Same formula as PreProccess, used when SetData supplied no "b".
        if (bones == -1)
        {
            float bonemod = 1;
            switch (type)
            {
                case 1:
                    bonemod = 1.2f;
                    break;
                case 2:
                    bonemod = 1.4f;
                    break;
                default:
                    bonemod = 1f;
                    break;
            }

            bones = Calculator.GetCritterReward(bonemod, 0) + UnityEngine.Random.Range(0, 10);
        }
        Item.Drop(amt, bones, this.transform.position, -1, "Prefabs/Collectables/Bones");
        PassiveData.Instance.critterKillCount++;
    }
    #endregion

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // Starting with the target at its own position makes the critter count as arrived, so
        // Update picks the first wander point.
        target = transform.position;
        StartPosition = transform.position;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
        Vector3 sp = transform.position;
        if (StartPosition.x != -100)
        {
            sp = StartPosition;
        }
        Gizmos.DrawSphere(sp, PathZoneRadius);
    }

    protected override void OnEnable()
    {
        // Base pathing setup runs only in play mode.
        if (Application.isPlaying)
            base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }


    void OnTriggerEnter(Collider other)
    {
        Player _player = other.GetComponent<Player>();
        if (_player != null)
        {
            Kill();
        }
        else
        {
            // A collider on a child of the player kills only while the player is hulking; a direct
            // Player component always kills.
            _player = other.GetComponentInParent<Player>();
            if (_player && _player.IsHulking)
            {
                Kill();
            }
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        if (anim)
        {
            anim.SetBool(TargetReachedHash, TargetReached);
            if (TriggerTime > 0) TriggerTime -= TimeController.DeltaTime(TimeController.AI);
            if (TriggerTime <= 0)
            {
                // Every 3 to 4 seconds of AI time, fires one of the two special idles at random.
                anim.SetTrigger(UnityEngine.Random.Range(0, 2) == 0 ? SpecialHash1 : SpecialHash2);
                TriggerTime = UnityEngine.Random.Range(3f, 4f);
            }
        }
        if (TargetReached)
        {
            // The wait counts down from the 3 s set in OnTargetReached. When it ends, a new point
            // inside a sphere of PathZoneRadius around StartPosition is chosen at the current
            // height.
            if (CurrentWaitTime > 0) CurrentWaitTime -= TimeController.DeltaTime(TimeController.AI);
            if (CurrentWaitTime <= 0)
            {
                CurrentWaitTime = 0;
                target = UnityEngine.Random.insideUnitSphere * PathZoneRadius + StartPosition;
                target.y = transform.position.y;
            }
        }


    }

    public override void OnTargetReached()
    {
        // Only starts the wait while none is running, so repeated arrival calls don't restart it;
        // Update resets it to 0 when picking a new target.
        if (CurrentWaitTime == 0) CurrentWaitTime = 3f;
    }

    public int I_ID { get; private set; }

    public void SetData(System.Collections.IDictionary Data)
    {
        I_ID = int.Parse(Data["I_id"].ToString());
        // Add fails on an I_ID that is already registered; OnDestroy removes the entry.
        LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        if (Data.Contains("T"))
        {
            type = int.Parse(Data["T"].ToString());
        }
        if (Data.Contains("b"))
        {
            bones = int.Parse(Data["b"].ToString());
        }
    }

    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    public System.Collections.IEnumerator EnvironmentPass(string LandID, System.Collections.IDictionary Data)
    {
        string Name = "Small";
        if (type == 1)
            Name = "Medium";
        else if (type == 2)
            Name = "Large";
        ResourceRequest rr = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Collectables/Critters/{0}/{1}", LandID, Name));
        yield return rr;
        if (!rr.asset)
            yield break;
        GameObject go = ((GameObject)(Instantiate(rr.asset)));
        go.transform.parent = transform;
        // For example, a Large critter in Land02 is raised 0.53 units; other combinations sit at
        // the parent's origin.
        if (HeightFix.ContainsKey(LandID + "_" + Name))
        {
            go.transform.localPosition = new Vector3(0, HeightFix[LandID + "_" + Name], 0);
        }
        else
        {
            go.transform.localPosition = Vector3.zero;
        }
        go.transform.localRotation = Quaternion.identity;
        anim = go.GetComponent<Animator>();
    }
    GameObject IHaveID.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }
}
