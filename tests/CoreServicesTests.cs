using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LG_V3;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ST = CanvasController.ScreenType;

/// The shared services (save, timers, time scales, level registries, tutorial steps) through the scripts that use them.
public class CoreServicesTests
{
	[Fact]
	public void ProgressSurvivesARestart()
	{
		StandIn.Reset();
		PersistantPlayerData.SoftTotal += 150;
		PersistantPlayerData.HardTotal -= 40;
		Assert.Equal(new[] { LevelGenerationDependanies.UnlockedTrooper }, PersistantPlayerData.AddToExperience(150));
		StandIn.Reset(keepSaveFile: true);
		Open("LevelSelect", ST.LevelSelect);
		Assert.Equal("400", Screen(ST.LevelSelect).Find("Bones").GetComponent<Text>().text);
		Assert.Equal("60", Screen(ST.LevelSelect).Find("Gems").GetComponent<Text>().text);
		Assert.Equal(150, PersistantPlayerData.Experience);
		// The trooper is held already, so the next gain announces only what it adds.
		Assert.Equal(new[] { LevelGenerationDependanies.UnlockedPitfall }, PersistantPlayerData.AddToExperience(30));
	}

	static bool OnTop(ST type)
	{
		CanvasController c = CanvasController.self;
		return c && c.Lookup.ContainsKey(type) && c.ScreenStack.Count > 0 && c.ScreenStack.Peek() == c.Lookup[type];
	}

	/// The example's scene, loaded as the game loads it, run until the screen shows.
	static void Open(string scene, ST screen)
	{
		Scenes.Register();
		SceneManager.LoadScene(scene);
		for (int i = 0; i < 1800 && !OnTop(screen); i++)
			StandIn.Step();
		Assert.True(OnTop(screen), scene + " did not open");
	}

	static Transform Screen(ST type)
	{
		return CanvasController.self.Lookup[type].transform;
	}

	static void Press(Transform button)
	{
		button.GetComponent<Button>().onClick.Invoke();
	}

	/// The example's developer start: the panel's buttons pressed on level select, the frame rate and the overlay printed;
	/// a name that is no button of the panel is refused.
	[Fact]
	public void TheDeveloperStartPressesThePanelsButtonsAndShowsTheOverlay()
	{
		StandIn.Reset();
		TextWriter was = Console.Out;
		StringWriter o = new StringWriter();
		Console.SetOut(o);
		try
		{
			Assert.Equal(1, Program.Main(new[] { "debug", "30", "NoSuchButton" }));
			Assert.Equal(0, Program.Main(new[] { "debug", "30", "CheckIfAdIsReady", "DoTestRewardScreen" }));
		}
		finally { Console.SetOut(was); }
		Assert.Contains("NoSuchButton is not a button of the developer panel", o.ToString());
		Assert.Contains(StandIn.GuiTexts, t => t.Contains("Ad is ready? True"));
		Assert.True(OnTop(ST.PopupWindowRewards));
		Assert.Equal("30", Screen(ST.PopupWindowRewards).Find("Holder/BG/Bones/Count").GetComponent<Text>().text);
		Assert.Equal("5", Screen(ST.PopupWindowRewards).Find("Holder/BG/Gems/Count").GetComponent<Text>().text);
		Assert.True(int.Parse(GameObject.Find("DebugPanel/FPS").GetComponent<Text>().text) > 0);
	}

