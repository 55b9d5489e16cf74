/*
 * A pit trap that kills what stands on it when its cover opens. Killables entering the trigger are
 * subscribed, and a Player or AIBase entering starts a short arming delay. When the delay runs
 * out, LookForTrigger opens the pit at once if nothing is subscribed or only non-player victims
 * are present; if a player is present, it waits KillPadding first. Trigger plays the tarp
 * animation, kills subscribed victims and starts ResetTimer, after which Reset closes the pit.
 * While open, anything entering is killed directly. A Hulk can crush the trap for good, and the
 * "ib" flag in level data restores that state. EnvironmentPass loads the land-specific intact and
 * crushed models.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pitfall : MonoBehaviour,  IHaveID, iEnvironmentPass, iKillable, iTrigger {
    #region Basic declarations
    public GameObject Leaves;
    public GameObject Rotator;
    public GameObject DestroyedModel;
    public bool Triggered;
    public bool Destroyed;
    public float ResetTimer = 5f;
    public float CurrentReset;
    public float TriggerTimer = 0.5f;
    public float CurrentTriggerTimer;
    public float fallTime = 2f;
    public AnimationCurve fallHorizontalPosition;
    private List<iKillable> Subbed = new List<iKillable>();
    private bool WillTrigger;
    public static Pitfall instance;

    public int I_ID { get; private set; }
    #endregion

    void Start()
    {
        // Only the first Pitfall to start becomes the static instance; later ones do not replace
        // it.
        if (!instance)
            instance = this;
    }

    public void OnDestroy()
    {
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    public void TriggerEnter(Collider other)
    {
        if (Destroyed) return;
        MonoBehaviour killable = other.gameObject.GetInterface<iKillable>();
        if (!killable)
            return;

        // Any killable entering sets WillTrigger, which lets Update run the arming countdown.
        WillTrigger = true;
        if (Triggered)
            Kill(killable as iKillable);
        else
        {
            Sub(killable as iKillable);
            if(killable is Player || killable is AIBase)
            {
                // Zero means the arming timer is idle, so repeated entries during the delay do not
                // restart it; Trigger sets it back to 0.
                if(CurrentTriggerTimer == 0)
                {
                    CurrentTriggerTimer = TriggerTimer;
                    AssetCatalog.Instantiate("Trap01 Trigger", Rotator.transform.position);
                }
            }
        }
    }

    void Kill(iKillable killable)
    {
        if (killable is Player)
            (killable as Player).PitfallKill(this);
        else if (killable is AIBase)
            (killable as AIBase).Kill(CauseOfDeath.Pitfall, Rotator.transform.position);
    }

    #region Triggering
    void LookForTrigger()
    {
        // If every subscriber left during the delay, the pit still opens.
        if(Subbed.Count == 0)
        {
            Trigger();
            return;
        }

        Player p = null;
        bool FoundNonPlayer = false;
        for (int i = 0; i < Subbed.Count; i++)
        {
            // This flag is set by any subscriber that accepts pitfall deaths, including a player
            // whose check returns true.
            if (Subbed[i].CanBeKilledBySource(CauseOfDeath.Pitfall))
                FoundNonPlayer = true;

            if (Subbed[i] is Player)
                p = Subbed[i] as Player;
        }

        // With no player present, the pit opens only if something killable is there. With a player
        // present, KillPadding accumulates each frame this runs and opens the pit once it passes
        // MaxKillPadding (0.5 AI-seconds by default). Otherwise nothing happens, and the check
        // repeats next frame because WillTrigger stays set.
        if (!p && FoundNonPlayer != false)
            Trigger();
        else if (p)
        {
            KillPadding += TimeController.DeltaTime(TimeController.AI);
            if (KillPadding > MaxKillPadding)
                Trigger();
        }
    }

    public float KillPadding;
    public float MaxKillPadding = 0.5f;

    private void Trigger()
    {
        CurrentTriggerTimer = 0;
        Triggered = true;
        WillTrigger = false;
        KillPadding = 0;
        // tarpAnim is only assigned in EnvironmentPass, when the model has a "Cover" child.
        tarpAnim.Play("Pitfall_Death");
        for (int i = 0; i < Subbed.Count; i++)
            if (Subbed[i] != null && Subbed[i].CanBeKilledBySource(CauseOfDeath.Pitfall))
                Kill(Subbed[i]);

        // The list is cleared because, while Triggered, TriggerEnter kills entrants directly
        // instead of subscribing them.
        Subbed.Clear();
        CurrentReset = ResetTimer;

        AssetCatalog.Instantiate("Trap01 Trigger", Rotator.transform.position);
        AudioManager.PlaySoundEffect("PitfallOpenSFX", Rotator.transform.position);
    }

    /// <summary>
    /// In the first fallTime seconds the character moves horizontally toward the pit centre along
    /// the fallHorizontalPosition curve. For up to one more second it then sinks at 20 units per
    /// second, stopping early if the character is destroyed. OnComplete runs after that.
    /// </summary>
    public IEnumerator FallInto(Transform character, System.Action OnComplete)
    {
        float time = 0;
        Vector3 startPos = character.position;
        Vector3 endPos = Rotator.transform.position;
        // Keeping the start height makes the first phase purely horizontal.
        endPos.y = startPos.y;

        while (time < fallTime)
        {
            yield return null;
            time += TimeController.DeltaTime(TimeController.Game_TimeScale);
            // The ratio is clamped because the last frame's step can push time past fallTime.
            character.position = Vector3.Lerp(startPos, endPos, fallHorizontalPosition.Evaluate(Mathf.Clamp(time / fallTime, 0, 1)));
        }

        while(time < fallTime + 1f && character != null)
        {
            yield return null;
            time += TimeController.DeltaTime(TimeController.Game);
            character.position -= Vector3.up *  TimeController.DeltaTime(TimeController.Game) * 20f;
        }

        OnComplete();
    }
    #endregion

    public void TriggerExit(Collider other)
    {
        if (Destroyed) return;
        iKillable k = other.GetComponent<Collider>().gameObject.GetInterface<iKillable>() as iKillable;
        if (k == null)
            return;

        // Removing a leaver means a player who walked off during the delay no longer delays or
        // receives the kill.
        if (Subbed.Contains(k))
            Subbed.Remove(k);
    }

    public static void PreProccessData(Matrix4x4 transform,System.Collections.IDictionary dict, LG_V3.LevelGenerator.LevelInstanceData Data)
    {
        // Marks the ground at this transformed point as Pitfall in the level's pathing mask before
        // the level is built.
        LG_V3.LevelGenerator.ModifyPathingMask(transform.MultiplyPoint3x4(new Vector3(0.5f, 0.0f, 0.5f)), LG_V3.GroundType.Pitfall, Data);
    }

    void SetData(System.Collections.IDictionary o)
    {
        #region register unique ID
        I_ID = int.Parse(o["I_id"].ToString());
        // Registering under the ID lets OnDestroy remove the same entry.
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        #endregion

        // A saved "ib" of true restores the crushed look on load.
        if(o.Contains("ib") && (bool)o["ib"])
        {
            Destroyed = true;
            Rotator.SetActive(false);
            DestroyedModel.SetActive(true);
        }

    }

    void Update()
    {
        if (Destroyed) return;

        if (WillTrigger && !Triggered)
        {
            if (CurrentTriggerTimer > 0)
                CurrentTriggerTimer -= TimeController.DeltaTime(TimeController.Player);

            if (CurrentTriggerTimer <= 0)
                LookForTrigger();
        }

        // The reset countdown only runs while the pit is open.
        if (CurrentReset > 0 && Triggered)
        {
            CurrentReset -= TimeController.DeltaTime(TimeController.Player);

            if (CurrentReset <= 0)
                Reset();
        }
    }

    /// <summary>
    /// These explicit interface members forward to the component's own transform and gameObject.
    /// </summary>
    Transform iKillable.transform { get { return transform; } }
    GameObject IHaveID.gameObject { get { return gameObject; } }

    #region Hulk
    public bool CanBeKilledBySource(CauseOfDeath cod)
    {
        // The trap itself can only be killed by a Hulk.
        return cod == CauseOfDeath.Hulk;
    }

    public void Kill(CauseOfDeath cod, Vector3 pos)
    {
        if (cod == CauseOfDeath.Hulk && !Destroyed)
            Crush();
    }

    public void Crush()
    {
        Destroyed = true;
        PassiveData.Instance.hazardsDestroyed++;

        System.Collections.IDictionary dict = LG_V3.LevelGenerator.CurrentLevelData.GetObjectData(I_ID);
        // Writing "ib" into the level record makes the crushed state persist through SetData.
        if (!dict.Contains("ib"))
            dict.Add("ib", true);
        else
            dict["ib"] = true;


        Rotator.SetActive(false);
        DestroyedModel.SetActive(true);
    }
    #endregion

    #region Tarp
    Animation tarpAnim;

    void Sub(iKillable b)
    {
        // Prevents the same killable from being listed twice.
        if (!Subbed.Contains(b))
            Subbed.Add(b);
    }

    void Reset()
    {
        Triggered = false;
        tarpAnim.Play("Pitfall_Rebirth");
        AssetCatalog.Instantiate("Trap01 Rebirth", Rotator.transform.position);
        AudioManager.PlaySoundEffect("PitfallCloseSFX", Rotator.transform.position);
    }
    #endregion

    LinkedListNode<object> ThisNode;

    void OnEnable()
    {
        if (ThisNode == null)
        {
            // The returned node is kept so OnDisable can unsubscribe this exact entry.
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
    #region Environment Pass
    public IEnumerator EnvironmentPass(string LandID,System.Collections.IDictionary Data)
    {
        // LandID selects the prefab folder, so each land can supply its own pit model.
        ResourceRequest rr = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Hazards/{0}/Pitfall", LandID));
        yield return rr;
        if(rr.asset)
        {
            GameObject go = Object.Instantiate(rr.asset) as GameObject;
            go.transform.parent = transform;
            go.transform.localPosition = new Vector3(4, 0, 4);
            go.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            Rotator = go;

            Transform t = go.transform.Find("Cover");
            if(t)
            {
                Leaves = t.gameObject;
                tarpAnim = Leaves.GetComponentInChildren<Animation>(true);
            }
        }

        rr = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Hazards/{0}/Pitfall_Crushed", LandID));
        yield return rr;
        if (rr.asset)
        {
            GameObject go = Object.Instantiate(rr.asset) as GameObject;
            go.transform.parent = transform;
            go.transform.localPosition = new Vector3(4, 0, 4);
            go.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);

            DestroyedModel = go;
        }



        if (Rotator)
        {
            Rotator.SetActive(!Destroyed);
            // This overrides the random yaw set above with one of 0, 90, 180 or 270 degrees in
            // world space.
            Rotator.transform.eulerAngles = new Vector3(0, Random.Range(0, 4) * 90, 0);
        }

        if (DestroyedModel)
        {
            DestroyedModel.SetActive(Destroyed);
            // The crushed model copies the intact model's yaw so the two line up.
            DestroyedModel.transform.eulerAngles = Rotator.transform.eulerAngles;
            // The SetActive calls are reapplied so that only the model matching Destroyed stays
            // visible.
            if (!Destroyed)
                DestroyedModel.SetActive(false);
            else
                Rotator.SetActive(false);
        }
    }
    #endregion
}
