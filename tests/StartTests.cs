/*
 * Boots the game from its first scene at a chosen tutorial step and bone count and waits until
 * level select is filled in. Each test then presses buttons, drags the land ring or moves the
 * unbiased clock, and checks what the screen shows and what the save holds. Each test begins with
 * StandIn.Reset. Reset(true) is used partway through where a second boot checks state kept from
 * the first. The helpers find UI by path under the active LevelSelectScreen, so they only work
 * once Ready holds.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start: the boot, loading and level select, each run from the example's first scene.
/// </summary>
public class StartTests
{
	static bool Ready
	{
		get
		{
			// The non-empty title check waits until the dock is filled, not just until the screen
			// is shown.
			return LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy
				&& !CanvasController.self.Lookup[CanvasController.ScreenType.LoadingScreen].activeSelf && Text("Dock/Level/Title") != "";
		}
	}

	/// <summary>
	/// The game from its first scene until level select shows the first land, with the save at a tutorial step (past
	/// them all by default) and the given bones.
	/// </summary>
	static void Boot(int tutorial = 4000, int bones = 250)
	{
		TutorialManager.Level = tutorial;
		PersistantPlayerData.SoftTotal = bones;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		// Waiting is capped at 900 frames, so a boot that never settles fails the assert instead
		// of hanging the run.
		for (int i = 0; i < 900 && !Ready; i++)
			StandIn.Step();
		Assert.True(Ready, "level select did not open");
	}

	static GameObject UI(string path) { return LevelSelectScreen.active.transform.Find(path).gameObject; }
	static string Text(string path) { return UI(path).GetComponent<Text>().text; }
	static bool Shown(string path) { return UI(path).activeInHierarchy; }

	static void Press(string path)
	{
		UI(path).GetComponent<Button>().onClick.Invoke();
		// Sixty frames let whatever the press starts run its course before the next assert.
		StandIn.Step(60);
	}

	/// <summary>
	/// The press position is always the screen centre, so each drag is measured from where it
	/// began.
	/// </summary>
	static PointerEventData At(float x) { return new PointerEventData(null) { position = new Vector2(x, Screen.height / 2), pressPosition = new Vector2(Screen.width / 2, Screen.height / 2) }; }

	/// <summary>
	/// A finger drag across the ring by dx pixels in the given number of frames, then let go and wait.
	/// </summary>
	static void Drag(float dx, int frames)
	{
		LS_WorldManager wm = LS_WorldManager.active;
		float x = Screen.width / 2;
		wm.OnBeginDrag(At(x));
		// The dx is split evenly over the frames. Drag(-300, 30) moves 10 px per frame, while
		// Drag(-60, 2) moves 30 px per frame, which is treated as a fling.
		for (int i = 1; i <= frames; i++)
		{
			wm.OnDrag(At(x + dx * i / frames));
			StandIn.Step();
		}
		wm.OnEndDrag(At(x + dx));
		StandIn.Step(60);
	}

	static void TapCentre()
	{
		LS_WorldManager.active.OnPointerClick(At(Screen.width / 2));
		StandIn.Step();
	}

	/// <summary>
	/// Offsets add up, so Clock(3.9) followed by Clock(0.2) leaves the clock 4.1 hours ahead.
	/// </summary>
	static void Clock(double hours) { UnbiasedTime.StandInOffset += TimeSpan.FromHours(hours); }

	[Fact]
	public void TheGameStartsAndReachesLevelSelect()
	{
		StandIn.Reset();
		Boot(0);
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		// Index 0 is the cave (the browse test finds Dock/Cave there), so a fresh start opens on
		// the land after it.
		Assert.Equal(1, LS_WorldManager.active.CurrentIndex);
		Assert.Equal("Forest", Text("Dock/Level/Title"));
		Assert.Equal("0", Text("Dock/Level/Cost"));
		Assert.Equal("250", Text("Bones"));
		Assert.Equal("100", Text("Gems"));
		Assert.Equal("Free gift", Text("FreeGift/Collect/Label"));
		Assert.Equal(0f, LevelLoadMenuController.active.fogMat.GetFloat("_Intensity"));
	}

	[Fact]
	public void BrowsingTheLandsSettlesOnOneAndFillsTheDock()
	{
		StandIn.Reset();
		Boot();
		Press("Right");
		Assert.Equal(2, LS_WorldManager.active.CurrentIndex);
		// Index 2 is locked, so only the locked panel shows and it names the requirement.
		Assert.True(Shown("Dock/Locked") && !Shown("Dock/Level"));
		Assert.Equal("Himalayas", Text("Dock/Locked/Title"));
		Assert.Equal("10+", Text("Dock/Locked/Needs"));
		Press("Left");
		Press("Left");
		Assert.Equal(0, LS_WorldManager.active.CurrentIndex);
		Assert.True(Shown("Dock/Cave") && !Shown("CaveButton"));

		// A slow drag short of half a land springs back; past half it settles on the next one.
		Drag(-80, 20);
		Assert.Equal(0, LS_WorldManager.active.CurrentIndex);
		Drag(-300, 30);
		Assert.Equal(1, LS_WorldManager.active.CurrentIndex);
		Assert.Equal("Forest", Text("Dock/Level/Title"));
		// A fling carries one land further than where the finger let go.
		Drag(-60, 2);
		Assert.Equal(2, LS_WorldManager.active.CurrentIndex);
		Assert.Equal("Himalayas", Text("Dock/Locked/Title"));
	}

	[Fact]
	public void TheFreeGiftPaysOnceEveryFourHours()
	{
		StandIn.Reset();
		Boot();
		Assert.True(Shown("FreeGift/Collect") && !Shown("FreeGift/Timer"));
		Press("FreeGift/Collect");
		// One collect pays 100 bones and 250 gems: 250 becomes 350 and 100 becomes 350.
		Assert.Equal(350, PersistantPlayerData.SoftTotal);
		Assert.Equal(350, PersistantPlayerData.HardTotal);
		StandIn.Step(30);
		Assert.Equal("350", Text("Bones"));
		Assert.Equal("350", Text("Gems"));
		Assert.True(!Shown("FreeGift/Collect") && Shown("FreeGift/Timer"));
		// Either 04:00:00 or 03:59:xx is accepted, since a second may pass before the read.
		Assert.Matches(@"0(4:00:00|3:59:\d\d)", Text("FreeGift/Timer"));

		// At 3.9 hours the gift stays closed; the extra 0.2 hours pushes it past four.
		Clock(3.9);
		StandIn.Step();
		Assert.True(!Shown("FreeGift/Collect"));
		Clock(0.2);
		StandIn.Step();
		Assert.True(Shown("FreeGift/Collect") && !Shown("FreeGift/Timer"));
		Press("FreeGift/Collect");
		// Both totals were 350 before, so any payout takes their sum above 700.
		Assert.True(PersistantPlayerData.SoftTotal + PersistantPlayerData.HardTotal > 700);
		Assert.True(Shown("FreeGift/Timer"));
	}

	[Fact]
	public void TheActionCratePaysAfterFiveActionsThenCoolsDown()
	{
		StandIn.Reset();
		SaveData.Set("ActionCrateCounter", 4);
		Boot();
		// A counter of 4 shows four progress marks and no collect button.
		Assert.True(Shown("ActionGift/Progress/4") && !Shown("ActionGift/Progress/5") && !Shown("ActionGift/Collect"));

		StandIn.Reset();
		SaveData.Set("ActionCrateCounter", 5);
		Boot();
		Assert.True(Shown("ActionGift/Collect") && !Shown("ActionGift/Progress"));
		Press("ActionGift/Collect");
		// The first crate brings the second character and 50 bones.
		Assert.Equal(300, PersistantPlayerData.SoftTotal);
		Assert.True(CharacterManager.GetInfo(CharacterManager.CharacterID.L1_2).IsUnlocked);
		Assert.True(Shown("ActionGift/Timer") && !Shown("ActionGift/Collect"));
		// While the crate cools down, adding actions returns false.
		Assert.False(LevelSelectScreen.AddToActionCounter(5));

		Clock(24.1);
		StandIn.Step();
		// After more than 24 hours, progress starts over with no marks shown.
		Assert.True(Shown("ActionGift/Progress") && !Shown("ActionGift/Timer") && !Shown("ActionGift/Progress/1"));
	}

	[Fact]
	public void TheBonePitPaysTheBonesAccrued()
	{
		StandIn.Reset();
		Boot();
		Press("CaveButton");
		Assert.Equal(0, LS_WorldManager.active.CurrentIndex);
		Transform badge = LS_WorldManager.active.GetCenterArt().transform.Find("BonePit/Badge");
		// Four hours is not yet enough to show the badge; the later Clock(6) brings the total to
		// ten hours.
		Clock(4);
		StandIn.Step();
		Assert.False(badge.gameObject.activeSelf);

		Clock(6);
		StandIn.Step();
		Assert.True(badge.gameObject.activeSelf);
		Transform pit = badge.parent;
		Assert.True(pit.Find("Small").gameObject.activeSelf && !pit.Find("Medium").gameObject.activeSelf);
		badge.GetComponent<Button>().onClick.Invoke();
		// Collecting adds 10 bones to the starting 250 and empties the pile.
		Assert.Equal(260, PersistantPlayerData.SoftTotal);
		StandIn.Step(60);
		Assert.Equal("260", Text("Bones"));
		Assert.False(badge.gameObject.activeSelf || pit.Find("Small").gameObject.activeSelf);
	}

	/// Experience gained since the last visit unlocks new dangers: the land's art shows a tip for each, and Next cycles them.
	[Fact]
	public void TheLandShowsATipForEachNewUnlock()
	{
		StandIn.Reset();
		// Saving 180 experience before boot yields exactly two new unlocks, Guards and then Pit
		// traps, in that order.
		SaveData.Set("Experience", 180);
		Boot();
		Transform tip = LS_WorldManager.active.GetCenterArt().transform.Find("ToolTip");
		Assert.True(tip.gameObject.activeSelf);
		string first = tip.Find("Title").GetComponent<Text>().text;
		tip.Find("Next").GetComponent<Button>().onClick.Invoke();
		string second = tip.Find("Title").GetComponent<Text>().text;
		Assert.Equal(new[] { "Guards", "Pit traps" }, new[] { first, second });
	}

	[Theory]
	[InlineData(5, true)]
	[InlineData(9, false)]
	public void DayAndNightFollowTheClock(int hour, bool night)
	{
		StandIn.Reset();
		// The offset moves the unbiased clock to today at the given hour. Hour 5 counts as night
		// and hour 9 as day.
		UnbiasedTime.StandInOffset = DateTime.Today.AddHours(hour) - DateTime.Now;
		Boot();
		LS_WorldManager wm = LS_WorldManager.active;
		Assert.Equal(night, wm.IsNight);
		Assert.Same(night ? wm.NightBG : wm.DayBG, wm.BG.sprite);
		Assert.Equal(night ? wm.NightAmbient : wm.DayAmbient, RenderSettings.ambientLight);
		Assert.Equal(night ? "lbf_ambience_forestnight" : "lbf_ambience_forestday", AudioManager.Instance.ambientTrack.name);
	}

	[Fact]
	public void BeforeTheNightTutorialItIsAlwaysDay()
	{
		StandIn.Reset();
		UnbiasedTime.StandInOffset = DateTime.Today.AddHours(5) - DateTime.Now;
		// At tutorial step 1400, even 5 am shows as day.
		Boot(1400);
		Assert.False(LS_WorldManager.active.IsNight);
	}

	[Fact]
	public void TappingALandWithEnoughBonesStartsItsLevel()
	{
		StandIn.Reset();
		Boot(4000, 5000);
		int cost = int.Parse(Text("Dock/Level/Cost"));
		Assert.True(cost > 0);
		TapCentre();
		// The cost is deducted on the tap itself, before the loading screen finishes.
		Assert.Equal(5000 - cost, PersistantPlayerData.SoftTotal);
		Assert.True(CanvasController.self.IsTopScreen(LevelLoadMenuController.active.gameObject));
		Material fog = LevelLoadMenuController.active.fogMat;
		StandIn.Step(3);
		// After 3 frames the fog is partway up; by 13 frames it is at full intensity in the Random
		// scene.
		Assert.InRange(fog.GetFloat("_Intensity"), 0.1f, 0.9f);
		StandIn.Step(10);
		Assert.Equal("Random", SceneManager.GetActiveScene().name);
		Assert.Equal(1f, fog.GetFloat("_Intensity"));

		// Played once, the level is entered again for free.
		StandIn.Reset(true);
		// With no bones at all, the played level still loads.
		Boot(4000, 0);
		TapCentre();
		StandIn.Step(13);
		Assert.Equal("Random", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TappingALandWithTooFewBonesOpensTheNeedBonesPopup()
	{
		StandIn.Reset();
		Boot(4000, 10);
		string cost = Text("Dock/Level/Cost");
		// The cost is shown in red when the player has too few bones.
		Assert.Equal(Color.red, UI("Dock/Level/Cost").GetComponent<Text>().color);
		TapCentre();
		GameObject popup = CanvasController.self.Lookup[CanvasController.ScreenType.PopupWindowNeedBones];
		Assert.True(CanvasController.self.IsTopScreen(popup));
		Assert.Equal(cost, popup.transform.Find("BoneCost").GetComponent<Text>().text);
		Assert.StartsWith("Not enough bones!", popup.transform.Find("Summary").GetComponent<Text>().text);
		// Opening the popup spends no bones.
		Assert.Equal(10, PersistantPlayerData.SoftTotal);
		popup.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
		StandIn.Step(30);
		Assert.False(popup.activeSelf);
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ALockedLandDoesNotStartALevel()
	{
		StandIn.Reset();
		Boot(4000, 5000);
		// Pressing Right moves to the locked land at index 2; tapping there neither charges bones
		// nor leaves the scene.
		Press("Right");
		TapCentre();
		StandIn.Step(30);
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		Assert.Equal(5000, PersistantPlayerData.SoftTotal);
	}
}