	[Fact]
	public void BonesPileUpInThePitAndCollectingEmptiesIt()
	{
		StandIn.Reset();
		TutorialManager.Level = 5000;
		PersistantPlayerData.TribeCount = 2;
		Open("LevelSelect", ST.LevelSelect);
		Press(Screen(ST.LevelSelect).Find("CaveButton"));
		StandIn.StepSeconds(2);
		GameObject badge = LS_WorldManager.active.GetCenterArt().GetComponentInChildren<BonePit>().transform.Find("Badge").gameObject;
		Text bones = Screen(ST.LevelSelect).Find("Bones").GetComponent<Text>();

		// Three bones an hour with two in the pack; fewer than five can't be collected.
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(1);
		StandIn.Step();
		Assert.False(badge.activeSelf);
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(2);
		StandIn.Step();
		Assert.True(badge.activeSelf);
		Press(badge.transform);
		StandIn.StepSeconds(2);
		Assert.Equal("256", bones.text);
		Assert.False(badge.activeSelf);

		// The pit holds at most 120 hours' worth, and a collect empties it.
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(500);
		StandIn.Step();
		Press(badge.transform);
		StandIn.StepSeconds(2);
		Assert.Equal((256 + 360).ToString(), bones.text);
		Assert.False(badge.activeSelf);
	}

	[Fact]
	public void TheFreeGiftCanBeCollectedAgainFourHoursLater()
	{
		StandIn.Reset();
		Open("LevelSelect", ST.LevelSelect);
		Transform gift = Screen(ST.LevelSelect).Find("FreeGift");
		GameObject collect = gift.Find("Collect").gameObject, timer = gift.Find("Timer").gameObject;
		Assert.True(collect.activeSelf && !timer.activeSelf);
		// The first gift is 100 bones and 250 gems, paid once however often it is tapped.
		Press(collect.transform);
		Press(collect.transform);
		StandIn.StepSeconds(3);
		Assert.True(!collect.activeSelf && timer.activeSelf);
		Assert.Equal("350", Screen(ST.LevelSelect).Find("Bones").GetComponent<Text>().text);
		Assert.Equal("350", Screen(ST.LevelSelect).Find("Gems").GetComponent<Text>().text);
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(3.5);
		StandIn.Step();
		Assert.Contains("00:30:00", timer.GetComponent<Text>().text);
		Assert.False(collect.activeSelf);
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(4);
		StandIn.Step();
		Assert.True(collect.activeSelf && !timer.activeSelf);
	}

	[Fact]
	public void TheActionCrateNeedsFiveActionsOutsideItsCooldown()
	{
		StandIn.Reset();
		Assert.False(LevelSelectScreen.AddToActionCounter(5)); // before the tutorial reaches the cave
		TutorialManager.Level = 5000;
		Assert.True(LevelSelectScreen.AddToActionCounter(4));
		Open("LevelSelect", ST.LevelSelect);
		Transform crate = Screen(ST.LevelSelect).Find("ActionGift");
		GameObject progress = crate.Find("Progress").gameObject, collect = crate.Find("Collect").gameObject, timer = crate.Find("Timer").gameObject;
		Assert.True(progress.activeSelf && !collect.activeSelf);
		Assert.True(progress.transform.Find("4").gameObject.activeSelf && !progress.transform.Find("5").gameObject.activeSelf);

		// One more in the next level, then back on level select.
		LevelSelectScreen.AddToActionCounter(1);
		Open("LevelSelect", ST.LevelSelect);
		crate = Screen(ST.LevelSelect).Find("ActionGift");
		progress = crate.Find("Progress").gameObject; collect = crate.Find("Collect").gameObject; timer = crate.Find("Timer").gameObject;
		Assert.True(collect.activeSelf && !progress.activeSelf);
		Press(collect.transform);
		Assert.True(timer.activeSelf && !collect.activeSelf);
		// Nothing counts toward the next crate while it cools down.
		Assert.False(LevelSelectScreen.AddToActionCounter(5));
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(24);
		StandIn.Step();
		Assert.True(progress.activeSelf && !timer.activeSelf && !progress.transform.Find("1").gameObject.activeSelf);
	}

