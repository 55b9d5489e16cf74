/*
 * Runs a temporary decoy that the detection system tracks while the player is not tracked. Spawn
 * loads the prefab, faces it away from the player and calls Deploy, which starts the DeployDecoy
 * coroutine. After one second, the coroutine sends the decoy pathing toward the level start or
 * exit, whichever is farther away. Update counts AI-scaled time and sends a DecoyCall sound ring
 * once per whole second, collecting every listener it reaches. Once the decoy arrives or runs out
 * of travel time, it idles for its duration and then destroys itself, handing detection back to
 * the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Decoy : AIPath, iDetectable
{
    /// <summary>
    /// Set by Start, so it points at the most recently started decoy.
    /// </summary>
    public static Decoy Current = null;
    public static string ResourcePath = "AbilityInfo/Decoy/Model_Game";

    /// <summary>
    /// Guard flag that keeps repeated subscribe or unsubscribe calls from registering or removing
    /// the decoy with LevelController more than once.
    /// </summary>
    private bool IsSubbed;
    public void SubscribeDetectable()
    {
        if (IsSubbed) return;
        IsSubbed = true;
        LevelController.AutoSubscribe(this);
    }

    public void UnsubscribeDetectable()
    {
        if (!IsSubbed) return;
        IsSubbed = false;
        LevelController.AutoUnsubsribe(this);
    }

    private Animator anim;

    /// <summary>
    /// Set to the duration by Deploy, then increased by the elapsed time on finishing, so it
    /// becomes the absolute value of time at which the decoy is removed.
    /// </summary>
    public float lifeTime;
    private float time;

    private bool deployed;
    private bool finished;

    /// <summary>
    /// Travel cap in seconds of AI time; if the target is still not reached by then, the decoy
    /// stops where it is.
    /// </summary>
    private float maxTime = 15;

    protected override void Start()
    {
        SubscribeDetectable();
        // While the decoy exists, the player is taken off the detectable list so that detection
        // goes to the decoy.
        Player.Instance.UnsubscribeDetectable();

        Current = this;

        anim = GetComponentInChildren<Animator>(true);

        base.Start();
    }

    private static int IdleHash = Animator.StringToHash("Idle");

    public void Deploy(float duration)
    {
        this.lifeTime = duration;
        StartCoroutine(DeployDecoy());
    }

    private List<AIBase> subbedAI = new List<AIBase>();

    /// <summary>
    /// Both reference points are the level's player start and exit converted to world space with a
    /// (4,0,4) offset. For example, a decoy 10 units from the start and 30 from the exit targets
    /// the exit, and a tie also picks the exit.
    /// </summary>
    private IEnumerator DeployDecoy()
    {
        deployed = true;

        //play particle system here
        try
        {
            AssetCatalog.Instantiate("DecoyEnter", transform.position, transform.rotation, -1);
        }
        catch
        {
            Debug.LogError("No PS lookup for DecoyEnter!");
        }

        AudioManager.PlaySoundEffect("LBFDecoySpawnSFX", this.transform.position, 1);
        AudioManager.AttachSoundEffect("LBFDecoyLoopSFX", this.transform.position, this.transform, 60, 1f);

        yield return new WaitForSeconds(1);
        Vector3 eToW1 = LG_V3.LevelGenerator.TableCoordinate.ToWorld(LG_V3.LevelGenerator.CurrentLevelData.PlayerStartPosition, LG_V3.LevelGenerator.CurrentLevelData.RoamerMask.GetLength(1), -1) + new Vector3(4, 0, 4);
        Vector3 eToW2 = LG_V3.LevelGenerator.TableCoordinate.ToWorld(LG_V3.LevelGenerator.CurrentLevelData.Exit, LG_V3.LevelGenerator.CurrentLevelData.RoamerMask.GetLength(1), -1) + new Vector3(4, 0, 4);

        if (Vector3.Distance(transform.position, eToW1) <= Vector3.Distance(transform.position, eToW2))
        {
            this.target = eToW2;
        }
        else
        {
            this.target = eToW1;
        }

        SearchPath();
    }

    public static Decoy Spawn(Vector3 origin, float duration)
    {
        GameObject go = GameObject.Instantiate(Resources.Load(ResourcePath), origin, Quaternion.identity) as GameObject;

        Decoy newDecoy = go.GetComponent<Decoy>();
        // Aims the decoy along the horizontal line from the player through the spawn point, which
        // is also the direction the timeout case uses to pick its final target.
        newDecoy.transform.forward = (newDecoy.transform.position - Player.Instance.transform.position).normalized;
        newDecoy.Deploy(duration);

        return newDecoy;
    }

    public override void Update()
    {
        base.Update();

        if (!deployed) return;

        // The previous time is kept so the integer-second comparison below can tell when a new
        // whole second has begun.
        var preTime = time;
        time += TimeController.DeltaTime(TimeController.AI_TimeScale);

        if (!finished && Vector3.Distance(transform.position, target) <= 0.5f)
        {
            finished = true;
            // Example: with a duration of 5 and arrival at time 8, lifeTime becomes 13, so the
            // decoy idles 5 more seconds.
            lifeTime += time;

            anim.SetTrigger(IdleHash);
        }
        else if (!finished && time >= maxTime)
        {
            finished = true;
            lifeTime += time;

            // Moves the target to just ahead of the decoy so pathing settles in place.
            this.target = this.transform.position + this.transform.forward * 0.15f;

            anim.SetTrigger(IdleHash);
        }

        if (time >= lifeTime && finished)
        {
            UnsubscribeDetectable();
            // The player only regains detectability if it is not hiding in a bush.
            if (!Player.Instance.IsInBush) Player.Instance.SubscribeDetectable();

            //play destory particle system here
            try
            {
                AssetCatalog.Instantiate("DecoyExit", transform.position, transform.rotation, -1);
            }
            catch
            {
                Debug.LogError("No PS lookup for DecoyExit!");
            }

            Destroy(gameObject);


        }
        else if ((int)preTime != (int)time)
        {
            CreateAudioRing.CreateRingWithRadius(60f, this.transform.position, true, SoundType.DecoyCall, 100f, null, 0,
                (af)=>
                {
                    SubAI(af);
                }
                );
        }

        Debug.DrawLine(target, target + Vector3.up * 10, Color.white);
    }

    public bool ContainsAI(AIBase ai)
    {
        return subbedAI.Contains(ai);
    }

    public void SubAI(AIBase ai)
    {
        if (!subbedAI.Contains(ai))
            subbedAI.Add(ai);
    }

    /// <summary>
    /// Adds each listener the ring reached, skipping any already in the list, so repeated rings
    /// never duplicate entries.
    /// </summary>
    void SubAI(List<iCanHear> affected)
    {
        foreach (var ai in affected)
        {
            if(subbedAI.Contains(ai as AIBase))
            {
                continue;
            }

            subbedAI.Add(ai as AIBase);
        }
    }

    #region iDetectable implementation

    Transform iDetectable.transform { get { return this.transform; } }

    GameObject iDetectable.gameObject { get { return this.gameObject; } }

    #endregion
}
