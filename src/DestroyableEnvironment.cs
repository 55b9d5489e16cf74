/*
 * Makes a level prop smashable by a hulking player. Start builds a disabled trigger box from
 * stored or computed bounds and then runs OnEnable manually. OnEnable subscribes to the hulking
 * state, which enables the box only while hulking, and marks the prop's sub-points in the level
 * collision mask. On contact with a hulking player, the prop plays sound and smash and residue
 * effects tinted from its mesh colors. It may drop an item, adds to property damage and destroys
 * itself, and OnDisable then clears its collision-mask cells.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
public class DestroyableEnvironment : MonoBehaviour, iTrigger
{
    public bool StartCalled;
    public Bounds bounds;
    public BoxCollider bc;
    private bool isducker = false;
    public List<Vector3> LocalSubPoints = new List<Vector3>();
    /// <summary>
    /// A value of -1 means "derive from bounds" in Start.
    /// </summary>
    public float damageValue = -1;

    private void Start()
    {
        var sBlcoker = this.gameObject.GetComponentInParent<SmallBlocker>();
        // Taken from the SmallBlocker parent, if any, and it selects the mask value written in
        // OnEnable and OnDisable.
        isducker = false;

        if (sBlcoker != null) {
            isducker = sBlcoker.isDucker;
        }

        // Zero-size bounds mean none were stored, so they are computed at runtime.
        if (bounds.size.sqrMagnitude == 0)
        {
            Debug.Log("No Bounds Detected, JIT !", this.gameObject);
            if (!LBF_Tools.CalcBounds(this.gameObject, out bounds))
            {
                Debug.Log("Unable to Create Bounds", this.gameObject);
            }
        }

        bc = this.gameObject.AddComponent<BoxCollider>();

        if (!float.IsNaN(bounds.center.x))
        {
            bc.center = bounds.center;
        }
        else
        {
            Debug.Log("Invalid Bounds:" + bounds + ":" + this.gameObject.name + ":" + this.transform.parent.name + ":" + this.transform.parent.parent.name, this.gameObject);
        }

        bc.size = bounds.size;
        // Kept disabled until a hulking state change enables it through Hulk.
        bc.enabled = false;
        bc.isTrigger = true;

        if (damageValue == -1)
        {
            // Example: bounds of size (4,4,2) have magnitude 6, giving a damage value of about
            // 2.45.
            damageValue = Mathf.Sqrt(bounds.size.magnitude);
        }
        StartCalled = true;
        // Unity calls OnEnable before Start, when StartCalled is still false, so the subscription
        // and mask marking are done here once the collider exists.
        OnEnable();
    }

    private void Hulk(bool isHulk)
    {
        bc.enabled = isHulk;
    }

    void OnTriggerEnter(Collider other)
    {
        var check = other.gameObject.GetComponentInParent<Player>();
        if (check)
        {
            // TriggerEnter then looks up Player on that CharacterController's object, so this path
            // only destroys the prop when both components share an object.
            TriggerEnter(check.GetComponentInParent<CharacterController>());
        }
    }

    public void TriggerEnter(Collider other)
    {
        Player p = other.gameObject.GetComponent<Player>();

        if (p != null)
        {
            if (p.IsHulking)
            {
                AudioManager.PlayDestructibleSFX(this.gameObject.name, this.transform.position);

                // The collider center is added without rotation or scale, so the effect sits at an
                // unrotated offset from the pivot.
                Vector3 p2 = transform.position + bc.center;
                GameObject go = AssetCatalog.Instantiate("HulkSmash", p2, Quaternion.identity, -1).gameObject;

                var item = go.GetComponentInChildren<ParticleSystemMeshEmitter>();

                if (item != null)
                {
                    var itemColor = SmashableColorLink.GetSubbedColor(
                        this.gameObject,
                        "Trunk",
                        "Wood",
                        "Tree",
                        "Birch",
                        "Rock"
                        );

                    // Color fallback order: a matched child color, then a lookup by object name,
                    // then the parent's SmashableColorLink.
                    if (itemColor == null || !itemColor.HasColor)
                    {
                        item.prefabColors = SmashableColorLink.LookupLink(gameObject.name);
                    }
                    else
                    {
                        item.prefabColors = new Color[] { itemColor.Color };
                    }

                    if(item.prefabColors == null)
                    {
                        item.prefabColors = this.GetComponentInParent<SmashableColorLink>().colors;
                    }

                    var piecePrefabs = SmashablePrefabLink.LookupPieces(this.gameObject.name);

                    if(piecePrefabs != null)
                    {
                        item.prefabs = piecePrefabs;
                    }

                    //give it a specific normal
                    var nor = (transform.position - p.transform.position);
                    nor.y = 0;
                    nor.Normalize();

                    if (item.transform.parent != null)
                    {
                        item.transform.parent.up = nor;
                    }
                    else
                    {
                        item.transform.forward = nor;
                    }
                }


                // Residue is chosen by name: "Rock" wins over "Wood" or "Bush", and other names
                // get no residue.
                if (this.gameObject.name.Contains("Rock"))
                {
                    go = AssetCatalog.Instantiate("RockResidue", p2);
                }
                else if (this.gameObject.name.Contains("Wood") || this.gameObject.name.Contains("Bush"))
                {
                    go = AssetCatalog.Instantiate("TreeResidue", p2);
                }
                else
                {
                    go = null;
                    Debug.Log("No residue for " + this.gameObject.name + "? You may need to rename yo");
                }

                if (go != null)
                {
                    var itemColor = SmashableColorLink.GetSubbedColor(
                        this.gameObject,
                           "Leaves",
                           "Foliage",
                           "Pine",
                           "Spruce",
                           "Furr",
                           "Rock"
                        );

                    if (itemColor != null && itemColor.HasColor)
                    {
                        var particleSystem = go.GetComponentInChildren<ParticleSystem>();

                        particleSystem.startColor = itemColor.Color;
                    }
                }
                // Example with SpecialNumber 1: at notoriety 0 the roll range is 0–250 and a drop
                // needs 20 or less (8%). At notoriety 5 the range is 0–50 (40%). A higher
                // SpecialNumber raises the chance.
                float noteModifier = (5f - NotorietyManager.GetNoteriety(LG_V3.LevelGenerator.CurrentLevelData.LandID)) / 5f;
                if (UnityEngine.Random.Range(0f, 50f * ((noteModifier * 4) + 1)) / AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).SpecialNumber <= 20f)
                    Item.Drop(1, 1, this.transform.position, -1);

                PassiveData.Instance.propertyDamage += damageValue;

                // Destroying the object runs OnDisable, which releases the collision-mask cells
                // and unsubscribes from hulking changes.
                GameObject.Destroy(this.gameObject);
            }
        }
    }

    public void TriggerExit(Collider other)
    {

    }


    void OnEnable()
    {
        if (!StartCalled)
            return;

        Destoryable.HulkingStateChanged += Hulk;
        // Each local sub-point is moved into world space and marked blocked, with value 2 for
        // duckers and 1 otherwise.
        for (int i = 0; i < LocalSubPoints.Count; i++) {

            LG_V3.LevelGenerator.ModifyCollisionMask(
                this.transform.TransformPoint(LocalSubPoints[i]), true,
                LG_V3.LevelGenerator.CurrentLevelData,
                (isducker) ? 2 : 1,
                true, 4u);
        }
    }

    void OnDisable()
    {
        if (!StartCalled)
            return;

        Destoryable.HulkingStateChanged -= Hulk;
        for (int i = 0; i < LocalSubPoints.Count; i++)
        {
            // Mirrors OnEnable with false, so cells are only freed for instances that marked them.
            LG_V3.LevelGenerator.ModifyCollisionMask(
                this.transform.TransformPoint(LocalSubPoints[i]), false,
                LG_V3.LevelGenerator.CurrentLevelData,
                (isducker) ? 2 : 1,
                true, 4u);
        }
    }
}
