/*
 * Runs the player each frame. Update counts down the hulk intro and immobility timers, then calls
 * Move, which runs the ability timers, sends any queued destination to the Seeker, and moves the
 * player either along the computed path (tap or drag) or by gamepad velocity. SetDestination only
 * queues a request by priority; INT_SetDestination sends it once the Seeker is idle, and
 * OnPathComplete (snapping to cover while ducking) installs CurrentPath for DoLineMove to walk.
 * Abilities share AbilityState and abilityTime, and Move ends them. The three character animators
 * are kept in step by the SetAnimator helpers, and Awake publishes a static Instance for other
 * objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using LG_V3;

/*
 * The Grandaddy of Player Classes.
 * Player Handles the main Player's movement inside the game as well as all
 * query events and styles needed to communicate between this and other components.
 */ 

public class Player : MonoBehaviour, iIndicatorData, iDetectable, iKillable, iPressable
{
	#region Singleton:Player

	// A public static instanced version of player
	public static Player Instance;

	#endregion

	#region Variables:Public
    /// <summary>
    /// Inspector-visible copy of the static control scheme. Awake and the ControlScheme setter
    /// write it; nothing in this class reads it back.
    /// </summary>
    public int cS;

    /// <summary>
    /// Count of overlapping cover sources, raised and lowered through the IsSneaking setter and
    /// never below zero. Any positive count makes IsSneaking true.
    /// </summary>
    int occludingObjects;

	/// <summary>
	/// Static, so the chosen scheme outlives any one Player object. Scheme 4 selects the DT camera
	/// tuning and double-tap running, scheme 2 ramps gamepad speed, and 3 swaps the thumb sprites.
	/// Changes should go through ControlScheme so the sprite swap happens.
	/// </summary>
	public static int controlScheme = 3;
	/// <summary>
	/// Stored statically and reached only through HeroID, which reads and writes it with no checks.
	/// </summary>
	static int heroID = 0;
	/// <summary>
	/// -Vector3.one marks "not set": Start only teleports the player when the value differs from
	/// it.
	/// </summary>
	public static Vector3 startPosition = -Vector3.one;
    
	/// <summary>
	/// ImmobilityTimer below counts down with the Player clock; while it is nonzero Update skips
	/// movement and the whistle and pauses the animators.
	/// </summary>
	public float ImmobilizeEffectTime = 7f;
	/// <summary>
	/// Clamped to exactly 0 when it runs out, because Update tests it with == 0 to resume movement.
	/// </summary>
	public float ImmobilityTimer = 0;
    /// <summary>
    /// Seconds left of the hulk intro. HulkOut sets 2.21 and freezes the Player clock, so Update
    /// counts this with the Game clock instead and returns early until it runs out.
    /// </summary>
    public float HulkIntoTime;

    /// <summary>
    /// Remaining seconds of the active ability. float.MaxValue means endless and is never counted
    /// down. Move blinks the ability visuals below 2 s and ends the ability at 0 or below.
    /// </summary>
    float abilityTime;
	/// <summary>
	/// Walk, run and hulk speeds are multiplied by the Player time scale before use, so a scale of
	/// 0.5 halves them.
	/// </summary>
	public float RunningSpeed = 10;
	public float WalkingSpeed = 6;
	public float SaunterSpeed = 5;
	public float InvincibilitySpeed = 13;
    /// <summary>
    /// AI and AI animation run at this scale while a throw is aimed. The camera's TimeModifier is
    /// set to its inverse, 1 / 0.2 = 5.
    /// </summary>
    public float RockThrowTimeMod = 0.2f;
	//What offset is used for the player while running with their current control scheme
	public float GPcameraRunOffset = 10;
	/// <summary>
	/// The GP value is used for every scheme except 4; the DT value only for scheme 4 (see
	/// CameraRunOffset).
	/// </summary>
	public float DTcameraRunOffset = 10;
	public float GPcameraLerpSpeed = 0.2f;
	/// <summary>
	/// The GP and DT lerp speeds follow the same rule through cameraLerpSpeed: scheme 4 uses DT,
	/// all others GP.
	/// </summary>
	public float DTcameraLerpSpeed = 0.2f;
	//What speed are the offsets being corrected back to center with
	//This is then used in the cameralookahead script as a value
	public float CS2RampMultiplier = 2.5f;
	//How quickly in control scheme 2 does the player reach top speed
	public float C3Ramp;
    //Slow down ramp after hitting something

    //What is the real offset being used to push the camera
	Vector3 camRunOffset = Vector3.zero; 

	//Camera zoom in out data for various events
	public CameraController.CameraData ShoutAwayData = new CameraController.CameraData()
	{
		DistanceHeight = new Vector2(12, 10), //Get Hulk away from player, then zoom back to 0.75
		PositionDampening = 2f,
		RotationDampening = 2,
        CameraShakeScale = 1f,
		FOV = 44,
	};

	/// <summary>
	/// DistanceHeight here acts as a per-unit scale. ShoutLBF multiplies both parts by the distance
	/// to the roar target, so a target 20 away gives (0, 15).
	/// </summary>
	public CameraController.CameraData ShoutReturnData = new CameraController.CameraData()
	{
		DistanceHeight = new Vector2(0, .75f), //Get Hulk away from player, then zoom back to 0.75
        PositionDampening = 0.75f,
		RotationDampening = 5f,
        CameraShakeScale = 1f,
		FOV = 70
	};

	/// <summary>
	/// Only places the screenshot camera in DoHulkScreenshot. YRotation turns it, CameraShakeScale
	/// scales a random yaw jitter of ±0.5 degrees per unit (±5 here), DistanceHeight is its offset,
	/// and PositionDampening is used as the look-at height.
	/// </summary>
	public CameraController.CameraData HulkSSCamData = new CameraController.CameraData()
	{
		DistanceHeight = new Vector2(12, 10), //Get Hulk away from player, then zoom back to 0.75
        FOV = 70,
        YRotation = 180,
        CameraShakeScale = 10f
	};

	public Color ambientOnRockPrepare = new Color(0.1f, 0.1f, 0.1f, 1);

    /// <summary>
    /// Update calls Move only in states 0 and 1. BeginThrow sets 2 so the player stands still while
    /// aiming, and EndThrow returns to 0.
    /// </summary>
    public int PlayerState;
    // 0 = Normal
    // 1 = In Ability
    // 2 = Other
    
	int AbilityState = -1;
	//0 = hulked
	//1 = stealthed
	//2 = scentXING
	//3 = decoy
	//-1 = normal

	public Animator BigFoot;
	public Animator LittleBigFoot, StealthFoot;
    /// <summary>
    /// PooCloud is shown and hidden by ToggleAbilityGO when AbilityState is 2.
    /// </summary>
    public GameObject PooCloud, DecoyPrefab;

    /// <summary>
    /// Holding the whistle press this long fires the whistle by itself; a release earlier never
    /// whistles.
    /// </summary>
    public float MaxWhistleTimer = 0.5f;
    /// <summary>
    /// A release before 0.1 s counts as a tap that opens the inventory indicator. Longer holds
    /// report a fill from 0 at 0.1 s to 1 at 0.5 s; at 0.3 s it is (0.3 − 0.1) / (0.5 − 0.1) = 0.5.
    /// </summary>
    float BoostOpenTimer = 0.1f;
	
	// Subscribers in this case are generically the location of enemies
	public System.Action OnTargetReached = () => { };

    /// <summary>
    /// Tag bit flags. Bit 16 is flipped with XOR when hulk starts and again when it ends, so the
    /// two flips must stay paired or the bit is left inverted.
    /// </summary>
    [HideInInspector]
    public int traversableTags = 2;

    /// <summary>
    /// Parameter names are hashed once, and each hash is sent to all three animators by the
    /// SetAnimator helpers.
    /// </summary>
    int SpeedHash = Animator.StringToHash("NormalizedSpeed");
    int BushHash = Animator.StringToHash("InBush");
    int ThrowHash = Animator.StringToHash("Throw");
    int ThrowPrepHash = Animator.StringToHash("ThrowPrep");
    int ChaseHash = Animator.StringToHash("Chased");
    int DuckingHash = Animator.StringToHash("Ducking");
    int DuckingMoveHash = Animator.StringToHash("DuckingMoveDir");
    int PickupHash = Animator.StringToHash("Pickup");
    int PickpocketHash = Animator.StringToHash("Pickpocket");
    int WhistleHash = Animator.StringToHash("Whistle");
    int CageOpenHash = Animator.StringToHash("CageOpen");
    int TimedOpenHash = Animator.StringToHash("TimedOpen");
    int DeathHash = Animator.StringToHash("Death");
    int DeathVariantHash = Animator.StringToHash("DeathVariant");
    int HulkHash = Animator.StringToHash("ActivateHulk");

	#endregion

    /// <summary>
    /// SimpleMove on this controller takes a speed in units per second and adds gravity.
    /// </summary>
    CharacterController controller;

    Seeker PathController;

    /// <summary>
    /// True between BeginLineDraw and EndLineDraw. While it is set, DoLineMove neither walks the
    /// path nor shows a walk speed.
    /// </summary>
    bool IsDrawing = false;

    /// <summary>
    /// Curve falling from 3 at 0 to 1 between 0.4 and 0.6, and down to 0.65 at 1.
    /// </summary>
    public AnimationCurve detectionMultiplier = new AnimationCurve(
        new Keyframe(0, 3), 
        new Keyframe(0.2f, 2),
        new Keyframe(0.4f, 1),
        new Keyframe(0.6f, 1),
        new Keyframe(0.8f, 0.75f),
        new Keyframe(1, 0.65f));

    /// <summary>
    /// Backing field for InvIndicator, which creates it on first use.
    /// </summary>
    PlayerIndicator _InventoryIndicator;
    public GameObject AudioRingResource;

    #region Accessors:Public

    /// <summary>
    /// The setter acts only on a real change. Entering scheme 3 swaps the thumb sprites in, leaving
    /// 3 swaps them back, and the new value is copied into Instance.cS, so Instance must already be
    /// set when this is assigned.
    /// </summary>
    public static int ControlScheme
    {
        get
        {
            return controlScheme;
        }
        set
        {
            if (value != controlScheme)
            {
                if (GamePad.Instance != null)
                {
                    if (value == 3)
                    {
                        GamePad.Instance.SwapThumbSprites(true);
                    }
                    else if (controlScheme == 3)
                    {
                        GamePad.Instance.SwapThumbSprites(false);
                    }
                }
                controlScheme = value;
                Instance.cS = controlScheme;
            }
        }
    }

	public static int HeroID
	{
		get
		{
			return heroID;
		}
		set
		{
			heroID = value;
		}
	}

	public int InAbility
	{
        get { return AbilityState; }
	}

    public bool IsHulking
    {
        get { return AbilityState == 0; }
    }

    /// <summary>
    /// True while stealthed (state 1), inside any occluder, or while a decoy exists. The setter
    /// counts rather than assigns: true adds one, false removes one, floored at 0. Two overlapping
    /// occluders therefore need two false calls before sneaking ends.
    /// </summary>
    public bool IsSneaking
    {
        get { return AbilityState == 1 || occludingObjects > 0 || Decoy.Current != null; }
        set { occludingObjects = Mathf.Max(0, occludingObjects + (value? 1 : -1)); }
    }

    public int GetAbility
    {
        get { return AbilityState; }
    }
	
	//The speed at witch the camera lerps when correcting
	public float cameraLerpSpeed {get{return (ControlScheme != 4) ? GPcameraLerpSpeed : DTcameraLerpSpeed;}}
	
	//The offset the camera uses when the player is running
	public Vector3 CameraRunOffset
	{
		// camRunOffset is a direction of length up to 1, eased by DoLineMove and DoGamepadMove.
		// Here it is scaled by the offset for the current scheme, so full forward with the default
		// 10 gives a 10-unit offset.
		get
		{ return (ControlScheme != 4 ? GPcameraRunOffset : DTcameraRunOffset) * camRunOffset;}
	}


	//if the player is running

	public bool IsRunning{get; private set;}

    //If the player is moving
    public bool IsMoving { get; private set; }

    /// <summary>
    /// Receives the whistle hold fill from 0 to 1. Every call site checks it for null first.
    /// </summary>
    public System.Action<float> FillChange { get; set; }
    public System.Action OnDeath { get; set; }
    public System.Action<string, string> OnStateChange { get; set; }

    /// <summary>
    /// The keyword is ignored: the indicator fades at all times except while the whistle is held.
    /// </summary>
    public bool ShouldFade(string keyword)
    {
        return !IsWistling;
    }

    /// <summary>
    /// Anchors indicators at the player's feet, raised to the pathing layer height, with no extra
    /// offset.
    /// </summary>
    public void GetAnchorData(string keyword, out Vector3 pos, out float offset)
    {
        pos = transform.position + new Vector3(0, LBF_Tools.GetLayerOffset(LBF_Tools.GroundLayer.Pathing));
        offset = 0;
    }

    /// <summary>
    /// Created from a Resources prefab on first access and parented to the shared canvas. Unity's
    /// overloaded bool test also recreates it if the previous object was destroyed.
    /// </summary>
    public PlayerIndicator InvIndicator
    {
        get
        {
            if (!_InventoryIndicator)
            {
                _InventoryIndicator = (Instantiate(Resources.Load("Prefabs/Indicators/PlayerInventory")) as GameObject).GetComponent<PlayerIndicator>();
                _InventoryIndicator.transform.SetParent(LBF_Tools.CanvasInstance.transform);
            }

            return _InventoryIndicator;
        }
    }

	public static Vector3 StartPosition
	{
		get
		{
			return startPosition;
		}
		set
		{
			startPosition = value;
		}
	}

	#endregion

	#region Functions:Private

	/// <summary>
	/// Instance is set here, before any Start runs, so other objects can reach the player in their
	/// own Start. RunBakeCheck's result is ignored here; Update uses it.
	/// </summary>
	void Awake()
    {
        Instance = this;
        cS = ControlScheme;
        AbilityManager.RunBakeCheck();
    }

	// Use this for initialization
	void Start ()
	{
		// StartPosition is applied only when it has been set and this scene does not override it.
		// With the override on, the loading screen is told it is complete instead.
		if (StartPosition != -Vector3.one && !OverrideStartPosition)
		{
			transform.position = StartPosition;
		}
        else if (OverrideStartPosition)
        {
            LevelLoadMenuController.active.UpdateProgress(1, false);
        }

        // Faces the player toward negative x and z at spawn.
        transform.forward = new Vector3(-1, 0, -1);

        TutorialManager.OnTutorialLevelChange += TutorialChangeCheck;

        // Shaders receive the light direction with w = 1. It comes from the object named Global
        // Light, or a fixed (1, -1, 1) when that object is absent.
        GameObject goSun = GameObject.Find("Global Light");
        
        if(goSun)
            Shader.SetGlobalVector("_GlobalLight_Dir", (Vector4)(-goSun.transform.forward) + new Vector4(0,0,0,1));
        else
            Shader.SetGlobalVector("_GlobalLight_Dir", new Vector4(1, -1, 1, 1));

        //Load the dynamic color data and the asset catalog stuff
        AssetCatalog.InitializeInstant();
        SelleTra.DependanciesAt(0);

        // Only fills Scanner.RayCastTransform if nothing set it earlier.
        if (!Scanner.RayCastTransform)
        {
            Scanner.RayCastTransform = transform;
        }

        // The path line uses a child mesh that is detached from the player and pinned near the
        // world origin, 0.2 up, with no rotation. AddSection writes world-space vertices, which
        // must not be carried along as the player moves.
        if (!Liner)
        {
            Liner = GetComponentInChildren<MeshFilter>();
            Liner.mesh = new Mesh();
            Liner.transform.parent = null;
            Liner.transform.position = new Vector3(0, 0.2f, 0);
            Liner.transform.rotation = Quaternion.identity;
        }

        // Loaded asynchronously, so the destination marker only exists once the callback runs. It
        // is created white and hidden until a path end or a follow target shows it.
        StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>("Prefabs/Indicators/Tracking", (GameObject inst) => {
            DestIndictator = Instantiate(inst, transform.position, Quaternion.identity) as GameObject;
            DestIndictator.transform.SetParent(LBF_Tools.CanvasInstance.transform);
            DestIndictator.GetComponentInChildren<UnityEngine.UI.Image>().color = Color.white;
            DestIndictator.SetActive(false);
        }));