	[Fact]
	public void AWrongPromotionCodeOpensTheFailurePopup()
	{
		StandIn.Reset();
		Open("LevelSelect", ST.LevelSelect);
		Press(LevelSelectScreen.active.transform.Find("Store"));
		Press(Screen(ST.Store).Find("Promo"));
		TouchScreenKeyboard.StandInLast.text = "FREEBONES";
		TouchScreenKeyboard.StandInLast.done = true;
		StandIn.Step();
		Assert.True(OnTop(ST.PromoCodeFail));

		// Trying again closes the popup and opens the keyboard again; a cancelled entry sends nothing.
		TouchScreenKeyboard first = TouchScreenKeyboard.StandInLast;
		Press(Screen(ST.PromoCodeFail).Find("Retry"));
		Assert.True(OnTop(ST.Store));
		Assert.NotSame(first, TouchScreenKeyboard.StandInLast);
		// Android sets done too when the keyboard is cancelled, with what was typed left in it.
		TouchScreenKeyboard.StandInLast.text = "FREEBONES";
		TouchScreenKeyboard.StandInLast.done = TouchScreenKeyboard.StandInLast.wasCanceled = true;
		StandIn.Step();
		Assert.True(OnTop(ST.Store));

		// A Play Store code (23 characters) goes to the store's redeem page instead.
		Press(Screen(ST.Store).Find("Promo"));
		TouchScreenKeyboard.StandInLast.text = "ABCDE-FGHIJ-KLMNO-PQRST";
		TouchScreenKeyboard.StandInLast.done = true;
		StandIn.Step();
		Assert.True(OnTop(ST.Store));
		Assert.Equal("https://play.google.com/redeem?code=ABCDE-FGHIJ-KLMNO-PQRST", StandIn.OpenedUrls[0]);
	}

	[Fact]
	public void PausingStopsTheLevelUntilResumed()
	{
		StandIn.Reset();
		TutorialManager.Level = 5000;
		Open("Random", ST.Game);
		StandIn.StepSeconds(1);
		Press(Screen(ST.Game).Find("Pause"));
		Assert.True(OnTop(ST.Pause));
		List<Vector3> at = Actors();
		Assert.NotEmpty(at);
		StandIn.StepSeconds(5);
		Assert.Equal(at, Actors());

		Press(Screen(ST.Pause).Find("Resume"));
		Assert.True(OnTop(ST.Game));
		StandIn.StepSeconds(5);
		Assert.NotEqual(at, Actors());
	}

	static List<Vector3> Actors()
	{
		List<Vector3> at = new List<Vector3>();
		LevelController.Iterate<AIBase>(ai => at.Add(ai.transform.position));
		return at;
	}

	[Fact]
	public void ASaveChangeReachesOnlyTheSubscribersOfItsKey()
	{
		StandIn.Reset();
		int bones = 0, pack = 0;
		Action onBones = () => bones++;
		SaveData.SubscribeForChanges("softtotal", onBones);
		SaveData.SubscribeForChanges("Pack", () => pack++);
		PersistantPlayerData.SoftTotal = 10;
		Assert.Equal((1, 0), (bones, pack));
		SaveData.UnsubscribeForChanges("softtotal", onBones);
		PersistantPlayerData.SoftTotal = 20;
		PersistantPlayerData.TribeCount = 2;
		Assert.Equal((1, 1), (bones, pack));

		// The cloud copy replaces the whole save, tells every subscriber and is what the next start reads.
		SaveData.OverrideSaveData("{\"Pack\":7,\"hardtotal\":3}");
		Assert.Equal(2, pack);
		Assert.Equal(250, PersistantPlayerData.SoftTotal);
		StandIn.Reset(keepSaveFile: true);
		Assert.Equal((7, 3), (PersistantPlayerData.TribeCount, PersistantPlayerData.HardTotal));
	}

	[Fact]
	public void ASavedValueReadsTheSameAfterARestart()
	{
		StandIn.Reset();
		// What a manager writes just before each save (CharacterManager, AbilityManager) is in the file.
		SaveData.PreSave += () => SaveData.Set("Data", new Hashtable { { 3, new Hashtable { { "l", 2 } } }, { "f", 1.5f } });
		PersistantPlayerData.DaisyPoints = 9; // written, but not saved by itself
		PersistantPlayerData.SoftTotal = 5;
		StandIn.Reset(keepSaveFile: true);
		// Keys come back as strings (AbilityManager reads a Hashtable).
		Hashtable data = SaveData.Get("Data", new Hashtable());
		Assert.Equal(2, Convert.ToInt32(((IDictionary)data["3"])["l"]));
		Assert.Equal(1.5f, Convert.ToSingle(data["f"]));
		Assert.Equal(9, PersistantPlayerData.DaisyPoints);
	}

