using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Drive;
using Object = UnityEngine.Object;
using ST = CanvasController.ScreenType;

/// What the screens and islands show from the game's start: level select's badges, counters, favourites and reroll,
/// texts in another language, the ability preview, the tally's share, button sounds, the help pages, the tutorial island.
public class ScreensTests
{
	static GameObject Top { get { return CanvasController.self.ScreenStack.First(g => g.activeSelf); } }
	static Transform Find(string path) { return Top.transform.Find(path); }
	static Transform LS(string path) { return LevelSelectScreen.active.transform.Find(path); }
	static string Text(Transform t) { return t.GetComponent<Text>().text; }

	static void Press(Transform button, int frames = 3)
	{
		button.GetComponent<Button>().onClick.Invoke();
		StandIn.Step(frames);
	}

	static void Tap()
	{
		Input.StandInSetMouse(new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2), 0, true);
		StandIn.Step();
		Input.StandInSetMouse(new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2), 0, false);
		StandIn.Step();
	}

	static void TapIsland()
	{
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
		StandIn.Step(3);
	}

	/// The game from its first scene until level select is up and settled, at a tutorial step (past them all by default).
	static void Boot(int tutorial = 4030, int bones = 250)
	{
		TutorialManager.Level = tutorial;
		PersistantPlayerData.SoftTotal = bones;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		StandIn.Step(60);
	}

	[Fact]
	public void LevelSelect_BadgesCountersFavouritesAndReroll()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		PersistantPlayerData.TribeCount = 7;
		CharacterManager.CurrentCharacter.CompletedLevel();
		BrainCloud.BrainCloudGlobalEntity.StandInEntities.Add(new System.Collections.Generic.Dictionary<string, object> { { "entityId", "n1" }, { "entityType", "newsmessage" },
			{ "updatedAt", 1 }, { "data", new System.Collections.Generic.Dictionary<string, object> { { "title", "Hello" }, { "message", "Hi." } } } });
		Boot(4030, 5000);

		// An ability to upgrade, unread news and a new achievement each light their button's badge; opening clears them.
		Assert.True(LS("CaveButton/Notification").gameObject.activeSelf);
		Assert.True(LS("News/Notification").gameObject.activeSelf);
		Assert.False(LS("Achievements/Notification").gameObject.activeSelf);
		SocialManager.GetAchievement("MakingFriends").Value += 3;
		StandIn.Step();
		Assert.True(LS("Achievements/Notification").gameObject.activeSelf);
		Press(LS("Achievements"));
		Press(Find("Close"));
		Press(LS("News"));
		Press(Find("Close"));
		Assert.False(LS("Achievements/Notification").gameObject.activeSelf || LS("News/Notification").gameObject.activeSelf);

		// The player's level (400 experience: level 5 of 350 to 600), its panel, and the pack; the favourite's icon.
		Assert.Equal("5", Text(LS("Exp")));
		Assert.Equal(0.2f, LS("Exp/Fill").GetComponent<Image>().fillAmount, 3);
		Assert.Equal("7", Text(LS("Pack")));
		Press(LS("Exp"));
		Assert.True(LS("Exp/Info").gameObject.activeSelf);
		Assert.Equal("Level 5", Text(LS("Exp/Info/Level")));
		Assert.Equal("400 / 600 experience", Text(LS("Exp/Info/Progress")));
		Press(LS("Exp/Info/Close"));
		Assert.False(LS("Exp/Info").gameObject.activeSelf);
		Assert.Equal(1, LS("Favorites/1").childCount);

		// A land not played yet can't be rerolled; once played it can, and the reroll brings a new, unplayed level.
		Assert.False(LS("ResetButton").gameObject.activeSelf);
		TapIsland();
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "Random"));
		StandIn.Reset(true);
		Boot(4030, 5000);
		Assert.True(LS("ResetButton").gameObject.activeSelf);
		Assert.False(LS("Dock/Level/New").gameObject.activeSelf);
		Press(LS("ResetButton"), 30);
		Assert.True(LS("Dock/Level/New").gameObject.activeSelf);
		Assert.False(LS("ResetButton").gameObject.activeSelf);
	}

	[Fact]
	public void Texts_KeepTheirEnglishWordsInAnotherLanguage()
	{
		StandIn.Reset();
		StandIn.SystemLanguage = SystemLanguage.French;
		try
		{
			Boot(4030, 10);
			Assert.Equal("Free gift", Text(LS("FreeGift/Collect/Label")));
			Assert.Equal("The cave", Text(LS("Dock/Cave/Label")));
			TapIsland();
			Assert.Equal("PopUpWindowNeedBones", Top.name);
			Assert.StartsWith("Not enough bones! Get them for ", Text(Find("Summary")));
		}
		finally
		{
			StandIn.SystemLanguage = SystemLanguage.English;
		}
	}

	[Fact]
	public void AbilityInfo_TheHulkPreviewTakesItsShaderAndPlaysTheUpgrade()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		Boot();
		Press(LS("CaveButton"), 60);
		TapIsland();
		Press(Find("Tab2/Button"));
		Press(Find("Abilities/Hulk"));
		Press(Find("Abilities/Hulk/Slot0/Info"), 5);
		Assert.Equal("AbilityInfoV3", Top.name);
		Renderer body = Find("Model").GetComponentInChildren<Renderer>(true);
		Assert.NotNull(body.sharedMaterial);
		Assert.Equal(new Vector4(0.5413622f, 0.7660447f, -0.3465582f, 1), body.sharedMaterial.GetVector("_Light_Dir"));
		Press(Find("Slot/Upgrade"));
		Assert.True(Find("Model").GetComponentInChildren<Animator>().GetBool("LS_Upgrade"));
		Assert.DoesNotContain(StandIn.Log, l => l.Contains("NullReferenceException"));
	}

	[Fact]
	public void Tally_AWonLevelsHulkPictureIsSharedAndTheBonusReachesTheGems()
	{
		StandIn.Reset();
		Boot(4030, 5000);
		TapIsland();
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1, 1800));
		StandIn.Step(30);

		// The first hulk has the player's own camera take the picture, three seconds in.
		Camera shot = Player.Instance.GetComponentInChildren<Camera>(true);
		GameMenuController.active.GetComponentsInChildren<AbilityButton>().First(b => b.ID == AbilityManager.AbilityID.Hulk).GetComponent<Button>().onClick.Invoke();
		StandIn.StepSeconds(3.2f);
		Assert.Equal(70, shot.fieldOfView);
		Assert.False(shot.gameObject.activeSelf);

		Exit exit = Object.FindObjectOfType<Exit>();
		foreach (Cage cage in Object.FindObjectsOfType<Cage>().OrderBy(c => Vector3.Distance(c.transform.position, Player.Instance.transform.position)).ToArray())
			Go(() => cage.transform.position, () => !cage);
		Go(() => exit.transform.position, () => Shown(ST.Tally));
		int gems = LG_V3.LevelGenerator.CurrentLevelData.NumberOfCrystalCollect, hard = PersistantPlayerData.HardTotal;
		TallyScreen tally = CanvasController.self.Lookup[ST.Tally].GetComponent<TallyScreen>();
		Assert.True(tally.socksIcon && tally.logoIcon && tally.borderTexture);
		StandIn.StepSeconds(2.1f);
		Press(tally.SocialPost);
		Assert.True(System.IO.File.Exists(SocialManager.ScreenShotFilePath));

		// Back from the share sheet: five gems more on the tally and in the player's gems, shown back on level select.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		Assert.Equal("+" + (gems + 5), Text(tally.GemsGained.transform));
		Assert.Equal(hard + 5, PersistantPlayerData.HardTotal);
		Press(tally.ReturnButton);
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "LevelSelect" && LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		StandIn.Step(300);
		Assert.Equal(hard + 5, PersistantPlayerData.HardTotal);
		Assert.Equal((hard + 5).ToString(), Text(LS("Gems")));
	}

	[Fact]
	public void Settings_ButtonsClickAndTheHelpPagesTurn()
	{
		StandIn.Reset();
		Boot();
		Press(LS("Settings"));
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "UIButtonSFX" && s.isPlaying);
		Func<string> page = () => Find("HowToPlay").Cast<Transform>().Single(t => t.name.StartsWith("Page") && t.gameObject.activeSelf).name;
		Assert.Equal("Page1", page());
		Press(Find("HowToPlay/Next"));
		Assert.Equal("Page2", page());
		Press(Find("HowToPlay/Previous"));
		Press(Find("HowToPlay/Previous"));
		Assert.Equal("Page3", page());
		Press(Find("HowToPlay/Next"));
		Press(Find("HowToPlay/Next"));
		Press(Find("Close"));
		Press(LS("Settings"));
		Assert.Equal("Page1", page());

		// Sound off: the buttons are silent.
		Press(Find("Sound/Button"));
		StandIn.Step(90);
		Press(Find("Close"));
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.name == "UIButtonSFX");
	}
	[Fact]
	public void Tutorial_ANewPlayersLevelsComeFromTheTutorialIslandThroughEveryStep()
	{
		// A new player: the intro's level is the first tutorial file, on the tutorial island.
		StandIn.Reset();
		Boot(0);
		Assert.Equal("Tutorial", Top.name);
		for (int i = 0; i < 6 && SceneManager.GetActiveScene().name != "Random"; i++)
		{
			Tap();
			StandIn.Step(40);
		}
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "Random"));
		Assert.Equal(100, QuickGenerate.LevelInfo.Manifest.SetTutLevel);
		Assert.True(Until(() => Object.FindObjectOfType<TapPoint>()));

		// Step 500: the cave opens on the locked abilities tab; the hulk's upgrade moves the tutorial on to other lands.
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(20);
		Boot(500);
		Tap();
		StandIn.Step(60);
		Assert.Equal(510, TutorialManager.Level);
		Assert.Equal(0, LS_WorldManager.active.CurrentIndex);
		TapIsland();
		Assert.Equal("CharacterAbilitySelect", Top.name);
		Press(Find("Tab1/Button"));
		Press(Find("Close"));
		Assert.True(Find("Abilities").gameObject.activeSelf);
		Press(Find("Abilities/Hulk"));
		Press(Find("Abilities/Hulk/Slot0/Info"));
		Press(Find("Slot/Upgrade"));
		Assert.Equal(550, TutorialManager.Level);
		Press(Find("Back"));
		Press(Find("Close"), 30);
		Assert.Equal("Tutorial", Top.name);
		Tap();
		StandIn.Step(60);
		Assert.Equal(600, TutorialManager.Level);

		// Left of the cave, the tutorial island holds the tutorial file of step 500.
		Press(LS("Left"), 60);
		Assert.Equal("Tutorial", Text(LS("Dock/Level/Title")));
		TapIsland();
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "Random"));
		Assert.Equal(700, QuickGenerate.LevelInfo.Manifest.SetTutLevel);

		// Past the tutorial the island's levels are random ones on its own ground.
		StandIn.Reset();
		Boot(4030, 5000);
		Press(LS("Left"), 60);
		Press(LS("Left"), 60);
		TapIsland();
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1, 1800));
		Assert.Equal("Tutorial", LG_V3.LevelGenerator.CurrentLevelData.LandID);
		Assert.NotNull(Object.FindObjectOfType<TerrainData>());
	}
}
