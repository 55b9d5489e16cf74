using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class LS_WorldManager : MonoBehaviour,
	IPointerClickHandler,
	IBeginDragHandler,
	IDragHandler,
	IEndDragHandler
{
	/// <summary>
	/// Set in Awake; the last enabled instance wins.
	/// </summary>
	static public LS_WorldManager active;

	/// <summary>
	/// A list of landmarks that inherit FloatingObject, it'll automatically get the names if you want
	/// </summary>
	public List<string> ObjectsToLoad=new List<string>();

	/// <summary>
	/// Holds the Landmarks (along with the respective level index, they are 1:1)
	/// </summary>
	public List<FloatingObject> Lands=new List<FloatingObject>();

	/// <summary>
	/// Indicates whether it happens to be nighttime currently (can be overridden, swapped with event, etc).
	/// </summary>
	public bool IsNight;

	/// <summary>
	/// The day ambient color
	/// </summary>
	public Color DayAmbient;
	/// <summary>
	/// The night ambient color
	/// </summary>
	public Color NightAmbient;

	/// <summary>
	/// The day background sprite
	/// </summary>
	public Sprite DayBG;
	/// <summary>
	/// The night background sprite
	/// </summary>
	public Sprite NightBG;

	/// <summary>
	/// The background sprite (which changes between the above two)
	/// </summary>
	public Image BG;

	/// <summary>
	/// The current object that is in view (an index into Lands).
	/// </summary>
	/// <value>The index of the current.</value>
	public int CurrentIndex { get; private set; }

	/// <summary>
	/// The canvas that holds the Land and its viewable area (used to convert touch/mouse position to canvas for movement)
	/// </summary>
	private Canvas Parent;

	/// <summary>
	/// Whether it IsInit (after Loader) or not. Just a sanity bool for accidental updates.
	/// </summary>
	private bool IsInit;

	/// <summary>
	/// Whether it has run Loader at least once.
	/// </summary>
	private static bool hasInitOnce;
	
	/// <summary>
	/// The pixel offset of the first object from spot ("X=0") which is the current index one (so 0).
	/// </summary>
	private float CurrentX;

	/// <summary>
	/// gameObjects that are loaded in (5) in a ring buffer style
	/// </summary>
	public GameObject[] LoadedObjects;

	/// <summary>
	/// The pixel Spacing from each PHYSICAL location (not object index); that is, spacing between index 0 and 1 (i.e. 0 and "$Spacing)
	/// </summary>
	private float Spacing=192;

	/// <summary>
	/// Tells all objects to ReLoad (and then sets it back to false).
	/// </summary>
	private bool ReLoad=false;

	/// <summary>
	/// Scales all of the landmarks down a little bit.
	/// </summary>
	private float GlobalScale=0.65f;

	/// <summary>
	/// The scaling of the center object compare to the rest (as it's being worked towards).
	/// </summary>
	private float CenterScale=1.4f;

	/// <summary>
	/// The Y offset from the center for the center point (going away from that = more negative offset).
	/// </summary>
	private float CenterYPosition=-2.99f;

	/// <summary>
	/// The angle --90 is straight up-- where each land is (zero from the circle direction). Used to counteract tilt during camera movement.
	/// </summary>
	private float ConstantXAngle=327.5f;

	/// <summary>
	/// The total distance from the center to one side of the ring (so its width is this value times two)
	/// </summary>
	private float HalfSpacing
	{
		get
		{
			return Spacing/2f;
		}
	}

	/// <summary>
	/// What index, if it were to all stop right now, that you would land on
	/// </summary>
	/// <value>The estimated index.</value>
	private int EstimatedIndex
	{
		get
		{
			// Adding 0.5 then truncating rounds to nearest only for non-negative values; negative
			// results truncate toward zero before the wrap below.
			int newIndex=(int)(-CurrentX/Spacing+CurrentIndex+0.5f);

			if(newIndex<0) // Negative just move to the other side of the pile
				newIndex+=Lands.Count;
			else if(newIndex>=Lands.Count) // Positive, likewise
				newIndex-=Lands.Count;

			return newIndex;
		}
	}

	/// <summary>
	/// Finds the index of the given floating object
	/// </summary>
	/// <returns>The index of.</returns>
	/// <param name="fo">Fo.</param>
	private int IndexOf(FloatingObject fo)
	{
		for(int i=0; i<Lands.Count; i++)
			if(Lands[i]==fo)
				return i;

		return -1;
	}

	/// <summary>
	/// Sets to the Land that is associated with the given floating object.
	/// </summary>
	/// <param name="fo">Fo.</param>
	public void SetIndex(FloatingObject fo)
	{
		if(IsLocked)
			return;

		int newIndex=IndexOf(fo);
		if(newIndex==-1)
			return;

		SetIndex(newIndex);
	}

	/// <summary>
	/// Sets to the Land associated with the given index (goes the shortest direction).
	/// </summary>
	/// <param name="i">The index.</param>
	public void SetIndex(int i)
	{
		// Fractional position along the ring, e.g. CurrentX=-96 at CurrentIndex 3 gives 3.5.
		float RealIndex=-CurrentX/Spacing+CurrentIndex; // X = -Index*Spacing or Index = -X/Spacing

		float diffC=0,
		      diffM=0;

		// diffM is the distance going toward lower indices (wrapping below zero), diffC toward
		// higher ones; the shorter one becomes the travel target.
		if(RealIndex>=i)
			diffM=i-RealIndex;
		else
			diffM=-(RealIndex+(Lands.Count-i));

		if(RealIndex<i)
			diffC=i-RealIndex;
		else
			diffC=(i+(Lands.Count-RealIndex));

		// TravelX is in pixels and negated because moving to a higher index shifts the group left.
		if(Mathf.Abs(diffM)<Mathf.Abs(diffC))
			TravelX=-diffM*Spacing;
		else
			TravelX=-diffC*Spacing;

		velocity=Vector3.zero;
		// Any fling momentum is discarded so the snap to the target is the only motion.
		OverCameVelocity=true;
	}

	/// <summary>
	/// Loads in the objects and prepares the system (e.g. moves to the correct index and initializes buttons).
	/// </summary>
	public IEnumerator Loader(bool async=true)
	{
		// Lighting (old habbit from ... needing time to load i'd imagine)
		GameObject go=GameObject.Find("Global Light");
		if(go)
			Shader.SetGlobalVector("_GlobalLight_Dir",(Vector4)(-go.transform.forward)+new Vector4(0,0,0,1));
		else
			Shader.SetGlobalVector("_GlobalLight_Dir",new Vector4(1,-1,1,1));

		if(hasInitOnce)
			AudioManager.SetMainTrack("LevelSelect");
		else
			AudioManager.SetMainTrack("LevelSelectIntro");

		for(int i=0; i<ObjectsToLoad.Count; i++)
		{
			string path="Prefabs/LevelSelect/FloatingObjects/"+ObjectsToLoad[i];
			GameObject Resource;

			if(async)
			{
				ResourceRequest rr=Resources.LoadAsync<GameObject>(path);
				yield return rr;
				Resource=rr.asset as GameObject;
			}
			else
			{
				Resource=Resources.Load<GameObject>(path);
			}

			if(Resource)
			{
				go=Instantiate(Resource) as GameObject;

				VertexColorSub[] subs=go.GetComponentsInChildren<VertexColorSub>(true);
				for(int j=0; j<subs.Length; j++)
					subs[j].InstantLoad=true;

				Lands.Add(go.GetComponent<FloatingObject>());
				// Each land's loader is stepped inline so its yields pass through this coroutine,
				// keeping lands loaded in list order.
				IEnumerator wait=Lands[Lands.Count-1].Load_FO(async);
				while(wait.MoveNext())
					yield return wait.Current;
			}
		}

		IsInit=true;
		hasInitOnce=true;

		Parent=GetComponentInParent<Canvas>();

		// Five slots hold the center land and two neighbours per side.
		LoadedObjects=new GameObject[5];
		for(int i=0; i<5; i++)
		{
			go=new GameObject("Indexed Object "+i);
			go.transform.parent=transform;
			LoadedObjects[i]=go;
		}
		// Defaults to index 1 when nothing was saved; the value is not range-checked against
		// Lands.
		CurrentIndex=SaveData.Get<int>("LS_CI",1);
		ReLoad=true;

		IsNight=CurrentTimeIsNight();
		// MoveGroup does nothing before IsInit is set, so this call must follow it.
		MoveGroup(0);
		UpdateDayNightArt();
	}

	/// <summary>
	/// Finds the first instance of the floating object that has the given id and matches the type, returning null if not found.
	/// </summary>
	/// <returns>The floating object.</returns>
	/// <param name="id">Identifier.</param>
	public T GetFloatingObject<T>(LandID id) where T: FloatingObject
	{
		for(int i=0; i<Lands.Count; i++)
			if(Lands[i] is T && (Lands[i] as FO_Land).LandID==id)
				return (T)Lands[i];

		return null;
	}

	/// <summary>
	/// Sets the LastOpenedIndex to that of the given floating object
	/// </summary>
	/// <param name="fo">Fo.</param>
	public void SetLastOpenedIndex(FloatingObject fo)
	{
		int i=IndexOf(fo);
		if(i!=-1)
			SaveData.Set("LS_CI",i);
	}

	/// <summary>
	/// Determines if the LS_WorldManager is centered on the given floating object.
	/// </summary>
	/// <returns><c>true</c> if this instance is selected the specified fo; otherwise, <c>false</c>.</returns>
	/// <param name="fo">Fo.</param>
	public bool IsSelected(FloatingObject fo)
	{
		return IndexOf(fo)==CurrentIndex;
	}

	/// <summary>
	/// Called when the character changes (to respawn the art)
	/// </summary>
	public void ForceRespawnOfArt()
	{
		ReLoad=true;
		MoveGroup(0);
	}

	/// <summary>
	/// Gets the art at the center (used by some buttons that are attached to it).
	/// </summary>
	/// <returns>The center art.</returns>
	public GameObject GetCenterArt()
	{
		return LoadedObjects[2].transform.GetChild(0).gameObject;
	}

	public void MoveLeft()
	{
		if(IsLocked)
			return;

		TravelX+=Spacing;
		velocity=Vector3.zero;
	}
	public void MoveRight()
	{
		if(IsLocked)
			return;

		TravelX-=Spacing;
		velocity=Vector3.zero;
	}

	// Set the static refrence
	void Awake()
	{
		active=this;
	}

	/// <summary>
	/// Enables restricting movement when other screens show on top of it.
	/// </summary>
	/// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
	private bool IsLocked
	{
		get
		{
			if(!CanvasController.self.IsTopScreen(LevelSelectScreen.active.gameObject))
				return true;

			if(Lands.Count>CurrentIndex && Lands[CurrentIndex].Lockout!=null)
				return true;

			return false;
		}
	}

	void Update()
	{
		if(!IsInit)
			return;

		// While the current land's Lockout coroutine runs it is stepped here once per frame and
		// all input and movement are skipped.
		if(Lands.Count>CurrentIndex && Lands[CurrentIndex].Lockout!=null)
		{
			if(Lands[CurrentIndex].Lockout.MoveNext())
				return;

			Lands[CurrentIndex].Lockout=null;
		}

		string key=DetermineTutorial();

		// A due tutorial opens every frame the screen is on top; once the panel covers it IsLocked
		// stops repeats.
		if(!string.IsNullOrEmpty(key) && !IsLocked)
		{
			Hashtable hash=new Hashtable();
			hash.Add("sLookup",key);
			CanvasController.self.OpenPanel(CanvasController.ScreenType.Tutorial,hash);
			return;
		}

		if(EventTracker.LookForEvent(1))
			return;

		if(Input.GetKeyDown(KeyCode.Alpha0))
			(Lands[1] as FO_Land).CreateNewManifest();

		if(Input.GetKeyDown(KeyCode.LeftArrow))
			MoveLeft();

		if(Input.GetKeyDown(KeyCode.RightArrow))
			MoveRight();

		if(Input.GetKeyDown(KeyCode.Alpha1))
			SetIndex(0);

		if(Input.GetKeyDown(KeyCode.Alpha2))
			SetIndex(1);

		if(Input.GetKeyDown(KeyCode.Alpha3))
			SetIndex(2);

		if(Input.GetKeyDown(KeyCode.C))
		{
			FO_Land currentLand=Lands[CurrentIndex] as FO_Land;
			if(currentLand)
				currentLand.Lockout=currentLand.DoCrate();
		}

		if(!IsBeingControlled)
		{
			float sumItFoo=0;

			// Targeted travel eases out by 5*deltaTime of the remaining distance per frame and
			// snaps when within 0.05.
			if(TravelX!=0)
			{
				float change=TravelX*Time.deltaTime*5f;
				if(Mathf.Abs(TravelX)-Mathf.Abs(change)<.05f)
					change=TravelX;

				TravelX-=change;
				sumItFoo=change;
			}
			else if(CurrentX!=0)
			{
				// With no target, the group eases back to the nearest land, which DoStepCheck
				// keeps within half a Spacing.
				float mag=-CurrentX;

				float change=mag*Time.deltaTime*5f;
				if(Mathf.Abs(mag)-Mathf.Abs(change)<.05f)
					change=mag;

				sumItFoo=change;
			}

			MoveGroup(sumItFoo);
		}
	}

	void OnEnable()
	{
		CharacterManager.OnCharacterChange+=ForceRespawnOfArt;
	}
	void OnDisable()
	{
		CharacterManager.OnCharacterChange-=ForceRespawnOfArt;
	}

	/// <summary>
	/// Moves the group to the left by X pixels
	/// </summary>
	/// <param name="X">The x coordinate.</param>
	private void MoveGroup(float X)
	{
		if(!IsInit) // LazyFix
			return;

		CurrentX+=X;
		DoStepCheck();

		SetupLand(CurrentIndex-2,0);
		SetupLand(CurrentIndex-1,1);
		SetupLand(CurrentIndex  ,2);
		SetupLand(CurrentIndex+1,3);
		SetupLand(CurrentIndex+2,4);

		if(ReLoad)
			SetupButtons();

		ReLoad=false; // Cleans up the ReLoad
	}

	/// <summary>
	/// Moves the view if the current object is far enough off screen
	/// </summary>
	private void DoStepCheck()
	{
		// How many full spacings have we tip-toed passed
		int currStep=(int)(CurrentX/Spacing);

		if(Mathf.Abs(currStep)>0) // Adjust current
		{
			CurrentIndex-=currStep;

			// A single wrap assumes one step never exceeds Lands.Count.
			if(CurrentIndex<0)
				CurrentIndex+=Lands.Count;
			else if(CurrentIndex>=Lands.Count)
				CurrentIndex-=Lands.Count;

			// Keeps the sub-step remainder with its sign, e.g. CurrentX=-250 with Spacing 192
			// becomes -58 after CurrentIndex advances by one.
			CurrentX=CurrentX%Spacing;
			ReLoad=true;
		}

		// Past half a Spacing the next land is nearer, so the index advances early and CurrentX
		// becomes the offset measured from that new land, with the opposite sign.
		currStep=(int)(CurrentX/HalfSpacing);

		if(Mathf.Abs(currStep)>0) // Adjust current
		{
			CurrentIndex-=currStep;

			if(CurrentIndex<0)
				CurrentIndex+=Lands.Count;
			else if(CurrentIndex>=Lands.Count)
				CurrentIndex-=Lands.Count;

			// E.g. CurrentX=-100: currStep=-1, CurrentIndex+1, CurrentX=(96-4)*1=92, the same
			// physical position expressed from the new center.
			CurrentX=(HalfSpacing-Mathf.Abs(CurrentX%HalfSpacing))*Mathf.Sign(-currStep);
			ReLoad=true;
		}
	}

	/// <summary>
	/// Science and baking the buttons
	/// </summary>
	private void SetupButtons()
	{
		LevelSelectScreen.active.SetCurrentFloatingObject(Lands[CurrentIndex]);
	}

	/// <summary>
	/// Sets up the land at the provided index and destination ring buffer position
	/// </summary>
	/// <param name="Read">The Land index</param>
	/// <param name="index">Ring position indicator</param>
	private void SetupLand(int Read,int index)
	{
		GameObject go=LoadedObjects[index];

		float PointSpacing=Spacing*2;

		// Slot 2 sits at CurrentX, each neighbour one Spacing further out; e.g. slot 0 with
		// CurrentX=0 is at -384.
		float fC=index*Spacing-PointSpacing+CurrentX;
		// Positions are pinned to within one Spacing of center, so outer slots stack at the edges
		// and only shrink.
		float fX=Mathf.Clamp(fC,-Spacing,Spacing);

		// Scale falls off linearly once the slot is more than one Spacing from center, e.g.
		// |fC|=288 gives (0.99-0.5)*0.65; beyond 2*Spacing it goes negative and is clamped to zero
		// below.
		float fScale=((0.99f)-(Mathf.Max(Mathf.Clamp(Mathf.Abs(fC),-PointSpacing,PointSpacing),Spacing)-Spacing)/(Spacing))*GlobalScale;
		// mF is 1 at dead center and 0 at one Spacing away; it drives the center enlargement, the
		// drop toward CenterYPosition and the pull toward the camera.
		float mF=(Spacing-Mathf.Abs(fX))/(Spacing);
		mF=Mathf.Clamp(mF,0,1);
		fScale*=1+(mF*CenterScale);
		fScale=Mathf.Max(0,fScale);

		go.transform.localPosition=new Vector3(fX,CenterYPosition*mF,-80)+Vector3.back*(mF*HalfSpacing*2f/3f);
		go.transform.localScale=new Vector3(fScale,fScale,fScale);
		// LookAt aims +Z at the camera, so forward is flipped and then X and Z angles overwritten
		// to keep every island at the same fixed tilt.
		go.transform.LookAt(Parent.worldCamera.transform);
		go.transform.forward=-go.transform.forward;
		Vector3 tempVect=go.transform.eulerAngles;
		tempVect.x=ConstantXAngle;
		tempVect.z=0;
		go.transform.eulerAngles=tempVect;

		// Art is only rebuilt when the centered index changes or a respawn is requested; otherwise
		// only the transforms move.
		if(ReLoad)
		{
			if(Lands.Count==0) // Super edge case, but hmm
				return;

			// Read can be up to two past either end of Lands, so it is wrapped; loops rather than
			// one step cover rings shorter than five lands.
			while(Read<0)
				Read+=Lands.Count;
			while(Read>=Lands.Count)
				Read-=Lands.Count;

			// Destroy is deferred to end of frame, so old and new art coexist briefly;
			// GetCenterArt reads child 0, which is the old art until then.
			foreach(Transform child in go.transform)
				Destroy(child.gameObject);

			GameObject instanz=Instantiate(Lands[Read].Art);
			Animator anim=instanz.GetComponent<Animator>();

			if(anim)
				anim.Play("Default",0,UnityEngine.Random.Range(0f,1f));

			VertexColorSub[] verts=instanz.GetComponentsInChildren<VertexColorSub>(true);

			string landName=string.Empty;
			if(Lands[Read] is FO_Land)
				landName=(Lands[Read] as FO_Land).LandID.ToString();

			for(int i=0; i<verts.Length; i++)
			{
				// landName.Substring(4) assumes the LandID name has at least four leading
				// characters; shorter names throw here.
				if(landName!=string.Empty && verts[i].ForcedName!="LvLSel")
					verts[i].ForcedName="L"+landName.Substring(4)+"_F"+CharacterManager.CurrentCharacter.FlavorFor(landName);

				if(!Lands[Read].IsUnlocked)
					verts[i].Tint=new Color32(90,90,94,255);
				else
					verts[i].Tint=Color.white;
			}

			instanz.transform.SetParent(go.transform,false);

			List<MonoBehaviour> ifaces=LBF_Tools.GetInterfacesInChildren<iReadFloatingObject>(instanz,true);
			// Only the center slot (index 2) is told it is selected.
			for(int i=0; i<ifaces.Count; i++)
				(ifaces[i] as iReadFloatingObject).SetData(Lands[Read],index==2);
		}
	}

	/// <summary>
	/// Finds the touch position in the map coordinates
	/// </summary>
	/// <returns>The point.</returns>
	/// <param name="ScreenPoint">Screen point.</param>
	private Vector3 LocalPoint(Vector2 ScreenPoint)
	{
		Vector2 lp; // Well get a local point
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,ScreenPoint,Parent.worldCamera,out lp);
		return lp;
	}

	/// <summary>
	/// Determines whether the current time is night time.
	/// </summary>
	/// <returns><c>true</c> if the current time is night time; otherwise, <c>false</c>.</returns>
	private bool CurrentTimeIsNight()
	{
		// Night art only applies from tutorial level 1500 on; after that night is every other
		// 4-hour block, e.g. hours 4-7 and 12-15.
		if(TutorialManager.Level<1500)
			return false;

		return (UnbiasedTime.Instance.Now.Hour/4)%2==1;
	}

	/// <summary>
	/// Updates the day/night art.
	/// </summary>
	private void UpdateDayNightArt()
	{
		RenderSettings.ambientLight=IsNight?NightAmbient:DayAmbient;
		BG.sprite=IsNight?NightBG:DayBG;
	}

	/// <summary>
	/// Whether it is being dragged
	/// </summary>
	private bool IsBeingControlled;

	/// <summary>
	/// The position at the last check (mouse position).
	/// </summary>
	private Vector3 LastCheck;

	/// <summary>
	/// The velocity (persists after a release).
	/// </summary>
	private Vector3 velocity=Vector3.zero;

	/// <summary>
	/// Determines whether the over came velocity flag is set, overcame meaning it's going faster than its target velocity (i.e. an user interaction).
	/// </summary>
	private bool OverCameVelocity=true;

	/// <summary>
	/// The x of the target velocity.
	/// </summary>
	private float TravelX;

	/// <summary>
	/// Determines whether it displays the currently playable tutorial (for levels that take a few levels of playing to make sense, these ones that aren't marked complete).
	/// For example Socks and Laziness both have an "early" introduction that takes a few levels to fully understand, and why we have what we have.
	/// This function also garuntees that we only trigger the "Notoriety" tutorials long after notoriety has been first seen
	/// This function should only return the current tutorial from that pool; such as displaying StitchedLeather's popup before the player plays that level: The player can always view
	/// the tutorial from the menu screen, but we should trigger it immediately (since player does not know it exists). This function is needed for showing those that need to pop up
	/// </summary>
	/// <returns>The screen name of the tutorial to show, or an empty string.</returns>
	public string DetermineTutorial()
	{
		if(FO_Land.DidTriggerNotoriety && TutorialManager.AllowExtra(0))
			return "SOCKS";

		if(!active)
			return string.Empty;

		int cagesUnlocked=PersistantPlayerData.Experience;

		bool passedLevelCheck, // When you have enough for the requirement
			 passedCageCheck; // When you have completed the game/don't require it

		int minusLevelLeft=-1;
		foreach(SelleTra.TutorialUnlockLookup lup in SelleTra.TutorialLookup)
		{
			// A tutorialLevel of -1 skips the level check; with cagesNeeded 0 the level must match
			// exactly, otherwise it must not yet be passed.
			passedLevelCheck=
				lup.tutorialLevel!=-1?(lup.cagesNeeded!=0?lup.tutorialLevel>=TutorialManager.Level:lup.tutorialLevel==TutorialManager.Level):true;

			passedCageCheck=
				lup.cagesNeeded!=-1?lup.cagesNeeded<=cagesUnlocked:true;

			// Only the first matching entry is considered, whether or not its condition holds.
			if(passedLevelCheck && passedCageCheck)
			{
				if(lup.screenName!=string.Empty && lup.Condition())
					return lup.screenName;

				if(lup.SetLevelIfNotCondition!=-1)
					minusLevelLeft=lup.SetLevelIfNotCondition;

				break;
			}
		}

		// Rewriting the tutorial level here is a side effect of a query that Update calls every
		// frame.
		if(minusLevelLeft!=-1)
			TutorialManager.Level=minusLevelLeft;

		return string.Empty;
	}

	/// <summary>
	/// Sets up for "drag start" which means stops all automatic movement (the target velocity).
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnBeginDrag(PointerEventData eventData)
	{
		if(!IsInit)
			return;

		// A drag must not also count as a click on the islands.
		eventData.eligibleForClick=false;
		IsBeingControlled=true;
		LastCheck=LocalPoint(eventData.pressPosition);
	}

	/// <summary>
	/// Fine-grain/direct control of movement (not drag end).
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnDrag(PointerEventData eventData)
	{
		if(!IsInit)
			return;

		if(TutorialManager.BlockLSMovement)
			return;

		if(IsLocked)
			return;

		Vector3 diff=LocalPoint(eventData.position);

		// Half the pointer delta is applied, so the ring moves slower than the finger.
		velocity.x=(diff.x-LastCheck.x)/2f;

		MoveGroup(velocity.x);
		LastCheck=diff;
	}

	/// <summary>
	/// Usually resets back to the target velocity movement (unless it was an overcame velocity)
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnEndDrag(PointerEventData eventData)
	{
		if(!IsInit)
			return;

		IsBeingControlled=false;
		OverCameVelocity=false;
		// Clearing TravelX lets Update settle onto the nearest land unless the fling below sets a
		// new target.
		TravelX=0; // Just stop you, ok? You want to snap around properly

		if(TutorialManager.BlockLSMovement)
			return;

		// A release faster than 200 units per second, after halving, flings one land beyond the
		// one it would settle on, opposite the drag direction.
		if(Mathf.Abs(velocity.x/Time.deltaTime)/2f>200f)
		{
			int Read=EstimatedIndex;
			Read-=(int)Mathf.Sign(velocity.x);

			if(Read<0)
				Read+=Lands.Count;
			else if(Read>=Lands.Count)
				Read-=Lands.Count;

			SetIndex(Read);
		}
	}

	/// <summary>
	/// Users the script for call for IClickable interface input backwards from the click (so you can click under things by allowing for invisible backgrounds)
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerClick(PointerEventData eventData)
	{
		if(IsBeingControlled)
			return;

		if(!IsInit)
			return;

		RecursiveRaycast(Parent.worldCamera.ScreenPointToRay(eventData.position));
	}

	/// <summary>
	/// A recursive raycast script to callback to any elements that implement the IClickable interface (shortcutted here for convenience)
	/// </summary>
	/// <param name="r">The Ray from the position of the mouse</param>
	private bool RecursiveRaycast(Ray r) // Used to callback through for interfaces (because the stupid event system code is a pain, and expensive).
	{
		RaycastHit hit=new RaycastHit();

		if(Physics.Raycast(r,out hit))
		{
			if(EventClick(r,hit))
				return true;

			// The hit collider is disabled so the next ray reaches what lies behind it, and
			// re-enabled on return so colliders end as they began.
			hit.collider.enabled=false;
			bool ret=RecursiveRaycast(r);
			hit.collider.enabled=true;

			return ret;
		}

		return false;
	}

	/// <summary>
	/// Checks to see if an object is clickable thorugh said raycast (of above).
	/// </summary>
	/// <returns><c>true</c>, if click was eventd, <c>false</c> otherwise.</returns>
	/// <param name="r">The ray from the position of the mouse</param>
	/// <param name="hit">The hit data from the raycast</param>
	private bool EventClick(Ray r,RaycastHit hit)
	{
		iClickable cc=LBF_Tools.GetInterface<iClickable>(hit.collider.gameObject) as iClickable;

		if(cc!=null)
			if(cc.isValid(CameraState.Path,InputEventType.Click))
				if(cc.RecieveInput_Click(hit.point))
					return true;

		return false;
	}
}
