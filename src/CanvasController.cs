/*
 * Keeps a stack of UI screens that are instantiated from prefabs under Resources/UI/Screens, and
 * reached by other scripts through the static self. Awake loads and opens FirstOpen at once. Init
 * then loads every StoryBoard type that has a LoadPaths entry into an inactive instance recorded
 * in Lookup. OpenPanel pushes a screen and broadcasts Open and focus messages, and CloseCurrent
 * pops it and refocuses the screen below. A loading screen on top stays on top when another screen
 * opens.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
public class CanvasController : MonoBehaviour {
	public static CanvasController self;

	public enum ScreenType 
	{
		None,
		Unused,
		Pause,
		Lose,
		Tally,
		LoadingScreen,
		Game,
		LevelSelect,
		CharacterSelect,
		Store,
		AbilitySelect,
		Tooltip,
		PopupWindow,
		AbilityInfo,
		CharacterInfo,
		Tutorial,
		Achievement,
		SplashScreen,
		Settings,
		News,
		Leaderboards,
		Credits,
		UnusedTwo,
		PopupWindowNeedBones,
		Sale,
		PopupWindowRewards,
		PromoCodeFail,
        NameEntry,
		
		// THEN ADD TO LOAD PATHS :)
	};
	
	public ScreenType FirstOpen;
	/// <summary>
	/// Local z offset given to each opened screen. It also shrinks the screen's scale by Indent
	/// divided by the camera distance.
	/// </summary>
	public float Indent = 0f;
	
	public List<ScreenType> StoryBoard = new List<ScreenType>(); 
	public Dictionary<ScreenType, GameObject> Lookup = new Dictionary<ScreenType, GameObject>();

	public Stack<GameObject> ScreenStack = new Stack<GameObject>();
	
	bool FirstScreen = false;
	bool DidInit = false;
	
	private Dictionary<ScreenType, string> LoadPaths = new Dictionary<ScreenType, string>(){
            {ScreenType.AbilitySelect, "CharacterAbilitySelect"},
            {ScreenType.CharacterSelect, "CharacterAbilitySelect"},
			{ScreenType.AbilityInfo, "AbilityInfoV3"},
			{ScreenType.Game, "GameMenu"},
			{ScreenType.LevelSelect, "LevelSelectMenuV2" },
			{ScreenType.LoadingScreen, "LevelLoadMenu" },
            {ScreenType.Lose, "LastChanceMenu"},
			{ScreenType.Pause, "PauseMenu" },
			{ScreenType.Store, "Store"},
			{ScreenType.Tally, "TallyWinMenu" },
			{ScreenType.Tooltip, "Tooltips"},
			{ScreenType.PopupWindow, "PopUpWindows"},
			{ScreenType.CharacterInfo, "CharacterInfoV3"},
			{ScreenType.Tutorial, "Tutorial"},
			{ScreenType.Achievement, "Achievements"},
			{ScreenType.SplashScreen, "GameLoad"},
			{ScreenType.Settings, "Settings"},
			{ScreenType.News, "News"},
			{ScreenType.Leaderboards, "Leaderboards"},
			{ScreenType.Credits, "Credits"},
			{ScreenType.PopupWindowNeedBones, "PopUpWindowNeedBones" },
			{ScreenType.Sale, "PopUpOffer1" },
			{ScreenType.PopupWindowRewards, "PopUpWindowRewards" },
			{ScreenType.PromoCodeFail, "PopUpWindowRewardError" },
            {ScreenType.NameEntry, "NameEntryScreen" },
			
	};
	
	// Use this for initialization
	public void Awake ()
	{
		self = this;
		
		OpenFirstScreen();
		
		if(InstantInit)
		{
			INT_InstantInit();
		}
	}
	
	public bool UsedSaveMe;
	public bool InstantInit;
	
	/// <summary>
	/// Runs Init synchronously: with async false the loop never yields, so this single MoveNext
	/// loads every StoryBoard screen before stopping at the final yield.
	/// </summary>
	public void INT_InstantInit()
	{
		if(!DidInit)
		{
			IEnumerator e = Init(false);
			e.MoveNext();
		}
	}
	
	
	public void OpenPanel(ScreenType ScreenType, System.Collections.IDictionary Data = null)
	{
		if(ScreenType != ScreenType.None)
		{
			if(Lookup.ContainsKey(ScreenType))
			{
				OpenPanel(Lookup[ScreenType], Data);
			}
		}
	}
	
	public void OpenPanel(GameObject Screen, System.Collections.IDictionary Data = null)
	{
		// Repeated opens of the screen already on top while it is shown are ignored, so it is never
		// pushed twice in a row. A hidden entry of it on top is dropped and the screen reopened.
		if(ScreenStack.Count > 0 && ScreenStack.Peek() == Screen) { if(Screen.activeSelf) { return; } ScreenStack.Pop(); }
		
		if(Data == null)
		{
			Data = new System.Collections.Hashtable();
		}
		
		float c = 433f;
		
		Camera camera = GetComponent<Canvas>().worldCamera;
		if(camera)
		{
		c = transform.InverseTransformPoint(camera.transform.position).z;
		}
		
		GameObject loadingGO = null;
		
		// A loading screen on top is lifted off so the new screen goes beneath it. In that case
		// the old screen keeps its focus state and the new one gets no OnGainFocus.
		if(ScreenStack.Count > 0 && ScreenStack.Peek() == Lookup[ScreenType.LoadingScreen])
		{
			loadingGO = ScreenStack.Pop();
		}
		
		if(ScreenStack.Count > 0 && loadingGO == null)
		{
			ScreenStack.Peek().BroadcastMessage("OnLoseFocus", SendMessageOptions.DontRequireReceiver);
		}
		
		Screen.SetActive(true);
		
		// Scale compensates for the z offset: with no world camera (distance 433) and Indent 43.3,
		// scale is 1 - 43.3/433 = 0.9, and Indent 0 keeps scale 1.
		float PopScale = 1f - Indent/(c);
		float PopZ = Indent;
		
		// Open receives Data, an empty table when none was passed, before OnGainFocus, so handlers
		// such as TabButton.Open set state first.
		Screen.BroadcastMessage("Open", Data, SendMessageOptions.DontRequireReceiver);
		
		if(loadingGO == null)
		{
			Screen.BroadcastMessage("OnGainFocus", SendMessageOptions.DontRequireReceiver);
		}
			
		Screen.transform.SetAsLastSibling();
			Screen.transform.localPosition = new Vector3(0f, 0f, PopZ);
			Screen.transform.localScale = Vector3.one * PopScale;
		
		ScreenStack.Push(Screen);
		
		// The loading screen is put back in front and on top of the stack, so it keeps covering
		// the newly opened screen.
		if(loadingGO != null)
		{
			loadingGO.transform.SetAsLastSibling();
			loadingGO.transform.localPosition = new Vector3(0f, 0f, Indent);
			PopScale = 1f - Indent/(c);
			loadingGO.transform.localScale = Vector3.one * PopScale;
			
			ScreenStack.Push(loadingGO);
		}
		
	}
	
	public bool IsTopScreen(GameObject go)
	{
		return ScreenStack.Peek() == go;
	}
	
	/// <summary>
	/// Pops entries until an active screen is found, skipping ones already hidden, for example by
	/// CloseScreen. If the stack runs out, the last popped entry is closed anyway. The new top then
	/// gets OnGainFocus.
	/// </summary>
	public void CloseCurrent()
	{
		Debug.Log("CloseCurrent Called");
		if(ScreenStack.Count == 0) {return;}
		
		GameObject currentScreen = ScreenStack.Pop();
		
		while(!currentScreen.activeSelf && ScreenStack.Count > 0)
		{
			currentScreen = ScreenStack.Pop();
		}
		
		CloseScreen(currentScreen);
		
		if(ScreenStack.Count > 0)
		{
			ScreenStack.Peek().BroadcastMessage("OnGainFocus", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Does not touch the stack; a screen closed this way stays as an inactive entry until
	/// CloseCurrent skips it or OpenPanel opens it again.
	/// </summary>
	public void CloseScreen(GameObject go)
	{
		if(go)
		{
			go.BroadcastMessage("OnLoseFocus", SendMessageOptions.DontRequireReceiver);
			go.BroadcastMessage("Close", SendMessageOptions.DontRequireReceiver);
			go.SetActive(false);
		}
	}
	
	public IEnumerator Init(bool async = true)
	{
		DidInit = true;
		OpenFirstScreen();
		
		// Each async load reports its slice of overall progress: with 4 entries Step is 0.25, so
		// the third load covers 0.5 to 0.75. Types without a path and failed loads are skipped.
		float Step = 1.0f / (float) StoryBoard.Count;
		
		Debug.Log(StoryBoard.Count);
		
		for(int i = 0; i < StoryBoard.Count; i ++)
		{
			if(LoadPaths.ContainsKey(StoryBoard[i]))
			{
				string path = "UI/Screens/" + LoadPaths[StoryBoard[i]];
				
				Object Resource;
				if (async)
				{					
					ResourceRequest rr  = Resources.LoadAsync<GameObject>(path);
					yield return new AsyncOperationEO( rr, i * Step, Step);
					Resource = rr.asset;
				}
				else
				{
					Resource = Resources.Load<GameObject>(path);
				}
				
				if(Resource)
				{
					AddScreenToStoryBoard(StoryBoard[i], Resource as GameObject);
				}
			}
		}
		
		yield return 1;
	}
	
	/// <summary>
	/// Runs once, from whichever of Awake or Init comes first. It hides all existing children, then
	/// loads and opens FirstOpen. FirstOpen is removed from StoryBoard so Init does not create a
	/// second copy.
	/// </summary>
	void OpenFirstScreen()
	{
		if(FirstScreen) { return;}
		
		FirstScreen = true;
		
		foreach(Transform t in transform)
		{
			t.gameObject.SetActive(false);
		}
		GameObject Resource = Resources.Load<GameObject>("UI/Screens/" + LoadPaths[FirstOpen]);
		
		if(StoryBoard.Contains(FirstOpen))
		{
			StoryBoard.Remove(FirstOpen);
		}
		
		AddScreenToStoryBoard(FirstOpen, Resource);
		
		OpenPanel(FirstOpen);
	}
	
	private void AddScreenToStoryBoard(ScreenType type, GameObject resource)
	{
		// Every call makes a new instance, so AbilitySelect and CharacterSelect, which share a
		// prefab, each get one. The instance takes the prefab's name, goes behind its siblings and
		// stays hidden until opened.
		GameObject go = UnityEngine.Object.Instantiate(resource) as GameObject;
		go.name = resource.name;
		go.transform.SetParent(transform, false);
		go.transform.SetAsFirstSibling();
		go.SetActive(false);

		if(!Lookup.ContainsKey(type))
		{
			Lookup.Add(type, go);
		}
	}			
}
