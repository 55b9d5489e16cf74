using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Level = LG_V3.LevelGenerator.LevelInstanceData;

/// In a level: the enemies, the hazards, the abilities, throwing, critters, the sound and the colours.
public class LevelActorsTests
{
	/// Plays a level that holds every kind of object (seed 2 of the shipped pieces), handed over as level select hands
	/// its manifest to the level scene, until play starts.
	static Level Play(string land = "Land01", int seed = 2)
	{
		TutorialManager.Level = 5000;
		Level data = null;
		IEnumerator gen = LevelGenerator.GenerateAsync(new LevelGenerationOptions(0) { Seed = seed, Difficulty = 9, _Dependancies = -1, LandID = land }, d => data = d);
		while (gen.MoveNext()) { }
		QuickGenerate.LevelInfo.Manifest = data;
		Scenes.Register();
		SceneManager.LoadScene("Random");
		Assert.True(Until(60, () => Player.Instance && GameMenuController.active && TimeController.Game_TimeScale == 1), "the level did not load");
		StandIn.StepSeconds(1);
		return data;
	}

	static bool Until(float seconds, System.Func<bool> done)
	{
		for (int f = 0; f < seconds * 30; f++)
		{
			if (done())
				return true;
			StandIn.Step();
		}
		return done();
	}

	static Player Hero { get { return Player.Instance; } }

	static T Nearest<T>(Vector3 p) where T : Component
	{
		return Object.FindObjectsOfType<T>().OrderBy(t => Flat(t.transform.position, p)).First();
	}

	static float Flat(Vector3 a, Vector3 b)
	{
		a.y = b.y = 0;
		return Vector3.Distance(a, b);
	}

	/// The walkable point of the path grid nearest p.
	static Vector3 Ground(Vector3 p)
	{
		return (Vector3)AstarPath.active.GetNearest(p, new Pathfinding.NNConstraint()).node.position;
	}

	/// Not killed (the level forgets the killed).
	static bool Alive(AIBase a)
	{
		return a && LevelGenerator.CurrentLevelData.ObjectData.ContainsKey(a.I_ID);
	}

	/// Whether the straight way from a to b keeps clear of every pitfall.
	static bool NoPitBetween(Vector3 a, Vector3 b)
	{
		foreach (Pitfall p in Object.FindObjectsOfType<Pitfall>())
		{
			Vector3 h = p.Rotator.transform.position, ab = b - a;
			float t = Mathf.Clamp01(Vector3.Dot(h - a, ab) / ab.sqrMagnitude);
			if (Flat(a + ab * t, h) < 8)
				return false;
		}
		return true;
	}

	/// Stands the player at p (the player walked there unseen).
	static void Stand(Vector3 p)
	{
		Hero.transform.position = p;
		StandIn.Step();
	}