        // Registers this player as the source for the player indicator and resets the fill to 0
        // once the claim completes.
        StartCoroutine(IndicatorHelper.Claim("PlayerIndicator", this, () =>
        {
            if (FillChange != null)
            {
                FillChange(0f);
            }
        }));

        controller = GetComponent<CharacterController>();

        // A Seeker is added at runtime if the object lacks one. Its callback sends every finished
        // A* search to OnPathComplete.
        PathController = GetComponent<Seeker>();

        if (!PathController)
        {
            PathController = gameObject.AddComponent<Seeker>();
        }

        PathController.pathCallback += OnPathComplete;

        // Loaded asynchronously; AudioRingResource stays as set in the Inspector until the load
        // finishes.
        StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>("Prefabs/Gameplay/AudioRing", (GameObject inst) =>
        {
            AudioRingResource = inst;
        }));

        // Footprints start in LBF style. HulkOut switches them to BF, and the end of hulk in Move
        // switches them back.
        CreateFootPrint.RenderType = CreateFootPrint.EventAllow.LBF;

        // Chase events arrive in OnActorSeeAndChase. OnDestroy unhooks them, because the event is
        // static and would otherwise outlive this object.
        AIBase.OnActorSeeAndChasePlayer += OnActorSeeAndChase;

        // The whistle preview ring uses the same radius as the real whistle in Whistle: 25 at
        // night, 20 by day. It starts fully transparent, and Update fades it in while the press is
        // held.
        previewRing = CreateAudioRing.CreateRingObject(
            QuickGenerate.LevelInfo.isNight ? 25 : 20,
            transform.position,
            new Color(1, 1, 1, 0.0f),
            "AudioPreviewWhistle", true);
        previewRing.transform.parent = transform;

        // Sits 0.05 units below the player.
        previewRing.transform.position -= Vector3.up * 0.05f;
        previewRing.name = "WhistleRing";
        previewRing.SetActive(false);

        // The run ring's starting size is 13 at night and 11 by day, but UpdateRunRing rescales
        // it. Move shows it only while running and not sneaking.
        runRing = CreateAudioRing.CreateRingObject(
            QuickGenerate.LevelInfo.isNight ? 13 : 11,
            transform.position,
            new Color(1, 1, 1, 1f),
            "AudioRunRing", true);
        runRing.transform.parent = transform;
        runRing.name = "RunRing";
      
        // Shows the inventory indicator only if keys are held and no ability is active.
        ShowHideIndicator(true);

        // Music and ambience start only if the audio manager has not been set up yet, so a reload
        // keeps the current tracks.
        if (!AudioManager.initialized)
        {
            AudioManager.SetMainTrack("Sneak");
            AudioManager.SetAmbient(LG_V3.LevelGenerator.CurrentLevelData.LandID, QuickGenerate.LevelInfo.isNight);
        }
    }

    /// <summary>
    /// Handles tutorial step changes raised by TutorialManager. Most steps stop all movement by
    /// clearing the gamepad and the path, then open the popup named by sLookup. Some also change
    /// the ability time, the camera zoom or the inventory. Steps not listed do nothing.
    /// </summary>
    void TutorialChangeCheck(int newLevel)
    {
        // Steps 17 and 40 leave the current ability 4 seconds, so the blinking phase under 2 s
        // starts soon after.
        if (newLevel == 17)
        {
            //The Mini gain breakdown
            abilityTime = 4;
        }
        else if (newLevel == 20)
        {
            //Zoom in breakdown

            if (abilityTime > 1)
                abilityTime = 1;
            ClearPath(true);
            GamePad.Clear();
            CameraController.ZoomedIn = false;
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut002" } });
        }
        else if (newLevel == 30)
        {
            // Step 30 walks to a fixed point at priority 100, skipping the tutorial movement gate.
            // While that request is pending, requests below 100 cannot replace it.
            SetDestination(new Vector3(197, 0, 160), true, 100, true, true, true);
            CameraController.ZoomedIn = true;
            GamePad.Clear();
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut003" } });
        }
        else if (newLevel == 31)
        {
            // End The last movement
            if (CurrentPath != null)
            {
                // Step 31 moves the player to the path's last point and sets that index. The next
                // DoLineMove then finds the target reached, fires OnTargetReached and clears the
                // path.
                transform.position = CurrentPath[CurrentPath.Count - 1];
                CurrentPathIndex = CurrentPath.Count - 1;
            }
        }
        else if(newLevel == 32)
        {
            // Step 32 ends the running hulk through the ability manager.
            AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).InstantFinish();
        }
        else if (newLevel == 40)
        {
            abilityTime = 4;
        }
        else if (newLevel == 201)
        {
            //Zoom out breakdown
            GamePad.Clear();
            ClearPath(true);
            CameraController.ZoomedIn = false;
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut004" } });
           
        }
        else if (newLevel == 230)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut005" } });
        }
        else if (newLevel == 240)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut006" } });
        }
        else if (newLevel == 800)
        {
            GamePad.Clear();
            ClearPath(true);
            CameraController.Instance.SetTarget(transform);
           
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut009" } });
        }
        else if (newLevel == 850)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut017" } });
        }
        else if (newLevel == 1210)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut015" } });
        }
        else if (newLevel == 1410)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut013" } });
        }
        else if(newLevel == 4002)
        {
            GamePad.Clear();
            ClearPath(true);
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut016" } });

            // Since we just share this script with tutorial, I am going to take liberty here.
            // We will have the player constantly be throwable.
            iCollectable throwable;
            // Step 4002 makes sure at least one throwable is carried. InventoryContains reports
            // the last match found.
            if (!InventoryContains<Throwable>(out throwable))
            {
                Debug.Log("None Found");
                Inventory.Add(new Throwable());
            }
            else
            {
                Debug.Log(throwable);
            }
        }
    }

    /// <summary>
    /// Unhooks both static events so they stop calling into this object after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        AIBase.OnActorSeeAndChasePlayer -= OnActorSeeAndChase;
        TutorialManager.OnTutorialLevelChange -= TutorialChangeCheck;
    }

    /// <summary>
    /// Coroutine that loads the low-detail, hulk and stealth models one after another. Each is
    /// parented at the player's origin and its Animator is stored; a missing asset leaves that
    /// animator field as it was. It then hooks the level-loaded event and shows only the default
    /// model. SetAnimatorRenderingState reads all three animators, so all three must exist by then.
    /// </summary>
    public System.Collections.IEnumerator LoadResources()
    {
        ResourceRequest rr = Resources.LoadAsync<GameObject>(CharacterManager.GetResourcePath(CharacterManager.CurrentCharacter, "LittleLow"));
        yield return rr;
        
        GameObject Temp;
        
        if (rr.asset)
        {
            Temp = Instantiate(rr.asset) as GameObject;
            Temp.transform.parent = this.transform;
            Temp.transform.localPosition = Vector3.zero;
            Temp.transform.localRotation = Quaternion.identity;

            LittleBigFoot = Temp.GetComponent<Animator>();
        }
        
        rr = Resources.LoadAsync<GameObject>(CharacterManager.GetResourcePath(CharacterManager.CurrentCharacter, "Hulk"));
        yield return rr;
        
        if (rr.asset)
        {
            Temp = Instantiate(rr.asset) as GameObject;
            Temp.transform.parent = this.transform;
            Temp.transform.localPosition = Vector3.zero;
            Temp.transform.localRotation = Quaternion.identity;

            BigFoot = Temp.GetComponent<Animator>();
        }

        rr = Resources.LoadAsync<GameObject>("AbilityInfo/Invisible/Model_LS");
        yield return rr;

        if (rr.asset)
        {
            Temp = Instantiate(rr.asset) as GameObject;
            Temp.transform.parent = this.transform;
            Temp.transform.localPosition = Vector3.zero;
            Temp.transform.localRotation = Quaternion.identity;

            StealthFoot = Temp.GetComponent<Animator>();
        }

        // At level load, tutorial step 0 starts an endless hulk (float.MaxValue is never counted
        // down) and opens its popup; step 800 only opens its popup.
        LevelLoadMenuController.OnLevelLoaded += () =>
        {
            if (TutorialManager.Level == 0)
            {
                HulkOut(float.MaxValue);
                CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut001" } });
            }
            else if (TutorialManager.Level == 800)
            {
                CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial, new System.Collections.Hashtable() { { "sLookup", "Tut009" } });
            }
        };

        SetAnimatorRenderingState(0);
    }

    /// <summary>
    /// Counts inventory entries by runtime type test, so subclasses of T are counted too.
    /// </summary>
    public int CountInv<T>()
    {
        int count = 0;
        for(int i = 0; i < Inventory.Count; i++)
        {
            if (Inventory[i] is T)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Sends one parameter to whichever of the three animators exist, choosing SetFloat, SetBool or
    /// SetInteger from T. The value is boxed, so it must be exactly of type T; unboxing an int as a
    /// float throws. Any other T only logs an error.
    /// </summary>
    void SetAnimator<T>(int hash, object value)
    {
        System.Type t = typeof(T);

        if (t == typeof(float))
        {
            if(BigFoot)
                BigFoot.SetFloat(hash, (float)value);
            if(LittleBigFoot)
                LittleBigFoot.SetFloat(hash, (float)value);
            if(StealthFoot)
                StealthFoot.SetFloat(hash, (float)value);
        }
        else if (t == typeof(bool))
        {
            if(BigFoot)
                BigFoot.SetBool(hash, (bool)value);
            if (LittleBigFoot)
                LittleBigFoot.SetBool(hash, (bool)value);
            if (StealthFoot)
                StealthFoot.SetBool(hash, (bool)value);
        }
        else if (t == typeof(int))
        {
            if (BigFoot)
                BigFoot.SetInteger(hash, (int)value);
            if (LittleBigFoot)
                LittleBigFoot.SetInteger(hash, (int)value);
            if (StealthFoot)
                StealthFoot.SetInteger(hash, (int)value);
        }
        else
        {
            Debug.LogError("Unsupported Animator Type: " + typeof(T));
        }
    }

    /// <summary>
    /// Drives the TimedOpen bool on all three animators.
    /// </summary>
    public void SetTimedAnim(bool isOpening)
    {
        SetAnimator<bool>(TimedOpenHash, isOpening);
    }

    /// <summary>
    /// Fires the trigger on each existing animator, so the visible model and the hidden ones stay
    /// in the same state.
    /// </summary>
    void SetAnimatorTrigger(int hash)
    {
        if (BigFoot)
            BigFoot.SetTrigger(hash);
        if (LittleBigFoot)
            LittleBigFoot.SetTrigger(hash);
        if (StealthFoot)
            StealthFoot.SetTrigger(hash);
    }

    /// <summary>
    /// Sets the playback speed of every existing animator. Update passes 0 while immobilized, and
    /// Move passes the Player time scale each frame.
    /// </summary>
    void SetAnimatorSpeed(float speed)
    {
        if (BigFoot)
            BigFoot.speed = speed;
        if (LittleBigFoot)
            LittleBigFoot.speed = speed;
        if (StealthFoot)
            StealthFoot.speed = speed;
    }

    /// <summary>
    /// 0 = default LBF
    /// 1 = hulk
    /// 2 = stealth mode
    /// </summary>
    void SetAnimatorRenderingState(int id)
    {
        // The list order matches the id: 0 LittleBigFoot, 1 BigFoot, 2 StealthFoot. Only the
        // children of the matching animator are enabled, and the animator objects stay active, so
        // all three keep receiving parameters. An id outside 0–2 hides all three.
        System.Collections.Generic.List<Animator> animation = new System.Collections.Generic.List<Animator>();
        animation.Add(LittleBigFoot);
        animation.Add(BigFoot);
        animation.Add(StealthFoot);
        for (int anim = 0; anim < animation.Count; anim++)
        {
            foreach(Transform t in animation[anim].transform)
            {
                t.gameObject.SetActive(anim == id);
            }
        }
    }

    /// <summary>
    /// Last facing sent to the models. Ducking falls back to it when the cover snap has no normal.
    /// </summary>
    Vector3 lastForward = Vector3.zero;

    /// <summary>
    /// Turns all three models. forwardingChanged records whether they now differ from the root's
    /// facing, so Move realigns them once the player is no longer ducking.
    /// </summary>
    void SetAnimatorForward(Vector3 forward)
    {
        if(BigFoot)
            BigFoot.transform.forward = forward;

        if(LittleBigFoot)
            LittleBigFoot.transform.forward = forward;

        if(StealthFoot)
            StealthFoot.transform.forward = forward;

        forwardingChanged = forward != transform.forward;
        lastForward = forward;
    }

    /// <summary>
    /// Rebinds each initialized animator, which resets its parameters and state (clearing the death
    /// pose on revive), and moves the model back to the player's origin.
    /// </summary>
    void ResetAnimator()
    {
        if (BigFoot)
        {
            if (BigFoot.isInitialized)
            {
                BigFoot.Rebind();
                BigFoot.transform.localPosition = Vector3.zero;
            }
        }

        if (LittleBigFoot)
        {
            if (LittleBigFoot.isInitialized)
            {
                LittleBigFoot.Rebind();
                LittleBigFoot.transform.localPosition = Vector3.zero;
            }
        }

        if (StealthFoot)
        {
            if (StealthFoot.isInitialized)
            {
                StealthFoot.Rebind();
                StealthFoot.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Tracks which actors currently see and chase the player. The first new chaser, when not
    /// hulking, starts the chase music and animation, drops bones and changes the level's bone
    /// counts. The detection sound plays only if the previous chase fully timed out. Every new
    /// chaser resets the 3 s timeout that Update uses to go back to sneak music once the list is
    /// empty.
    /// </summary>
    private void OnActorSeeAndChase(AIBaseEvent e)
    {
        if (e.actor.SeeAndChase && !CanSeeAndChasingPlayer.Contains(e.actor))
        {
            if (CanSeeAndChasingPlayer.Count == 0 && !IsHulking)
            {
                SetAnimator<bool>(ChaseHash, true);
                AudioManager.SetMainTrack("Chase");

                if(chaseTimeOut <= 0)
                {
                    AudioManager.PlaySoundEffect("PlayerDetectedSFX", transform.position,1);
                }
                
                // Integer Random.Range excludes its top, so 2 or 3 bones. This is capped by
                // PotentialBones: with 1 available only one drops, with 0 none drop and no pickup
                // event is sent.
                int bonesToDrop = Random.Range(2, 4);
                int numberOfBones = LevelGenerator.CurrentLevelData.PotentialBones;
                
                bonesToDrop = Mathf.Min(bonesToDrop, numberOfBones);
                if (bonesToDrop > 0)
                {
                    Item.Drop(bonesToDrop, numberOfBones, transform.position, 2f, "Prefabs/Collectables/Bones");
                    Item.OnItemPickup(new ItemPickupEvent { target = ItemType.Bone, value = -numberOfBones, TargetPos = transform.position });
                }

                LevelGenerator.CurrentLevelData.ToAddBones = -LevelGenerator.CurrentLevelData.NumberOfBones;
            }

            CanSeeAndChasingPlayer.Add(e.actor);
            chaseTimeOut = 3f;
        }
        else if (!e.actor.SeeAndChase)
        {
            // An actor that stops chasing leaves the list; the chase music only ends after
            // Update's timeout once the list is empty.
            CanSeeAndChasingPlayer.Remove(e.actor);
        }
    }
    
    //Always has to happen after setting the player forward
	public void SetBush(bool inBush, Vector3 position)
	{
		// Repeating the current state only moves the player. With tap control a re-entry paths to
		// the new spot, and with a gamepad it snaps there. No effects, camera change or detection
		// change happen.
		if (inBush == IsInBush)
		{
			if (inBush)
			{
				if (GamePad.Instance == null)
				{
					ClearPath(true);
					// GetNearest clamps the bush position onto the navmesh, so the Seeker gets a
					// goal it can reach.
					PathController.StartPath(transform.position, AstarPath.active.GetNearest(position).clampedPosition);
				}
				else
				{
					transform.position = position;
				}
			}
			return;
		}

		// Detection changes are skipped while the object is inactive, but the camera, effects and
		// animator below still update.
		if (gameObject.activeInHierarchy)
		{
            // Coming out of bush is tricky

			if (inBush)
			{
                // Entering a bush removes the player from detection; leaving it registers the
                // player again.
                UnsubscribeDetectable();
				
				if (GamePad.Instance == null)
				{
					ClearPath(true);
					PathController.StartPath(transform.position, AstarPath.active.GetNearest(position).clampedPosition);
				}
				else
				{
					transform.position = position;
				}

				// Remembered so Move can put the player back here on the frame they stop moving
				// inside the bush.
				bushPos = position;
			}
			else
			{
                SubscribeDetectable();
			}
		}

		if (!inBush)
		{
			// Leaving a bush returns the camera to follow; entering switches it to the minimap
			// view.
			CameraController.Instance.SetState(CameraState.Follow);

            AssetCatalog.Instantiate("Bush Exit", transform.position);
		}
		else
		{
            AssetCatalog.Instantiate("Bush Enter", transform.position);
			CameraController.Instance.SetState(CameraState.Minimap);
		}
        
        AudioManager.PlaySoundEffect("LBFSneakyShrubSFX", transform.position);

		IsInBush = inBush;
        SetAnimator<bool>(BushHash, IsInBush);
	}

    /// <summary>
    /// At most one pickup animation per frame; Update clears the flag each frame. Type 0 is also
    /// limited to once per pickupCD (1 s): a call 0.5 s after the last one returns without taking
    /// the slot. Type 1 plays the cage-open trigger and type 2 the pickpocket trigger.
    /// </summary>
    public void DoPickupAnimation(int pickupType)
    {
        if (pickupAnimTriggered)
            return;

        if (pickupType == 0)
        {
            if(lastPickupTrigger + pickupCD < Time.time)
            {
                lastPickupTrigger = Time.time;
            }
            else
                return;
        }
            
        switch (pickupType)
        {
            case 1:
                SetAnimatorTrigger(CageOpenHash);
                break;

            case 2:
                SetAnimatorTrigger(PickpocketHash);
                break;
        }

        pickupAnimTriggered = true;
    }

	/// <summary>
	/// Duplicates are ignored by reference. A newly added Key raises the indicator's key count by
	/// one.
	/// </summary>
	public void AddToInventory(iCollectable item)
	{
        if (!Inventory.Contains(item))
        {
            Inventory.Add(item);

            if (item is Key)
            {
                ++InvIndicator.Keys;
            }
        }
	}
	
	/// <summary>
	/// Removing a Throwable fires the throw animation; removing a Key lowers the indicator's
	/// key count by one. Both happen whether or not the item was in the list.
	/// </summary>
	public void RemoveFromInventory(iCollectable item)
	{
		if (Inventory.Contains(item))
        {
			Inventory.Remove(item);
        }

        if (item is Throwable) {
            SetAnimatorTrigger(ThrowHash);
        } else if (item is Key) {
            --InvIndicator.Keys;
        }
	}

    /// <summary>
    /// True when position lies within 7 units of the current path's end; false when there is no
    /// path.
    /// </summary>
    public bool DestinationIsBush(Vector3 position)
    {
        return CurrentPath != null && Vector3.Distance(position, CurrentPath[CurrentPath.Count - 1]) < 7f;
    }

    /// <summary>
    /// Ducking needs at least one duck volume, not running and no follow target. Reading the
    /// property also sends a changed value to the animators, so every read can update the Ducking
    /// parameter.
    /// </summary>
    public bool IsDucking
    {
        get
        {
            bool newVal = (_DuckVolumes.Count > 0 && !IsRunning && !FollowTransform);

            if (newVal != isDuckAnim)
            {
                isDuckAnim = newVal;
                SetAnimator<bool>(DuckingHash, isDuckAnim);
            }
            return newVal;
        }
    }

    /// <summary>
    /// Entering the first volume, while a path exists that was not planned as a duck path, asks
    /// again for the last destination at its old priority. OnPathComplete can then rebuild that
    /// path along cover. During level loading the animator update is skipped.
    /// </summary>
    public void AddDuck(DuckVolume sb)
    {
        if (!_DuckVolumes.Contains(sb))
        {
            _DuckVolumes.Add(sb);
        }

        if (_DuckVolumes.Count == 1 && CurrentPath != null && !LastPathWasDuck)
        {
            SetDestination(LastDestinationSet.pos, true, LastDestinationSet.priority, false, false, true);
        }

        if (LevelGenerator.IsLoadingLevel)
        {
            return;
        }

        SetAnimator<bool>(DuckingHash, IsDucking);
    }

    /// <summary>
    /// Removing a volume the list does not hold changes nothing but still refreshes the animator.
    /// </summary>
    public void RemoveDuck(DuckVolume sb)
    {
        _DuckVolumes.Remove(sb);

        SetAnimator<bool>(DuckingHash, IsDucking);
    }

    /// <summary>
    /// Asks every duck volume for its snap of pos and keeps the nearest by squared distance. On a
    /// tie it prefers the normal set on fewer axes: between (1,0,0) and (1,0,1) at equal distance,
    /// the first wins (1 against 2). With no volumes it returns pos with normal (1,0,1).
    /// </summary>
    public DuckVolume.SnapPoint GetSnapPoint(Vector3 pos)
    {
        List<DuckVolume.SnapPoint> duckPoints = new List<DuckVolume.SnapPoint>();

        for (int i = 0; i < DuckVolume.Volumes.Count; i++)
        {
            duckPoints.Add(DuckVolume.Volumes[i].SnapPosition(pos));
        }
        //Priority is distance from player then origin position of waypath

        float distance = float.MaxValue;
        float corners = 3;
        float dist = 0f;
        float cornerVal = 0f;
        DuckVolume.SnapPoint closest = new DuckVolume.SnapPoint(pos, new Vector3(1f, 0f, 1f));

        for (int i = 0; i < duckPoints.Count; i++)
        {
            Vector3 checking = duckPoints[i].position;
            dist = (pos - checking).sqrMagnitude;
            cornerVal = (duckPoints[i].normal.x == 0 ? 0 : 1) + (duckPoints[i].normal.z == 0 ? 0 : 1);

            if (dist < distance || dist == distance && cornerVal < corners)
            {
                distance = dist;
                corners = cornerVal;
                closest = new DuckVolume.SnapPoint(checking, duckPoints[i].normal);
            }
        }

        return closest;
    }

    public bool IsDetectable
    {
        get;
        private set;
    }

    /// <summary>
    /// Registers with LevelController only on the change from not detectable to detectable, so
    /// repeated calls from OnEnable and SetBush do not register twice.
    /// </summary>
    public void SubscribeDetectable()
    {
        if (IsDetectable)
        {
            return;
        }
        else
        {
            IsDetectable = true;
        }
        LevelController.AutoSubscribe(this);
    }

    /// <summary>
    /// Mirror of SubscribeDetectable: unregisters only on the change from detectable to not
    /// detectable.
    /// </summary>
    public void UnsubscribeDetectable()
    {
        if (!IsDetectable)
        {
            return;
        }
        else
        {
            IsDetectable = false;
        }
        LevelController.AutoUnsubsribe(this);
    }
    
	//Things we wanna have happen every iteration
	void Update()
	{
        // Dead players can't move
        if (isDead) return;

        // During the hulk intro the Player clock is 0, so this counts down with the Game clock. On
        // the frame it runs out the Player clock is restored and the frame goes on; until then the
        // frame returns before movement and input.
        if (HulkIntoTime > 0f)
        {
            HulkIntoTime -= TimeController.DeltaTime(TimeController.Game);

            if (HulkIntoTime <= 0f)
                TimeController.Player_TimeScale = 1f;
            else
                return;
        }
        
        if (ImmobilityTimer == 0)
		{
			// States 0 and 1 move the player; any other state, such as aiming a throw, only shows
			// zero walk speed.
			if (PlayerState == 0 || PlayerState == 1)
			{
                Move();
			}
			else
			{
                SetAnimator<float>(SpeedHash, 0f);
			}

            // Whistle handling starts at tutorial step 820. The preview ring's alpha rises from 0
            // to 0.5 over the first half of the hold: WhistleTimer × 2 / 0.5 reaches 1 at 0.25 s,
            // and Lerp clamps after that.
            if (IsWistling && TutorialManager.Level >= 820)
            {
                float last = WhistleTimer;
                WhistleTimer += TimeController.DeltaTime(TimeController.AI);
                Color tempCol = Color.Lerp(
                    new Color(1, 1, 1, 0.0f),
                    new Color(1, 1, 1, 0.5f),
                    WhistleTimer * 2 / MaxWhistleTimer
                    );
                foreach (MeshRenderer mr in previewRing.GetComponentsInChildren<MeshRenderer>())
                    mr.material.SetFloat("_AlphaVal", tempCol.a);
                // At the maximum the press ends as canceled, which skips EndPress's tap and fill
                // handling, and the whistle fires.
                if (WhistleTimer > MaxWhistleTimer)
                {
                    WhistleTimer = MaxWhistleTimer;
                    EndPress(true);
                    Whistle();
                }

                // Fill is reported only past the tap threshold; for example 0.3 s gives (0.3 −
                // 0.1) / (0.5 − 0.1) = 0.5.
                if (WhistleTimer >= BoostOpenTimer && FillChange != null)
                    FillChange((WhistleTimer - BoostOpenTimer) / (MaxWhistleTimer - BoostOpenTimer));
            }
		}
		else
		{
            // While immobilized the animators are paused and the timer counts down on the Player
            // clock.
            SetAnimatorSpeed(0);
			ImmobilityTimer -= TimeController.DeltaTime(TimeController.Player);
			
			if (ImmobilityTimer <= 0)
			{
				ImmobilityTimer = 0;
			}
		}

        // Reading InvIndicator creates it if needed, so the indicator follows 3 units above the
        // player every frame.
        if (InvIndicator)
        {
            InvIndicator.UpdateAnchor(transform.position + Vector3.up * 3, 3f);
		}

        // After DrawPhysicsLine sets the throw arc's alpha to 1, it fades to 0 over one second of
        // AI time.
        if (LineAlpha > 0)
        {
            LineAlpha -= TimeController.DeltaTime(TimeController.AI);
            if (LineAlpha < 0)
                LineAlpha = 0;
            SetLineAlpha();
        }

        // Keyboard shortcuts: abilities for 5 s, a jump to tutorial step 100, shader quality on
        // F1–F3, a free throwable that is selected at once, and a reload after committing the
        // level state with the current inventory.
        if (Input.GetKeyDown(KeyCode.H))
        {
            HulkOut(5);
        }
        else if (Input.GetKeyDown(KeyCode.I))
        {
            StealthBoy(5);
		}
        else if (Input.GetKeyDown(KeyCode.D))
        {
            UseDecoy(5);
        }
        else if (Input.GetKeyDown(KeyCode.W))
        {
            LBFShout();
		}
        else if (Input.GetKeyDown(KeyCode.O))
        {
            SlickIce(5);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            TutorialManager.Level = 100;
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            ColorDataManager.SetShaderQuality(ShaderQuality.Low);
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            ColorDataManager.SetShaderQuality(ShaderQuality.Medium);
        }
        if (Input.GetKeyDown(KeyCode.F3))
        {
            ColorDataManager.SetShaderQuality(ShaderQuality.High);
        }

        if (Input.GetKeyDown(KeyCode.U))
        {
            Throwable tr = new Throwable();
            AddToInventory(tr);
            tr.OnInventorySelect();
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            LevelGenerator.CurrentLevelData.CommitChanges(transform.position, Inventory, true);
            Application.LoadLevel(Application.loadedLevel);
        }

		// Time since the last destination was sent, advanced only for schemes above 1.
		// INT_SetDestination treats two destinations within 0.5 s in scheme 4 as a double tap and
		// runs.
		if (ControlScheme > 1)
		{
            lastTapTime += Time.deltaTime;
		}

        // When RunBakeCheck reports true, a CookFinished effect is spawned above the player and
        // parented to it. A failure while spawning is logged, and the rest of the frame still
        // runs.
        if (AbilityManager.RunBakeCheck())
        {
            try
            {
                GameObject go = AssetCatalog.Instantiate("CookFinished", transform.position + Vector3.up, Quaternion.identity);

                if (go)
                {
                    go.transform.parent = transform;
                }
            }
            catch
            {
                Debug.LogError("CookFinish not in AssetCatalog?");
            }
        }

        // The chase only ends after 3 s with no chaser in the list, because each new chaser resets
        // chaseTimeOut.
        if (chaseTimeOut > 0 && CanSeeAndChasingPlayer.Count == 0)
        {
            chaseTimeOut -= TimeController.DeltaTime(TimeController.Player);
            if (chaseTimeOut <= 0)
            {
                SetAnimator<bool>(ChaseHash, false);
                AudioManager.SetMainTrack("Sneak");
            }
        }

        // Cleared at the end of every frame so DoPickupAnimation can fire again in the next one.
        pickupAnimTriggered = false;
	}
    
    void OnTriggerEnter(Collider other)
    {
        // While hulking, anything killable the player touches, other than itself, is killed with
        // the Hulk cause.
        if (IsHulking)
        {
            iKillable killable = other.gameObject.GetInterface<iKillable>() as iKillable;

            if (killable != null && killable != (this as iKillable))
            {
                killable.Kill(CauseOfDeath.Hulk, transform.position);
            }
        }

        // Trigger objects are told of the entry, except when the trigger is the actor being
        // followed.
        iTrigger tr = other.gameObject.GetInterface<iTrigger>() as iTrigger;
        if(tr != null && tr != FollowTransform)
            tr.TriggerEnter(GetComponent<Collider>());
    }

    void OnTriggerExit(Collider other)
    {
        // Exits are sent to every trigger, the followed actor included.
        iTrigger tr = other.gameObject.GetInterface<iTrigger>() as iTrigger;
        if (tr != null)
            tr.TriggerExit(GetComponent<Collider>());
    }

    /// <summary>
    /// Scans the whole list, so found ends as the last matching item. Returns false with found null
    /// when nothing matches.
    /// </summary>
    public bool InventoryContains<T>(out iCollectable found)
    {
        found = null;
        for (int i = 0; i < Inventory.Count; i++ )
        {
            if (Inventory[i] is T)
            {
                found = Inventory[i];
            }
        }

        return found != null;
    }

    public bool IsThrowing
    {
        get { return CurrentThrow != null; }
    }

    /// <summary>
    /// Calling this again while a throw is being aimed cancels that throw instead of starting
    /// another.
    /// </summary>
    public void BeginThrow(Throwable toThrow)
    {
        if (CurrentThrow != null)
        {
            EndThrow(false);
            CurrentThrow = null;
            return;
        }

        // Aiming setup: the next camera click goes to ValidateThrowPosition, AI runs at
        // RockThrowTimeMod, every listening detectable within 45 units gets a small preview ring,
        // movement is frozen with PlayerState 2, and the throwables button is hidden.
        CurrentThrow = toThrow;
        CameraController.Instance.SetForwardingPointer("Rock Throw", new CameraController.CameraForwardPointer()
        {
            OnClick = ValidateThrowPosition
        });
        CameraController.Instance.TimeModifier = 1f / RockThrowTimeMod;

        LevelController.Iterate<iDetectable>(delegate(iDetectable iter)
        {

            if (iter is iCanHear && iter != (this as iDetectable) && Vector3.Distance(transform.position, iter.transform.position) <= 45)
            {

                GameObject temp = CreateAudioRing.CreateRingObject(
                    0.5f,
                    iter.transform.position,
                    Color.white,
                    "AudioPreviewEnemy", true);
                temp.transform.parent = iter.transform;

                // Kept so EndThrow can destroy each ring.
                pSystems.Add(temp);
            }

        });

        // Tutorial step 4010 moves on to 4020, where ValidateThrowPosition only accepts a
        // TapPoint.
        if (TutorialManager.Level == 4010)
        {
            TutorialManager.Level = 4020;
        }

        PlayerState = 2;
        UseThrowCam = true;
        PreparingThrow = true;
        TimeController.AI_TimeScale = RockThrowTimeMod;
        TimeController.AIAnimation_TimeScale = RockThrowTimeMod;
        SetAnimator<bool>(ThrowPrepHash, true);
        CanvasController.self.GetComponentInChildren<GameMenuController>().HideButtons("Throwables");
        ClearPath(true);
    }

    /// <summary>
    /// Undoes BeginThrow: removes the rings, releases the camera click and time modifier, restores
    /// the AI time scales, PlayerState 0 and the buttons. After a real throw the throw camera stays
    /// on; OnThrowHit turns it off later.
    /// </summary>
    private void EndThrow(bool didThrow)
    {
        Debug.Log("Called");
        PreparingThrow = false;
        SetAnimator<bool>(ThrowPrepHash, false);

        for(int i = 0; i < pSystems.Count; i++)
        {
            if(pSystems[i] != null)
            {
                Destroy(pSystems[i]);
            }
        }
        pSystems.Clear();

        CameraController.Instance.ClearForwarding("Rock Throw");
        CameraController.Instance.TimeModifier = 1f;
        if (!didThrow)
        {
            UseThrowCam = false;
        }

        PlayerState = 0;

        CurrentThrow = null;
        TimeController.AI_TimeScale = 1;
        TimeController.AIAnimation_TimeScale = 1;
        CanvasController.self.GetComponentInChildren<GameMenuController>().ShowButtons();
    }

    /// <summary>
    /// Keeps the throw camera for up to 3 s of game time after impact, ending sooner if the player
    /// starts moving.
    /// </summary>
    public void OnThrowHit()
    {
        StartCoroutine(DelayedCameraFix(3f, true));
    }

    /// <summary>
    /// The loop runs while time remains and, when interruptOnMove is set, the player stands still.
    /// Leaving it by either route clears UseThrowCam.
    /// </summary>
    private System.Collections.IEnumerator DelayedCameraFix(float time, bool interruptOnMove)
    {
        while(time > 0f && (!IsMoving || !interruptOnMove))
        {
            yield return null;
            time -= TimeController.DeltaTime(TimeController.Game);
        }

        UseThrowCam = false;
    }

    /// <summary>
    /// Handles the click while aiming. A hit at least 7 units away throws: the item leaves the
    /// inventory, the player turns to face the point, and the launch follows 0.5 s later. A closer
    /// hit or a miss cancels aiming. At tutorial step 4020 aiming stays open until a TapPoint is
    /// hit, which advances to 4030. Always returns true.
    /// </summary>
    private bool ValidateThrowPosition(UnityEngine.EventSystems.PointerEventData p)
    {
        bool end = false;
        Ray ray = CameraController.Instance.CreateInputRay(p.position);
        int mask = 2097408;
        RaycastHit hit;
        bool shouldFinish = true;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            if (Vector3.Distance(hit.point, transform.position) >= 7)
            {
                bool doThrow = true;
                if (TutorialManager.Level == 4020)
                {
                    shouldFinish = false;
                    if (hit.collider.gameObject.GetComponent<TapPoint>() != null)
                    {
                        shouldFinish = true;
                        TutorialManager.Level = 4030;
                    }
                    else
                    {
                        doThrow = false;
                    }
                }

                if (doThrow)
                {
                    // Removing a Throwable fires the throw animation here, and DelayedThrow
                    // launches the item 0.5 s later.
                    RemoveFromInventory(CurrentThrow);
                    StartCoroutine(DelayedThrow(CurrentThrow, hit.point, 0.5f));
                    transform.LookAt(new Vector3(hit.point.x, transform.position.y, hit.point.z));
                    end = true;
                }
            }
            else
            {
                // Too close: aiming ends without a throw, except at step 4020, where it stays
                // open.
                shouldFinish = TutorialManager.Level != 4020;
            }
        }
        else
        {
            shouldFinish = TutorialManager.Level != 4020;
        }

        // End throw cam
        if (shouldFinish)
        {
            EndThrow(end);
            CurrentThrow = null;

            if (end)
            {
                AudioManager.PlaySoundEffect("ThrowableThrowSFX", transform.position);
            }
        }

        return true;
    }

    /// <summary>
    /// Launches from 3 units above the player, the same start point DrawPhysicsLine uses for the
    /// preview arc.
    /// </summary>
    private System.Collections.IEnumerator DelayedThrow(Throwable throwable, Vector3 dest, float delay)
    {
        yield return new WaitForSeconds(delay);
        Throwable.ThrowItem(throwable, transform.position + Vector3.up * 3, dest);
    }
    
    //Movement stuffs
	void Move()
	{
		GameObject go;

		// State 4, the roar timed by its own coroutine, returns at once and skips all movement for
		// the frame. Other abilities count down unless endless.
		if (InAbility != -1)
		{
            if (InAbility != 4)
            {
                if (abilityTime != float.MaxValue)
                    abilityTime -= TimeController.DeltaTime(TimeController.Player);
            }
            else
                return;

			// The decoy ability ends as soon as the player moves, because the timer is set to 0.
			if (AbilityState == 3)
			{
                if (IsMoving)
                {
                    abilityTime = 0;
                }
			}
            else if (AbilityState == 5)
            {
                // Ice slick drops a new slick whenever none exists or the last one is 8 or more
                // units away. Each is set up with 5 and given a random yaw.
                if (IceSlick.lastSlick == null || Vector3.Distance(transform.position , IceSlick.lastSlick.transform.position) >= 8f) 
                {
                    Debug.Log("Making Ice Slick");
                    go = Instantiate(Resources.Load("AbilityInfo/IceSlick/Model_Game") as GameObject);

                    go.GetComponent<IceSlick>().Setup(5);
                    go.transform.position = transform.position;
                    go.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
                }
            }
            
            if (AbilityState > -1)
			{
                //Calc out our blinking states

                if(abilityTime < 2f)
                {
                    // In the last 2 seconds the visuals blink every tenth of a second:
                    // (int)(abilityTime × 10) odd shows them, even hides them. So 1.35 s gives 13
                    // and shows, 1.25 s gives 12 and hides; under 0.5 s they stay hidden.
                    if(abilityTime > 0.5f)
                    {
                        ToggleAbilityGO((int)(abilityTime * 10f) % 2 == 1);
                    }
                    else
                    {
                        ToggleAbilityGO(false);
                    }
                }

                // At zero the visuals hide. Ending hulk reverses HulkOut's footprint style, tag
                // bit and spacing, and re-plans any current path with the restored settings.
                // Ending the decoy turns the throw camera off. The state then returns to -1 and
                // the indicator may reappear.
                if (abilityTime <= 0)
                {
                    ToggleAbilityGO(false);

                    if (AbilityState == 0)
                    {
                        Destoryable.HulkingStateChanged(false);
                        CreateFootPrint.RenderType = CreateFootPrint.EventAllow.LBF;
                        // Weakened walls
                        traversableTags ^= 16;
                        PathObjDistance = 1.5f;
                        FootDisplacement = 0.5f;
                        footScale = 1f;

                        if (CurrentPath != null)
                        {
                            ClearPath(true);
					        SetDestination(LastDestinationSet.pos, true, LastDestinationSet.priority, true, false, true);
                        }
                    }
                    else if(AbilityState == 3)
                    {
                        UseThrowCam = false;
                    }

					
					abilityTime = 0;
					AbilityState = -1;

                    ShowHideIndicator(true);
				}
			}
		}

        // Animators follow the Player clock; a scale of 0 becomes 0.01 so they keep creeping
        // instead of stopping outright here.
        SetAnimatorSpeed(TimeController.Player == 0f ? 0.01f : TimeController.Player);

		// Not repath at the pathtarget == current destination
		if (FollowTransform)
		{
			// Follow mode finds a standing spot around the followed actor every frame. The
			// direction is blended from straight behind it toward the side the player is on. The
			// weight is how far in front the player stands: the dot product is mapped from -1..1
			// to 0..1. The spot is FollowDistance out along that direction and is queued at
			// priority 1 without clearing follow or drawing.
			if (!FollowTransform.IsDead)
			{
				Vector3 thatForward = -FollowTransform.transform.forward;
				Vector3 direction = FollowTransform.transform.position - transform.position;
				Vector3 disToLoc = direction.normalized;
				float dot = Vector3.Dot(thatForward, disToLoc);
				dot = (dot + 1f)/2f;
	
				Vector3 local = FollowTransform.transform.InverseTransformDirection(disToLoc);
	
				// The local x sign tells which side of the actor the player is on; the blend turns
				// toward that same side.
				Vector3 signedDir = local.x > 0 ? -Vector3.right : Vector3.right;
	
				Vector3 adjustedDir = Vector3.Lerp(thatForward, FollowTransform.transform.TransformDirection(signedDir), dot);
				adjustedDir.Normalize();
	
				Vector3 finalPos = FollowTransform.transform.position + adjustedDir * FollowTransform.FollowDistance;
	
				DestIndictator.SetActive(true);
				DestIndictator.transform.position = FollowTransform.transform.position;
				SetDestination(finalPos, false, 1, false, false, false);
			}
			else
			{
				// A dead follow target ends following and clears the path.
				FollowTransform = null;
				ClearPath(true);
			}
		}

		// A queued destination becomes a path request here, at most once per frame.
		if (!ThisDestinationIter.IsEmpty)
		{
			INT_SetDestination();
		}

		//Handles the truth for our current speed for multiple control schemes
		if (GamePad.Instance != null)
        {
            // Runs only when a GamePad exists. Zero stick velocity falls through to path movement;
            // any stick input takes over and drops the path.
            PlayerDirection = (Vector3)GamePad.Instance.Velocity;
            if (PlayerDirection.sqrMagnitude == 0f)
            {
                DoLineMove();
            }
            else
            {
                DoGamepadMove();
            }
		}
        
        // The run ring shows only while running and not sneaking, so hidden players do not display
        // the noise radius.
        if (IsRunning && !IsSneaking)
        {
            if(!runRing.activeSelf)
                runRing.SetActive(true);
        }
        else if (!IsRunning || IsSneaking)
        {
            if (runRing.activeSelf)
                runRing.SetActive(false);
        }

		//Post Movement
        DraggedThisIter = false;

        // While ducking, the model hugs the nearest cover snap. Moving along or into the cover
        // (dot with its normal under 0.2, or no normal) snaps the root onto the cover line and
        // picks a sideways animation of -1 or 1. Moving more than 0.5 away from the snap uses 2
        // and marks a slip; standing still uses 0.
        if (IsDucking)
        {
            DuckVolume.SnapPoint sp = GetSnapPoint(transform.position);

            float mag1 = Vector3.Dot(sp.normal, PlayerDirection.normalized);

            bool falseslip = false;

            if (PlayerDirection != Vector3.zero)
            {
                if (sp.normal == Vector3.zero || mag1 < 0.2f)
                {
                    // This is a failsafe. Makesure the LBF doesn't just whooooole around the corners.
                    if (GamePad.Instance.Velocity.sqrMagnitude != 0f)
                    {
                        transform.position = sp.position;
                    }

                    // Compares the move direction with the normal turned 90° about up; 90° or more
                    // flips the move animation. With normal (0,0,1), turned to (1,0,0), moving
                    // along -x gives 180° and -1.
                    bool doFlip = Vector3.Angle(PlayerDirection.normalized, Quaternion.AngleAxis(90, Vector3.up) * sp.normal) >= 90;
                    SetAnimator<float>(DuckingMoveHash, doFlip ? -1f : 1f);
                }
                else if (Vector3.Distance(transform.position, sp.position) >= 0.5f)
                {
                    SetAnimator<float>(DuckingMoveHash, 2f);
                    falseslip = true;
                }
            }
            else
            {
                SetAnimator<float>(DuckingMoveHash, 0f);
            }
            
            // The model faces the cover normal; without one it keeps its last facing, or the
            // root's facing after a slip.
            if (sp.normal != Vector3.zero)
            {
                SetAnimatorForward(sp.normal);
            }
            else
            {
                if (!falseslip)
                {
                    SetAnimatorForward(lastForward);
                }
                else
                {
                    SetAnimatorForward(transform.forward);
                }
            }

        }
        else if (forwardingChanged)
        {
            SetAnimatorForward(transform.forward);
        }

        // On the frame the player stops inside a bush, they are put back at the bush position.
        if (IsInBush && !IsMoving && wasMoving)
        {
            transform.position = bushPos;
        }

        // Keeps the player from dropping below height 0.
        if (transform.position.y < 0)
        {
            Vector3 aff = transform.position;
            aff.y = 0;
            transform.position = aff;
        }

        // Stored for the next frame's check for the player stopping in a bush.
        wasMoving = IsMoving;
	}

	//Deals with player movement while using the drag and release control scheme
	void DoLineMove()
	{
        // Resetting cMag means the scheme 2 ramp starts again from 0.5 the next time the stick is
        // used.
        cMag = 0;
        // Only scheme 4 can run on a path, through a double tap; every other scheme walks.
        if (ControlScheme != 4)
        {
            IsRunning = false;
        }

        if (IsRunning) // Sets player to run status and offsets camera in front
        {
            // The lerp factor is (lerp speed / remaining distance) ^ 0.65, so the offset closes a
            // larger share as it nears its goal. 0.2 with 0.8 left gives 0.25 ^ 0.65 ≈ 0.41. At
            // distance 0 the factor is infinite and Lerp clamps to the goal.
            float corLerpSpeed = Vector3.Distance(transform.forward, camRunOffset);
            corLerpSpeed = Mathf.Pow(cameraLerpSpeed / corLerpSpeed, 0.65f);
            camRunOffset = (Vector3.Lerp(camRunOffset, transform.forward, corLerpSpeed));
		}

		else //Returns camera offset back to center
		{
            // The same easing pulls the offset back to zero when not running.
            float corLerpSpeed = Vector3.Distance(Vector3.zero, camRunOffset);
            corLerpSpeed = Mathf.Pow(cameraLerpSpeed / corLerpSpeed, 0.65f);
            camRunOffset = (Vector3.Lerp(camRunOffset, Vector3.zero, corLerpSpeed));
		}

		//What speed is the player moving
		float speed;

		//Normal speeds if not hulked
		if (!IsHulking)
		{
            speed = (IsRunning ? RunningSpeed : WalkingSpeed) * TimeController.Player;
		}
		else
		{
			//Hulk Speed
            speed = InvincibilitySpeed * TimeController.Player;
		}

		//Handle the animation of the walking/running
        if (CurrentPath == null || IsDrawing)
            SetAnimator<float>(SpeedHash, 0f);
        else if (ControlScheme == 4)
        {
            // Scheme 4 shows 1 while running and 0.4 while walking; other schemes show 1 only
            // while drawn points remain.
            SetAnimator<float>(SpeedHash, IsRunning ? 1f : 0.4f);
        }
        else if (Positions.Count > 0 || ControlScheme == 4)
            SetAnimator<float>(SpeedHash, 1f);
        else
            SetAnimator<float>(SpeedHash, 0.4f);

        IsMoving = false;

        //If we are pathing, we should be mobile
        if (CurrentPath != null && !IsDrawing)
        {
            // Near the end of a follow path, speed blends toward the followed actor's speed. The
            // factor is the squared distance to the path end, clamped to 0..1. At 0.25 away
            // (0.0625 squared) the result is 6.25% of the player's speed plus 93.75% of the
            // actor's.
            if (FollowTransform)
            {
                float min = 0;
                float max = 1;
                
                float factor = Mathf.Clamp((transform.position - CurrentPath[CurrentPath.Count - 1]).sqrMagnitude, min, max);
                factor = ((factor - min) / (max - min));
                speed = (speed - FollowTransform.speed) * factor + FollowTransform.speed;
                //Less overlap as we get closer
            }

            //Auto press next in this case

            if (CurrentPathIndex == 0 && CurrentPath.Count > 1)
            {
                CurrentPathIndex = 1;
            }

            // Passes every waypoint closer than one frame of travel, stopping at the last, so tiny
            // segments do not stall the player. At speed 6 and a 0.016 s step, points within 0.096
            // are passed.
            while (Vector3.Distance(transform.position, CurrentPath[CurrentPathIndex]) < speed * TimeController.DeltaTime(TimeController.Player) && CurrentPathIndex != CurrentPath.Count -1)
            {
                CurrentPathIndex++;
            }

            // Arrival means within LastPointDistance (0.2) of the last point. When following, the
            // drawn line is kept.
            if (CurrentPathIndex == CurrentPath.Count - 1 && (transform.position - CurrentPath[CurrentPathIndex]).sqrMagnitude < LastPointDistance * LastPointDistance)
            {
                OnTargetReached();
                ClearPath(FollowTransform == null);
                IsMoving = false;
            } else {
                Vector3 origin = transform.position;
                if (CurrentPathIndex != 0)
                {// Uneeded but there for clarity
                    origin = CurrentPath[CurrentPathIndex - 1];
                }

                // Handle Angular Velocity here
                Vector3 targetPoint = CalculateTargetPoint(transform.position, origin, CurrentPath[CurrentPathIndex]);

                // Without local angular velocity, this is pretty much never a problem.
                PlayerDirection = targetPoint - transform.position;
                PlayerDirection.y = 0;
                PlayerDirection.Normalize();
                // The player steers toward a point just ahead on the current segment
                // (CalculateTargetPoint) and turns at 20 × the Player delta per frame, so corners
                // are rounded.
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(PlayerDirection), TimeController.DeltaTime(TimeController.Player) * 20);

                controller.SimpleMove(PlayerDirection * speed);
                IsMoving = true;
            }
        }
        else if(IsDrawing && !DraggedThisIter)
            DoLineDraw(LastDragPosition);

        //Draw the coming line
        if (CurrentPath != null)
        {
            DrawLineFeet(CurrentPath);
        }
		
	}

    /// <summary>
    /// Look-ahead steering on segment a→b, with heights flattened to p's. It finds p's nearest
    /// point on the segment, then looks ahead by R minus p's distance from it, as a share of the
    /// segment length. With a=(0,0,0), b=(10,0,0), p=(3,0,0.4) the factor is 0.3 + 0.6/10 and the
    /// result is (3.6,0,0). A zero-length segment returns a.
    /// </summary>
    Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
    {
        a.y = p.y;
        b.y = p.y;

        float R = 1;

        float M = (a - b).magnitude;
        if (M == 0) return a;

        float nearestFactor = AstarMath.Clamp01(AstarMath.NearestPointFactor(a, b, p));

        Vector3 nearestPoint = (b - a) * nearestFactor + a;

        float dist = (nearestPoint - p).magnitude;

        // One unit or more off the segment the look-ahead is 0, so the player heads straight back
        // to the nearest point.
        float actR = Mathf.Clamp(R - dist, 0, R);

        float factor = actR / M;
        factor = Mathf.Clamp(factor + nearestFactor, 0, 1.0f);

        return (b - a) * factor + a;
    }

	//Movement using GamePad
	void DoGamepadMove()
	{
		//Clear these
		FollowTransform = null;
		// Stick input overrides tap control: the follow target and path are dropped.
		ClearPath(true);

		// Stick y becomes world z before the optional camera-relative transform.
		PlayerDirection.z = PlayerDirection.y; //Switch Axis to use for rotation
		PlayerDirection.y = 0;

		//Camera Relative. Does the movement needed to move the player relative to the camera.
		if (CameraController.Instance.GamePadTransformHelper)
		{
			PlayerDirection = CameraController.Instance.GamePadTransformHelper.TransformDirection(PlayerDirection);
            PlayerDirection.y = 0;
		}

        // Scheme 2 ignores stick strength and ramps from 0.5 toward 1 at CS2RampMultiplier per
        // second. That is 0.5 on the first frame and 1 after 0.2 s at 2.5. Other schemes use stick
        // deflection, and above 0.99 counts as running.
        float magnitude = ControlScheme != 2 ? PlayerDirection.magnitude : Mathf.Clamp(cMag + TimeController.DeltaTime(TimeController.Player) * CS2RampMultiplier, 0.5f, 1f);
        cMag = magnitude;

        IsRunning = magnitude > 0.99f;

        SetAnimator<float>(SpeedHash, magnitude);
        IsMoving = magnitude == 0 ? false : true;

		//Rotates the camera around the player
		float corLerpSpeed = Vector3.Distance(transform.forward, camRunOffset);
		corLerpSpeed = Mathf.Pow(cameraLerpSpeed/corLerpSpeed, 0.65f);
        // The camera offset leans forward in proportion to cMag, using the same easing as
        // DoLineMove.
        camRunOffset = (Vector3.Lerp(camRunOffset, transform.forward * cMag, corLerpSpeed));

        // C3Ramp climbs by one unit per second of Player time toward the current speed and is
        // reset whenever the player is idle.
        if(!IsMoving)
            C3Ramp = 0;

		if (magnitude > 0)
		{
			float speed = 0;
			//Speeds are determined by what the finger tap length was
			if (!IsHulking)
			{
				// Below full deflection the player walks. Scheme 2 scales run speed by its ramp,
				// so 0.5 gives half of RunningSpeed, which is 5 with the defaults.
				if (magnitude < 0.99f && ControlScheme != 2)
				{
					speed = WalkingSpeed;
				}
				else
				{
					speed = ControlScheme == 2 ? magnitude * RunningSpeed : RunningSpeed;
				}
			}
			else
			{
				speed = InvincibilitySpeed;
			}
            speed *= TimeController.Player;

            if(C3Ramp < speed)
            {
                C3Ramp += TimeController.DeltaTime(TimeController.Player);

                if(C3Ramp > speed)
                {
                    C3Ramp = speed;
                }
            }

            // The direction is normalized so speed alone sets the pace.
            controller.SimpleMove(PlayerDirection.normalized * speed);
			if (PlayerDirection != Vector3.zero)
			{
				transform.rotation = Quaternion.LookRotation(PlayerDirection.normalized);
			}
		}
	}

    /// <summary>
    /// Hooked to AbilityManager.OnAbilityUse in OnEnable. Sends each ability id to its activation,
    /// passing the configured duration where the ability takes one. The throwable entry selects the
    /// last throwable carried, if any.
    /// </summary>
    void UseAbility(AbilityManager.AbilityInfo ai)
    {
        switch (ai.ThisID)
        {
            case AbilityManager.AbilityID.Hulk:
                HulkOut(ai.Duration);
                break;
            case AbilityManager.AbilityID.Invisible:
                StealthBoy(ai.Duration);
                break;
            case AbilityManager.AbilityID.Decoy:
                UseDecoy(ai.Duration);
                break;
            case AbilityManager.AbilityID.CallOfWild:
                LBFShout();
                break;
            case AbilityManager.AbilityID.IceSlick:
                SlickIce(ai.Duration);
                break;
            case AbilityManager.AbilityID.Throwable:
                iCollectable r;
                InventoryContains<Throwable>(out r);
                if (r != null) r.OnInventorySelect();
                break;
        }
    }

    /// <summary>
    /// Stops AI and AI animation entirely, cancels any gamepad drag and hides the gamepad.
    /// </summary>
    public void SetThrow(RockController r)
    {
        TimeController.AI_TimeScale = 0;
        TimeController.AIAnimation_TimeScale = 0;
        CurrentRock = r;
        if(GamePad.Instance)
        {
            GamePad.Instance.InvalidateDrag();
            GamePad.Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sends a whistle sound ring with the same radius as the preview (25 at night, 20 by day) and
    /// plays the animation and sound. Tutorial step 820 moves on to 830.
    /// </summary>
    void Whistle()
    {
        if (TutorialManager.Level == 820)
            TutorialManager.Level = 830;
        CreateAudioRing.CreateRingWithRadius(QuickGenerate.LevelInfo.isNight ? 25 : 20, transform.position, true, SoundType.PlayerWhistle, 2f, null, 3, null);
        SetAnimatorTrigger(WhistleHash);
        AudioManager.PlaySoundEffect("Whistle", transform.position);
    }

    /// <summary>
    /// Starts at -1 so the first UpdateRunRing call always rescales the ring.
    /// </summary>
    float currentRunRadius = -1;

    /// <summary>
    /// Updates the Player's Visible Run Ring 
    /// </summary>
    /// <param name="r">New Radius</param>
    public void UpdateRunRing(float r)
    {
        // Rescales only when the radius changes. Dividing by the ring's default size makes scale 1
        // equal that default.
        if (currentRunRadius != r)
        {
            currentRunRadius = r;
            runRing.transform.localScale = Vector3.one * (r / CreateAudioRing.largeRingDefaultSize);
        }

        // Unless stealthed, every listener whose hearing circle overlaps the value r hears a
        // footstep at the player. The first branch covers one circle inside the other, the last
        // any overlap up to touching: with r 10 and a listener radius 5, distances up to 15 are
        // heard. Any hearer spawns an audio ping.
        if (AbilityState != 1)
        {
            bool found = false;
            LevelController.Iterate<iCanHear>(null,
                delegate(iCanHear iter)
                {
                    float radius = iter.RecievingRadius;
                    float dist = Vector3.Distance(iter.transform.position, transform.position);
                    if (dist < Mathf.Abs(radius - r))
                    {
                        iter.RecieveWhistle(transform.position, 2, SoundType.LBFFootstep);
                    }
                    else if (dist == 0 && radius == r)
                    {
                        iter.RecieveWhistle(transform.position, 2, SoundType.LBFFootstep);
                    }
                    else if (dist <= radius + r)
                    {
                        iter.RecieveWhistle(transform.position, 2, SoundType.LBFFootstep);
                    }
                    else
                    {
                        return;
                    }
                    found = true;
                });

            if (found)
            {
                AssetCatalog.Instantiate("AudioPing", transform.position);
            }
        }
    }

    /// <summary>
    /// Tells the CreateFootPrint whether we can show the print or not
    /// </summary>
    public bool ShowFootPrint()
    {
        // Footprints are always allowed.
        return true;
    }

    /// <summary>
    /// Drops the path, its index and the drawn points. The visible line and marker are cleared only
    /// when asked, so following can keep its line.
    /// </summary>
    public void ClearPath(bool clearLine)
    {
        CurrentPath = null;
        CurrentPathIndex = 0;
        Positions.Clear();
        if (clearLine)
        {
            ClearLineRenderer();
        }
    }

    void OnEnable()
    {
        // A player hiding in a bush stays unregistered, so enabling inside a bush must not
        // register again.
        if (!IsInBush)
        {
            SubscribeDetectable();
        }

        AbilityManager.OnAbilityUse += UseAbility;
    }

    void OnDisable()
    {
        if (!IsInBush)
        {
            UnsubscribeDetectable();
        }
        AbilityManager.OnAbilityUse -= UseAbility;
    }

    [HideInInspector]
    int dogsFollowing = 0;

    /// <summary>
    /// How many BH's are currently following the player.
    /// </summary>
    public int DogsFollowing
    {
        get
        {
            return dogsFollowing;
        }
        set
        {
            dogsFollowing = System.Math.Max(0, value);
            CreateFootPrint.followed = dogsFollowing > 0;
        }
    }
    

	/// <summary>
	/// Tutorial step 32 makes the hulk endless and moves on to 35. A timed hulk schedules a
	/// screenshot 3 s later, which Win passes to the tally panel. Only the first activation plays
	/// the intro, effects, tag flip and indicator hiding; calling again while hulking just resets
	/// the state and duration.
	/// </summary>
	public void HulkOut(float duration)
	{
        if (TutorialManager.Level == 32)
        {
            duration = float.MaxValue;
            TutorialManager.Level = 35;
        }

        if (duration != float.MaxValue)
        {
            // Coroutine ensures the AI has enough time to render their hulk animations before we screenshot
            StartCoroutine(DoHulkScreenshot(3f));
        }


        if (!IsHulking)
        {
            AssetCatalog.Instantiate("Boost01 Birth", transform.position);
            AudioManager.PlaySoundEffect("LBFHulkOutSFX", transform.position);
            GameObject hulkdust = AssetCatalog.Instantiate("HulkDust", transform.position);

            if (hulkdust)
            {
                hulkdust.transform.parent = BigFoot.transform;
                // The dust is removed 2 s before the ability ends; with float.MaxValue the delay
                // stays effectively endless.
                Destroy(hulkdust, duration - 2);
            }

            // Freezes the player for the 2.21 s intro that Update counts down; the animators are
            // set to speed 1 so the transformation still plays.
            TimeController.Player_TimeScale = 0f;
            SetAnimatorSpeed(1);
            HulkIntoTime = 2.21f;
            BigFoot.SetTrigger(HulkHash);

            //Strong walls
            traversableTags ^= 16;
            CreateFootPrint.RenderType = CreateFootPrint.EventAllow.BF;
            ShowHideIndicator(false);
        }


		AbilityState = 0;
		abilityTime = duration;

        Destoryable.HulkingStateChanged(IsHulking);
        GamePad.Clear();
       
        SetAnimatorRenderingState(1);

        // Spacing values grow while hulking; the end of hulk in Move restores 1.5, 0.5 and 1.
        PathObjDistance = 5f;
        FootDisplacement = 1f;
        footScale = 2f;

        if (CurrentPath != null)
        {
            DrawLineFeet(CurrentPath);
            // Re-plans the current path with the hulk tags. Priority 0 only replaces an empty or
            // priority-0 request.
            SetDestination(LastDestinationSet.pos, true, 0, false, false, true);
        }

        PassiveData.Instance.boostUseCount++;
	}

    /// <summary>
    /// Renders the child camera, found even if inactive, once into a 900×580 render texture, placed
    /// by HulkSSCamData, and copies the pixels into screenshot. The Texture2D is created once and
    /// reused across hulks.
    /// </summary>
    IEnumerator DoHulkScreenshot(float delay)
    {
        int resoX = 900;
        int resoY = 580;

        if (screenshot == null) screenshot = new Texture2D(resoX, resoY, TextureFormat.RGB24, false);
        RenderTexture targetTexture = new RenderTexture(resoX, resoY, 24, RenderTextureFormat.Default);

        yield return new WaitForSeconds(delay);

        Camera hulkCam = GetComponentInChildren<Camera>(true);
        if (hulkCam != null)
        {
            hulkCam.gameObject.SetActive(true);
            hulkCam.transform.localRotation = Quaternion.Euler(0, HulkSSCamData.YRotation + UnityEngine.Random.Range(-0.5f, 0.5f) * HulkSSCamData.CameraShakeScale, 0);
            hulkCam.transform.localPosition = Vector3.zero;
            hulkCam.transform.Translate(new Vector3(0, HulkSSCamData.DistanceHeight.y, HulkSSCamData.DistanceHeight.x));
            hulkCam.transform.LookAt(transform.position + Vector3.up * HulkSSCamData.PositionDampening);
            hulkCam.fieldOfView = HulkSSCamData.FOV;
            hulkCam.targetTexture = targetTexture;
            hulkCam.Render();

            // ReadPixels copies from the active render texture, so it must be set before reading
            // and cleared afterward.
            RenderTexture.active = targetTexture;
            screenshot.ReadPixels(new Rect(0, 0, resoX, resoY), 0, 0);
            hulkCam.targetTexture = null;
            hulkCam.gameObject.SetActive(false);
            RenderTexture.active = null;
            // The pixels are encoded to PNG and loaded back into the same texture, then applied.
            screenshot.LoadImage(screenshot.EncodeToPNG());
            screenshot.Apply();

            Object.Destroy(targetTexture);
        }
    }

    /// <summary>
    /// The next Move subtracts a frame's time, reaching zero or below and running the usual
    /// end-of-ability steps. This also ends an endless ability.
    /// </summary>
    public void ForceEndAbility()
    {
        abilityTime = 0.01f;
    }

    /// <summary>
    /// Enters state 1 and shows the stealth model through ToggleAbilityGO. State 1 makes IsSneaking
    /// true and stops UpdateRunRing from alerting listeners.
    /// </summary>
    public void StealthBoy(float duration)
	{
		AbilityState = 1;
		abilityTime = duration;
        ToggleAbilityGO(true);
        AudioManager.PlaySoundEffect("LBFSneakyShrubSFX", transform.position);
        ShowHideIndicator(false);

        PassiveData.Instance.boostUseCount++;
	}

    /// <summary>
    /// Only one decoy at a time. The decoy lasts the given duration, but the ability itself lasts 3
    /// s, or until the player moves.
    /// </summary>
    public void UseDecoy(float duration)
    {
        if (Decoy.Current != null)
        {
            return;
        }

        AbilityState = 3;
        abilityTime = 3f;
        LevelGenerator.LevelInstanceData.CollisionMaskObj[,] collisionMap = LevelGenerator.CurrentLevelData.CollisionMask;

        Vector3 dest = Vector3.zero;
        // Tries spots 3 units ahead, right, left and behind, taking the first whose collision-map
        // cell has Sight 0, otherwise the player's own position.
        for (int i = 0; i < 4; i++)
        {
            switch (i)
            {
                case 0:
                    dest = transform.position + (transform.forward * 3f);
                    break;
                case 1:
                    dest = transform.position + (transform.right * 3f);
                    break;
                case 2:
                    dest = transform.position - (transform.right * 3f);
                    break;
                case 3:
                    dest = transform.position - (transform.forward * 3f);
                    break;
            }

            // Cells are 4 units wide. The row counts from the far z end (rows − 1 − z/4) and
            // the column is x/4: x=10, z=6 with 20 rows gives row 18, column 2.
            if (collisionMap.GetLength(1) > (int)dest.x / 4 && collisionMap.GetLength(0) > (int)dest.z / 4)
            {
                if (collisionMap[collisionMap.GetLength(0) - 1 - (int)dest.z / 4, (int)dest.x / 4].Sight == 0)
                {
                    break;
                }
            }

            if(i == 3)
            {
                dest = transform.position;
            }
        }
        Decoy.Spawn(dest, duration);

        ShowHideIndicator(false);

        UseThrowCam = true;

        PassiveData.Instance.boostUseCount++;
    }

	/// <summary>
	/// Refused while any ability runs, so ShoutLBF always starts from state -1.
	/// </summary>
	public void LBFShout() {
        if (InAbility > -1)
            return;

        StartCoroutine(ShoutLBF());
        PassiveData.Instance.boostUseCount++;
    }

    /// <summary>
    /// The roar sequence. It freezes player and AI time, shows the hulk model and collects every
    /// listener, choosing the farthest one within radius as the target. With no target it waits out
    /// the intro, stuns everyone and restores time. Otherwise it roars, moves the camera to the
    /// target and kills it. It then stuns listeners beyond radius, marks the rest to die when next
    /// visible, returns the camera and kills whoever is left.
    /// </summary>
    System.Collections.IEnumerator ShoutLBF()
    {
        // Saved and restored at the end; LBFShout only starts from -1.
        int abst = AbilityState;

        AbilityState = 4;

        AbilityManager.AbilityGrowthStat CurrentCall = AbilityManager.GetInfo(AbilityManager.AbilityID.CallOfWild).CurrentInfo;

        float duration = CurrentCall.Duration;
        float radius = CurrentCall.SpecialNumber;
        Debug.Log(radius);
        ShowHideIndicator(false);

        iCanHear target = null;
        List<iCanHear> toDie = new List<iCanHear>();
        List<iCanHear> toStun = new List<iCanHear>();
        float dist = 0;

        LevelController.Iterate<iCanHear>(this, delegate(iCanHear iter)
        {
            toDie.Add(iter);

            float tempDist = Vector3.Distance(iter.transform.position, transform.position); 
            // Keeps the farthest listener within radius: with radius 10, one at 8 replaces one at
            // 5, and one at 12 is skipped.
            if (tempDist > dist && tempDist <= radius)
            {
                dist = Vector3.Distance(iter.transform.position, transform.position);
                target = iter;
            }
        });

        // Move returns early in state 4, so this value is not counted down during the roar.
        abilityTime = 1f;
        TimeController.Player_TimeScale = 0;
        TimeController.AI_TimeScale = 0;
        TimeController.AIAnimation_TimeScale = 0;
        AssetCatalog.Instantiate("Boost01 Birth", transform.position);
        SetAnimatorSpeed(1);
        BigFoot.SetTrigger(HulkHash);
        SetAnimatorRenderingState(1);
        ShowHideIndicator(false);
        AudioManager.PlaySoundEffect("LBFCallOfWildSFX", transform.position);

        Debug.Log("player hulked");
        Debug.Log(toDie.Count + ":" + target);
        if (toDie.Count == 0 || target == null)
        {
            // With no target, everyone collected is stunned after the 2.21 s intro, and state and
            // time scales are restored.
            yield return new WaitForSeconds(2.21f);
            foreach (iCanHear ich in toDie)
            {
                ich.AudioStun(transform.position, radius, duration);
            }
            abilityTime = 0f;
            AbilityState = abst;

            TimeController.Player_TimeScale = 1f;
            TimeController.AI_TimeScale = 1f;
            TimeController.AIAnimation_TimeScale = 1f;

            SetAnimatorRenderingState(0);
            yield break;
        }

        yield return new WaitForSeconds(1.6f);

        SetAnimatorSpeed(0.35f);

        yield return new WaitForSeconds(0.2f);

        CreateAudioRing.CreateRingWithRadius(radius, transform.position, true, SoundType.LBFRoar, 0f, null, 0, null);
        CameraController.Instance.RunCD = 0;
        CameraController.Instance.SetTarget(target.transform);
        Debug.Log("enemy set as target");
        CameraController.CameraData cData = new CameraController.CameraData();
        {
            cData.DistanceHeight = ShoutAwayData.DistanceHeight;
            cData.PositionDampening = ShoutAwayData.PositionDampening;
            cData.RotationDampening = ShoutAwayData.RotationDampening;
            cData.CameraShakeScale = ShoutAwayData.CameraShakeScale;
            cData.FOV = ShoutAwayData.FOV;
            cData.YRotation = target.transform.rotation.eulerAngles.y;
        }

        CameraController.Instance.Data = cData;

        // Camera travel time grows with distance at 30 units per second plus 0.5 s, so a target 30
        // away takes 1.5 s.
        yield return new WaitForSeconds(dist / 30f + 0.5f);

        TimeController.AIAnimation_TimeScale = 1f;
        TimeController.AI_TimeScale = 1f;

        AIBase tar = target as AIBase;
        tar.Kill(CauseOfDeath.Shout, new Hashtable() { { "animDelay", 1f } });
        // The target leaves toDie so the later loops do not stun or kill it again.
        if (toDie.Contains(target)) toDie.Remove(target);
        Debug.Log("enemy killed");

        yield return new WaitForSeconds(1.5f);

		iCanHear[] toDieArray = toDie.ToArray();
        for (int ich = 0; ich < toDieArray.Length; ich++)
        {
            if (toDieArray[ich] != null)
            {
                // Listeners beyond radius are only stunned and leave toDie.
                if (Vector3.Distance(transform.position, toDieArray[ich].transform.position) > radius)
                {
                    toDieArray[ich].AudioStun(transform.position, radius, duration);
                    toDie.Remove(toDieArray[ich]);
                }
                else
                {
                    // Listeners inside radius die when they next report becoming visible, and
                    // leave toDie so the final sweep skips them.
                    iCanHear tgt = toDieArray[ich];
                    (tgt as AIPather).OnVisible += delegate(AIBaseEvent a)
                    {
                        Debug.Log(a.actor.name + " death spotted!");
                        if (toDie != null)
                            toDie.Remove(a.actor as iCanHear);
                        a.actor.Kill(CauseOfDeath.Shout, transform.position);
                    };
                }
            }
        }

        Debug.Log("others marked for death");

        CameraController.Instance.SetTarget(transform);

        // The return distance scales with the target distance; see ShoutReturnData.
        cData.DistanceHeight = new Vector2(ShoutReturnData.DistanceHeight.x * dist, ShoutReturnData.DistanceHeight.y * dist);
        cData.PositionDampening = ShoutReturnData.PositionDampening;
        cData.RotationDampening = ShoutReturnData.RotationDampening;
        cData.CameraShakeScale = ShoutReturnData.CameraShakeScale;
        cData.FOV = ShoutReturnData.FOV;
        cData.YRotation = ShoutReturnData.YRotation;


        Debug.Log("returning camera to player");
        CameraController.Instance.Data = cData;
        TimeController.Game_TimeScale = 1f;
        CameraController.Instance.SetTarget(transform);
        CameraController.Instance.SetState(CameraState.Follow);
        SetAnimatorRenderingState(0);
        
        yield return new WaitForSeconds(dist/30f);
        CameraController.Instance.Data = null;
        Debug.Log("Player should be lbf again now");
        // Listeners inside radius that have not been seen yet are killed outright once the camera
        // is back.
        toDieArray = toDie.ToArray();
        for(int i = 0; i < toDieArray.Length; i++)
        {
            if (toDieArray[i] != null)
            {
                (toDieArray[i] as AIPather).Kill(CauseOfDeath.Shout, transform.position);
            }
        }

        TimeController.Game_TimeScale = 1f;
        TimeController.Player_TimeScale = 1f;
        TimeController.AI_TimeScale = 1f;
        SetAnimatorSpeed(1);
        Debug.Log("time set back and gameplay should now resume");

        AbilityState = abst;
    }

    /// <summary>
    /// Ice slick is refused while another ability runs. Move then drops slicks along the way until
    /// the timer ends.
    /// </summary>
    public void SlickIce(float duration)
	{
        if (InAbility > -1)
            return;

        AbilityState = 5;
        abilityTime = duration;
        ShowHideIndicator(false);
        Debug.Log("Slick Icing");

        PassiveData.Instance.boostUseCount++;
	}

	/// <summary>
	/// Showing needs at least one key and no active ability. Hiding applies only to a visible
	/// indicator, and only when there are no keys, an ability runs or the ability selector is open;
	/// otherwise it stays visible.
	/// </summary>
	public void ShowHideIndicator(bool show)
    {
		if (show && InvIndicator.Keys > 0 && InAbility == -1)
        {
            InvIndicator.gameObject.SetActive(true);
        }
		else if(!show && InvIndicator.gameObject.activeSelf)
		{
			if (InvIndicator.Keys == 0 || InAbility != -1 || AbilitySelector.Instance.gameObject.activeSelf)
			{
                InvIndicator.gameObject.SetActive(false);
			}
        }
    }

	/// <summary>
	/// Turning visuals off in states below 2 returns to the default model. Turning on shows the
	/// hulk model in state 0 and the stealth model in state 1. State 2 drives PooCloud instead, and
	/// other states do nothing.
	/// </summary>
	void ToggleAbilityGO(bool on)
	{
        if(AbilityState < 2 && !on)
            SetAnimatorRenderingState(0);

		switch(AbilityState)
		{
		case 0:
			if(on)
                SetAnimatorRenderingState(1);
			break;
		case 1:
            if(on)
                SetAnimatorRenderingState(2);
            break;
        case 2:
				PooCloud.SetActive(on);
				break;
		default:
				break;
		}
	}

    /// <summary>
    /// Same 0.2 arrival radius that DoLineMove uses.
    /// </summary>
    public bool IsAtTarget(Vector3 target)
    {
        return (target - transform.position).sqrMagnitude <= LastPointDistance * LastPointDistance;
    }

	/// <summary>
	/// Sends the queued destination to the Seeker. While a search is still running, the request
	/// stays queued and is tried again next frame.
	/// </summary>
	void INT_SetDestination()
	{
        if (!PathController.IsDone())
            return;
		// A destination within 0.5 s of the previous one in scheme 4 counts as a double tap and
		// runs; the tap clock resets either way.
		if (ControlScheme == 4 && lastTapTime <= 0.5f)
		{
            lastTapTime = 0;
            IsRunning = true;
		}
		else
		{
            lastTapTime = 0;
			IsRunning = false;
		}

        LastDestinationSet = ThisDestinationIter;
        // The slot is marked empty before the search starts, so the next SetDestination is
        // accepted at any priority.
        ThisDestinationIter.IsEmpty = true;

		//Clear the Movement stuffs
		if (ThisDestinationIter.clearFollow)
		{
			FollowTransform = null;
            ClearPath(ThisDestinationIter.clearPath);
		}

        Vector3 dir = ThisDestinationIter.pos - transform.position;
        // The search starts slightly ahead of the player toward the goal: 0.35 units when running,
        // 0.2 when walking.
        PathController.StartPath(transform.position + (dir.normalized * (IsRunning ? 0.35f : 0.2f)), ThisDestinationIter.pos);
    }

    /// <summary>
    /// Queues a destination for the next Move. It is ignored while a throw is aimed, or when the
    /// tutorial blocks movement and SkipTuts is false. A pending request is replaced only by one of
    /// equal or higher priority: a pending 2 gives way to 2 or 100 but not to 1.
    /// </summary>
    public void SetDestination(Vector3 position, bool clearPath, int priority = 2, bool ClearFollow = true, bool SkipTuts = false, bool DrawPath = true)
	{
        if (CurrentThrow != null)
            return;
        
		if (!SkipTuts && !TutorialManager.AllowPlayerMovement(2))
		{
			return;
		}
		
		if (ThisDestinationIter.IsEmpty || ThisDestinationIter.priority <= priority)
		{
            ThisDestinationIter.priority = priority;
			ThisDestinationIter.pos = position;
			ThisDestinationIter.clearFollow = ClearFollow;
			ThisDestinationIter.IsEmpty = false;
			ThisDestinationIter.clearPath = clearPath;
            ThisDestinationIter.DrawPath = DrawPath;
		}
	}

	public void SetFollow(AIPather t)
	{
		FollowTransform = t;
	}

    /// <summary>
    /// Moves Instance onto the nearest walkable node, which may not be this object.
    /// </summary>
    public void FindClosestPoint(Vector3 pos)
    {
        Instance.transform.position = AstarPath.active.GetNearest(pos, new NNConstraint() { walkable = true }).clampedPosition;
    }

    float BushTransition;

    /// <summary>
    /// Copy of the last request sent to the Seeker. Re-plans after ducking or hulk changes reuse
    /// its position and priority, and CompletePath reads DrawPath from it.
    /// </summary>
    Player.DestinationIteration LastDestinationSet;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.collider.gameObject.layer == 16)
        {
        }
    }

	//Player Ends The level and Reports Data
	public void Win()
	{
        //Stop TIME SO THEY CANT DO ANY SHENANIGANS
        TimeController.Game_TimeScale = 0;

        // Game time is already stopped at this point. The level state is committed with an empty
        // inventory and unloaded, and the reward counts below are still read from
        // CurrentLevelData.
        PassiveData.Instance.EndRecord();

        Hashtable HUDState = new Hashtable();
        LG_V3.LevelGenerator.CurrentLevelData.CommitChanges(transform.position, new List<iCollectable>(), false);
        LG_V3.LevelGenerator.CurrentLevelData.Unload();
        AudioManager.PlaySoundEffect("UILevelCompleteSFX", transform.position);
        AudioManager.SetMainTrack("Sneak");

        List<TallyObject> Tallied = new List<TallyObject>();
        TallyObject temp;
        // Pack members add to the tribe count and give 7 experience each. Each nonzero reward
        // becomes a tally entry with equal old and new values.
        int earnedPack = LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected;

        temp = new TallyObject()
        {
            Type = TallyScreen.TallyType.Pack,
            Old = earnedPack,
            New = earnedPack
        };

        PersistantPlayerData.TribeCount += earnedPack;

        if(earnedPack > 0)
            Tallied.Add(temp);

        //Add in the experience and fame 
        PersistantPlayerData.AddToExperience(LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected * SelleTra.ExperiencePerCage);

        // When the action counter accepts the pack count, the reward distributor pays it out on
        // return.
        if(LevelSelectScreen.AddToActionCounter(LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected))
        {
            RewardDistributor.packOnReturn = LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected;
        }
        
        // Notoriety is read before and after adding this level's pack. A change stores the old
        // value as GN in the game-over stats.
        int Found = NotorietyManager.GetNoteriety(LG_V3.LevelGenerator.CurrentLevelData.LandID);
        NotorietyManager.AddNoteriety(LG_V3.LevelGenerator.CurrentLevelData.LandID, LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected);

        if (NotorietyManager.GetNoteriety(LG_V3.LevelGenerator.CurrentLevelData.LandID) != Found)
        {
            HUDState.Add("GN", Found);
        }

        temp = new TallyObject()
        {
            Type = TallyScreen.TallyType.Bones,
            Old = LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones,
            New = LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones
        };
        
        // Bones go to the soft total and crystals below to the hard total, and both are handed to
        // the reward distributor.
        PersistantPlayerData.SoftTotal += LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones;
        RewardDistributor.bonesOnReturn = LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones;

        if (LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones > 0)
            Tallied.Add(temp);

        temp = new TallyObject()
        {
            Type = TallyScreen.TallyType.Crystals,
            Old = LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect,
            New = LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect
        };
        
        PersistantPlayerData.HardTotal += LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect;
        RewardDistributor.crystalsOnReturn = LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect;

        if(LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect > 0)
            Tallied.Add(temp);

        AnalyticsManager.LogEvent("Level State", "Win", "Timer", LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected);
        AnalyticsManager.LevelUpCheck();
        AnalyticsManager.LevelsPlayed++;
        CharacterManager.CurrentCharacter.CompletedLevel();


        QuickGenerate temp2 = FindObjectOfType<QuickGenerate>();
		if (temp2)
		{
			temp2.RemoveLevelFromList();
            temp2.ClearStaticData();
		}
        
        LG_V3.LevelGenerator.CurrentLevelData.GameOverStats = HUDState;
        LG_V3.LevelGenerator.CurrentLevelData.Save();

        // Found is the notoriety from before this level, so the event needs earlier notoriety in
        // this land.
        if (Found > 0)
        {
            EventTracker.FireEvent(EventTracker.EventType.SocksLevelComplete);
        }

        // Tutorial steps below 500 go straight to level select. Later ones open the tally with
        // bones, crystals, pack and the hulk screenshot.
        if (TutorialManager.Level < 500)
        {
            CanvasController.self.OpenPanel(CanvasController.ScreenType.LoadingScreen, new Hashtable() { { "s", "LevelSelect" } });
        }
        else
        {
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Tally,
            new Hashtable()
            {
                {"b", LG_V3.LevelGenerator.CurrentLevelData.NumberOfBones},
                {"c", LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect},
                {"p", LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected},
                {"h", screenshot}
            });
        }
	}

    public bool isDead { get; private set; }

    /// <summary>
    /// The cause is ignored: hulking, being in a bush, or sneaking (stealth, occluders or a decoy)
    /// makes the player immune to everything.
    /// </summary>
    public bool CanBeKilledBySource(CauseOfDeath cod)
    {
        return !IsHulking && !IsInBush && !IsSneaking;
    }

    //Player Receives kill message
	public void Kill(CauseOfDeath cod, Vector3 Source)
    {
        if (!CanBeKilledBySource(cod))
            return;
        
        // Ignored while game time is stopped, as after winning, or when already dead.
        if (TimeController.Game_TimeScale == 0 || isDead) return;
        GameMenuController.active.HideButtons("");
        Debug.Log("Cause of Death: " + cod);
        isDead = true;
        Debug.Log("Lose");

        SetAnimatorTrigger(DeathHash);

        // The default delay is 1.5 s. Pitfall uses variant 2 and 3 s, bear trap variant 1 and 1 s,
        // and native shooter variant 3 with the default delay.
        float deathDelaySeconds = 1.5f;
        switch (cod)
        {
            case CauseOfDeath.Pitfall:
                SetAnimator<int>(DeathVariantHash, 2);
                deathDelaySeconds = 3f;
                break;
            case CauseOfDeath.BearTrap:
                SetAnimator<int>(DeathVariantHash, 1);
                deathDelaySeconds = 1f;
                break;
            case CauseOfDeath.NativeShooter:
                SetAnimator<int>(DeathVariantHash, 3);
                break;
        }

        // Cancels any throw being aimed so AI time and the buttons are restored.
        if (CurrentThrow != null)
        {
            EndThrow(false);
            CurrentThrow = null;
        }

        AnalyticsManager.LogEvent("Level State", "Loss", "Timer", LevelGenerator.CurrentLevelData.NumberOfLBF);
        AudioManager.PlaySoundEffect("LBFDeathFanfareSFX", transform.position);

        StartCoroutine(DelayedKill(deathDelaySeconds));

	}

    /// <summary>
    /// After the death animation, game time stops and the lose flow opens: the save-me panel if the
    /// level allows it, otherwise level select.
    /// </summary>
    System.Collections.IEnumerator DelayedKill(float delay)
    {
        yield return new WaitForSeconds(delay);
        TimeController.Game_TimeScale = 0f;
        PassiveData.Instance.EndRecord();

        if (LevelGenerator.CurrentLevelData.AllowSaveMe)
            DoSaveMe();
        else
            InstantReload();
    }

    void InstantReload()
    {
        CanvasController.self.OpenPanel(CanvasController.ScreenType.LoadingScreen, new Hashtable() { { "s", "Random" } });
    }

    void DoSaveMe()
    {
        CanvasController.self.OpenPanel(CanvasController.ScreenType.Lose, new Hashtable());
    }

    /// <summary>
    /// Revives the player. It clears death, rebinds the animators to drop the death pose, flattens
    /// the player to height 0, kills killables within 12 units, then starts a 5 s hulk and resumes
    /// game time. UsedAdd only records that save-me was used.
    /// </summary>
    public void SavePlayer(bool UsedAdd)
    {
        if (UsedAdd)
        {
            UsedSaveMe = true;
        }

        isDead = false;
        ResetAnimator();

        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

        Vector3 Crater = transform.position;

        LevelController.Iterate<iKillable>
        (
            this,
            delegate(iKillable iter)
            {
                if (Vector3.Distance(Crater, iter.transform.position) <= 12)
                {
                    //Suns out guns out
                    iter.Kill(CauseOfDeath.Hulk, Crater);
                }
            }
        );

        Vector3 safePos = transform.position;
        safePos.y = 0f;
        transform.position = safePos;

        HulkOut(5);
        TimeController.Game_TimeScale = 1f;
        Debug.Log(TimeController.Player_TimeScale);
        Debug.Log(TimeController.DeltaTime(TimeController.Player));
    }

    /// <summary>
    /// Kill sets up the pitfall death variant and delay, then the pit's FallInto coroutine moves
    /// the player, with an empty callback.
    /// </summary>
    public void PitfallKill(Pitfall pitfall)
    {
        Kill(CauseOfDeath.Pitfall, pitfall.transform.position);

        Pitfall p = pitfall;
        Transform t = transform;

        StartCoroutine(p.FallInto(t, delegate() { }));

    }

    /// <summary>
    /// Presses count only in the follow camera state.
    /// </summary>
    public bool isValid(CameraState State, InputEventType InputType)
    {
        return State == CameraState.Follow;
    }

    /// <summary>
    /// Starts a whistle hold unless one is running, an ability is active or the tutorial is before
    /// step 820. The preview ring is turned off and on so it is freshly enabled.
    /// </summary>
    public void BeginPress()
    {
        if (IsWistling || InAbility != -1)
            return;
        if (TutorialManager.Level < 820)
            return;

        previewRing.SetActive(false);
        previewRing.SetActive(true);
        IsWistling = true;
        WhistleTimer = 0.0f;
    }

    /// <summary>
    /// A canceled press only clears the flag and leaves the ring and fill as they are; Update uses
    /// this when the hold reaches its maximum just before whistling. Otherwise the ring hides. A
    /// tap under 0.1 s resets the fill and clicks a visible inventory indicator with -1, and a
    /// longer release reports the fill without whistling.
    /// </summary>
    public void EndPress(bool Canceled)
    {
        if (!IsWistling)
            return;

        IsWistling = false;
        if (Canceled)
            return;

        foreach (MeshRenderer mr in previewRing.GetComponentsInChildren<MeshRenderer>())
            mr.material.SetFloat("_AlphaVal", 0);
        previewRing.SetActive(false);

        if (WhistleTimer < BoostOpenTimer)
        {
            if(FillChange != null)
                FillChange(0f);

            if(InvIndicator.gameObject.activeSelf)
                InvIndicator.OnClick(-1);
        }
        else if(FillChange != null)
        {
            FillChange((WhistleTimer - BoostOpenTimer) / (MaxWhistleTimer - BoostOpenTimer));
        }
    }

    /// <summary>
    /// Result of the last DrawPhysicsLine: velocity snapshots along the arc, the flight time,
    /// whether the throw would be cancelled and the receiver it reaches.
    /// </summary>
    public class ThrowHitInfo
    {
        public List<VelocityChange> VelocityChanges = new List<VelocityChange>();
        public float FinalTime;
        public bool Cancel;
        public iRecieveThrows Collided;
    }

    /// <summary>
    /// One snapshot of velocity and position at a time along the throw arc.
    /// </summary>
    public class VelocityChange
    {
        public Vector3 velocity, position;
        public float time;
    }

    /// <summary>
    /// Simulates the throw arc from 3 units above the player toward target in 0.025 s steps. It
    /// starts with the velocity LBF_Tools.calculateBestThrowSpeed gives for 0.6 s of flight. Each
    /// step raycasts from the last point to the new one, and the arc ends when a step reaches
    /// height 0 or below. Targets under 7 units start out cancelled, and the line is red when
    /// cancelled, green otherwise.
    /// </summary>
    public void DrawPhysicsLine(Vector3 target)
    {
        LineAlpha = 1;
        Vector3 currPos = transform.position + Vector3.up * 3;
        List<Vector3> verts = new List<Vector3>();
        List<VelocityChange> velocities = LastThrowInfo.VelocityChanges;
        // The velocity list is reused, so the previous preview's data is cleared first.
        velocities.Clear();

        float time = 0.6f;
        Vector3 initial = LBF_Tools.calculateBestThrowSpeed(currPos, target, time);
        verts.Add(currPos);
        velocities.Add(new VelocityChange() { velocity = initial, position = currPos, time = 0 });

        Vector3 fall;
        Vector3 end = currPos;
        //End value is not an accuracy measure per se'
        //It is the skip count between iterations
        float dT = 0.025f;
        float totalTime = dT;
        bool reachedEnd = false;
        int hidSomething = -1;
        bool cancelThrow = Vector3.Distance(currPos, target) < 7;
        iRecieveThrows temp = null;
        int mask = 2261248;
        while (!reachedEnd)
        {
            //Use this end value which is frame by frame as our formula for distance
            end += initial * dT + 1f / 2f * LBF_Tools.a * dT * dT;

            // Each step moves by the current velocity plus the LBF_Tools.a term, and the same term
            // then changes the velocity at the end of the loop.
            totalTime += dT;

            fall = end - currPos;
            float dist = fall.magnitude;
            RaycastHit hit;

            // After a throw receiver is hit, the counter is 3. The following steps count down to
            // 2, 1 and 0 without raycasting, and the arc ends on the third.
            if (hidSomething > 0)
            {
                hidSomething--;
                reachedEnd = hidSomething == 0;
            }
            else if (Physics.Raycast(currPos, fall.normalized, out hit, dist, mask))
            {
                iRecieveThrows receiver = LBF_Tools.GetInterface<iRecieveThrows>(hit.collider.gameObject) as iRecieveThrows;
                if (receiver != null)
                {
                    hidSomething = 3;
                    temp = receiver;
                }
                else if (hit.collider.gameObject.layer == 15)
                {
                    cancelThrow = true;
                }
                else
                {
                    reachedEnd = true;
                    // Any other hit ends the arc there: the last stored point becomes the hit
                    // point, and the new end is not added because reachedEnd is now set.
                    verts[verts.Count - 1] = hit.point;
                    end = hit.point;
                }
            }

            reachedEnd = reachedEnd || end.y <= 0;

            currPos = end;

            if (!reachedEnd)
                verts.Add(currPos);

            initial += LBF_Tools.a * dT;
        }

        // The reported time is capped at the planned 0.6 s flight.
        if (totalTime > time)
        {
            totalTime = time;
        }

        velocities.Add(new VelocityChange() { velocity = initial, position = currPos, time = totalTime });
        LastThrowInfo.FinalTime = totalTime;
        LastThrowInfo.Cancel = cancelThrow;
        LastThrowInfo.Collided = temp;
        DrawBasicLine(verts, (cancelThrow) ? Color.red : Color.green);
    }

    float LineAlpha = 0;

    /// <summary>
    /// Writes the fade into every vertex colour of the line mesh, mapping 0..1 to 0..255.
    /// </summary>
    void SetLineAlpha()
    {
        Mesh m = Liner.mesh;
        Color32[] vs = m.colors32;
        for (int i = 0; i < vs.Length; i++)
        {
            vs[i].a = (byte)(255 * LineAlpha);
        }
        m.colors32 = vs;
    }

    /// <summary>
    /// Adds a drag point, up to 300, and prunes it through CheckForRemoval. DoLineMove also calls
    /// this with the last drag point on frames without a drag. The temporary camera target is moved
    /// to the current path's end.
    /// </summary>
    public void DoLineDraw(Vector3 Continue)
    {
        if (Positions.Count >= 300)
            return;

		Positions.AddLast(Continue);
        CheckForRemoval();
        UpdateLine();

        DraggedThisIter = true;
        LastDragPosition = Continue;

        if (CurrentPath != null && TempCameraTarget != null)
        {
            TempCameraTarget.transform.position = CurrentPath[CurrentPath.Count - 1];
        }
    }

	/// <summary>
	/// Starts a fresh drag: the path is dropped, and the points are seeded with the player's
	/// position and the touch.
	/// </summary>
	public void BeginLineDraw(Vector3 Current)
	{
		Positions.Clear();
		CurrentPath = null;
        IsDrawing = true;
        DraggedThisIter = true;
        LastDragPosition = Current;
        CurrentPathIndex = 0;


        Positions.AddLast(transform.position);
        Positions.AddLast(Current);

        UpdateLine();
	}

    /// <summary>
    /// The final touch point is added and pruned like any other before drawing stops.
    /// </summary>
    public void EndLineDraw(Vector3 Current)
    {
        Positions.AddLast(Current);
        CheckForRemoval();
        UpdateLine();

        IsDrawing = false;
    }

    /// <summary>
    /// World-space mesh shared by the dotted path line and the throw arc; Start detaches it from
    /// the player.
    /// </summary>
    public MeshFilter Liner;
    public GameObject DestIndictator;
    public GameObject TempCameraTarget;
    /// <summary>
    /// Paths planned while not ducking go straight to CompletePath. While ducking, the A* path is
    /// resampled in 1-unit steps, each sample snapped to the nearest cover so the route hugs it.
    /// The final point stays unsnapped unless it lies in a duck volume. The result is checked again
    /// as a WaypointPath with the Seeker's traversable tags before CompletePath.
    /// </summary>
    void OnPathComplete(Path p)
    {
        if (IsDucking)
        {
            List<Vector3> tPath = new List<Vector3>();
            int tries = 0;
            bool end = false;
            bool isBush = false;

            for (int i = 0; i < DuckVolume.Volumes.Count; i++)
            {
                if (DuckVolume.Volumes[i].Contains(p.vectorPath[p.vectorPath.Count - 1]))
                {
                    isBush = true;
                    break;
                }
            }

            // Resampling repeats, up to 10 passes, while any gap still had a squared length above
            // 2 (about 1.41 units). Each pass works on the previous pass's output, and its first
            // leg starts at the player's position.
            while (tries < 10 && !end)
            {
                end = true;
                tPath = new List<Vector3>();
                for (int v = 0; v < p.vectorPath.Count; v++)
                {
                    Vector3 iter;
                    if (v == 0)
                    {
                        iter = transform.position;
                    }
                    else
                    {
                        iter = p.vectorPath[v - 1];
                    }

                    Vector3 dir = (p.vectorPath[v] - iter);
                    dir.Normalize();
                    float dX = 1f;
                    float dXSqr = dX * dX;
                    float mag = (iter - p.vectorPath[v]).sqrMagnitude;

                    bool doFinal = !isBush && v == p.vectorPath.Count - 1;
                    if (!doFinal)
                    {

                        while (mag > dXSqr)
                        {
                            if (mag > 2f)
                            {
                                end = false;
                            }

                            iter += dir * dX;
                            DuckVolume.SnapPoint g = GetSnapPoint(iter);
                            tPath.Add(g.position);

                            mag = (iter - p.vectorPath[v]).sqrMagnitude;
                        }
                    }
                    if (doFinal)
                    {
                        tPath.Add(p.vectorPath[v]);
                    }
                    else
                    {
                        DuckVolume.SnapPoint dSnap = GetSnapPoint(p.vectorPath[v]);
                        float dP = Vector3.Dot(dSnap.normal, dir.normalized);

                        tPath.Add(dSnap.position);
                    }

                }
                p.vectorPath = tPath;
                if (!end)
                {
                    tries++;
                }
            }

            // Points within 1 unit of the last kept point are dropped, so the resampled path has
            // no clusters.
            tPath = new List<Vector3>();
            tPath.Add(p.vectorPath[0]);
            for (int dC = 1; dC < p.vectorPath.Count; dC++)
            {
                if ((tPath[tPath.Count - 1] - p.vectorPath[dC]).sqrMagnitude > 1f)
                {
                    tPath.Add(p.vectorPath[dC]);
                }
            }
            p.vectorPath = tPath;

            WaypointPath wp = new WaypointPath(p.vectorPath.ToArray(), delegate(WaypointPath path)
            {
                WaypointPathTester.OnPathComplete(path);
                CompletePath(path.vectorPath);
            });

            wp.StartPath(PathController.traversableTags, null);
        }
        else
        {
            CompletePath(p.vectorPath);
        }
    }

    /// <summary>
    /// A path ending where the player already stands (within 0.2) is dropped, and the current path
    /// is left alone. Otherwise it replaces the old path, records whether it was planned while
    /// ducking for AddDuck, and draws the dotted line unless a drag is under way, the tutorial is
    /// at step 30 or the request asked not to draw.
    /// </summary>
    void CompletePath(List<Vector3> p)
    {
        if (p.Count != 0 && IsAtTarget(p[p.Count - 1]))
        {
            return;
        }
        
        LastPathWasDuck = IsDucking;

        ClearPath(true);

        CurrentPath = p;


        if (!IsDrawing && TutorialManager.Level != 30 && LastDestinationSet.DrawPath)
            DrawDottedLine(CurrentPath, Color.green);
    }

    bool LastPathWasDuck = false;

    /// <summary>
    /// The marker stays while following, because Move places it on the followed actor.
    /// </summary>
    void ClearLineRenderer()
    {
        if (Liner && Liner.mesh)
        {
            Liner.mesh.Clear();
        }

        if (DestIndictator && !FollowTransform)
        {
            DestIndictator.SetActive(false);
        }
    }
    
    /// <summary>
    /// Builds a flat strip along the path. AddSection emits a pair of vertices 1 unit apart across
    /// each point, and where the heading changes an extra pair with the previous heading closes the
    /// corner. Returns at once while the marker is already shown.
    /// </summary>
    void DrawDottedLine(List<Vector3> vectorPath, Color32 color)
    {
		if (DestIndictator.activeSelf)
			return;
		
        Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        verts.Clear();
        uv.Clear();
        tris.Clear();
        Colors.Clear();

        Quaternion q;
        Quaternion prevQ = Quaternion.identity;
        Color32 col = Color.white;

        for (int i = 0; i < vectorPath.Count; i++)
        {
            if (i < vectorPath.Count - 1)
            {
                dir = (vectorPath[i + 1] - vectorPath[i]);
            }

            if (dir != Vector3.zero)
            {
                q = Quaternion.LookRotation(dir);
            }
            else
            {
                q = Quaternion.identity;
            }

            if (i == 0)
            {
                prevQ = q;
            }
            else if(q != prevQ)
            {
                AddSection(vectorPath, prevQ, i, color);
            }

            AddSection(vectorPath, q, i, color);

            prevQ = q;
        }

        int count = verts.Count;

        float travel = 0;
        float uvStretch = 5f; //How long until the uv wraps
        Vector3 uvDis = Vector3.zero;
        float uvCount = count - 6;

        // V grows with distance so the texture repeats every 5 units. Pairs within 0.5 of the end
        // get a whole number minus 0.1: travel 12 gives (int)(2.4 + 1) − 0.1 = 2.9.
        for (int i = 0; i < count; i+=2)
        {
            if(i == 0)
            {
                uv.Add(new Vector2(0, 0));
                uv.Add(new Vector2(1, 0));
                uvDis = verts[i];
            }

            //Check if we a re at the final lines
            else if(Vector3.Distance(verts[verts.Count - 1], verts[i]) <= 0.5f)
			{
				uv.Add(new Vector2(0, (int)((travel / uvStretch) + 1) - 0.1f));
                uv.Add(new Vector2(1, (int)((travel / uvStretch) + 1) - 0.1f));
            }
            else
            { 
                travel += Vector3.Distance(verts[i], uvDis);
                uvDis = verts[i];
	
                uv.Add(new Vector2(0, travel / uvStretch));
                uv.Add(new Vector2(1, travel / uvStretch));
            }

            
        }

        if (verts.Count > 0)
        {
            Mesh m = Liner.mesh;
            m.Clear();
            m.vertices = verts.ToArray();
            m.uv = uv.ToArray();
            m.triangles = tris.ToArray();
            m.colors32 = Colors.ToArray();
            Liner.mesh = m;

            if (DestIndictator)
            {
                // The last two vertices are the left and right of the end point, so the marker
                // goes to their midpoint, the path end at line height.
                Vector3 rayDetectionPoint = verts[verts.Count - 1] + (verts[verts.Count - 2] - verts[verts.Count - 1]) / 2f;
                DestIndictator.SetActive(true);
                DestIndictator.transform.position = rayDetectionPoint;

                Debug.DrawLine(DestIndictator.transform.position, DestIndictator.transform.position + Vector3.up * 3, Color.blue, 5f);
            }
        }
    }

    /// <summary>
    /// Same strip as DrawDottedLine, with V spread once over the whole arc: 0 at the start, 0.1 at
    /// the second pair, 1 at the last pair, and the pairs in between from 0.1 rising toward 0.5.
    /// </summary>
    void DrawBasicLine(List<Vector3> vectorPath, Color32 color)
    {
        Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        verts.Clear();
        uv.Clear();
        tris.Clear();
        Colors.Clear();

        Quaternion q;
        Quaternion prevQ = Quaternion.identity;
        Color32 col = Color.white;

        for (int i = 0; i < vectorPath.Count; i++)
        {
            if (i < vectorPath.Count - 1)
            {
                dir = (vectorPath[i + 1] - vectorPath[i]);
            }

            if (dir != Vector3.zero)
            {
                q = Quaternion.LookRotation(dir);
            }
            else
            {
                q = Quaternion.identity;
            }

            if (i == 0)
            {
                prevQ = q;
            }
            else if (q != prevQ)
            {
                AddSection(vectorPath, prevQ, i, color);
            }

            AddSection(vectorPath, q, i, color);

            prevQ = q;
        }

        int count = verts.Count;

        float uvCount = count - 6;

        for (int i = 0; i < count; i += 2)
        {
            if (i == 0)
            {
                uv.Add(new Vector2(0, 0));
                uv.Add(new Vector2(1, 0));
                Debug.DrawLine(verts[i], verts[i] + Vector3.up * 4f, Color.red, 60f);
            }
            else if (i == 2)
            {
                uv.Add(new Vector2(0, 0.1f));
                uv.Add(new Vector2(1, 0.1f));
                Debug.DrawLine(verts[i], verts[i] + Vector3.up * 4f, Color.blue, 60f);
            }
            else if (i == count - 2)
            {
                uv.Add(new Vector2(0, 1f));
                uv.Add(new Vector2(1, 1f));
                Debug.DrawLine(verts[i], verts[i] + Vector3.up * 4f, Color.green, 60f);
            }
            else
            {
                float travel = ((i - 4)/uvCount) * 0.4f + 0.1f;
                uv.Add(new Vector2(0, travel));
                uv.Add(new Vector2(1, travel));
                Debug.DrawLine(verts[i], verts[i] + Vector3.up * 4f, Color.grey, 60f);
            }
        }

        if (verts.Count > 0)
        {
            Mesh m = Liner.mesh;
            m.Clear();
            m.vertices = verts.ToArray();
            m.uv = uv.ToArray();
            m.triangles = tris.ToArray();
            m.colors32 = Colors.ToArray();
            Liner.mesh = m;
        }
    }

    /// <summary>
    /// Places a pair of vertices 0.5 left and right of point i, turned by q and raised to the
    /// pathing layer, then joins two triangles to the previous pair. With pairs 0,1 and 2,3 the
    /// triangles are (2,1,0) and (1,2,3).
    /// </summary>
    void AddSection(List<Vector3> vectorPath, Quaternion q, int i, Color32 color)
    {
        Matrix = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        Matrix.SetColumn(3, new Vector4(vectorPath[i].x, vectorPath[i].y + LBF_Tools.GetLayerOffset(LBF_Tools.GroundLayer.Pathing), vectorPath[i].z, 1));
        verts.Add(Matrix.MultiplyPoint3x4(Vector3.left * 0.5f));
        verts.Add(Matrix.MultiplyPoint3x4(Vector3.right * 0.5f));

        Colors.Add(color);
        Colors.Add(color);
        int count = verts.Count;

        if (count > 2)
        {
            tris.Add(count - 2);
            tris.Add(count - 3);
            tris.Add(count - 4);
            tris.Add(count - 3);
            tris.Add(count - 2);
            tris.Add(count - 1);
        }
    }


    /// <summary>
    /// Only draws scene-view debug lines one unit above the path.
    /// </summary>
    void DrawLineFeet(List<Vector3> vectorPath, float distanceTraveled = 0)
    {
        for(int i = 1; i < vectorPath.Count; i++)
        {
            Debug.DrawLine(vectorPath[i-1] + Vector3.up, vectorPath[i] + Vector3.up, Color.blue);
        }
    }

    void UpdateLine()
    {

    }

    /// <summary>
    /// One pending move request. IsEmpty marks the slot free, priority decides replacement in
    /// SetDestination, clearPath and clearFollow are applied when the request is sent, and DrawPath
    /// is read later through LastDestinationSet.
    /// </summary>
    private struct DestinationIteration
    {
        public int priority;
        public Vector3 pos;
        public bool clearPath, clearFollow, IsEmpty, DrawPath;
    }

    // If the last two vectors are on a side step when moving, remove
    void CheckForRemoval()
    {
        // Needs three points. If the newest point is within 0.2 of the one before, that middle
        // point is dropped. Otherwise the middle point is dropped when the last two segments run
        // nearly straight (cosine above 0.95, under about 18°), or the cosine is exactly 0, as at
        // a right angle or a zero-length segment.
        if (Positions.Count < 3)
            return;

        LinkedListNode<Vector3> End = Positions.Last;
        LinkedListNode<Vector3> PrevEnd = End.Previous;
        LinkedListNode<Vector3> PrevPrevEnd = PrevEnd.Previous;

        if (Vector3.Distance(End.Value, PrevEnd.Value) < 0.2f)
        {
            Positions.Remove(PrevEnd);
            return;
        }

        Vector3 d = PrevEnd.Value - PrevPrevEnd.Value;
        Vector3 e = End.Value - PrevEnd.Value;
        d.Normalize();
        e.Normalize();
        float dot = Vector3.Dot(d, e);

        if (dot > 0.95f || dot == 0f)
        {
            Positions.Remove(PrevEnd);
        }
    }

    #endregion

    #region Console Stuffs

    /// <summary>
    /// Console commands: each parses the string and changes the setting only when parsing succeeds,
    /// through Instance.
    /// </summary>
    public void SetPlayerSaunterSpeed(string val)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            Instance.SaunterSpeed = value;
        }
    }

    public void SetPlayerWalkSpeed(string val)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            Instance.WalkingSpeed = value;
        }
    }

    public void SetPlayerRunSpeed(string val)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            Instance.RunningSpeed = value;
        }
    }

    public void SetPlayerHulkSpeed(string val)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            Instance.InvincibilitySpeed = value;
        }
    }

    /// <summary>
    /// Goes through the ControlScheme setter, so the thumb sprite swap and the cS copy happen too.
    /// </summary>
    public void SetPlayerControlSceme(string val)
    {
        int value;
        if (int.TryParse(val, out value))
        {
            ControlScheme = value;
        }
    }

    /// <summary>
    /// Changing an offset, or a lerp speed below, also sets the current offset back to zero.
    /// </summary>
    public void SetCameraRunOffset(string val, bool gpMode)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            if (gpMode)
            {
                GPcameraRunOffset = value;
            }
            else
            {
                DTcameraRunOffset = value;
            }
            camRunOffset = Vector3.zero;
        }
    }

    public void SetCameraCorrectionLerp(string val, bool gpMode)
    {
        float value;
        if (float.TryParse(val, out value))
        {
            if (gpMode)
            {
                GPcameraLerpSpeed = value;
            }
            else
            {
                DTcameraLerpSpeed = value;
            }
            camRunOffset = Vector3.zero;
        }
    }
    #endregion

    #region Variables:Private

    /// <summary>
    /// Reused on every preview; DrawPhysicsLine clears and refills its velocity list.
    /// </summary>
    public ThrowHitInfo LastThrowInfo = new ThrowHitInfo();

    List<GameObject> pSystems = new List<GameObject>();

    /// <summary>
    /// Set by aiming, throwing and the decoy. Cleared when aiming is cancelled, a few seconds after
    /// a throw lands, or when the decoy ends.
    /// </summary>
    public bool UseThrowCam;
    public bool PreparingThrow;

    float repath = 0;
    /// <summary>
    /// The previous frame's IsMoving, used to detect the player stopping in a bush.
    /// </summary>
    bool wasMoving = false;
    /// <summary>
    /// Gamepad magnitude carried between frames for the scheme 2 ramp; DoLineMove sets it back to
    /// 0.
    /// </summary>
    float cMag = 0f;
    RockController CurrentRock;

    float currentDistance;

    /// <summary>
    /// Filled by DoHulkScreenshot and handed to the tally panel by Win.
    /// </summary>
    public Texture2D screenshot;

    #endregion
    #region Variables:Private

	/// <summary>
	/// Arrival radius used by DoLineMove and IsAtTarget.
	/// </summary>
	float LastPointDistance = 0.2f;
    float lastTapTime = 0.0f;

    /// <summary>
    /// Starts empty, so the first SetDestination is always accepted.
    /// </summary>
    DestinationIteration ThisDestinationIter = new DestinationIteration()
    {
        IsEmpty = true
    };

    /// <summary>
    /// The actor being followed. Move finds a standing spot around it each frame, and it is dropped
    /// when the actor dies or the stick is used.
    /// </summary>
    AIPather FollowTransform;

    /// <summary>
    /// CONTROLLER FOR PLAYER POINT STACK
    /// </summary>
    LinkedList<Vector3> Positions = new LinkedList<Vector3>();
    /// <summary>
    /// True from BeginPress until EndPress; Update times the hold while it is set.
    /// </summary>
    public bool IsWistling;
    float WhistleTimer = 0.0f;

    GameObject previewRing, runRing;
    #endregion

    #region Variables:Private

    /// <summary>
    /// Held by reference; AddToInventory skips items already present.
    /// </summary>
    public List<iCollectable> Inventory = new List<iCollectable>();
    public bool OverrideStartPosition;
    public bool UsedSaveMe;
    public bool IsInBush;

    bool forwardingChanged;
    float chaseTimeOut;
    /// <summary>
    /// Actors currently seeing and chasing the player. The chase music and animation stay on until
    /// it is empty and chaseTimeOut runs out.
    /// </summary>
    List<AIBase> CanSeeAndChasingPlayer = new List<AIBase>();
    Vector3 bushPos = new Vector3(0, 0, 0);
    bool pickupAnimTriggered;
    float lastPickupTrigger;
    float pickupCD = 1f;
    /// <summary>
    /// Duck volumes the player is inside. Any entry allows ducking, subject to the running and
    /// follow checks in IsDucking.
    /// </summary>
    List<DuckVolume> _DuckVolumes = new List<DuckVolume>();
    bool isDuckAnim = false;
    Throwable CurrentThrow;

    /// <summary>
    /// Waypoints being walked. Null means no path, and CurrentPathIndex is the waypoint the player
    /// is heading for.
    /// </summary>
    List<Vector3> CurrentPath;
    int CurrentPathIndex;
    Vector3 LastDragPosition;
    bool DraggedThisIter;

    /// <summary>
    /// Scratch buffers for the line mesh, cleared and refilled on every draw.
    /// </summary>
    List<Vector3> verts = new List<Vector3>();
    List<Vector2> uv = new List<Vector2>();
    List<int> tris = new List<int>();
    List<Color32> Colors = new List<Color32>();

    /// <summary>
    /// HulkOut raises these to 5, 1 and 2; the end of hulk in Move restores them.
    /// </summary>
    float PathObjDistance = 1.5f;
    float FootDisplacement = 0.5f;
    float footScale = 1f;

    /// <summary>
    /// The stick input or path heading for this frame; the duck logic reads it after movement.
    /// </summary>
    Vector3 PlayerDirection;
    /// <summary>
    /// Shared by the line builders. The last point has no next point, so it keeps the previous
    /// segment's direction.
    /// </summary>
    Vector3 dir;
    Vector3 calc;
    Vector3 dis;
    float Tdist;
    Matrix4x4 Matrix;
    bool Left;

    List<Vector3> Quad = new List<Vector3>()
    {
        new Vector3(1, 0, 1),
        new Vector3(1, 0, -1),
        new Vector3(-1, 0, 1),
        new Vector3(-1, 0, -1)
    };

    List<Vector2> UVQuad = new List<Vector2>()
    {
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 1),
        new Vector2(0, 0)
    };

    #endregion

    /// <summary>
    /// Explicit interface members give code holding an iDetectable or iKillable this component's
    /// transform and object.
    /// </summary>
    Transform iDetectable.transform { get { return transform; } }
    GameObject iDetectable.gameObject { get { return gameObject; } }
    Transform iKillable.transform { get { return transform; } }
}
