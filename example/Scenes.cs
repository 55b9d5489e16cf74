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
		CanvasController cc = go.AddComponent<CanvasController>();
		cc.FirstOpen = first;
		cc.StoryBoard.AddRange(storyBoard);
		return cc;
	}
}
