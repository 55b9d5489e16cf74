/*
 * Extends the patrol actor with chasing: while it has no target, a player within 3.5 units and in
 * line of sight raises pressure without any scanner contact, and in Seek or Chase it keeps
 * re-sending events toward VisualTarget. Scanner hits on a player set the visual target and raise
 * hulk-sighting or kill events. Chasers of ModType 0 and 1 are tallied in static per-group counts
 * that follow enable, disable and death, and the tutorial step advances when a group empties.
 * CheckForBones drops a randomized bone reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIChaser : AIPatrol
{
    /// <summary>
    /// Handles the chaser logic
    /// </summary>
    [HideInInspector]
    public int BoneDropLevelStep = 0;

    PickpocketVolume PV;

    /// <summary>
    /// Closes in to 2 units while the pickpocket volume holds an item, otherwise keeps 6.
    /// </summary>
    public override float FollowDistance
    {
        get { return PV != null && PV.HasItem ? 2 : 6; }
    }

    [HideInInspector]
    public bool DropsBones = true;

    [HideInInspector]
    public float BoneDropPower = 1;

    public override void Start()
    {
        // May stay null when no child volume exists; FollowDistance and RunInstincts both check
        // for that.
        PV = GetComponentInChildren<PickpocketVolume>();
        base.Start();
    }

    public override void OnSetData(System.Collections.IDictionary dict)
    {
        base.OnSetData(dict);

        if (ModType != -1)
        {
            // Group 0 hides its scanners, runs to a fixed point on level 20, starts at the
            // seek-to-chase pressure and aims at the player's start cell.
            if (ModType == 0)
            {
                for (int i = 0; i < Scanners.Count; i++)
                {
                    Scanners[i].Render = false;
                }

                RunToPointOnLevel RTP = gameObject.AddComponent<RunToPointOnLevel>();
                RTP.Point = new Vector3(91.8f, 0, 204.4f);
                RTP.OnLevel = 20;
                AddPressure(SeekToChasePressure);
                SetVisualTarget(LG_V3.LevelGenerator.TableCoordinate.ToWorld(LG_V3.LevelGenerator.CurrentLevelData.PlayerStartPosition, -1, -1));
                // Shared across all chasers; decremented in OnKill so the final kill of the group
                // triggers the tutorial step, and while disabled so an unloaded level leaves no count.
                ModTypeZeroGroupCount++;
                CountedGroup = 0;
            }
            else if (ModType == 1)
            {
                ModTypeOneGroupCount++;
                CountedGroup = 1;
            }
        }


    }

    static int ModTypeOneGroupCount = 0;
    static int ModTypeZeroGroupCount = 0;
    // Group this guard is currently counted in while enabled and alive; -1 when not counted.
    int CountedGroup = -1;


    public override void OnUpdate()
    {
        // Pressure drains one unit per AI second while idle, arrived or stuck on a path error,
        // except for ModType 0 and 2.
        if (!HasTarget && !RunInstincts())
        {
            if (State == AIBase.GenericStateAI.Idle || IsAtTarget(PathTarget) || ErrorInPath)
            {
                if(ModType != 2 && ModType != 0) AddPressure(-1 * TimeController.DeltaTime(TimeController.AI));
            }
        }


        if (State != AIBase.GenericStateAI.Idle && !IsAtTarget(VisualTarget))
        {
            if (State == GenericStateAI.Chasing)
            {
                RecieveEvent(BehaviourDefinitions.Type.ChaseTarget, VisualTarget, null);
            }
            else if (State == GenericStateAI.Seeking)
            {
                RecieveEvent(BehaviourDefinitions.Type.SeekTarget, VisualTarget, null);
            }
        }

        base.OnUpdate();
    }

    public override void RunScannerTargets(Scanner c, List<iDetectable> Targets)
    {
        base.RunScannerTargets(c, Targets);
        // The loop keeps the last Player in the list; if there is none, nothing below fires.
        iDetectable Found = Targets[0];

        for (int i = 0; i < Targets.Count; i++)
        {
            if (Targets[i] is Player)
            {
                Found = Targets[i];
            }
        }

        if (Found is Player)
        {
            SetVisualTarget(Found.transform.position);

            // A hulking player raises CanSeeHulk from any scanner; otherwise only the Death
            // scanner during a chase can kill, gated by CheckKillPadding.
            if ((Found as Player).IsHulking)
            {
                RecieveEvent(BehaviourDefinitions.Type.CanSeeHulk, Found.transform.position, transform.position);
            }
            else if (c.Type == Scanner.ScannerType.Death && State == GenericStateAI.Chasing)
            {
                if (CheckKillPadding())
                    RecieveEvent(BehaviourDefinitions.Type.KillPlayer, Found.transform.position, transform.position);
            }
        }
    }

    public override void RunAnim()
    {
        if (State != AIBase.GenericStateAI.Idle)
        {
            if (IsAtTarget(PathTarget))
            {
                Anim.SetFloat(DistanceToTargetHash, 0);
            }
            else
            {
                Anim.SetFloat(DistanceToTargetHash, Vector3.Distance(transform.position, PathTarget));
            }
        }

        base.RunAnim();
    }


    public override void OnKill(CauseOfDeath cod, System.Collections.Hashtable Data)
    {
        // Cleared before base.OnKill so any later OnDisable does not decrement the group a second
        // time.
        CountedGroup = -1;
        base.OnKill(cod, Data);
        
        if (ModType == 0)
        {
            ModTypeZeroGroupCount--;
            // The last group-0 kill moves tutorial step 15 to 17; group 1 below does the same from
            // 35 to 40.
            if (ModTypeZeroGroupCount <= 0)
            {
                if (TutorialManager.Level == 15)
                {
                    TutorialManager.Level = 17;
                }
            }
        }

        if(ModType == 1)
        {
            ModTypeOneGroupCount--;
            if (ModTypeOneGroupCount <= 0)
            {
                if (TutorialManager.Level == 35)
                {
                    TutorialManager.Level = 40;
                }
            }
        }
    }

    public void CheckForBones()
    {
        if (DropsBones)
        {
            // Drops 2 or 3 bones, since integer Range excludes its upper bound, each worth the
            // critter reward for BoneDropPower and BoneDropLevelStep * 10 plus 0 to 9, placed at y
            // 0.
            int numBones = UnityEngine.Random.Range(2, 4);
            int value = -1;
            if (value == -1)
            {
                value = Calculator.GetCritterReward(BoneDropPower, BoneDropLevelStep * 10) + UnityEngine.Random.Range(0, 10);
            }
            Vector3 p = transform.position;
            p.y = 0;
            Item.Drop(numBones, value, p, -1, "Prefabs/Collectables/Bones");
        }
    }

    LinkedListNode<object> ThisNode;
    public override void OnEnable()
    {
        base.OnEnable();

        // ThisNode is kept so OnDisable removes the same list entry; the group count comes back
        // only while CountedGroup is still set.
        ThisNode = LevelController.Subscribe<AIChaser>(this);
        if (CountedGroup == 0) ModTypeZeroGroupCount++;
        else if (CountedGroup == 1) ModTypeOneGroupCount++;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        LevelController.Unsubscribe<AIChaser>(ThisNode);
        if (CountedGroup == 0) ModTypeZeroGroupCount--;
        else if (CountedGroup == 1) ModTypeOneGroupCount--;
    }

    /// <summary>
    /// Returns true when a player is close and visible, unless this actor is being looted or the
    /// player is sneaking.
    /// </summary>
    bool RunInstincts()
    {
        if(PV != null && PV.IsBeingLooted)
        {
            return false;
        }
        if (Player.Instance.IsSneaking)
        {
            return false;
        }

        float dist = 0;
        Player Found = null;
        // For each player within 3.5 units, a ray masked to layer 17 runs at height 4 from half a
        // unit behind the actor; the player counts if the ray hits the player's object or hits
        // nothing at all.
        LevelController.Iterate<iDetectable>((iter) =>
        {
            if(iter is Player)
            {
                dist = (iter.transform.position - transform.position).magnitude;
                if (dist <= 3.5f)
                {
                    // Lengthened by half a unit to cover the origin's 0.5 offset behind the actor.
                    dist += 0.5f;
                    Vector3 origin = transform.position + Vector3.up * 4f + -transform.forward * 0.5f;
                    Vector3 destination = iter.transform.position + Vector3.up * 4f;

                    RaycastHit hit = new RaycastHit();

                    if (Physics.Raycast(origin, (destination - origin).normalized, out hit, dist, 1 << 17))
                    {
                        if (hit.collider.gameObject == iter.transform.gameObject)
                        {
                            Found = iter as Player;
                        }
                    }
                    else
                    {
                        Found = iter as Player;
                    }
                }
            }
        });
        
        if (Found)
        {
            SetVisualTarget(Found.transform.position);
            // Closer players add more pressure per AI second: 2.5 units away gives dist 3.0 and a
            // factor of 0.5, the 4.0 maximum gives one third; dist holds the value from the last
            // Player iterated.
            dist = 1 - dist / 6f;
            AddPressure(TimeController.DeltaTime(TimeController.AI) * dist);
            if (State == AIBase.GenericStateAI.Seeking)
            {
                // While seeking, a close detection adds 10000 pressure at once.
                AddPressure(10000);
            }
        }

        return Found != null;
    }
}
