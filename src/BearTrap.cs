using UnityEngine;
using System.Collections;
using LevelGeneration;
using LG_V3;
using System.Collections.Generic;
using System.Linq;

public class BearTrap : MonoBehaviour, iIndicatorData, iRecieveThrows, IHaveID, iEnvironmentPass, iKillable, iTrigger
{
    #region Public Stuff
    /// <summary>
    /// Whether the trap has been triggered, which then effects whether the bear trap will check for characters to kill
    /// </summary>
    public bool Triggered;
    /// <summary>
    /// The amount of y rotaion to add when the level is loaded in
    /// </summary>
    public float YRotation = -1f;
    /// <summary>
    /// The choice of baits that is being added. This is a Flags enum
    /// </summary>
    public int baitChoice;
    /// <summary>
    /// How long the trap waits after a character is within the trigger, until it self triggers
    /// </summary>
    public float KillPadding;
    /// <summary>
    /// How long the characters have to wait until the trap is resetted. This is determined by both player and AI abilities.
    /// </summary>
    public float MaxKillPadding = .5f;
    /// <summary>
    /// The positional offset to move the bait, after it is instantiated
    /// </summary>
    public float baitVertOffset = 1.1f;
    #endregion Public Stuff
    #region EnvironmentVisuals
    GameObject Crushed, Main, Bait;
    bool IsCrushed;
    Animator anim;
    #endregion EnvironmentVisuals
    #region iAISearchable members
    float ResetTime;
    LinkedListNode<object> ThisNode;
    #endregion iAISearchable members
    #region private fields
    //The list of characters triggering the trap
    private List<iKillable> subbed = new List<iKillable>();
    //The collectable ID of the trap itself
    private int CollectableType = -1;
    #endregion private fields
    #region iIndicatorData
    // iIndicatorData talks about what indicators to reigster
    // You'll usually register the indicatordata on awake

    void Awake()
    {
        // -1 means unset; it picks one of four right-angle facings at random.
        if (YRotation == -1)
            YRotation = UnityEngine.Random.Range(0, 4) * 90;
        transform.Rotate(0, YRotation, 0);
        StartCoroutine(IndicatorHelper.Claim("BearTrapIndicator", this, ow));
    }
    #endregion iIndicatorData
    #region TriggerEvents
    /// <summary>
    /// Generic Trigger action for iTriggerableObjects. Is called when the given gameobject enters the trigger.
    /// </summary>
    /// <param name="other">Other.</param>
    public void TriggerEnter(Collider other)
    {
        if (Triggered)
            return;
        else
        {
            var i = other.gameObject.GetInterface<iKillable>() as iKillable;
            if (i != null)
                Sub(i);
        }
    }