	[Fact]
	public void TimersRunOnWhileTheGameIsClosed()
	{
		StandIn.Reset();
		Assert.False(GlobalTimer.Has("Train"));
		Assert.Equal(float.MaxValue, GlobalTimer.GetTimeSinceLastSet("Train"));
		GlobalTimer.SetUseTime("Train");
		StandIn.Reset(keepSaveFile: true);
		UnbiasedTime.StandInOffset = TimeSpan.FromMinutes(90);
		Assert.InRange(GlobalTimer.GetTimeSinceLastSet("Train"), 5399, 5401);
		// Expediting moves the stamp later: the time since it shrinks by that much.
		GlobalTimer.AddSeconds("Train", 600);
		Assert.InRange(GlobalTimer.GetTimeSinceLastSet("Train"), 4799, 4801);
		GlobalTimer.Remove("Train");
		StandIn.Reset(keepSaveFile: true);
		Assert.False(GlobalTimer.Has("Train"));
	}

	static List<iDetectable> Detectables(object ignore = null)
	{
		List<iDetectable> seen = new List<iDetectable>();
		LevelController.Iterate<iDetectable>(ignore, seen.Add);
		return seen;
	}

	static FootPrintDetection Print()
	{
		return new GameObject("FootPrint").AddComponent<FootPrintDetection>();
	}

	[Fact]
	public void AFootprintIsDetectableUntilItsLifeRunsOut()
	{
		StandIn.Reset();
		FootPrintDetection a = Print(), b = Print();
		Assert.Equal(new iDetectable[] { a, b }, Detectables());
		Assert.Equal(new iDetectable[] { b }, Detectables(a));
		a.gameObject.SetActive(false);
		Assert.Equal(new iDetectable[] { b }, Detectables());
		a.gameObject.SetActive(true);
		a.gameObject.SetActive(true);
		Assert.Equal(new iDetectable[] { b, a }, Detectables());

		// What one visit removes is not visited afterwards.
		List<iDetectable> visited = new List<iDetectable>();
		LevelController.Iterate<iDetectable>(d => { visited.Add(d); UnityEngine.Object.DestroyImmediate(a.gameObject); });
		Assert.Equal(new iDetectable[] { b }, visited);

		StandIn.StepSeconds(b.fullLife + 0.5f);
		Assert.Empty(Detectables());
		Assert.True(b == null);
	}

	[Fact]
	public void FootprintsDoNotAgeWhileTheGameIsStopped()
	{
		StandIn.Reset();
		FootPrintDetection print = Print();
		TimeController.Game_TimeScale = 0;
		StandIn.StepSeconds(print.fullLife * 2);
		Assert.Equal(new iDetectable[] { print }, Detectables());
		TimeController.Game_TimeScale = 1;
		StandIn.StepSeconds(print.fullLife + 0.5f);
		Assert.Empty(Detectables());
	}

	[Fact]
	public void OnlyANewTutorialStepIsAnnounced()
	{
		StandIn.Reset();
		List<int> heard = new List<int>();
		TutorialManager.OnTutorialLevelChange += heard.Add;
		TutorialManager.Level = 30;
		TutorialManager.Level = 30;
		Assert.False(TutorialManager.AllowPlayerMovement(1));
		TutorialManager.Level = 40;
		Assert.Equal(new[] { 30, 40 }, heard);
		Assert.True(TutorialManager.AllowPlayerMovement(1));
		Assert.True(TutorialManager.AllowExtra(0));
		TutorialManager.LockExtraTutorial(0);
		Assert.False(TutorialManager.AllowExtra(0));
		Assert.True(TutorialManager.AllowExtra(1));
	}
}
