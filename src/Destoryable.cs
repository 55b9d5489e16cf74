/*
 * Turns every child BoxCollider into a destructible obstacle, registered in a dictionary of
 * per-collider flags. Init attaches a pathfinding graph update over each box's padded bounds and
 * hooks its trigger events. Flags can be preset with ModFlags before Init runs. Setting
 * AutoInitGUO to false lets a subclass register flags first and then call Init itself. The static
 * HulkingStateChanged action makes each enabled instance switch its colliders and graph
 * walkability. A player entering a trigger then destroys the object, optionally spawning a colored
 * smash effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// 
/// Destoryable.cs - Base class for destructible environment objects, adding obscitcle div and events
/// 
/// </summary>
public class Destoryable : MonoBehaviour
{
    /// <summary>
    /// Per-collider handling in Init; Default boxes block the player and stay solid until hulking.
    /// </summary>
    [Flags]
    public enum DestoryableFlags
    {
        /// <summary>
        /// Flags are checked bitwise, and Ignore overrides the rest: an ignored box gets no graph
        /// update and no trigger events.
        /// </summary>
        Ignore = 1,
        ModTrigger = 2,
        BlockPlayer = 4,
        Default = ModTrigger | BlockPlayer
    }

    /// <summary>
    /// The path changer
    /// </summary>
    private GameObject PathChanger;

    /// <summary>
    /// Keys are child boxes. Init adds missing boxes with Default, so entries added by ModFlags
    /// beforehand keep their own flags.
    /// </summary>
    public Dictionary<BoxCollider, DestoryableFlags> Colliders = new Dictionary<BoxCollider, DestoryableFlags>();

    /// <summary>
    /// Can this only be destroyted while in a hulk state?
    /// </summary>
    public bool RequireHulkToDestory = true;

    public bool AutoInitGUO = true;

    /// <summary>
    /// Starts as an empty delegate, so invoking it is valid even when no instance is subscribed.
    /// </summary>
    public static System.Action<bool> HulkingStateChanged = (b)=> { };
    public bool ModifyPlayerGraph;

    private bool Destoryed;

    public virtual void Start()
    {
        if (AutoInitGUO)
        {
            Init();
        }
    }

    public void ModFlags(BoxCollider box, DestoryableFlags flags)
    {
        if(Colliders.ContainsKey(box))
        {
            Colliders[box] = flags;
        }
        else
        {
            Colliders.Add(box, flags);
        }
    }

    public void Init()
    {
        // Only includes colliders found when Init runs; boxes added later are never registered.
        BoxCollider[] boxes = this.GetComponentsInChildren<BoxCollider>();

        for (int i = 0; i < boxes.Length; i++)
        {
            if (!Colliders.ContainsKey(boxes[i]))
                Colliders.Add(boxes[i], DestoryableFlags.Default);
        }

        bool modTrigger;
        SubscribeEvents events;

        foreach (var boxKV in Colliders)
        {
            if ((boxKV.Value & DestoryableFlags.Ignore) == DestoryableFlags.Ignore)
                continue;

            modTrigger = (boxKV.Value & DestoryableFlags.ModTrigger) == DestoryableFlags.ModTrigger;

            var box = boxKV.Key;
            GraphUpdateScene guo = box.gameObject.AddComponent<GraphUpdateScene>();
            guo.updateErosion = false;

            if ((boxKV.Value & DestoryableFlags.BlockPlayer) == DestoryableFlags.BlockPlayer)
            {
                guo.modifyWalkability = true;
            }

            // With BlockPlayer, the padded bounds are marked unwalkable at init. Otherwise
            // walkability is left unchanged.
            if (guo.modifyWalkability)
            {
                guo.setWalkability = false;
            }

            if (modTrigger)
            {
                box.isTrigger = (Player.Instance && Player.Instance.IsHulking);
            }

            var bounds = box.bounds;
            // Pads each axis by 2 (1 unit on each side), so a 2x2x2 box updates a 4x4x4 graph
            // region.
            bounds.size = bounds.size + new Vector3(2, 2, 2);

            guo.ColliderBounds = bounds;
            guo.Apply();

            if (modTrigger)
            {
                // After the graph update, a box that needs hulking stays solid, and one that does
                // not becomes a trigger at once.
                box.isTrigger = !RequireHulkToDestory;
            }

            events = LBF_Tools.Subscriber(box.gameObject);
            events.Event_OnTriggerEnter += TriggerEnter;
            events.Event_OnTriggerExit += TriggerExited;
        }
    }

    public virtual void OnEnable()
    {
        HulkingStateChanged += CheckState;
    }

    public virtual void OnDisable()
    {
        HulkingStateChanged -= CheckState;
    }

    /// <summary>
    /// When not hulk-gated, boxes become triggers and walkable on any state change. Otherwise both
    /// follow the hulking flag, which opens a path only while the player hulks.
    /// </summary>
    private void CheckState(bool Hulking)
    {
        foreach (var boxKV in Colliders)
        {
            if ((boxKV.Value & DestoryableFlags.ModTrigger) == DestoryableFlags.ModTrigger)
            {
                boxKV.Key.isTrigger =
                (!RequireHulkToDestory) ? true : Hulking;
            }

            var guo = boxKV.Key.GetComponent<GraphUpdateScene>();

            if (guo && guo.modifyWalkability)
            {
                guo.setWalkability = (!RequireHulkToDestory) ? true : Hulking;
                guo.Apply();
            }
        }
    }

    /// <summary>
    /// Subscribable event annoying as hell on android, this is a work around
    /// </summary>
    /// <param name="other"></param>
    public void TriggerEnter(Collider other)
    {
        TriggerEntered(other);
    }



    /// <summary>
    /// Called when destroyed by hulk
    /// </summary>
    public virtual void Destroyed(bool colorSmash)
    {
        // Guards against running twice, for example when several child triggers fire on the same
        // frame.
        if (Destoryed)
            return;

        Destoryed = true;

        if (colorSmash && GetComponentInChildren<SmashableColorLink>())
            ColorDestroy(GetComponentInChildren<SmashableColorLink>().colors);

        // The destruction is short-delayed rather than immediate.
        GameObject.Destroy(this.gameObject, 0.01f);
    }

    public virtual void Destroyed()
    {
        Destroyed(false);
    }

    protected virtual void ColorDestroy(params Color[] colors)
    {
        var pos = transform.position + Vector3.up;

        // For InteractiveTree, the effect is placed at the collider's center offset, not one unit
        // above the pivot.
        if (this is InteractiveTree && GetComponentInChildren<BoxCollider>())
        {
            pos = transform.position + GetComponentInChildren<BoxCollider>().center;
        }

        var subPs = AssetCatalog.Instantiate("ColorSmash", pos, Quaternion.identity, -1);
        var item = subPs.GetComponentInChildren<ParticleSystemMeshEmitter>();
        if (item == null) return;
        item.prefabColors = colors;
    }

    public static void ColorDestroy(Vector3 position, params Color [] colors)
    {
        var subPs = AssetCatalog.Instantiate("ColorSmash", position, Quaternion.identity, -1);
        var item = subPs.GetComponentInChildren<ParticleSystemMeshEmitter>();
        if (item == null) return;
        item.prefabColors = colors;
    }

    /// <summary>
    /// Like the plain overload, but with a chosen catalog entry. A non-empty prefabLookup also
    /// replaces the emitter's piece prefabs.
    /// </summary>
    public static void ColorDestroy(Vector3 position,string prefabLookup= "", string catalogLookup = "ColorSmash", params Color[] colors)
    {
        var subPs = AssetCatalog.Instantiate(catalogLookup, position, Quaternion.identity, -1);
        var item = subPs.GetComponentInChildren<ParticleSystemMeshEmitter>();
        if (item == null) return;
        item.prefabColors = colors;

        if (prefabLookup != string.Empty)
        {
            item.prefabs = SmashablePrefabLink.LookupPieces(prefabLookup);
        }
    }

    /// <summary>
    /// Called when something exits
    /// </summary>
    /// <param name="other"></param>
    public virtual void TriggerExited(Collider other)
    {
    }



    /// <summary>
    /// Called when something enters
    /// </summary>
    /// <param name="other"></param>
    public virtual void TriggerEntered(Collider other)
    {
        // Only reacts to colliders whose own object carries Player.
        Player player = other.gameObject.GetComponent<Player>();

        if (player)
        {
            if (RequireHulkToDestory)
            {
                if (player.IsHulking)
                {
                    Destroyed();
                }
            }
            else
            {
                Destroyed();
            }
        }
    }    
}