    /// <summary>
    /// Generic Trigger action for iTriggerableObjects. Is called when the given gameobject exits the trigger.
    /// </summary>
    /// <param name="other">Other.</param>
    public void TriggerExit(Collider other)
    {
        if (Triggered)
            return;
        else
        {
            var i = other.gameObject.GetInterface<iKillable>() as iKillable;
            if (i != null && subbed.Contains(i))
            {
                subbed.Remove(i);
            }
        }
    }
    #endregion TriggerEvents
    #region LevelGeneration Member functions
    /// <summary>
    /// LevelGenerator's stage 2 function to modify placement
    /// </summary>
    public static void PreProccessData(Matrix4x4 transform, System.Collections.IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        // Reserves this cell in the Triggerables stage.
        LevelGenerator.AddModifier(LevelGenerator.ModStage.Triggerables, LevelGenerator.TableCoordinate.FromWorld(transform.MultiplyPoint3x4(Vector3.zero), Data.CurrentTerrainGridSize), Data);
        //Process the Data to make sure it works out with the enemy limitations
        if (dict.Contains("bait"))
        {
            var pK = 0;
            int.TryParse(dict["bait"].ToString(), out pK);
            List<int> Choices = new List<int>();
            // Picks one set bit out of the low 10 bits of the bait mask at random, so the
            // dictionary ends up holding a single flag. With no bits set it stays 0.
            for(int i = 0; i < 10; i++)
            {
                if ((1 << i & pK) != 0)
                    Choices.Add(i);
            }
            if (Choices.Count > 0)
                pK = (1 << Choices[UnityEngine.Random.Range(0, Choices.Count)]);
            dict["bait"] = pK;
            // Value 1 (bit 0) adds a butter pickup modifier at this transform. SetData later turns
            // 1 into 2 so the trap loads a bait prefab.
            if (pK == 1)
            {
                var butter = new Hashtable();
                butter.Add("p", new List<object>() { 0, 0, 0 });
                butter.Add("t", 10);
                LevelGenerator.AddModifier(LevelGenerator.ModStage.Pickups, new object[] { butter, transform, (Throwable.CollectableType)0, true }, Data);
            }
        }
    }
    #endregion LevelGenerator Member functions
    #region iRecieveThrows Members
    public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
    {
        Trigger();
    }
    #endregion iRecieveThrows Members
    void Update()
    {
        if(ResetTime > 0)
        {
            ResetTime -= TimeController.DeltaTime(TimeController.AI);
            if(ResetTime <= 0)
            {
                Triggered = false;
                if(anim)
                {
                    anim.SetTrigger("Reset");
                }
                AudioManager.PlaySoundEffect("BearTrapOpenSFX",transform.position);
                var bc = GetComponent<BoxCollider>();
                if (bc)
                    bc.enabled = true;
                ResetTime = 0;
            }
            // The indicator fill goes from 1 down to 0 over the 5-second reset set in Trigger.
            FillChange(ResetTime / 5f);
        }
        else
        {
            // Checks for victims only while not resetting.
            LookForTrigger();
        }
    }
    void Sub(iKillable a)
    {
        if(!subbed.Contains(a))
        {
            subbed.Add(a);
        }
    }
    void LookForTrigger()
    {
        if (subbed.Count == 0)
            return;
        Player pTK = null;
        bool pK = false;
        for(int i = 0; i < subbed.Count; i++)
        {
            if (subbed[i].CanBeKilledBySource(CauseOfDeath.BearTrap))
            {
                pK = true;
            }
            if (subbed[i] is Player)
                pTK = subbed[i] as Player;
        }
        // With no player in the trigger, it fires at once if any occupant can be killed. With a
        // player present, it waits until KillPadding passes MaxKillPadding. KillPadding is reset
        // in Trigger, so time counted before the trap last fired does not carry over.
        if (!pTK && pK != false)
        {
            Trigger();
        }
        else if (pTK)
        {
            KillPadding += TimeController.DeltaTime(TimeController.AI);
            if (KillPadding > MaxKillPadding)
                Trigger();
        }
    }
    void Trigger()
    {
        // Guards against re-entry from throws during a reset.
        if (Triggered)
            return;
        Triggered = true;
        KillPadding = 0;
        // Turn off our trigger if anything
        BoxCollider b = GetComponent<BoxCollider>();
        // The collider is disabled so occupants are not re-added until the reset re-enables it.
        if (b)
            b.enabled = false;
        if ( subbed.Count > 0)
        {
            for(int i = 0; i < subbed.Count; i++)
            {
                if(subbed[i] != null && subbed[i].CanBeKilledBySource(CauseOfDeath.BearTrap))
                {
                    subbed[i].Kill(CauseOfDeath.BearTrap, transform.position);
                    //The player will be snatched
                    if(subbed[i] is Player)
                    {
                        StartCoroutine(Snatch(subbed[i].transform));
                    }
                }
            }
            // Bait is only spent when something was inside. The saved level data is cleared so the
            // bait does not come back on reload.
            if(Bait)
            {
                Destroy(Bait);
                var dict = LevelGenerator.CurrentLevelData.GetObjectData(I_ID);
                if (dict.Contains("bait"))
                    dict["bait"] = 0;
            }
        }
        subbed.Clear();
        if(anim)
        {
            anim.SetTrigger("Trigger");
        }
        AudioManager.PlaySoundEffect("BearTrapCloseSFX", transform.position);
        // Must match the divisor of 5 used for FillChange in Update.
        ResetTime = 5;
    }
    /// <summary>
    /// The coroutine function of the character being brought to the bear trap.
    /// </summary>
    /// <returns>The coroutine function called by Unity's Mono controlling class, and can be used to stop coroutines midway</returns>
    public IEnumerator Snatch(Transform character)
    {
        Debug.Log(character.name + " snatched!");
        float time = 0, endTime = .1f;
        Vector3 sPos = character.position;
        // Pulls the character onto the trap over 0.1 s of game time, after Kill has already been
        // called.
        while (time < endTime)
        {
            yield return null;
            time += TimeController.DeltaTime(TimeController.Game);
            character.transform.position = Vector3.Lerp(sPos, transform.position, time / endTime);
        }
    }
    
    #region iIndicatorData Members
    public int I_ID
    {
        get;
        private set;
    }
    public void SetData(System.Collections.IDictionary o)
    {
        I_ID = int.Parse(o["I_id"].ToString());
        LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        if (o.Contains("bait"))
        {
            int.TryParse(o["bait"].ToString(), out baitChoice);
            // Remaps the butter flag (1) to the bait-prefab choice (2).
            if (baitChoice == 1)
                baitChoice = 2;
        }
        // The presence of "d" marks a trap already crushed; EnvironmentPass applies it after
        // loading the visuals.
        if (o.Contains("d"))
        {
            IsCrushed = true;
        }
    }

    public System.Action<float> FillChange
    {
        get;
        set;
    }

