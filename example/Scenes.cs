// The scenes the game loads by name, as the host holds them: each builder makes that scene's root objects.
using UnityEngine;
using ST = CanvasController.ScreenType;

public static class Scenes
{
	public const string First = "Boot";

	public static void Register()
	{
		StandIn.RegisterScene(First, BuildFirst);
		StandIn.RegisterScene("LevelSelect", BuildLevelSelect);
		StandIn.RegisterScene("Random", BuildRandom);
	}

	/// The splash, which loads what the menus need and then fades to "LevelSelect".
	static void BuildFirst()
	{
		Screens(ST.SplashScreen, null, ST.LoadingScreen).InstantInit = true;
	}

	/// The menu screens over the ring of lands that LS_Loader loads and LS_WorldManager turns.
	static void BuildLevelSelect()
	{
		Camera cam = MainCamera(new Vector3(0, 0, -600));
		Screens(ST.LoadingScreen, cam, ST.LevelSelect, ST.PopupWindowNeedBones, ST.CharacterSelect, ST.AbilitySelect, ST.CharacterInfo,
			ST.AbilityInfo, ST.Store, ST.Settings, ST.News, ST.Leaderboards, ST.Achievement, ST.Credits, ST.Tutorial, ST.PopupWindow,
			ST.PopupWindowRewards, ST.Tooltip, ST.PromoCodeFail, ST.NameEntry, ST.Sale);

		GameObject go = new GameObject("LevelSelect");
		go.AddComponent<RectTransform>();
		Canvas canvas = go.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.worldCamera = cam;
		go.AddComponent<LS_Loader>();
		LS_WorldManager wm = go.AddComponent<LS_WorldManager>();
		wm.ObjectsToLoad.AddRange(new[] { "Cave", "Land01", "Land02", "Tutorial" });
		wm.BG = go.AddComponent<UnityEngine.UI.Image>();
		wm.DayBG = Resources.Load<Sprite>("LevelSelect/DayBG");
		wm.NightBG = Resources.Load<Sprite>("LevelSelect/NightBG");
		wm.DayAmbient = new Color(0.5f, 0.5f, 0.5f);
		wm.NightAmbient = new Color(0.175f, 0.15f, 0.2f);
		// The light whose direction the shaders take (LS_WorldManager.Loader).
		Lamp("Global Light", null);
		Events();
	}

	/// A level: QuickGenerate builds the manifest that level select handed over, under the game screens.
	static void BuildRandom()
	{
		Camera cam = MainCamera(Vector3.zero);
		cam.gameObject.AddComponent<CameraController>();
		Screens(ST.LoadingScreen, cam, ST.Game, ST.Pause, ST.Lose, ST.Tally, ST.Tutorial, ST.Tooltip, ST.PopupWindow, ST.PopupWindowRewards,
			ST.AbilitySelect, ST.Store, ST.PopupWindowNeedBones);
		new GameObject("QuickGenerate").AddComponent<QuickGenerate>();
		new GameObject("Identities");
		// The player: its controller, the child mesh that draws its path line, and the switched-off camera that takes the
		// hulk's picture for the tally.
		GameObject player = new GameObject("Player");
		player.AddComponent<CharacterController>();
		new GameObject("PathLine", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(player.transform);
		GameObject hulkCam = new GameObject("HulkCamera", typeof(Camera));
		hulkCam.transform.SetParent(player.transform);
		hulkCam.SetActive(false);
		player.AddComponent<Player>();
		// The sun, whose direction the shaders take (Player), lit by day, and the moon under it, lit by night (LightControl).
		Transform sun = Lamp("Global Light", LightControl.LightSourceTime.Day);
		Lamp("Night Light", LightControl.LightSourceTime.Night).SetParent(sun, false);
		Events();
		// The level's seed, shown once it has loaded (SeedInfo), and the point that keeps its place before the camera.
		new GameObject("Seed", typeof(Canvas), typeof(UnityEngine.UI.Text), typeof(SeedInfo));
		new GameObject("Point").transform.SetParent(new GameObject("PointFollowCamera", typeof(PointFollowCamera)).transform);
	}

	/// A directional light; with a time, its LightControl lights it only then.
	static Transform Lamp(string name, LightControl.LightSourceTime? time)
	{
		GameObject go = new GameObject(name, typeof(Light));
		go.transform.rotation = Quaternion.Euler(50, -30, 0);
		if (time.HasValue)
			go.AddComponent<LightControl>().LightType = time.Value;
		return go.transform;
	}

	/// The event system, whose drag threshold PhysicalDragThreshold sets from centimetres.
	static void Events()
	{
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)).AddComponent<PhysicalDragThreshold>();
	}

	static Camera MainCamera(Vector3 position)
	{
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		go.transform.position = position;
		return go.AddComponent<Camera>();
	}

	static CanvasController Screens(ST first, Camera cam, params ST[] storyBoard)
	{
		GameObject go = new GameObject("Canvas");
		go.AddComponent<RectTransform>();
		Canvas canvas = go.AddComponent<Canvas>();
		canvas.renderMode = cam ? RenderMode.ScreenSpaceCamera : RenderMode.ScreenSpaceOverlay;
		canvas.worldCamera = cam;
		// The screens' raycaster sorts before the world canvas's (LBF_Tools.CanvasInstance).
		go.AddComponent<GraphicRaycasterFix>().Priority = 1;
		CanvasController cc = go.AddComponent<CanvasController>();
		cc.FirstOpen = first;
		cc.StoryBoard.AddRange(storyBoard);
		return cc;
	}
}