	/// The sound effects playing now, by catalogue label.
	static List<string> Sounds()
	{
		return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip).Select(s => s.name).ToList();
	}

	static string Music { get { return AudioManager.Instance.mainSource.clip.name; } }

	[Fact]
	public void EveryKindOfEnemyWearsItsLandsModelAndPatrolsItsRoute()
	{
		StandIn.Reset();
		Level level = Play();
		AIBase[] actors = Object.FindObjectsOfType<AIBase>();
		Assert.Equal(new[] { "Dog", "Helicopter", "Hunter", "ICU", "NativeWalker", "SOCKSDog", "Trooper" }, actors.Select(a => a.GetType().Name).Distinct().OrderBy(n => n));
		foreach (AIBase a in actors)
			Assert.Equal(a.ModelResource + "(Clone)", a.Anim.name);
		AIPatrol[] patrols = actors.OfType<AIPatrol>().Where(a => Alive(a) && ((IList)level.ObjectData[a.I_ID].Data["p"]).Count > 1).ToArray();
		Vector3[] from = patrols.Select(a => a.transform.position).ToArray();
		StandIn.StepSeconds(15);
		for (int i = 0; i < patrols.Length; i++)
			Assert.True(Flat(patrols[i].transform.position, from[i]) > 4, patrols[i].name + " stood still");
	}

	/// A guard seen up close goes from idle to seeking to chasing, the music turns to the chase theme, and the guard
	/// catches the player.
	[Fact]
	public void AGuardThatSeesThePlayerChasesThemToTheChaseMusicAndCatchesThem()
	{
		StandIn.Reset();
		Play();
		Hunter hunter = Nearest<Hunter>(Hero.transform.position);
		Assert.StartsWith("lbf_sneaktheme", Music);
		Stand(Ground(hunter.transform.position + hunter.transform.forward * 8));
		Assert.True(Until(2, () => hunter.State == AIBase.GenericStateAI.Seeking));
		Assert.True(Until(3, () => hunter.State == AIBase.GenericStateAI.Chasing));
		StandIn.Step();
		Assert.StartsWith("lbf_chasetheme", Music);
		Assert.Contains("PlayerDetectedSFX", Sounds());
		Assert.True(Until(5, () => Hero.isDead));
	}

	/// The security camera stops its sweep when it spots the player and, once alerted, rings the alarm where the
	/// player stands: the guards in earshot come looking.
	[Fact]
	public void ASecurityCameraThatSpotsThePlayerRingsTheAlarmAndGuardsCome()
	{
		StandIn.Reset();
		Play();
		ICU cam = Object.FindObjectOfType<ICU>();
		AIPather[] guards = Object.FindObjectsOfType<AIPather>().Where(g => Flat(g.transform.position, cam.transform.position) < 50).ToArray();
		Assert.NotEmpty(guards);
		Vector3 sweep = cam.Rotator.forward;
		StandIn.StepSeconds(0.5f);
		Assert.NotEqual(sweep, cam.Rotator.forward);
		Stand(Ground(cam.transform.position + cam.Rotator.forward * 10));
		Assert.True(Until(2, () => cam.State == AIBase.GenericStateAI.Seeking));
		Vector3 facing = cam.Rotator.forward;
		Assert.True(Until(3, () => cam.State == AIBase.GenericStateAI.Chasing));
		Assert.Equal(facing, cam.Rotator.forward);
		StandIn.Step();
		Assert.Contains("AlarmTriggeredSFX", Sounds());
		Assert.Contains(guards, g => g.State != AIBase.GenericStateAI.Idle);
	}

	/// A bear trap snaps shut on an alerted guard that steps in, with its sound, and opens again five seconds later;
	/// on the player it waits its grace first.
	[Fact]
	public void ABearTrapCatchesAnAlertedGuardAndOpensAgain_ThePlayerAfterItsGrace()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.Invisible);
		Play(seed: 135);
		BearTrap trap = Nearest<BearTrap>(Hero.transform.position);
		AIPather guard = Nearest<Hunter>(trap.transform.position);
		Assert.True(Alive(guard) && NoPitBetween(guard.transform.position, trap.transform.position));
		CreateAudioRing.CreateRingWithRadius(Flat(guard.transform.position, trap.transform.position) + 1, trap.transform.position, true, SoundType.RockThrown);
		Assert.True(Until(30, () => trap.Triggered));
		Assert.Contains("BearTrapCloseSFX", Sounds());
		Assert.True(Until(3, () => !guard));
		Assert.True(Until(5, () => !trap.Triggered));
		Assert.Contains("BearTrapOpenSFX", Sounds());

		// Stealthed, the player sets it off harmlessly; once it has reopened and stealth is over, it waits its grace again.
		Press(AbilityManager.AbilityID.Invisible);
		Stand(trap.transform.position);
		Assert.True(Until(1, () => trap.Triggered));
		Assert.False(Hero.isDead);
		Stand(Ground(trap.transform.position + Vector3.back * 4));
		Assert.True(Until(AbilityManager.GetInfo(AbilityManager.AbilityID.Invisible).Duration + 6, () => !trap.Triggered && !Hero.IsSneaking));
		Stand(trap.transform.position);
		StandIn.StepSeconds(0.3f);
		Assert.False(trap.Triggered);
		Assert.True(Until(1, () => trap.Triggered));
		Assert.True(Hero.isDead);
	}

	/// A pitfall opens under whoever stands on it: the player falls in, and so does a guard that comes looking.
	[Fact]
	public void APitfallOpensUnderThePlayerAndAGuardAndClosesAgain()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.Invisible);
		Play();
		Pitfall pit = Nearest<Pitfall>(Hero.transform.position);
		Vector3 hole = pit.Rotator.transform.position;
		AIPather guard = Nearest<Hunter>(hole);
		CreateAudioRing.CreateRingWithRadius(Flat(guard.transform.position, hole) + 1, hole, true, SoundType.RockThrown);
		Assert.True(Until(30, () => !guard));
		Assert.True(pit.Triggered);
		Assert.Contains("PitfallOpenSFX", Sounds());
		Assert.True(Until(6, () => !pit.Triggered));
		Assert.Contains("PitfallCloseSFX", Sounds());

		// Stealthed, the player opens it harmlessly; once it has closed and stealth is over, it waits its grace again.
		Press(AbilityManager.AbilityID.Invisible);
		Stand(hole);
		Assert.True(Until(2, () => pit.Triggered));
		Assert.False(Hero.isDead);
		Stand(Ground(hole + Vector3.back * 8));
		Assert.True(Until(AbilityManager.GetInfo(AbilityManager.AbilityID.Invisible).Duration + 6, () => !pit.Triggered && !Hero.IsSneaking));
		Stand(hole);
		StandIn.StepSeconds(0.7f);
		Assert.False(pit.Triggered);
		Assert.True(Until(2, () => pit.Triggered));
		Assert.True(Hero.isDead);
		StandIn.StepSeconds(3);
		Assert.True(Hero.transform.position.y < -10);
	}

	/// The interval trap springs every few seconds and kills whoever stands on it.
	[Fact]
	public void AnIntervalTrapKillsThePlayerStandingOnIt()
	{
		StandIn.Reset();
		Play();
		Stand(Nearest<IntervalTrap>(Hero.transform.position).transform.position);
		Assert.True(Until(5.1f, () => Hero.isDead));
	}

	/// The trip wire's light show (its clip) lights the laser three seconds in four; crossing it while lit rings the
	/// alarm.
	[Fact]
	public void ALitTripWireRingsTheAlarmWhenThePlayerCrossesIt()
	{
		StandIn.Reset();
		Play();
		TripWire wire = Nearest<TripWire>(Hero.transform.position);
		Assert.True(Until(4, () => wire.Laser.activeSelf));
		Stand(wire.transform.position);
		StandIn.Step();
		Assert.Contains("AlarmTriggeredSFX", Sounds());
		Assert.True(Until(4, () => !wire.Laser.activeSelf));
	}

	/// The sound relay passes the player's whistle on to a guard far out of the whistle's reach, and alerts it.
	[Fact]
	public void ASoundRelayPassesTheWhistleToAFarGuard()
	{
		StandIn.Reset();
		Play();
		AudioSatelite relay = Object.FindObjectOfType<AudioSatelite>();
		AIPather guard = Nearest<AIPather>(relay.transform.position);
		Assert.True(Flat(guard.transform.position, relay.transform.position) < relay.RecievingRadius);
		Vector3 away = (relay.transform.position - guard.transform.position).normalized;
		away.y = 0;
		Stand(Ground(relay.transform.position + away * 15));
		Assert.True(Flat(Hero.transform.position, guard.transform.position) > 25);
		StandIn.StepSeconds(2);
		Whistle();
		Assert.Contains("AlarmTriggeredSFX", Sounds());
		Assert.NotEqual(AIBase.GenericStateAI.Idle, guard.State);
	}

	/// Plays as a character that has the ability trained (as the character screen's Expedite trains it).
	static void Train(AbilityManager.AbilityID id)
	{
		CharacterManager.CharacterID c = System.Enum.GetValues(typeof(CharacterManager.CharacterID)).Cast<CharacterManager.CharacterID>()
			.First(x => x != CharacterManager.CharacterID.NotLoaded && Slot(CharacterManager.GetInfo(x), id) != null);
		CharacterManager.SetCharacter(c);
		Slot(CharacterManager.GetInfo(c), id).Expidite();
	}

	static CharacterManager.CharacterInfo.TrainInfo Slot(CharacterManager.CharacterInfo c, AbilityManager.AbilityID id)
	{
		return new[] { 1, 2 }.Select(c.GetTrainData).FirstOrDefault(t => t != null && t.ID == id);
	}

	/// Presses the ability's button on the game screen's ability bar.
	static void Press(AbilityManager.AbilityID id)
	{
		AbilityButton b = GameMenuController.active.GetComponentsInChildren<AbilityButton>(true).First(x => x.ID == id);
		Assert.NotNull(b.GetComponentInParent<AbilitySelector>().Config2.GetComponentsInChildren<AbilityButton>().Concat(b.GetComponentInParent<AbilitySelector>().Config3.GetComponentsInChildren<AbilityButton>()).Concat(b.GetComponentInParent<AbilitySelector>().Config4.GetComponentsInChildren<AbilityButton>()).FirstOrDefault(x => x == b));
		b.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	}

	/// The ability has cooled down once its cook time has passed on the clock.
	static void CoolsDown(AbilityManager.AbilityID id)
	{
		Assert.False(AbilityManager.IsReady(id));
		UnbiasedTime.StandInOffset += System.TimeSpan.FromSeconds(AbilityManager.GetInfo(id).CookTime + 1);
		Assert.True(Until(1, () => AbilityManager.IsReady(id)));
	}

	static Camera Cam { get { return CameraController.Instance.GetComponent<Camera>(); } }

	/// A touch on the game screen at a world point: down, held for the given frames, up, and a click if nothing took it.
	static void Tap(Vector3 world, int holdFrames = 2)
	{
		GameMenuController g = GameMenuController.active;
		PointerEventData e = new PointerEventData(null) { position = Cam.WorldToScreenPoint(world), eligibleForClick = true };
		g.OnPointerDown(e);
		StandIn.Step(holdFrames);
		g.OnPointerUp(e);
		if (e.eligibleForClick)
			g.OnPointerClick(e);
	}

	/// Holds a press on the player until the whistle sounds (the camera has caught up with the player).
	static void Whistle()
	{
		Tap(Hero.transform.position + Vector3.up, 30);
		StandIn.Step(5);
	}

	/// The hulk: after its roar it kills the guards it runs into, smashes rocks and crushes traps, is never caught
	/// meanwhile, shrinks back when its time is up, and the button cools down.
	[Fact]
	public void TheHulkKillsGuardsSmashesRocksAndCrushesTrapsItRunsInto()
	{
		StandIn.Reset();
		Play(seed: 135);
		Press(AbilityManager.AbilityID.Hulk);
		Assert.True(Hero.IsHulking);
		Assert.Contains("LBFHulkOutSFX", Sounds());
		StandIn.StepSeconds(2.5f);
		Hunter guard = Nearest<Hunter>(Hero.transform.position);
		Stand(guard.transform.position + Vector3.right);
		StandIn.Step();
		Assert.False(Alive(guard));
		DestroyableEnvironment rock = Nearest<DestroyableEnvironment>(Hero.transform.position);
		Stand(rock.transform.position);
		StandIn.Step();
		Assert.True(!rock);
		Assert.Contains("DestructionRockSFX", Sounds());
		Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "HulkSmash");
		// Each smash's pieces fly out from where it happened.
		StandIn.Step();
		ParticleSystemMeshEmitter[] smashes = Object.FindObjectsOfType<ParticleSystemMeshEmitter>();
		string[] pieces = smashes.SelectMany(e => e.prefabs).Select(p => p.name + "(Clone)").ToArray();
		Transform[] flying = Object.FindObjectsOfType<Transform>().Where(t => pieces.Contains(t.name)).ToArray();
		Assert.NotEmpty(flying);
		Assert.All(flying, t => Assert.Contains(smashes, e => Flat(t.position, e.transform.position) < 6));
		BearTrap trap = Nearest<BearTrap>(Hero.transform.position);
		Stand(trap.transform.position);
		StandIn.StepSeconds(1);
		Assert.False(trap.Triggered);
		Assert.True(trap.transform.Find("BearTrap_Crushed(Clone)").gameObject.activeSelf);
		Assert.False(Hero.isDead);
		Assert.True(Until(AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).Duration, () => !Hero.IsHulking));
		CoolsDown(AbilityManager.AbilityID.Hulk);
	}

	/// Stealth: a guard the player stands before does not see them until it wears off.
	[Fact]
	public void StealthHidesThePlayerFromAGuardTillItWearsOff()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.Invisible);
		Play();
		Press(AbilityManager.AbilityID.Invisible);
		Assert.True(Hero.IsSneaking);
		Hunter hunter = Nearest<Hunter>(Hero.transform.position);
		Stand(Ground(hunter.transform.position + hunter.transform.forward * 8));
		StandIn.StepSeconds(2);
		Assert.Equal(AIBase.GenericStateAI.Idle, hunter.State);
		Assert.True(Until(AbilityManager.GetInfo(AbilityManager.AbilityID.Invisible).Duration, () => !Hero.IsSneaking));
		Stand(Ground(hunter.transform.position + hunter.transform.forward * 8));
		Assert.True(Until(2, () => hunter.State != AIBase.GenericStateAI.Idle));
		CoolsDown(AbilityManager.AbilityID.Invisible);
	}

	/// The call of the wild: the guards inside its reach die, those beyond it are stunned.
	[Fact]
	public void TheShoutKillsTheGuardsInReachAndStunsTheRest()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.CallOfWild);
		Play(seed: 1);
		float reach = AbilityManager.GetInfo(AbilityManager.AbilityID.CallOfWild).CurrentInfo.SpecialNumber;
		AIPather[] guards = Object.FindObjectsOfType<AIPather>().Where(Alive).ToArray();
		Stand(Ground(Nearest<Hunter>(Hero.transform.position).transform.position + Vector3.back * (reach - 4)));
		AIPather[] near = guards.Where(g => Flat(g.transform.position, Hero.transform.position) <= reach).ToArray();
		Assert.NotEmpty(near);
		Press(AbilityManager.AbilityID.CallOfWild);
		Assert.Contains("LBFCallOfWildSFX", Sounds());
		Assert.True(Until(10, () => guards.Except(near).Any(g => Alive(g) && g.Anim.GetBool("Stun"))));
		Assert.True(Until(10, () => near.All(g => !Alive(g))));
		CoolsDown(AbilityManager.AbilityID.CallOfWild);
	}

	/// The decoy walks off calling, and the guards in earshot chase it instead of the player, who stays hidden while it
	/// lasts and is seen again after.
	[Fact]
	public void TheDecoyDrawsTheGuardsAfterIt()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.Decoy);
		Play();
		Hunter hunter = Nearest<Hunter>(Hero.transform.position);
		Stand(Ground(hunter.transform.position - hunter.transform.forward * 20));
		Press(AbilityManager.AbilityID.Decoy);
		StandIn.Step();
		Decoy decoy = Decoy.Current;
		Assert.NotNull(decoy);
		Assert.True(Hero.IsSneaking);
		Assert.Contains("LBFDecoySpawnSFX", Sounds());
		// Its call loops on it (AudioSourceManagerLink plays it while sound is on).
		Assert.Contains(decoy.GetComponentsInChildren<AudioSource>(), s => s.name == "LBFDecoyLoopSFX" && s.isPlaying && s.loop);
		StandIn.StepSeconds(1.5f);
		AIPather[] drawn = Object.FindObjectsOfType<AIPather>().Where(g => Alive(g) && g.State == AIBase.GenericStateAI.Chasing).ToArray();
		Assert.Contains(hunter, drawn);
		float[] from = drawn.Select(g => Flat(g.transform.position, decoy.transform.position)).ToArray();
		StandIn.StepSeconds(3);
		Assert.Contains(drawn, g => Flat(g.transform.position, decoy.transform.position) < from[System.Array.IndexOf(drawn, g)] - 3);
		Assert.True(Until(30, () => !decoy));
		Assert.False(Hero.IsSneaking);
		// Gone, it gives the player back to the guards' eyes.
		Hunter seer = Object.FindObjectsOfType<Hunter>().Where(h => Alive(h) && h.State == AIBase.GenericStateAI.Idle).First();
		Stand(Ground(seer.transform.position + seer.transform.forward * 8));
		Assert.True(Until(2, () => seer.State != AIBase.GenericStateAI.Idle));
		CoolsDown(AbilityManager.AbilityID.Decoy);
	}

	/// The ice slick dropped under a guard trips it: it goes down and stays put a while.
	[Fact]
	public void AnIceSlickTripsTheGuardOnIt()
	{
		StandIn.Reset();
		Train(AbilityManager.AbilityID.IceSlick);
		Play();
		Hunter hunter = Nearest<Hunter>(Hero.transform.position);
		Stand(hunter.transform.position - hunter.transform.forward * 2.5f);
		Press(AbilityManager.AbilityID.IceSlick);
		StandIn.Step(2);
		Assert.NotNull(IceSlick.lastSlick);
		Assert.Contains("LBFIcePatchSFX", Sounds());
		Assert.True(hunter.Anim.GetBool("Stun"));
		Vector3 at = hunter.transform.position;
		StandIn.StepSeconds(2);
		Assert.Equal(at, hunter.transform.position);
		CoolsDown(AbilityManager.AbilityID.IceSlick);
	}

	/// Throwing: a rock picked up in the level is thrown from the ability bar; one that hits a bear trap snaps it, one
	/// that lands on the ground rings out a sound that the guard nearby comes to.
	[Fact]
	public void AThrownRockSnapsTheBearTrapItHits_OrLandsWithASoundAGuardHears()
	{
		StandIn.Reset();
		Play();
		BearTrap trap = Object.FindObjectOfType<BearTrap>();
		MonoBehaviour[] pickups = Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is ThrowablePickup || m is RockController).OrderBy(p => Flat(p.transform.position, trap.transform.position)).ToArray();
		Stand(pickups[0].transform.position);
		Assert.Equal(1, Hero.CountInv<Throwable>());
		Stand(Ground(trap.transform.position + Vector3.back * 12));
		StandIn.StepSeconds(2);
		Throw(trap.transform.position);
		Assert.True(Until(2, () => trap.Triggered));
		Assert.Contains("ThrowableBreakSFX", Sounds());
		Assert.False(Hero.isDead);

		Stand(pickups[1].transform.position);
		Assert.Equal(1, Hero.CountInv<Throwable>());
		Hunter hunter = Object.FindObjectsOfType<Hunter>().Where(h => Alive(h) && h.State == AIBase.GenericStateAI.Idle).OrderBy(h => Flat(h.transform.position, Hero.transform.position)).First();
		Vector3 spot = Ground(hunter.transform.position - hunter.transform.forward * 10);
		Stand(Ground(spot - hunter.transform.forward * 10));
		StandIn.StepSeconds(2);
		Throw(spot);
		Assert.True(Until(2, () => hunter.State == AIBase.GenericStateAI.Seeking));
		Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "AudioRing" && Flat(p.transform.position, spot) < 1.5f && p.startColor == Color.yellow);
		Assert.True(Until(10, () => Flat(hunter.transform.position, spot) < 3));
		Assert.Equal(0, Hero.CountInv<Throwable>());
	}

	/// Aims the selected throwable from the ability bar and taps where it should land.
	static void Throw(Vector3 at)
	{
		Press(AbilityManager.AbilityID.Throwable);
		StandIn.Step();
		Tap(at);
	}

	/// The music from the start, at nine in the morning: the menu theme at level select with the shown land's day ambience, then in
	/// the level the sneak theme with that land's day ambience.
	[Fact]
	public void TheMusicAndAmbienceFollowLevelSelectIntoTheLevel()
	{
		StandIn.Reset();
		UnbiasedTime.StandInOffset = System.DateTime.Today.AddHours(9) - System.DateTime.Now;
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(30, () => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy));
		StandIn.StepSeconds(2);
		Assert.StartsWith("lbf_menumusic", Music);
		Assert.Equal("lbf_ambience_forestday", AudioManager.Instance.ambientSource.clip.name);
		Assert.True(AudioManager.Instance.mainSource.isPlaying && AudioManager.Instance.ambientSource.isPlaying);
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(Screen.width / 2, Screen.height / 2), pressPosition = new Vector2(Screen.width / 2, Screen.height / 2) });
		Assert.True(Until(60, () => GameMenuController.active && GameMenuController.active.gameObject.activeInHierarchy && TimeController.Game_TimeScale == 1));
		StandIn.Step();
		Assert.StartsWith("lbf_sneaktheme", Music);
		Assert.Equal("lbf_ambience_forestday", AudioManager.Instance.ambientSource.clip.name);
		Assert.True(AudioManager.Instance.mainSource.isPlaying && AudioManager.Instance.ambientSource.isPlaying);
	}

	/// The leaves over a pitfall, and those it throws up when it opens, take the green of the land's ground from the
	/// colour data: one green in the forest, another in the mountains.
	[Fact]
	public void APitfallsLeavesTakeTheGreenOfTheLandsGround()
	{
		List<Color> greens = new List<Color>();
		foreach (string land in new[] { "Land01", "Land02" })
		{
			StandIn.Reset();
			Play(land);
			ColorDataManager.Item green;
			string path;
			Assert.True(ColorDataManager.GetItem("L" + land.Substring(4) + "_F0_GroundData_Green", out green, out path, false));
			Pitfall pit = Nearest<Pitfall>(Hero.transform.position);
			Assert.Equal(green.Color, pit.Rotator.GetComponentInChildren<VertexColorSub>().CDMItem.Color);
			Stand(pit.Rotator.transform.position);
			StandIn.Step();
			Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Trap01 Trigger" && p.startColor == green.Color);
			greens.Add(green.Color);
		}
		Assert.NotEqual(greens[0], greens[1]);
	}

	/// A critter wanders about its spot; the player who runs into it squashes it and it drops bones.
	[Fact]
	public void ACritterWandersAndDropsBonesWhenSquashed()
	{
		StandIn.Reset();
		Play();
		SquirrelController critter = Nearest<SquirrelController>(Hero.transform.position);
		Vector3 home = critter.transform.position;
		StandIn.StepSeconds(6);
		Assert.True(Flat(critter.transform.position, home) > 1);
		Assert.True(Flat(critter.transform.position, home) < critter.PathZoneRadius + 1);
		int bones = Object.FindObjectsOfType<Item>().Length;
		Stand(critter.transform.position);
		StandIn.Step();
		Assert.True(!critter);
		Assert.Contains("CritterSquashSFX", Sounds());
		Assert.True(Object.FindObjectsOfType<Item>().Length > bones);
	}
}