    public System.Action OnDeath { get; set; }

    public System.Action<string, string> OnStateChange { get; set; }

    public bool ShouldFade(string keyword)
    {
        return ResetTime <= 0f;
    }

    public void GetAnchorData(string keyword, out Vector3 pos, out float offset)
    {
        pos = transform.position + Vector3.up * 8f;
        offset = 0;
    }
    #endregion iIndicatorData Members
    #region IEnvironmentPass Members
    public IEnumerator EnvironmentPass(string LandID, System.Collections.IDictionary Data)
    {
        // Each load bails out if the prefab for this land is missing. Main and Crushed may then be
        // null, and Kill would throw on them.
        var l = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Hazards/{0}/BearTrap", LandID));
        yield return l;
        if (!l.asset)
            yield break;
        Main = (GameObject)Instantiate(l.asset);
        Main.transform.parent = transform;
        Main.transform.localPosition = Vector3.zero;
        Main.transform.localEulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
        anim = Main.GetComponent<Animator>();
        l = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Hazards/{0}/BearTrap_Crushed", LandID));
        yield return l;
        if (!l.asset)
            yield break;
        Crushed = (GameObject)Instantiate(l.asset);
        Crushed.transform.parent = transform;
        Crushed.transform.localPosition = Vector3.zero;
        Crushed.transform.localEulerAngles = Main.transform.localEulerAngles;
        Crushed.SetActive(false);
        if (IsCrushed)
        {
            Kill(CauseOfDeath.Hulk, transform.position);
        }
        if (baitChoice == 1)
            yield break;
        if(baitChoice == 2)
        {
            var max = ResourceSummary.GetMaxCount(string.Format("Prefabs/Hazards/{0}/Bait", LandID));
            Debug.Log("Max bait options for " +LandID + ": " + max);
            if (max == -1)
                yield break;
            // Bait prefabs are numbered from 01 up to max as two-digit names.
            int id = UnityEngine.Random.Range(0, max);
            ++id;
            l = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Hazards/{0}/Bait/{1}", LandID, id.ToString("D2")));
            yield return l;
            if (!l.asset)
                yield break;
            var bait = (GameObject)Instantiate(l.asset);
            Transform bE = Main.transform.FindChild("BaitPos");
            if (!bE)
                bE = Main.transform;
            bait.transform.parent = bE;
            bait.transform.localPosition = Vector3.zero + Vector3.up * baitVertOffset;
            bait.transform.localEulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
            Bait = bait;
        }
    }
    #endregion IEnvironmentPass Members
    #region iKillable Members
    /// <summary>
    /// Only Hulk can destroy the trap, so the trap's own CanBeKilledBySource check never lets it
    /// snap itself.
    /// </summary>
    public bool CanBeKilledBySource(CauseOfDeath cod)
    {
        return cod == CauseOfDeath.Hulk;
    }

    public void Kill(CauseOfDeath cod, Vector3 pos)
    {
        if(cod == CauseOfDeath.Hulk)
        {
            Main.SetActive(false);
            Crushed.SetActive(true);
            AudioManager.PlayDestructibleSFX("Metal", transform.position);
            var dict = LevelGenerator.CurrentLevelData.GetObjectData(I_ID);
            // The "d" key makes the destroyed count go up only once per trap, even when Kill runs
            // again on reload.
            if(!dict.Contains("d"))
            {
                dict.Add("d", 1);
                PassiveData.Instance.hazardsDestroyed++;
            }
            BoxCollider b = GetComponent<BoxCollider>();
            if (b)
                b.enabled = false;
            // Disabling the component stops Update, so a crushed trap never triggers or resets.
            enabled = false;
            if (OnDeath != null)
                OnDeath();
        }
    }
    #endregion iKillable Members
    #region IHaveID 
    Transform iKillable.transform
    {
        get { return transform; }
    }

    GameObject IHaveID.gameObject
    {
        get { return gameObject; }
    }
    #endregion IHaveID
    #region IEnableCalled
    void OnEnable()
    {
        // ThisNode is kept so Unsubscribe can remove this exact entry, and the null check stops a
        // double subscribe.
        if (ThisNode == null)
        {
            ThisNode = LevelController.Subscribe<iKillable>(this);
        }
    }

    void OnDisable()
    {
        if (ThisNode != null)
        {
            LevelController.Unsubscribe<iKillable>(ThisNode);
            ThisNode = null;
        }
    }
    #endregion IEnableCalled
    #region IOnDestroy Member functions
    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    #endregion IOnDestroy Member functions
    /// <summary>
    /// Callback for the indicator claim: it resets the fill to 0 and the state to Idle.
    /// </summary>
    void ow()
    {
        if (FillChange != null)
            FillChange(0);
        if (OnStateChange != null)
            OnStateChange("Idle", "Idle");

    }
}
