/*
 * Plays levels through the game's own input handlers and screens, advancing frames with StandIn.
 * Some tests start at level select through FromTheStart and Playing. Others take, through
 * Drive.Play, the first seed whose generated manifest passes a predicate such as Near or Has.
 * Touches go to GameMenuController as pointer events, the game pad gets drag events, and screen
 * buttons are fired through onClick. Until and Go step frames until a condition holds, within a
 * frame budget. Results are read from the player, the current level data, screen texts and
 * PersistantPlayerData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Drive;
using Level = LG_V3.LevelGenerator.LevelInstanceData;
using Object = UnityEngine.Object;
using ST = CanvasController.ScreenType;

/// A level played as a player plays it: loading, walking, cover, pickups, cages, caches, pickpocketing, the exit and
/// the tally, being caught and the last chance, pause.
public class LevelPlayTests
{
	/// <summary>
	/// Steps one frame at a time while done is false, up to the given number of frames. done is
	/// checked once more at the end, so a condition that turns true on the last step still passes.
	/// Because it is declared in this class, calls here use it rather than Drive's.
	/// </summary>
	static bool Until(Func<bool> done, int frames = 900)
	{
		for (int i = 0; i < frames && !done(); i++)
			StandIn.Step();
		return done();
	}

	static GameObject Screen(ST t)
	{
		GameObject s;
		// Null when there is no CanvasController or it has no screen of that type.
		return CanvasController.self && CanvasController.self.Lookup.TryGetValue(t, out s) ? s : null;
	}

	static bool Shown(ST t) { return Screen(t) && Screen(t).activeInHierarchy; }

	/// <summary>
	/// Finds the button by its child path and invokes onClick directly, with no pointer event.
	/// </summary>
	static void Press(ST t, string button) { Screen(t).transform.Find(button).GetComponent<Button>().onClick.Invoke(); }

	static string Text(ST t, string path) { return Screen(t).transform.Find(path).GetComponent<Text>().text; }

	/// The example from its start: level select, then a tap on the first land, which starts its level.
	static void FromTheStart()
	{
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		// Waits for level select to be active and the loading screen to be gone.
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		// A click in the middle of the screen, on the world map.
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
	}

	static void Playing()
	{
		// After the game screen opens with time running, 30 more frames pass before the test goes
		// on.
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		StandIn.Step(30);
	}

	/// The level of the first seed whose manifest passes want (every unlock, top difficulty).
	static void Play(Func<Level, bool> want, int difficulty = 9, int unlocks = -1)
	{
		Drive.Play(want, seed => new LevelGenerationOptions(0) { Seed = seed, Difficulty = difficulty, _Dependancies = unlocks });
	}

	/// The level has an object of the id between 12 and reach from its start.
	static bool Near(Level d, string id, Func<IDictionary, bool> data = null, float reach = 24)
	{
		// The start cell's corner plus 4 gives its middle. An object counts only if it is more
		// than 12 and at most reach away. With the default reach, one 20 units away passes and one
		// 10 away does not.
		Vector3 a = LevelGenerator.TableCoordinate.ToWorld(d.PlayerStartPosition, d.CurrentTerrainGridSize, LevelGenerator.CellSize) + new Vector3(4, 0, 4);
		return d.ObjectData.Values.Any(o => o.ID == id && (data == null || data(o.Data)) && Vector3.Distance(o.Position, a) <= reach && Vector3.Distance(o.Position, a) > 12);
	}

	static Player P { get { return Player.Instance; } }

	/// A touch on the level, played as the EventSystem sends it to the game screen; true when something took it.
	static bool Tap(Vector3 world)
	{
		// Sends down and up, then a click only if no handler cleared eligibleForClick. It returns
		// true when a handler did clear it.
		PointerEventData e = new PointerEventData(null) { position = CameraController.Instance.GetComponent<Camera>().WorldToScreenPoint(world), eligibleForClick = true };
		GameMenuController.active.OnPointerDown(e);
		GameMenuController.active.OnPointerUp(e);
		if (e.eligibleForClick)
			GameMenuController.active.OnPointerClick(e);
		return !e.eligibleForClick;
	}

	/// Taps toward the target every second until done; with revive, the ad revives the player whenever a guard
	/// catches them.
	static void Go(Func<Vector3> at, Func<bool> done, int frames = 1800, bool revive = false)
	{
		// Every 30 frames it taps at() again, so a moving target is followed. It doesn't tap while
		// the player is dead. The frame budget ends in a failed assertion if done never holds.
		for (int i = 0; i < frames && !done(); i++)
		{
			if (revive && Shown(ST.Lose))
				Press(ST.Lose, "Video");
			if (i % 30 == 0 && !P.isDead)
				Tap(at());
			StandIn.Step();
		}
		Assert.True(done());
	}

	static T Nearest<T>(Func<T, bool> which = null) where T : Component
	{
		// Throws when no component matches.
		return Object.FindObjectsOfType<T>().Where(c => which == null || which(c)).OrderBy(c => Vector3.Distance(c.transform.position, P.transform.position)).First();
	}

	[Fact]
	public void ALevelLoadsWithTimeFrozenThenTheGameScreenOpens()
	{
		StandIn.Reset();
		FromTheStart();
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "Random"));
		// Only log lines written after this point are read.
		int log = StandIn.Log.Count;
		bool frozen = true;
		while (!Shown(ST.Game) && Time.frameCount < 2000)
		{
			StandIn.Step();
			// Stays true only if time was frozen on every frame before the game screen opened.
			frozen &= TimeController.Game_TimeScale == 0 || Shown(ST.Game);
		}
		// 19 is the length of "Update Progress to ". The number is parsed with the invariant
		// culture.
		List<float> progress = StandIn.Log.Skip(log).Where(l => l.StartsWith("Update Progress to ")).Select(l => float.Parse(l.Substring(19), System.Globalization.CultureInfo.InvariantCulture)).ToList();
		Assert.True(frozen);
		// More than five distinct values, the last of them 1.
		Assert.True(progress.Distinct().Count() > 5 && progress.Last() == 1);
		// Each value is no smaller than the one before it.
		Assert.True(progress.Zip(progress.Skip(1), (a, b) => a <= b).All(x => x));

		StandIn.Step(30);
		Assert.Equal(1, TimeController.Game_TimeScale);
		Assert.True(CanvasController.self.IsTopScreen(Screen(ST.Game)));
		Assert.Equal("0/" + LevelGenerator.CurrentLevelData.NumberOfLBF, Text(ST.Game, "Objectives/Count"));
		Assert.Equal(Player.StartPosition, P.transform.position);
	}

	[Fact]
	public void TheGamePadWalksThenRunsThePlayerWhereItIsDragged()
	{
		StandIn.Reset();
		FromTheStart();
		Playing();
		GamePad pad = GamePad.Instance;
		Vector2 centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		PointerEventData e = new PointerEventData(null) { position = centre };
		pad.OnBeginDrag(e);
		// A drag of 50 pixels should walk; the drag of 300 below should run.
		e.position = centre + new Vector2(50, 0);
		pad.OnDrag(e);
		Vector3 from = P.transform.position, right = CameraController.Instance.GamePadTransformHelper.right;
		StandIn.Step(30);
		Vector3 walked = P.transform.position - from;
		// The player moved within 5 degrees of the pad helper's right and more than 2 units,
		// without running.
		Assert.True(Vector3.Angle(walked, right) < 5 && walked.magnitude > 2 && !P.IsRunning);

		e.position = centre + new Vector2(300, 0);
		pad.OnDrag(e);
		from = P.transform.position;
		StandIn.Step(30);
		Assert.True(P.IsRunning && (P.transform.position - from).magnitude > walked.magnitude * 1.4f);

		pad.OnEndDrag(e);
		// Two frames for the player to stop, then no movement over 30 frames.
		StandIn.Step(2);
		from = P.transform.position;
		StandIn.Step(30);
		Assert.Equal(from, P.transform.position);
	}

	[Fact]
	public void ThePlayerDucksInCover()
	{
		StandIn.Reset();
		// Difficulty 0 with no unlocks, and a SmallBlocker whose data has "u".
		Play(d => Near(d, "Prefabs/Misc/SmallBlocker", h => h.Contains("u")), 0, 0);
		DuckVolume cover = Nearest<DuckVolume>();
		Vector3 c = cover.GetComponent<Collider>().bounds.center;
		c.y = 0;
		// Drops the cover's centre to ground height and tries four spots 6 units out. The first
		// spot a Tap takes is used.
		Vector3 spot = new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back }.Select(v => c + v * 6).First(Tap);
		Assert.True(Until(() => !P.IsMoving && Vector3.Distance(P.transform.position, spot) < 3, 900));
		Assert.True(P.IsDucking);

		Tap(Player.StartPosition);
		Assert.True(Until(() => !P.IsDucking, 300));
	}

	[Fact]
	public void PickupsGoToTheInventoryAndTheCounters()
	{
		StandIn.Reset();
		Play(d => Near(d, "Prefabs/Collectables/ThrowableFlag", null, 40) && Near(d, "Prefabs/Collectables/Evidence", null, 40) && Near(d, "Prefabs/Collectables/Critter", null, 40), 0, 0);
		Level level = LevelGenerator.CurrentLevelData;

		ThrowablePickup flag = Nearest<ThrowablePickup>();
		// Revive is on, so being caught doesn't end the walk.
		Go(() => flag.transform.position, () => !flag, 1800, true);
		Assert.Equal(1, P.CountInv<Throwable>());

		Item evidence = Nearest<Item>(i => i.itemType == ItemType.Evidence);
		Go(() => evidence.transform.position, () => !evidence, 1800, true);
		Assert.Equal(1, level.CollectedEvidence);

		// A squashed critter drops its bones nearby.
		SquirrelController critter = Nearest<SquirrelController>();
		Go(() => critter.transform.position, () => !critter, 1800, true);
		Item[] bones = null;
		// bones is set inside the condition, which waits up to 60 frames for any bone to appear.
		Assert.True(Until(() => (bones = Object.FindObjectsOfType<Item>().Where(i => i.itemType == ItemType.Bone).ToArray()).Length > 0, 60));
		StandIn.Step(30);
		// A bone adds its value (a guard that spots the player later makes them drop what they carry).
		Item bone = bones.OrderBy(b => Vector3.Distance(b.transform.position, P.transform.position)).First();
		// The value is read before the pickup destroys the bone.
		int before = level.ToAddBones, value = bone.Value;
		Go(() => bone.transform.position, () => !bone, 1800, true);
		Assert.Equal(before + value, level.ToAddBones);
	}

	[Fact]
	public void ACageOpensByTouchAndFreesItsCaptive()
	{
		StandIn.Reset();
		Play(d => Near(d, "Prefabs/Collectables/Cage", h => Convert.ToInt32(h["t"]) == 0), 0, 0);
		Cage cage = Nearest<Cage>(c => c.myType == Cage.Type.Basic);
		Vector3 at = cage.transform.position;
		Tap(at + Vector3.up);
		Assert.True(Until(() => !cage));
		// A freed captive running to the exit appears within 5 units of where the cage stood.
		Assert.True(Until(() => Object.FindObjectsOfType<RunToExit>().Any(r => Vector3.Distance(r.transform.position, at) < 5), 10));
		Assert.Equal("1/" + LevelGenerator.CurrentLevelData.NumberOfLBF, Text(ST.Game, "Objectives/Count"));
		Assert.Equal(1, LevelGenerator.CurrentLevelData.ToAddCount);
	}

	[Fact]
	public void ATimedCageOpensAfterTheWaitInItsZone()
	{
		StandIn.Reset();
		// Only the timed-cage unlock is given.
		Play(d => Near(d, "Prefabs/Collectables/Cage", h => Convert.ToInt32(h["t"]) == 1), 0, (int)LevelGenerationDependanies.UnlockedTimedCage);
		Cage cage = Nearest<Cage>(c => c.myType == Cage.Type.Timed);
		Bounds zone = cage.Timed.transform.Find("Trigger").GetComponent<Collider>().bounds;
		Tap(cage.transform.position + Vector3.up);
		Assert.True(Until(() => zone.Contains(P.transform.position + Vector3.up)));
		int entered = Time.frameCount;
		Assert.True(Until(() => !cage, 90));
		// The cage opens 43 to 47 frames after the player enters the zone.
		Assert.InRange(Time.frameCount - entered, 43, 47);
	}

	[Fact]
	public void ALockedCageOpensOnlyWithAKeyOrByForce()
	{
		StandIn.Reset();
		Play(d => Near(d, "Prefabs/Collectables/Cage", h => Convert.ToInt32(h["t"]) == 3), 0, (int)LevelGenerationDependanies.UnlockedLockedCage);
		Cage cage = Nearest<Cage>(c => c.myType == Cage.Type.Locked);
		Tap(cage.transform.position + Vector3.up);
		// The player stops within 7 units and 30 frames go by, but the cage is still there.
		Assert.True(Until(() => !P.IsMoving && Vector3.Distance(P.transform.position, cage.transform.position) < 7));
		StandIn.Step(30);
		Assert.True(cage);

		Tap(Player.StartPosition);
		Assert.True(Until(() => !P.IsMoving && Vector3.Distance(P.transform.position, Player.StartPosition) < 1));
		// The Hulk is fired back at the start, and the same cage must then break within 300
		// frames.
		GameMenuController.active.GetComponentsInChildren<AbilityButton>().First(b => b.ID == AbilityManager.AbilityID.Hulk).GetComponent<Button>().onClick.Invoke();
		Assert.True(P.IsHulking);
		Go(() => cage.transform.position, () => !cage, 300);
	}

	[Fact]
	public void PickpocketingTakesAGuardsKeyWhichOpensALockedCage()
	{
		StandIn.Reset();
		// Every unlock at difficulty 9. It needs a guard whose data holds "Inv" and a locked cage.
		Play(d => d.ObjectData.Values.Any(o => o.Data.Contains("Inv")) && Has(d, "Prefabs/Collectables/Cage", h => Convert.ToInt32(h["t"]) == 3));
		PickpocketVolume pocket = Object.FindObjectsOfType<PickpocketVolume>().First(v => v.HasItem);
		AIPather carrier = pocket.transform.parent.GetComponent<AIPather>();
		Tap(carrier.transform.position + Vector3.up);
		// Either ending stops the wait; the key count below tells which one happened.
		Assert.True(Until(() => !pocket.HasItem || P.isDead, 900));
		Assert.Equal(1, P.CountInv<Key>());
		Assert.True(P.InvIndicator.gameObject.activeSelf);
		// The carrier's level data loses its "Inv" entry.
		Assert.False(LevelGenerator.CurrentLevelData.GetObjectData(carrier.I_ID).Contains("Inv"));

		Cage cage = Nearest<Cage>(c => c.myType == Cage.Type.Locked);
		Go(() => cage.transform.position, () => !cage);
		// Opening the cage uses the key up.
		Assert.Equal(0, P.CountInv<Key>());
	}

	[Fact]
	public void ACacheKeepsItsItemsUntilTheHulkSmashesIn()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Misc/Cache"));
		CacheStructureReferenceIndex cache = Object.FindObjectOfType<CacheStructureReferenceIndex>();
		Item crystal = Nearest<Item>(i => i.itemType == ItemType.Crystal && Vector3.Distance(i.transform.position, cache.spawnArea.transform.position) < 6);
		// Drive.Go, not this class's Go: it stops with the player halted within 12 units. The
		// crystal must still be there 60 frames later.
		Drive.Go(() => crystal.transform.position, () => !P.IsMoving && Vector3.Distance(P.transform.position, crystal.transform.position) < 12, 1800);
		StandIn.Step(60);
		Assert.True(crystal);

		GameMenuController.active.GetComponentsInChildren<AbilityButton>().First(b => b.ID == AbilityManager.AbilityID.Hulk).GetComponent<Button>().onClick.Invoke();
		Go(() => crystal.transform.position, () => !crystal, 300);
		Assert.True(LevelGenerator.CurrentLevelData.ToAddCrystal > 0);
	}

	[Fact]
	public void ReachingTheOpenedExitWinsAndTheTallyShowsTheSavedRewards()
	{
		StandIn.Reset();
		PersistantPlayerData.TribeCount = 10;
		FromTheStart();
		Playing();
		Level level = LevelGenerator.CurrentLevelData;
		Exit exit = Object.FindObjectOfType<Exit>();
		// Cages are visited nearest first, from a list taken before any of them breaks.
		foreach (Cage cage in Object.FindObjectsOfType<Cage>().OrderBy(c => Vector3.Distance(c.transform.position, P.transform.position)).ToArray())
		{
			// The exit stays closed while any cage remains.
			Assert.False(exit.isActivated);
			Go(() => Toward(cage.transform.position), () => !cage, 3600, true);
		}
		Assert.True(exit.isActivated);
		// Totals from before the exit, to compare with after.
		int soft = PersistantPlayerData.SoftTotal, hard = PersistantPlayerData.HardTotal;
		Go(() => Toward(exit.transform.position), () => Shown(ST.Tally), 3600, true);

		int bones = level.NumberOfBones, gems = level.NumberOfCrystalCollect, pack = level.NumberOfLBF;
		// Bones and gems are shown with N0 digit grouping.
		Assert.Equal("+" + bones.ToString("N0"), Text(ST.Tally, "Bones"));
		Assert.Equal("+" + gems.ToString("N0"), Text(ST.Tally, "Gems"));
		Assert.Equal("+" + pack, Text(ST.Tally, "Pack"));
		// The tribe grows by the pack, and the totals grow by the tally's bones and gems.
		Assert.Equal(10 + pack, PersistantPlayerData.TribeCount);
		Assert.Equal(soft + bones, PersistantPlayerData.SoftTotal);
		Assert.Equal(hard + gems, PersistantPlayerData.HardTotal);
		Assert.Equal(0, TimeController.Game_TimeScale);
	}

	/// Holds a press on the player: a whistle, which guards within earshot come to.
	static void Whistle()
	{
		// The press is held for 20 frames and released without a click.
		PointerEventData e = new PointerEventData(null) { position = CameraController.Instance.GetComponent<Camera>().WorldToScreenPoint(P.transform.position + Vector3.up) };
		GameMenuController.active.OnPointerDown(e);
		StandIn.Step(20);
		GameMenuController.active.OnPointerUp(e);
	}

	/// Goes near the nearest guard and whistles until it catches the player and the last-chance screen opens.
	static void Caught()
	{
		// Waits out any Hulk, then makes up to 30 tries.
		Assert.True(Until(() => !P.IsHulking, 600));
		for (int i = 0; i < 30 && !Shown(ST.Lose); i++)
		{
			AIPather guard = Nearest<AIPather>();
			Vector3 g = guard.transform.position;
			// If the guard is more than 15 units away, the tap goes to a point 10 units from the
			// guard toward the player. For a guard at (0,0,0) and the player at (30,0,0), that is
			// (10,0,0). If the guard is close or the tap isn't taken, the player whistles instead.
			if (Vector3.Distance(g, P.transform.position) < 15 || !Tap(g + (P.transform.position - g).normalized * 10))
				Whistle();
			Until(() => Shown(ST.Lose), 60);
		}
		Assert.True(Shown(ST.Lose));
		Assert.Equal(0, TimeController.Game_TimeScale);
	}

	[Fact]
	public void BeingCaughtOffersARevivalByAnAdOrGemsOrGoesBackToLevelSelect()
	{
		StandIn.Reset();
		PersistantPlayerData.TribeCount = 10;
		// 150 gems: one gem revival costs 100 and leaves 50, which is then too few for another.
		PersistantPlayerData.HardTotal = 150;
		FromTheStart();
		Playing();
		Caught();
		Assert.True(Screen(ST.Lose).transform.Find("Video").gameObject.activeSelf);
		Press(ST.Lose, "Video");
		Assert.False(Shown(ST.Lose) || P.isDead);
		// An ad revival leaves the player hulking, with time running.
		Assert.True(P.IsHulking && TimeController.Game_TimeScale == 1);

		// An ad is always ready here, so the gem offer stays hidden; its button is pressed all the same.
		Caught();
		Press(ST.Lose, "Gems");
		Assert.False(Shown(ST.Lose) || P.isDead);
		Assert.Equal(50, PersistantPlayerData.HardTotal);

		Caught();
		// With 50 gems, the store opens on top, the player stays dead and the total is unchanged.
		Press(ST.Lose, "Gems");
		Assert.True(CanvasController.self.IsTopScreen(Screen(ST.Store)));
		Assert.True(P.isDead);
		Assert.Equal(50, PersistantPlayerData.HardTotal);

		Press(ST.Store, "Close");
		Press(ST.Lose, "Quit");
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "LevelSelect"));
		// Quitting after being caught costs one of the ten tribe members.
		Assert.Equal(9, PersistantPlayerData.TribeCount);
	}

	[Fact]
	public void PauseStopsTheGameResumeGoesOnAndQuitReturnsToLevelSelect()
	{
		StandIn.Reset();
		FromTheStart();
		Playing();
		Transform guard = Object.FindObjectsOfType<AIPather>().First().transform;
		Press(ST.Game, "Pause");
		Assert.True(CanvasController.self.IsTopScreen(Screen(ST.Pause)));
		Assert.Equal(0, TimeController.Game_TimeScale);
		Vector3 at = guard.position;
		StandIn.Step(60);
		// The guard doesn't move during 60 paused frames.
		Assert.Equal(at, guard.position);

		Press(ST.Pause, "Resume");
		Assert.True(CanvasController.self.IsTopScreen(Screen(ST.Game)));
		StandIn.Step(90);
		// After resuming, 90 frames move the guard.
		Assert.NotEqual(at, guard.position);

		Press(ST.Game, "Pause");
		Press(ST.Pause, "Quit");
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "LevelSelect"));
	}
}
