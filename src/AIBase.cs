/*
 * Runs an enemy actor that builds up detection pressure from its scanners and moves between Idle,
 * Seeking and Chasing when that pressure crosses set thresholds. Each Update, RunAI scans the
 * level's detectables and calls AddPressure, and SetPressure walks the state machine. SetState
 * then raises events through RecieveEvent, and FindBehaviour and SelectBehaviour turn those into a
 * pending SelectedBehaviour. The same Update advances the running routine (Current) and promotes
 * the pending one when nothing is running. Death handling, the indicator fill, fade and anchor
 * callbacks, and the async model load share the same State and CurrentPressure fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

/// <summary>
/// Registers itself with LevelController as AIBase, iDetectable and iKillable while enabled, and
/// takes itself off again when disabled.
/// </summary>
public class AIBase : MonoBehaviour, iIndicatorData, iDetectable, IHaveID, iEnvironmentPass, iKillable, iTrigger {
    public delegate void ActorStateChange(AIBaseEvent Event);
    /// <summary>
    /// Both static events start as empty lambdas, so they can be invoked without a null check as
    /// long as no one assigns null to them.
    /// </summary>
    public static ActorStateChange OnActorStateChange = (Event) => { };
    public static ActorStateChange OnActorSeeAndChasePlayer = (Event) => { };

    /// <summary>
    /// The integer values are written straight into the Animator's AIState parameter, so reordering
    /// them changes what the animator controller sees.
    /// </summary>
    public enum GenericStateAI {
        Idle = 0,
        Seeking = 1,
        Chasing = 2
    };

    [NonSerialized]
    [HideInInspector]
    public bool CanBeKilledByHulk = true;

    [NonSerialized]
    [HideInInspector]
    public bool HasExtraSpaceIfTarget;
    public NightModifications nightMods;
    public bool debug;
    /// <summary>
    /// Set by TriggerEnter when a detectable, non-sneaking player enters, and cleared by
    /// TriggerExit when that same player leaves.
    /// </summary>
    public Player PlayerForKill;
    /// <summary>
    /// Grows by AI-scaled delta time on every frame that PlayerForKill is set. Once it passes
    /// MaxKillPadding, a KillPlayer event is raised on each of those frames.
    /// </summary>
    public float KillPadding = 0;
    public float MaxKillPadding = 0.5f;
    [HideInInspector]
    public GenericStateAI State;
    /// <summary>
    /// Pressure thresholds: at or above IdleToSeekPressure an Idle actor starts Seeking, and at or
    /// above SeekToChasePressure it starts Chasing. Start may change both values at night.
    /// </summary>
    public float IdleToSeekPressure = 0.5f;
    public float SeekToChasePressure = 1.5f;
    /// <summary>
    /// The three cool-down values are seconds over which a steady -1 per second of negative
    /// pressure empties that state's band, as worked out in AddPressure.
    /// </summary>
    public float IdlePressureFullCoolDown = 1;
    public float SeekPressureFullCoolDown = 4;
    public float ChasePressureFullCoolDown = 4;
    internal bool IsDead;
    internal bool IsStunned;
    /// <summary>
    /// Stays false from SetData until the level-loaded callback has checked for a bad spawn. Update
    /// does nothing while it is false.
    /// </summary>
    internal bool IsEnabled;
    [HideInInspector]
    public bool HasTarget;
    [HideInInspector]
    public bool SeeAndChase;
    /// <summary>
    /// Kept at zero or above by SetPressure, and capped at SeekToChasePressure while Chasing.
    /// </summary>
    protected float CurrentPressure;
    public List<Scanner> Scanners = new List<Scanner>();
    /// <summary>
    /// A buffer reused for each scanner in RunAI. It is cleared before each scanner fills it.
    /// </summary>
    List<iDetectable> FoundTargets = new List<iDetectable>();
    /// <summary>
    /// Compared against each target's exact runtime type through GetType, so subclasses of these
    /// types are filtered out unless they are listed too.
    /// </summary>
    public List<System.Type> AllowedDetections = new List<System.Type> { typeof(Player), typeof(RunToExit), typeof(Decoy) };
    public Animator Anim;
    public static int AIStateHash = Animator.StringToHash("AIState");
    public static int DistanceToTargetHash = Animator.StringToHash("DistanceToTarget");
    public static int IdleWaitTimeHash = Animator.StringToHash("IdleWaitTime");
    public static int CowerHash = Animator.StringToHash("Cower");
    public static int HuhHash = Animator.StringToHash("DoHuh");
    public static int DeathHash = Animator.StringToHash("DeathVariant");
    public static int SubVariationHash = Animator.StringToHash("Sub_Variation");
    public static int StunVariantHash = Animator.StringToHash("StunVariant");
    /// <summary>
    /// SelectedBehaviour is the candidate chosen during this frame and is cleared at the end of
    /// Update. Current is the routine actually stepping, and SelectedEventData is the event the
    /// candidate was chosen for.
    /// </summary>
    LBFBehaviour SelectedBehaviour;
    LBFBehaviour Current;
    BehaviourEvent SelectedEventData;
    LinkedListNode<object> ThisAIBaseNode;
    int frame;
    int LastPriority = -1;
    /// <summary>
    /// Maps each event type to every behaviour registered for it. RecieveEvent picks one of them at
    /// random.
    /// </summary>
    Dictionary<BehaviourDefinitions.Type, List<LBFBehaviour>> Lookup = new Dictionary<BehaviourDefinitions.Type, List<LBFBehaviour>>();
    public LinkedListNode<object> DetectableNode;
    public LinkedListNode<object> KillableNode;

    /// <summary>
    /// FadeReq maps an indicator keyword to a predicate that says whether it should fade.
    /// AnchorData maps a keyword to a position getter and an offset.
    /// </summary>
    private Dictionary<string, FadeRequirement> FadeReq = new Dictionary<string, FadeRequirement>();
    private Dictionary<string, Pair<GetVector3,float>> AnchorData = new Dictionary<string, Pair<GetVector3,float>>();

    public int I_ID { get; private set; }
    
    public delegate bool FadeRequirement();
    public delegate Vector3 GetVector3();

    /// <summary>
    /// At night, warning scanners shrink and the pressure thresholds are replaced. For example,
    /// with IdleToSeek 0.5 and SeekToChase 1.5, a night SeekToChase of 2 sets the chase threshold
    /// to 2. A night IdleToSeek of 0.3 then gives diff -0.2, so SeekToChase becomes 1.8 and
    /// IdleToSeek 0.3, keeping the gap between the two thresholds. Negative night values leave that
    /// threshold alone.
    /// </summary>
    public virtual void Start() {
        if (QuickGenerate.LevelInfo.isNight) {
            for (int i=0; i<Scanners.Count; i++) {
                if (Scanners[i].Type == Scanner.ScannerType.Warning) {
                    // The clamp keeps the radius between zero and its old value, so a negative
                    // decrease can never enlarge a scanner.
                    Scanners[i].Radius = Mathf.Clamp(Scanners[i].Radius - nightMods.DecreaseWarningScanners, 0, Scanners[i].Radius);
                }
            }

            if (nightMods.SeekToChasePressure >= Mathf.Max(IdleToSeekPressure, 0)) {
                SeekToChasePressure = nightMods.SeekToChasePressure;
            }
            if (nightMods.IdleToSeekPressure >= 0) {
                float diff = nightMods.IdleToSeekPressure - IdleToSeekPressure;
                SeekToChasePressure += diff;
                IdleToSeekPressure = nightMods.IdleToSeekPressure;
            }
        }


        // The Alert indicator only fades once pressure has fully drained to zero.
        AddIndicatorFadeReq("Alert", delegate () {
            return (CurrentPressure == 0);
        });
        AddAnchorData("Position", delegate () {
            return transform.position + Vector3.up * 4.0f;
        }, 4.0f);

        // Once the indicator is claimed, the callback pushes the current fill and reports a change
        // from Idle to whatever State is now.
        StartCoroutine(IndicatorHelper.Claim("AiStateV2", this, delegate () {
            UpdateIndicatorFill();
            if (OnStateChange != null)
                OnStateChange("Idle", State.ToString());
        }));
    }

    /// <summary>
    /// Order per frame: kill check, scanning, state upkeep, then stepping the running routine, then
    /// starting any newly selected one, then animation fix-ups. Dead or stunned actors skip the AI
    /// part but still finish their routines, such as death behaviours.
    /// </summary>
    void Update() {
        if (!IsEnabled)
            return;

        if (!IsDead && !IsStunned)
        {
            // All AI logic is gated on TutorialManager.Level being at least 15.
            if (TutorialManager.Level >= 15)
            {
                if ((PlayerForKill != null) && CheckKillPadding())
                {
                    RecieveEvent(BehaviourDefinitions.Type.KillPlayer, PlayerForKill.transform.position, transform.position);
                }


                RunAI();
                CheckState();
                OnUpdate();
            }
        }


        // The running routine is advanced first, so a routine that finishes this frame frees the
        // slot for a behaviour selected this same frame.
        if (Current != null)
            if (!Current.MoveNext())
                Current = null;

        if(debug)
            Debug.Log(Current + ":" + SelectedBehaviour);

        // The selection is consumed or dropped every frame. If Current is still running because
        // the candidate's priority was not strictly higher, the candidate is lost.
        LBFBehaviour Cache = SelectedBehaviour;
        SelectedBehaviour = null;
        if (Current == null && Cache != null) {
            if (debug)
                Debug.Log("Running Behavior " + Cache.ToString());
            Current = Cache;
            // The event data is stamped with this actor before loading, so the behaviour can reach
            // back to it.
            SelectedEventData.Actor = this;
            Current.LoadBehaviour( SelectedEventData );
            Current.BeginRoutine(this);

            // The new routine takes its first step right away instead of waiting for the next
            // frame.
            if (Current != null)
                if (!Current.MoveNext())
                    Current = null;
        }

        if (Anim)
            RunAnim();
    }

    /// <summary>
    /// This accumulates time as a side effect, so it must be called only once per frame while a
    /// player is in the kill trigger.
    /// </summary>
    public bool CheckKillPadding()
    {
        KillPadding += TimeController.DeltaTime(TimeController.AI);
        return (KillPadding > MaxKillPadding);
    }

    /// <summary>
    /// Registers this actor under its I_id when the data has one. The actor stays disabled until
    /// the level has loaded. On load, if the player stands inside any scanner's zone with no
    /// layer-17 collider blocking the line between them, and TutorialManager.Level is not 0, the
    /// actor is killed with BadSpawn and never enabled. Each call adds one more handler to the
    /// static OnLevelLoaded event.
    /// </summary>
    public void SetData(IDictionary dict) {
        if (dict.Contains("I_id")) {
            I_ID = int.Parse(dict["I_id"].ToString());
            LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        }
        IsEnabled = false;
        LevelLoadMenuController.OnLevelLoaded += () =>
        {
            foreach (Scanner s in Scanners)
            {
                if (s.IsInZone(Player.Instance, false))
                {
                    Vector3 dir = Player.Instance.transform.position - s.transform.position;
                    float distance = dir.magnitude;
                    // Both ends of the ray are lifted one unit so it runs above floor level.
                    Vector3 from = s.transform.position + Vector3.up;
                    Vector3 to = Player.Instance.transform.position + Vector3.up;
                    if (!Physics.Raycast(from, (to - from).normalized, distance, 1 << 17))
                    {
                        Debug.DrawLine(from, from + (to - from).normalized * distance);
                        if (TutorialManager.Level != 0)
                        {
                            Kill(CauseOfDeath.BadSpawn, Vector3.zero);
                            return;
                        }
                    }
                }
            }
            IsEnabled = true;
        };
        // Subclasses read their own fields from the same dictionary after the base setup above.
        OnSetData(dict);
    }

    public virtual void OnUpdate() {

    }

    public virtual void OnSetData(IDictionary data) {
    }

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable keeps LevelController's lists limited to
    /// active actors. The node checks in the helpers stop a second subscription.
    /// </summary>
    public virtual void OnEnable() {
      SubForBehaviors();
      SubscribeDetectable();
    }

    public virtual void OnDisable() {
        UnsubForBehaviors();
      UnsubscribeDetectable();
    }

    public virtual void OnWillRenderObject() {
    }

    /// <summary>
    /// If no I_id was supplied, I_ID is still 0, and that key is what gets removed.
    /// </summary>
    public void OnDestroy() {
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }
    /// <summary>
    /// Reached when another object's OnTriggerEnter forwards its collider here. Sneaking players
    /// are ignored, and a player who cannot be detected does not become the kill target.
    /// </summary>
    public void TriggerEnter(Collider other)
    {
        if (IsDead)
            return;

        Player player = other.gameObject.GetComponent<Player>();
        if (player && player.IsSneaking)
            return;

        if (player)
            if (player.IsDetectable)
            {
                PlayerForKill = player;
            }
            
    }

    /// <summary>
    /// Only the player that was stored is released, so an unrelated collider leaving does not clear
    /// the target.
    /// </summary>
    public void TriggerExit(Collider other)
    {
        Player player = other.gameObject.GetComponent<Player>();
        if (player == PlayerForKill)
        {
            PlayerForKill = null;
        }
    }

    /// <summary>
    /// If the other object handles triggers itself, it is told about this actor's collider.
    /// Otherwise, touching a hulking player, found on the collider or one of its parents, kills
    /// this actor with the player's position as the source.
    /// </summary>
    public virtual void OnTriggerEnter(Collider other) {
        iTrigger trigger = LBF_Tools.GetInterface<iTrigger>( other.gameObject ) as iTrigger;
        if ( trigger != null )
        {
            trigger.TriggerEnter( GetComponent<Collider>() );
        }else
        {
            var player = other.gameObject.GetComponentInParent<Player>();
            if ( player && player.IsHulking )
            {
                Kill( CauseOfDeath.Hulk, player.transform.position );
            }
        }
    }

    public virtual void OnTriggerExit(Collider other) {
        iTrigger trigger = LBF_Tools.GetInterface<iTrigger>( other.gameObject ) as iTrigger;
        if ( trigger != null )
        {
            trigger.TriggerExit( GetComponent<Collider>() );
        }
    }

    /// <summary>
    /// Once past TutorialManager.Level 20, a frame with no non-sniffer target ends an active
    /// see-and-chase and announces that with the current State.
    /// </summary>
    public void CheckState() {
        if (!HasTarget && TutorialManager.Level > 20) {
            if (SeeAndChase) {
                SeeAndChase = false;
                OnActorSeeAndChasePlayer(new AIBaseEvent(this, State));
            }
        }
    }

    /// <summary>
    /// Positive pressure is added as given. Negative pressure is scaled so that a full state band
    /// drains over that state's cool-down. For example, while Seeking with thresholds 0.5 and 1.5
    /// and SeekPressureFullCoolDown 4, the scale is (1.5 - 0.5) / 4 = 0.25, so -0.1 becomes -0.025.
    /// If the two thresholds are equal, IdleToSeekPressure is used as the band width so the scale
    /// is not zero.
    /// </summary>
    public void AddPressure(float pressure) {
        if (pressure < 0) {
            float PressureScale;
            switch (State) {
                case GenericStateAI.Idle:
                    PressureScale = (IdleToSeekPressure / IdlePressureFullCoolDown);
                    break;
                case GenericStateAI.Seeking:
                    PressureScale = ((SeekToChasePressure - IdleToSeekPressure == 0 ? IdleToSeekPressure : SeekToChasePressure - IdleToSeekPressure) / SeekPressureFullCoolDown);
                    break;
                case GenericStateAI.Chasing:
                    PressureScale = ((SeekToChasePressure - IdleToSeekPressure == 0 ? IdleToSeekPressure : SeekToChasePressure - IdleToSeekPressure) / ChasePressureFullCoolDown);
                    break;
                default:
                    PressureScale = (SeekToChasePressure / 5.0f);
                    break;
            }

            pressure *= PressureScale;
        }
        SetPressure(CurrentPressure + (pressure));
    }

    public virtual void InternalStateChange(GenericStateAI state)
    {
    }

    /// <summary>
    /// Reports how far pressure sits within the current state's band. For example, Idle with
    /// pressure 0.25 and threshold 0.5 gives 0.5. Chasing uses the Seeking band, so pressure capped
    /// at SeekToChasePressure reads as 1.
    /// </summary>
    public void UpdateIndicatorFill()
    {
        float f = 0;
        switch (State) {
            case GenericStateAI.Idle:
                f = CalcFill(0, CurrentPressure, IdleToSeekPressure);
                break;
            case GenericStateAI.Seeking:
                f = CalcFill(IdleToSeekPressure, CurrentPressure, SeekToChasePressure);
                break;
            case GenericStateAI.Chasing:
                f = CalcFill(IdleToSeekPressure, CurrentPressure, SeekToChasePressure);
                break;
        }
        if (FillChange != null)
            FillChange(f);
    }

    /// <summary>
    /// The loop lets one large change cross several states. For example, from Idle with thresholds
    /// 0.5 and 1.5, setting 2 moves to Seeking, then to Chasing, and then caps pressure at 1.5
    /// before stopping. From Chasing, pressure below IdleToSeekPressure goes straight to Idle. The
    /// fill is only refreshed when the pressure value itself changed.
    /// </summary>
    void SetPressure(float pressure) {
        float Cache = CurrentPressure;
        CurrentPressure = pressure;
        if (CurrentPressure < 0)
            CurrentPressure = 0;
        bool res = true;
        while (res) {
            res = false;
            switch (State) {
                case GenericStateAI.Idle:
                    if (CurrentPressure >= IdleToSeekPressure) {
                        res = true;
                        SetState(AIBase.GenericStateAI.Seeking);
                    }
                    break;
                case GenericStateAI.Seeking:
                    if (CurrentPressure >= SeekToChasePressure) {
                        SetState(AIBase.GenericStateAI.Chasing);
                        res = true;
                    } else if (CurrentPressure < IdleToSeekPressure) {
                        SetState(AIBase.GenericStateAI.Idle);
                        res = true;
                    }
                    break;
                case GenericStateAI.Chasing:
                    if (CurrentPressure > SeekToChasePressure)
                        CurrentPressure = SeekToChasePressure;
                    if (CurrentPressure < IdleToSeekPressure) {
                        SetState(AIBase.GenericStateAI.Idle);
                        res = true;
                    }
                    break;
            }
        }

        if( CurrentPressure != Cache )
        {
            UpdateIndicatorFill();
        }
    }

    /// <summary>
    /// The events and callbacks run before State is assigned, so handlers still see the old State.
    /// OnStateChange gets the old and new names. State is assigned even when it is unchanged.
    /// </summary>
    void SetState(GenericStateAI state) {
        if (State != state) {
            if (State == AIBase.GenericStateAI.Idle && state == AIBase.GenericStateAI.Seeking) {
                RecieveEvent(BehaviourDefinitions.Type.StateChangeToSeekFromIdle, transform.position, null);
            } else if (State == AIBase.GenericStateAI.Chasing && state == AIBase.GenericStateAI.Seeking) {
                RecieveEvent(BehaviourDefinitions.Type.StateChangeToSeekFromChase, transform.position, null);
            } else if (state == AIBase.GenericStateAI.Idle) {
                RecieveEvent(BehaviourDefinitions.Type.StateChangeToIdle, transform.position, null);
            } else if (state == AIBase.GenericStateAI.Chasing) {
                RecieveEvent(BehaviourDefinitions.Type.StateChangeToChase, transform.position, null);
            }

            InternalStateChange(state);

            if (OnStateChange != null)
                OnStateChange(State.ToString(), state.ToString());

            OnActorStateChange(new AIBaseEvent(this, state));


            if (Anim) {
                Anim.SetInteger(AIStateHash, (int)state);
            }
        }
        State = state;
    }

    /// <summary>
    /// Equal bounds return 1 instead of dividing by zero. The result is not clamped, so pressure
    /// outside the band yields values below 0 or above 1.
    /// </summary>
    float CalcFill(float min, float current, float max) {
        if (min == max)
            return 1;
        current -= min;
        max -= min;
        return current / max;
    }

    /// <summary>
    /// HasTarget is recomputed from scratch each frame. An actor held by the current decoy skips
    /// scanning entirely. For each scanner, a detectable other than this actor counts if it is
    /// inside the zone and a ray tested against FinalCheckMask either hits nothing or hits the
    /// target's own object. The ray runs from 4 units up and half a unit behind the scanner to 4
    /// units above the target, and is 0.5 longer than their distance.
    /// </summary>
    public virtual void RunAI() {
        HasTarget = false;
        if (Decoy.Current != null && Decoy.Current.ContainsAI(this))
        {
            return;
        }

        for (int i = 0; i < Scanners.Count; i++) {
            FoundTargets.Clear();
            LevelController.Iterate<iDetectable>((iter) => {
                if (iter.transform == transform)
                    return;

                if (Scanners[i].IsInZone(iter, true)) {
                    float dist = ( (iter.transform.position - Scanners[i].transform.position).magnitude + 0.5f );
                    Vector3 Origin = Scanners[i].transform.position + (Vector3.up * 4) + (-Scanners[i].transform.forward * 0.5f);
                    Vector3 Destination = iter.transform.position + (Vector3.up * 4);

                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast( Origin, (Destination - Origin).normalized, out hit, dist, Scanners[i].FinalCheckMask )) {
						if(hit.collider.gameObject == iter.transform.gameObject){
							FoundTargets.Add(iter as iDetectable);
						}
					}else{
                        FoundTargets.Add(iter as iDetectable);
                    }

                }
            });

            // Targets are filtered and acted on per scanner, so pressure from several scanners
            // that see the player stacks within one frame.
            if (FoundTargets.Count > 0)
                FilterScanner(Scanners[i], FoundTargets);

            // Sniffer scanners can still add pressure, but they never count as having a target.
            if (Scanners[i].Type != Scanner.ScannerType.Sniffer)
                if (FoundTargets.Count > 0) {
                    HasTarget = true;
                }

            if (FoundTargets.Count > 0)
                RunScannerTargets(Scanners[i], FoundTargets);
        }
    }

    /// <summary>
    /// Removals are collected first and applied after the loop, because changing Targets while
    /// enumerating it would throw. Sneaking players are always dropped. Ducking players are dropped
    /// when a one-unit-high ray against layer 23 hits some other object first. If that ray hits
    /// nothing, they stay.
    /// </summary>
    public virtual void FilterScanner(Scanner c, List<iDetectable> Targets) {
        List<iDetectable> remv = new List<iDetectable>();
        foreach (iDetectable d in Targets) {
            if (!AllowedDetections.Contains(d.GetType())) {
                remv.Add(d);
            }
            if (d is Player) {
                if ((d as Player).IsSneaking)
                {
                    remv.Add(d);
                }
                else if ((d as Player).IsDucking)
                {
                    Vector3 dir = d.transform.position - c.transform.position;
                    float dist = (dir.magnitude + 0.5f);
                    Vector3 Origin = c.transform.position + (Vector3.up) + (-c.transform.forward * 0.5f);
                    Vector3 Destination = d.transform.position + (Vector3.up);
                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(Origin, (Destination - Origin).normalized, out hit, dist, 1 << 23))
                    {
                        if (hit.collider.gameObject != d.transform.gameObject)
                        {
                            remv.Add(d);
                        }
                    }
                }
            }
        }
        foreach (iDetectable d in remv) {
            Targets.Remove(d);
        }
    }

    /// <summary>
    /// The first target is the default, but the last Player or Decoy in the list overrides it. Each
    /// Decoy met this way subscribes this actor to Decoy.Current, which then makes RunAI return
    /// early.
    /// </summary>
    public virtual void RunScannerTargets(Scanner c, List<iDetectable> Targets) {
        iDetectable Target = Targets[0];
        for (int i = 0; i < Targets.Count; i++) {
            if (Targets[i] is Player || Targets[i] is Decoy) {
                Target = Targets[i] as iDetectable;
                if (Target is Decoy)
                {
                    (Decoy.Current).SubAI(this);
                }
            }
        }

        if (Target is Player) {
            if (State == AIBase.GenericStateAI.Chasing) {
                if (!SeeAndChase) {
                    SeeAndChase = true;
                    OnActorSeeAndChasePlayer(new AIBaseEvent(this, State));
                }
            }
            // Distance is normalised across the band between GraceRadius and Radius. For example,
            // with grace 2, radius 10 and distance 6, Scale is (6 - 2) / 8 = 0.5. The player's
            // detection curve at that scale, times AI delta time, becomes this frame's pressure.
            float Scale = Mathf.Clamp((Vector3.Distance(Target.transform.position, transform.position) - c.GraceRadius) / (c.Radius - c.GraceRadius ), 0, 1);
            AddPressure( Player.Instance.detectionMultiplier.Evaluate( Scale ) * TimeController.DeltaTime( TimeController.AI ) );
        } else if (Target is RunToExit) {
            RecieveEvent(BehaviourDefinitions.Type.SeeRunner, Target.transform.position, transform.position);
        }
    }

    /// <summary>
    /// The source position is wrapped in a Hashtable under "Source" so that it reaches the death
    /// behaviour as the event tag.
    /// </summary>
    public void Kill(CauseOfDeath cod, Vector3 Source) {

        CauseOfDeath cause = cod;
        var eventData = new Hashtable();
        eventData.Add("Source", Source);


        Kill(cause, eventData);
    }

    public void Kill( CauseOfDeath cod, Hashtable Extra ) {
        if (!CanBeKilledBySource(cod))
            return;

        OnKill(cod, Extra);
    }

    /// <summary>
    /// Marks the actor dead, removes its level data, switches off every scanner, and fires the
    /// death and see-and-chase notifications. It then either destroys the object (Squashed) or
    /// raises the death event that matches the cause. The BearTrap, Hulk, Pitfall and Shout causes
    /// also add one to the "LittleTerror" achievement value.
    /// </summary>
    public virtual void OnKill( CauseOfDeath cod, Hashtable Data ) {
        IsDead = true;
        OnActorStateChange(new AIBaseEvent(this, GenericStateAI.Idle));
        LG_V3.LevelGenerator.CurrentLevelData.RemoveData(I_ID);

        for (int i = 0; i < Scanners.Count; i++)
            Scanners[i].enabled = false;

        if(OnDeath != null)
            OnDeath();
        SeeAndChase = false;
        if (OnActorSeeAndChasePlayer != null)
            OnActorSeeAndChasePlayer(new AIBaseEvent(this, GenericStateAI.Idle));

        if( cod == CauseOfDeath.Squashed)
        {
            GameObject.Destroy(gameObject);
        }else if( cod == CauseOfDeath.Hulk)
        {
            RecieveEvent(BehaviourDefinitions.Type.DeathByHulk, transform.position, Data);
        }else if( cod == CauseOfDeath.Pitfall)
        {
            RecieveEvent(BehaviourDefinitions.Type.DeathByPitfall, transform.position, Data);
        }else if( cod == CauseOfDeath.BearTrap)
        {
            RecieveEvent(BehaviourDefinitions.Type.DeathByBearTrap, transform.position, Data);
        }else if (cod == CauseOfDeath.Shout)
        {
            RecieveEvent(BehaviourDefinitions.Type.DeathByShout, transform.position, Data);
        } else
        {
            RecieveEvent(BehaviourDefinitions.Type.Death, transform.position, Data);
        }

        if ( cod == CauseOfDeath.BearTrap
          || cod == CauseOfDeath.Hulk
          || cod == CauseOfDeath.Pitfall
          || cod == CauseOfDeath.Shout)
        {
            GameAchievement little = SocialManager.GetAchievement("LittleTerror");
            if (little != null)
            {
                little.Value += 1;
            }
            else
            {
                Debug.LogError("Little Terror Achievement lookup failed! Double check retrieval function");
            }
        }

    }

    /// <summary>
    /// The IsDead check stops a second kill. Hulk kills can be turned off per actor, and bear traps
    /// do not kill Idle actors.
    /// </summary>
    public bool CanBeKilledBySource( CauseOfDeath cod )
    {
        if (IsDead)
            return false;
        if (cod == CauseOfDeath.Hulk && !CanBeKilledByHulk)
            return false;
        if (cod == CauseOfDeath.BearTrap && State == GenericStateAI.Idle)
            return false;
        return true;
    }

    /// <summary>
    /// A zero AI animation speed is replaced with a tiny positive speed. The model's local height
    /// is pinned to zero every frame.
    /// </summary>
    public virtual void RunAnim() {
        if (Anim) {
            Anim.speed = TimeController.AIAnimation != 0 ? TimeController.AIAnimation : 0.00000001f;
            Vector3 pos = Anim.transform.localPosition;
            pos.y = 0;
            Anim.transform.localPosition = pos;
        }
    }

    void SubForBehaviors() {
        if (ThisAIBaseNode == null)
            ThisAIBaseNode = LevelController.Subscribe<AIBase>(this);
    }

    void UnsubForBehaviors() {
        if (ThisAIBaseNode != null) {
            LevelController.Unsubscribe<AIBase>(ThisAIBaseNode);
            ThisAIBaseNode = null;
        }
    }

    /// <summary>
    /// Several behaviours can share one event type. FindBehaviour later picks among them at random.
    /// </summary>
    public void AddBehaviour(BehaviourDefinitions.Type t, LBFBehaviour b) {
        if (!Lookup.ContainsKey(t))
            Lookup.Add(t, new List<LBFBehaviour>() { b });
        else
            Lookup[t].Add(b);
    }

    /// <summary>
    /// Events with no registered behaviour are ignored. The tag carries extra data such as the kill
    /// Hashtable or an origin position.
    /// </summary>
    public void RecieveEvent(BehaviourDefinitions.Type type, Vector3 pos, object tag) {
        if (debug)
            Debug.Log("Recieved Event " + type);
        if (Lookup.ContainsKey(type)) {
            FindBehaviour(Lookup[type], new BehaviourEvent(type) { position = pos, tag = tag });
        }
    }

    /// <summary>
    /// A candidate wins ties (&gt;=) against an earlier candidate from the same frame. It only
    /// interrupts the running routine when its priority is strictly higher. For example, a running
    /// priority 3 against a new 3 keeps running, and the new one starts only if the old one
    /// finishes this frame.
    /// </summary>
    public void SelectBehaviour(LBFBehaviour b, BehaviourEvent e) {
        if(debug)
            Debug.Log( string.Format("{4} - {0}:{1} vs {2}:{3}", SelectedBehaviour != null ? SelectedBehaviour.ToString() : "null", SelectedBehaviour != null ? SelectedBehaviour.Priority : 0, b.ToString(), b.Priority, frame));
        if (SelectedBehaviour == null || b.Priority >= SelectedBehaviour.Priority) {
            SelectedBehaviour = b;
            if(debug)
                Debug.Log(SelectedBehaviour);
            SelectedEventData = e;
            if (Current != null) {
                if (b.Priority > Current.Priority) {
                    Current.EndRoutine();
                    Current = null;
                }
            }
        }
    }

    public virtual void FindBehaviour(List<LBFBehaviour> list, BehaviourEvent e) {

        if (list.Count == 0)
            return;
        // The integer overload of Random.Range excludes the upper bound, so every index in the
        // list is possible.
        SelectBehaviour(list[UnityEngine.Random.Range(0, list.Count)], e);
    }

    /// <summary>
    /// Applies a dictionary of commands from a behaviour. The values must be boxed as the exact
    /// cast types: float for the pressures, int for "SubV", and string[] for the sound lists.
    /// "Anim" fires a trigger only when the animator is not already in, or moving into, a state
    /// with that name. "KP" kills the player.
    /// </summary>
    public virtual void InjectBehaviour( IDictionary Injection ) {
        if(debug)
            Debug.Log("Injected " + Json.Serialize(Injection));
        if( Injection.Contains( "Pressure" ) ) {
            AddPressure( (float)Injection[ "Pressure" ] );
        }
        if( Injection.Contains( "SetPressure" ) ) {
            SetPressure( (float)Injection[ "SetPressure" ] );
        }

        if( Injection.Contains( "SubV" ) ) {
            Anim.SetInteger( AIBase.SubVariationHash, (int)Injection[ "SubV" ] );
        }
        if( Injection.Contains( "Anim" ) )
        {
            if( Anim )
            {
                string ani = Injection[ "Anim" ].ToString();
                if(!Anim.GetCurrentAnimatorStateInfo(0).IsName(ani) && !Anim.GetAnimatorTransitionInfo(0).IsName(ani))
                {
                    Anim.SetTrigger( ani );
                    if( Injection.Contains( "AnimSFX" ) )
                    {
                        string[] sounds = (string[])Injection[ "AnimSFX" ];
                        AudioManager.PlaySoundEffect( sounds[ UnityEngine.Random.Range( 0, sounds.Length ) ], transform.position, 1f );
                    }
                }
            }
        }
        if( Injection.Contains( "InstantSFX" ) )
        {
            string[] sounds = (string[])Injection[ "InstantSFX" ];
            AudioManager.PlaySoundEffect( sounds[ UnityEngine.Random.Range( 0, sounds.Length ) ], transform.position, 1f );
        }

        if( Injection.Contains( "KP" ) && Player.Instance ) {
            Player.Instance.Kill( CauseOfDeath.SockFootCapture, transform.position );
        }
    }
    /// <summary>
    /// Per-instance callbacks. FillChange receives UpdateIndicatorFill's value, OnStateChange gets
    /// the old and new state names, and OnDeath fires from OnKill.
    /// </summary>
    public System.Action<float> FillChange
    { get; set; }

    public System.Action<string, string> OnStateChange
    { get; set; }

    public System.Action OnDeath
    { get; set; }

    /// <summary>
    /// Registering a keyword again replaces the earlier predicate.
    /// </summary>
    public void AddIndicatorFadeReq(string keyword, FadeRequirement req)
    {
        if (FadeReq.ContainsKey(keyword))
            FadeReq[keyword] = req;
        else
            FadeReq.Add(keyword, req);
    }

    /// <summary>
    /// Keywords with no predicate always fade.
    /// </summary>
    public bool ShouldFade(string keyword)
    {
        if (!FadeReq.ContainsKey(keyword))
            return true;
        return FadeReq[keyword]();
    }

    /// <summary>
    /// An existing entry is changed in place, so the Pair object already stored stays in the
    /// dictionary.
    /// </summary>
    public void AddAnchorData(string keyword, GetVector3 pos, float offset)
    {
        if (AnchorData.ContainsKey(keyword))
        {
            AnchorData[keyword].one = pos;
            AnchorData[keyword].Two = offset;
        }
        else
        {
            AnchorData.Add(keyword, new Pair<GetVector3, float>(pos, offset));
        }
    }

    /// <summary>
    /// Defaults to offset 4 and the zero vector, which are kept if the transform is gone. Otherwise
    /// it uses the actor's position unless a getter is registered for the keyword.
    /// </summary>
    public void GetAnchorData(string keyword, out Vector3 pos, out float Offset)
    {
        Offset = 4;
        pos = Vector2.zero;
        if (!transform)
            return;
        pos = transform.position;
        if (AnchorData.ContainsKey(keyword))
        {
            pos = AnchorData[keyword].one();
            Offset = AnchorData[keyword].Two;
        }
    }

    public void SubscribeDetectable() {
        if (DetectableNode == null)
            DetectableNode = LevelController.Subscribe<iDetectable>(this);
        if (KillableNode == null)
            KillableNode = LevelController.Subscribe<iKillable>(this);
    }

    public void UnsubscribeDetectable() {
        if (DetectableNode != null)
        {
            LevelController.Unsubscribe<iDetectable>(DetectableNode);
            DetectableNode = null;
        }
        if (KillableNode != null)
        {
            LevelController.Unsubscribe<iKillable>(KillableNode);
            KillableNode = null;
        }
    }

    /// <summary>
    /// ModelGroup and ModelResource form the outer and inner parts of the Resources path used in
    /// EnvironmentPass. Subclasses override them to load a different model.
    /// </summary>
    public virtual string ModelResource
    {
        get { return "Hunter"; }
    }

    public virtual string ModelGroup
    {
        get { return "Actors"; }
    }

    /// <summary>
    /// Loads the prefab at Prefabs/ModelGroup/LandID/ModelResource asynchronously and stops quietly
    /// if it is missing. The instance is parented here with its position and rotation reset and the
    /// prefab's scale kept. Its Animator becomes Anim, synced to the current State, and the skinned
    /// mesh's render callback is routed to OnWillRenderObject.
    /// </summary>
    public IEnumerator EnvironmentPass(string LandID, IDictionary Data) {
        ResourceRequest rr = Resources.LoadAsync<GameObject>(string.Format("Prefabs/{0}/{1}/{2}", ModelGroup, LandID, ModelResource));
        yield return rr;
        if( !rr.asset )
            yield break;
        GameObject go = Instantiate(rr.asset) as GameObject;
        go.transform.parent = transform;
        go.transform.localPosition = Vector2.zero;
        go.transform.localScale = (rr.asset as GameObject).transform.localScale;
        go.transform.localRotation = Quaternion.identity;
        Anim = go.GetComponent<Animator>();
        if (Anim) {
            Anim.SetInteger(AIBase.AIStateHash, (int)State);
        }

        SkinnedMeshRenderer smr = go.GetComponentInChildren<SkinnedMeshRenderer>(true);
        if (smr)
        {
            SubscribeEvents se = smr.gameObject.AddComponent<SubscribeEvents>();
            se.Event_OnWillRenderObject += OnWillRenderObject;
        }
    }

    /// <summary>
    /// These explicit interface members expose the component's own transform and gameObject to
    /// callers that only hold the interface.
    /// </summary>
    Transform iKillable.transform
    {
        get { return transform; }
    }

    Transform iDetectable.transform
    {
        get { return transform; }
    }

    GameObject iDetectable.gameObject
    {
        get { return gameObject; }
    }

    GameObject IHaveID.gameObject
    {
        get { return gameObject; }
    }
}
