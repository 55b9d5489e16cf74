/*
 * Holds one collectable item and lets a Player pickpocket it by standing inside the trigger. While
 * a Player is inside and an item is held, Update fills a timer over MaxTimer seconds of AI time,
 * then hands the item to the player and deletes it from the saved level data. When no looter is
 * inside, the timer drains at a fifth of the fill rate. FillChange and OnStateChange report
 * progress and the held item to listeners. Keyword-based fade rules and anchor points serve
 * indicator code. OnDestroy raises OnDeath, which drops a crystal or key prefab if one is still
 * held.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickpocketVolume : MonoBehaviour,iIndicatorData, iClickable,iTrigger {
    #region Actions
    public System.Action<float> FillChange { get; set; }
    public System.Action<string, string> OnStateChange { get; set; }
    public System.Action OnDeath { get; set; }
    #endregion
    #region Indicator Data
    public delegate bool FadeRequirement();
    private Dictionary<string, FadeRequirement> FadeReq = new Dictionary<string, FadeRequirement>();

    public void AddIndicatorFadeReq(string keyword, FadeRequirement req) {
        if (FadeReq.ContainsKey(keyword))
            FadeReq[keyword] = req;
        else
            FadeReq.Add(keyword, req);
    }

    public bool ShouldFade(string keyword) {
        // A keyword with no registered requirement always fades; otherwise the stored delegate
        // decides.
        return (FadeReq.ContainsKey(keyword) == false || FadeReq[keyword]());   
    }

    public delegate Vector3 GetVector3();
    private Dictionary<string, Pair<GetVector3, float>> AnchorData = new Dictionary<string, Pair<GetVector3, float>>();

    public void AddAnchorData(string keyword, GetVector3 pos, float offset) {
        if (AnchorData.ContainsKey(keyword)) {
            // An existing key keeps its pair object, and only the pair's fields are overwritten.
            AnchorData[keyword].one = pos;
            AnchorData[keyword].Two = offset;
        }
        else
            AnchorData.Add(keyword, new Pair<GetVector3, float>(pos, offset));
    }

    public void GetAnchorData(string keyword, out Vector3 pos, out float Offset) {
        // These defaults (own position, offset 4) are returned for any keyword that was never
        // registered.
        Offset = 4f;
        pos = transform.position;
        if(AnchorData.ContainsKey(keyword)) {
            pos = AnchorData[keyword].one();
            Offset = AnchorData[keyword].Two;
        }
    }

    #endregion

    #region Interior stuff
    float CurrentTimer;
    [SerializeField] public float MaxTimer = 0.5f;

    public bool IsBeingLooted { get { return Looter != null; } }
    private bool Triggered;
    
    private int AiBase_I_ID;
    public Player Looter;
    private iCollectable HeldItem;
    public bool HasItem { get { return HeldItem != null; } }
    #endregion

    void Start()
    {
        // The indicator fades when no item is held, or when the item is not a Key and no loot
        // progress exists, so a held Key keeps it visible.
        AddIndicatorFadeReq("IsLooting", () => HeldItem == null || (!(HeldItem is Key) && CurrentTimer == 0));
        // The anchor sits 4 units above the parent object, not this volume.
        AddAnchorData("Position", () => { return transform.parent.position + Vector3.up * 4f; }, 4f);

        // When the indicator is claimed, the fill is reset to 0 and the current item name is
        // re-sent so the new indicator starts in sync.
        StartCoroutine(IndicatorHelper.Claim("PickPocketV2", this, () => 
        {
            if (FillChange != null ) FillChange(0);
            if(OnStateChange != null && HeldItem != null) OnStateChange(string.Empty, HeldItem.ToString());
        }));

        // Hooking OnKill here means the OnDeath call in OnDestroy drops any item still held.
        OnDeath += OnKill;
    }


    void SetData(System.Collections.IDictionary Data)
    {
        if (Data.Contains("I_id"))
            AiBase_I_ID = int.Parse(Data["I_id"].ToString());

        if (Data.Contains("Inv"))
            HeldItem = LG_V3.LevelGenerator.LevelInstanceData.InventoryItem(int.Parse(Data["Inv"].ToString()));

        // Sends the literal "null" when no item was loaded.
        if (OnStateChange != null) OnStateChange(string.Empty, HeldItem != null ? HeldItem.ToString() : "null");
    }

    public void TriggerEnter(Collider c)
    {
        Player p = c.gameObject.GetComponent<Player>();

        // A looter is recorded only while there is something to take.
        if (p && HeldItem != null)
        {
            Looter = p;
        }

    }

    void Update()
    {
        // After one successful loot Update stops permanently, because nothing clears Triggered.
        if (Triggered) return;

        if (Looter && HeldItem != null)
        {
            if (CurrentTimer < MaxTimer)
            {
                CurrentTimer += TimeController.DeltaTime(TimeController.AI);
                // Example: with MaxTimer 0.5 and AI steps of 0.3, the timer goes 0.3, then 0.6 is
                // clamped to 0.5, Loot runs, and the fill reported is 1.
                if (CurrentTimer >= MaxTimer)
                {
                    CurrentTimer = MaxTimer;
                    Loot();
                }
                if (FillChange != null)
                    FillChange(CurrentTimer / MaxTimer);
            }
        }
        else if (CurrentTimer > 0)
        {
            // The timer drains at one fifth of the rate, so a full 0.5 timer takes 2.5 AI-seconds
            // to empty.
            CurrentTimer -= TimeController.DeltaTime(TimeController.AI) * 0.2F;
            if (CurrentTimer < 0) CurrentTimer = 0;
            if (FillChange != null)
                FillChange(CurrentTimer / MaxTimer);
        }
    }

    void Loot()
    {
        Triggered = true;
        HeldItem.PickPocket(Looter);
        HeldItem = null;
        // Removing "Inv" from the level record keeps the item from being restored when the level
        // data is reused.
        LG_V3.LevelGenerator.CurrentLevelData.GetObjectData(AiBase_I_ID).Remove("Inv");
    }

    public void TriggerExit(Collider c)
    {
        Player p = c.gameObject.GetComponent<Player>();

        // Only the current looter leaving clears it; other players exiting have no effect.
        if (p == Looter)
        {
            Looter = null;
        }
    }

    public void OnKill()
    {
        // Only Crystal and Key items produce a drop, and after a loot HeldItem is null, so nothing
        // drops.
        if(HeldItem is Crystal)
            Item.Drop(1, 1, transform.position, -1, "Prefabs/Collectables/Crystal");
        else if (HeldItem is Key)
            Item.Drop(1, 1, transform.position, -1, "Prefabs/Collectables/Keyfab");
    }


    void OnDestroy()
    {
        if (OnDeath != null)
            OnDeath();
    }

    public bool isValid(CameraState state, InputEventType type) { return type == InputEventType.Click; }
    public bool RecieveInput_Click(Vector3 position)
    {
        // A click makes the player follow the AIPather on this volume's parent.
        Player.Instance.SetFollow(transform.parent.GetComponent<AIPather>());
        return true;
    }
}
