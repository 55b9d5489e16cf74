/*
 * Handles collectible items: pickup, scattered drops and the pickup effects. When the player
 * enters a non-cage item's trigger, PickupItem raises the static OnItemPickup event. By default
 * that is BaseItemPickup, which adds to the level data's counters or the inventory. PickupItem
 * then removes the item's level data, destroys it and spawns point text or a pack icon. Drop
 * scatters new items along throw arcs and locks each with an unpickupable timer. Update counts
 * that timer down, can flicker the mesh, and picks the item up if the player is still standing
 * inside when the timer ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ItemPickupEvent
{
    public ItemType target;
    public float value;
    /// <summary>
    /// -Vector3.one means no position; BaseItemPickup then skips the effects and sounds but still
    /// adds the value.
    /// </summary>
    public Vector3 TargetPos = -Vector3.one;
}

public class Item : Destoryable, IHaveID {

    /// <summary>
    /// Static, so every item shares it. Replacing it replaces the default handling for all items,
    /// and PickupItem skips the call when it is null.
    /// </summary>
    public static ItemPickupEventListener OnItemPickup = BaseItemPickup;

    public delegate void ItemPickupEventListener(ItemPickupEvent e);

    public int Value = 1;
    public string CatalogAddress = string.Empty;
    public ItemType itemType;

    /// <summary>
    /// Stays -1 unless SetData finds "I_id"; PickupItem skips RemoveData for -1.
    /// </summary>
    public int I_ID {get;private set;} = -1;

    public override void Start()
    {
        if (!GetComponentInChildren<SmashableColorLink>())
        {
            SmashableColorLink s = gameObject.AddComponent<SmashableColorLink>();
            switch (itemType)
            {
                case ItemType.Evidence:
                    s.colors = new Color[] { Color.yellow, Color.black };
                    break;
                case ItemType.Cage:
                    // The cast only works when this Item is a Cage; other types fall through and
                    // leave the link's colors unset.
                    s.colors = (this as Cage).GetColors();
                    break;
            }
        }
        if (CatalogAddress != string.Empty)
        {
            var p = AssetCatalog.Instantiate(CatalogAddress, transform.position, 0f);
            p.transform.parent = transform;
        }
        mr = GetComponentInChildren<MeshRenderer>();
        // Cages get no trigger subscriptions, and TriggerEntered also returns early for them, so
        // walking into a cage never picks it up.
        if(itemType != ItemType.Cage)
        {
            Colliders.Add(GetComponent<BoxCollider>(), DestoryableFlags.Ignore);
            var sub = gameObject.Subscriber();
            sub.Event_OnTriggerEnter += this.TriggerEnter;
            var sub2 = gameObject.Subscriber();
            sub2.Event_OnTriggerExit += this.TriggerExited;
        }
        base.Start();
    }
    public void OnDestroy()
    {
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }
    /// <summary>
    /// While this is above zero, pickup is blocked; TriggerEntered only picks up when it equals
    /// exactly zero.
    /// </summary>
    private float UnPickupableTimer = 0;
    private float AnimateTimer = 0;
    private bool Flicker;
    private bool IsPlayerInCollision;
    private MeshRenderer mr;
    /// <summary>
    /// The countdown runs on player time, while the flicker runs on game time at six steps per
    /// second. After 0.1s AnimateTimer is 0.6, which truncates to 0 and hides the mesh; after 0.2s
    /// it is 1.2, which shows it.
    /// </summary>
    public virtual void Update()
    {
        if (UnPickupableTimer > 0)
        {
            UnPickupableTimer -= TimeController.DeltaTime(TimeController.Player);
            if (Flicker)
            {
                AnimateTimer += TimeController.DeltaTime(TimeController.Game) * 6;
                mr.enabled = ((int)AnimateTimer) % 2 == 1;
            }
            if (UnPickupableTimer <= 0f)
            {
                AnimateTimer = 0f;
                // Snapping to exactly zero is required by the equality test in TriggerEntered.
                UnPickupableTimer = 0f;
                InteractableAnim ia = GetComponent<InteractableAnim>();
                if (ia)
                {
                    ia.Paused = false;
                }
                mr.enabled = true;
                // A player who walked on while the item was locked gets no new enter event, so the
                // pickup happens here.
                if (IsPlayerInCollision)
                {
                    PickupItem();
                }
            }
        }
    }
	/// <summary>
	/// "I_id" registers the item under that ID; "v" overrides Value.
	/// </summary>
	public virtual void SetData(IDictionary Data)
	{
        if(Data.Contains("I_id"))
        {
            I_ID = int.Parse(Data["I_id"].ToString());
            LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        }
        if(Data.Contains("v"))
        {
            Value = int.Parse(Data["v"].ToString());
        }
    }
    
    public static GameObject DropObject { get { if (!_DropObject) { _DropObject = Resources.Load<GameObject>("Prefabs/Collectables/Bones"); } return _DropObject; } }
    private static GameObject _DropObject;
    public static void Drop(int amount, int valueAmount, Vector3 BasePosition, float DropTimer, string Prefab = "Prefabs/Collectables/Bones")
    {
        // Drops happen only above tutorial level 100, and nothing spawns when no pathfinding graph
        // is active.
        if (TutorialManager.Level <= 100)
            return;
        LBF_Tools.LevelPump.StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>(Prefab,(res) =>
        {
            if(!AstarPath.active)
            {
                return;
            }
            // Splits valueAmount over the drops, and the last drop takes the remainder. With 3
            // drops worth 30: eq=10 and the int Range(5,10) gives 5 to 9, say 8; then eq=22/2=11,
            // giving 6 to 10, say 10; the last drop gets 12.
            amount = Mathf.Min(amount, valueAmount);
            for (int i = 0; i < amount; i++)
            {
                int count;
                if (i < amount-1)
                {
                    var eq = (valueAmount / (amount - i));
                    count = UnityEngine.Random.Range(eq - Mathf.Min(10,(int)(eq/2f)), eq);
                }
                else
                {
                    count = valueAmount;
                }

                valueAmount -= count;
                // A random flat direction is scaled to 4 units from BasePosition and snapped to
                // the nearest graph node that passes the tag constraint.
                Vector3 position = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
                position.Normalize();
                position *= 4f;
                position += BasePosition;
                position = AstarPath.active.GetNearest(position, new Pathfinding.NNConstraint() { constrainTags = true, tags = 2147483631 }).node.position;
                GameObject O = (GameObject)GameObject.Instantiate(res, BasePosition + Vector3.up * 4f, Quaternion.identity);
                Animation a = O.GetComponent<Animation>();
                if (a)
                {
                    // A random start time keeps dropped items from animating in step.
                    a[a.clip.name].time = UnityEngine.Random.Range(0, a.clip.length);
                }
                var t = Throwable.CreateLineData(O.transform.position, position);
                O.AddComponent<ThrowableAnim>().Thrown(t, null);
                Item item = O.GetComponent<Item>();
                // The Data sent to SetData carries only "v", so dropped items keep I_ID -1 and are
                // never registered by ID.
                LG_V3.LevelGenerator.LevelObjectData Data = new LG_V3.LevelGenerator.LevelObjectData()
                {
                    Data = new Hashtable() {
                            {"v",count}
                        },
                    IsEnemy = false,
                    ID = Prefab,
                    Position = position,
                    Rotation = 0
                };
                LG_V3.LevelGenerator.CurrentLevelData.AddToObjectData(Data);
                item.SetData(Data.Data);
                // A DropTimer of -1 locks the item for the throw's flight time without flicker;
                // any other value locks it for that time with flicker.
                item.Drop(DropTimer == -1 ? t.FinalTime : DropTimer, DropTimer != -1);
            }
        }));
    }
    public void Drop(float t, bool Flicker)
    {
        this.Flicker = Flicker;
        UnPickupableTimer = t;
        InteractableAnim ia = GetComponent<InteractableAnim>();
        if (ia)
        {
            // The animation is shrunk to zero and paused until Update unpauses it when the timer
            // ends.
            ia.CurrentScale = 0f;
            ia.Paused = true;
        }
    }

    /// <summary>
    /// Values are truncated to int. A cage triggers pickup animation 1 here and animation 0 below.
    /// </summary>
    public static void BaseItemPickup(ItemPickupEvent e)
    {
        switch (e.target)
        {
            case ItemType.Cage:
                LG_V3.LevelGenerator.CurrentLevelData.ToAddCount+= (int)e.value;
                if(Player.Instance)
                    Player.Instance.DoPickupAnimation(1);
                break;
            case ItemType.Evidence:
                LG_V3.LevelGenerator.CurrentLevelData.CollectedEvidence+=(int)e.value;
                break;
            case ItemType.Key:
                if (e.TargetPos != -Vector3.one)
                {
                    AssetCatalog.Instantiate("Key_Pickup", e.TargetPos);
                    AudioManager.PlaySoundEffect("PickupThrowableSFX", e.TargetPos, 1);
                }
                Player.Instance.AddToInventory(new Key());
                break;
            case ItemType.Crystal:
                if(e.TargetPos != -Vector3.one)
                {
                    AudioManager.PlaySoundEffect("PickupCrystalSFX", e.TargetPos, 1);
                }
                LG_V3.LevelGenerator.CurrentLevelData.ToAddCrystal += (int)e.value;
                break;
            case ItemType.Bone:
                if (e.TargetPos != -Vector3.one)
                {
                    AssetCatalog.Instantiate("Bone_Pickup", e.TargetPos);
                    AudioManager.PlaySoundEffect("PickupBonesSFX", e.TargetPos, 1);
                }
                LG_V3.LevelGenerator.CurrentLevelData.ToAddBones += (int)e.value;
                break;
        }
        if (Player.Instance)
        {
            Player.Instance.DoPickupAnimation(0);
        }
    }

    public void PickupItem()
    {
        if (OnItemPickup != null)
            OnItemPickup(new ItemPickupEvent() { target = itemType, value = Value, TargetPos = transform.position });
        if (I_ID != -1)
        {
            LG_V3.LevelGenerator.CurrentLevelData.RemoveData(I_ID);
        }
        // Keys and bones go through the parameterless Destroyed; all other types pass true.
        if (itemType == ItemType.Key || itemType == ItemType.Bone)
        {
            Destroyed();
        }
        else
        {
            Destroyed(true);
        }
        if (itemType == ItemType.Bone || itemType == ItemType.Crystal)
        {
            SpawnPointText((float)Value, transform.position + Vector3.up);
        }
        else if (itemType == ItemType.Cage)
        {
            // For a cage, a pack member icon flies from the item's screen position to the
            // objective's last opened slot, and the icons refresh when it lands.
            ObjectiveProgressController opc = CanvasController.self.GetComponentInChildren<ObjectiveProgressController>(false);
            if (opc != null)
            {
                Dictionary<string, object> NewDict = new Dictionary<string, object>();
                NewDict.Add("StartPosition", CameraController.Instance.GetComponent<Camera>().WorldToScreenPoint(transform.position));
                NewDict.Add("EndPosition", opc.GetLastOpenedPos());
                NewDict.Add("OnComplete", new UnityEngine.Events.UnityAction(opc.UpdateIcons));
                NewDict.Add("Count", 1);
                NewDict.Add("NoText", true);
                var gen = RewardItem.CreateItem(RewardItem.ItemType.PackMember, NewDict);
                gen.GenerateSprites(true, LBF_Tools.LevelPump, 0f);
            }
        }
    }

    private static IEnumerator RisingText(Transform toRise, Transform parent = null)
    {
        // Rises 1 unit per second of game time for just over a second. With a parent it keeps the
        // parent's x and z, and it stops early if the text is destroyed.
        float timer = 1.01f;
        Vector3 basePos = toRise.position;
        while (timer > 0 && toRise != null)
        {
            float dTime = TimeController.DeltaTime(TimeController.Game);
            timer -= dTime;
            if (parent != null)
            {
                basePos = parent.position;
            }
            toRise.Translate(new Vector3(0, dTime, 0));
            toRise.position = new Vector3(basePos.x, toRise.position.y, basePos.z);
            yield return null;
        }
    }

    public static GameObject SpawnPointText(float pointVal, Transform parent, string prefabPath = "PointText")
    {
        // Places the text 8 units above the parent and makes it follow that parent.
        return SpawnPointText(pointVal, parent.position + Vector3.up * 8f, parent, prefabPath);
    }
    public static GameObject SpawnPointText(float pointVal, Vector3 position, Transform parent = null, string prefabPath = "PointText")
    {
        GameObject go = null;
        // Any exception is swallowed, so the caller may get a half set up object or null.
        try
        {
            go = AssetCatalog.Instantiate(prefabPath, position, Quaternion.LookRotation(CameraController.Instance.transform.forward));
            if (!go)
            {
                return null;
            }
            TextMesh t = go.GetComponentInChildren<TextMesh>();
            if (t != null)
            {
                t.text = pointVal.ToString();
            }
            UnityEngine.UI.Text textMesh = go.GetComponentInChildren<UnityEngine.UI.Text>();
            // UI text and other RectTransform prefabs are moved under the canvas; TextMesh prefabs
            // stay in world space.
            if (textMesh != null)
            {
                textMesh.text = pointVal.ToString();
                go.transform.SetParent(LBF_Tools.CanvasInstance.transform);
                go.transform.localScale *= 1f;
            }
            else if (go.GetComponentInChildren<RectTransform>())
            {
                go.transform.SetParent(LBF_Tools.CanvasInstance.transform);
                go.transform.localScale *= 1f;
            }
            LBF_Tools.LevelPump.StartCoroutine(RisingText(go.transform, parent));
        }
        catch { }
        return go;
    }
    protected override void ColorDestroy(params Color[] colors)
    {
        Vector3 position = base.transform.position + Vector3.up;
        string piecesKey = string.Empty;
        string smashEffect = "ColorSmash";
        // Evidence and bones fall to the default, giving "Item" pieces with "ColorSmash".
        switch (itemType)
        {
            case ItemType.Cage:
                piecesKey = "Cage";
                smashEffect = "CageSmash";
                break;
            case ItemType.Crystal:
                piecesKey = "Crystal";
                smashEffect = "Crystal_Pickup";
                break;
            case ItemType.Key:
            default:
                piecesKey = "Item";
                break;
        }
        // Cage pieces get a number by cage type: a Timed cage uses "Cage2" with "CageSmash".
        if (piecesKey == "Cage")
        {
            switch ((this as Cage).myType)
            {
                case Cage.Type.Basic:
                    piecesKey += "1";
                    break;
                case Cage.Type.Timed:
                    piecesKey += "2";
                    break;
                case Cage.Type.Glass:
                    piecesKey += "3";
                    break;
                case Cage.Type.Locked:
                    piecesKey += "4";
                    break;
                case Cage.Type.Alarmed:
                    piecesKey += "5";
                    break;
            }
        }
        ParticleSystemMeshEmitter debrisEmitter = AssetCatalog.Instantiate(smashEffect, position, Quaternion.identity).GetComponentInChildren<ParticleSystemMeshEmitter>();
        if (debrisEmitter == null)
        {
            return;
        }
        debrisEmitter.prefabs = SmashablePrefabLink.LookupPieces(piecesKey);
        if (itemType == ItemType.Cage && Player.Instance != null)
        {
            // Cage debris flies away from the player. Setting y to 0.5 on a flat unit vector and
            // normalizing tilts it about 26.6 degrees above horizontal.
            Vector3 forward = base.transform.position - Player.Instance.transform.position;
            forward.y = 0f;
            forward.Normalize();
            forward.y = 0.5f;
            forward.Normalize();
            debrisEmitter.transform.forward = forward;
        }
        else
        {
            debrisEmitter.transform.forward = Vector3.up;
        }
        debrisEmitter.prefabColors = colors;
    }
    public override void TriggerExited(Collider other)
    {
        Player p = other.gameObject.GetComponent<Player>();
        if (p)
        {
            IsPlayerInCollision = false;
        }
    }

    /// <summary>
    /// A cage never sets IsPlayerInCollision, so Update cannot pick a cage up.
    /// </summary>
    public override void TriggerEntered(Collider other)
    {
        if (itemType == ItemType.Cage)
            return;
        Player p = other.gameObject.GetComponent<Player>();
        if (p)
        {
            IsPlayerInCollision = true;
            if(UnPickupableTimer == 0)
            {
                PickupItem();
            }
        }
    }

    GameObject IHaveID.gameObject { get { return this.gameObject; } }
}
