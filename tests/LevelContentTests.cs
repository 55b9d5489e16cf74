using System;
using System.Collections;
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

/// What a level holds: walls and low cover, silence, shock mines, rocks, art that has size, the catalogue's effects, the
/// start, and the actors and cages that the game's unlocks reach.
public class LevelContentTests
{
	static Func<int, LevelGenerationOptions> Unlocks(int unlocks, int difficulty = 9, string land = "Land01")
	{
		return seed => new LevelGenerationOptions(0) { Seed = seed, _Dependancies = unlocks, Difficulty = difficulty, LandID = land };
	}

	static bool Ground(Level d, Vector3 p)
	{
		LevelGenerator.TableCoordinate t = LevelGenerator.TableCoordinate.FromWorld(p, d.CurrentTerrainGridSize, LevelGenerator.CellSize);
		return t.row >= 0 && t.column >= 0 && t.row < d.CurrentTerrainGridSize && t.column < d.CurrentTerrainGridSize && d.GroundMask[t.row, t.column] > 0;
	}

	/// The middle of a 2-by-2 blocker with ground all round (the Ring piece's hole).
	static Vector3 Hole(Level d)
	{
		return d.ObjectData.Values.Where(o => o.ID == "Prefabs/Misc/Blocker" && (string)o.Data["p"] == "2x2").Select(o => o.Position + new Vector3(8, 0, 8))
			.FirstOrDefault(c => new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back }.All(v => Ground(d, c + v * 12)));
	}

	/// A press held on the player: the whistle.
	static void Whistle()
	{
		Tap(P.transform.position + Vector3.up, 30);
		StandIn.Step(5);
	}

	static void Press(AbilityManager.AbilityID id)
	{
		GameMenuController.active.GetComponentsInChildren<AbilityButton>(true).First(b => b.ID == id).GetComponent<Button>().onClick.Invoke();
	}

	/// The player stands at p (walked there unseen).
	static void Stand(Vector3 p)
	{
		P.transform.position = p;
		StandIn.Step();
	}

	static GameObject Effect(string label)
	{
		return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == label);
	}

	/// How many of 15 frames the guard, held at from and facing the player at at, has the player in sight.
	static int Seen(AIBase guard, Vector3 from, Vector3 at)
	{
		int seen = 0;
		for (int i = 0; i < 18; i++)
		{
			guard.transform.position = from;
			guard.transform.rotation = Quaternion.LookRotation(at - from);
			P.transform.position = at;
			StandIn.Step();
			// The first frames let the player's triggers (the cover) take the move.
			seen += guard.HasTarget && i >= 3 ? 1 : 0;
		}
		return seen;
	}

	[Fact]
	public void AWallAndLowCoverHideThePlayerFromAGuardThatSeesThemInTheOpen()
	{
		StandIn.Reset();
		Play(d => Hole(d) != Vector3.zero && Has(d, "Prefabs/Misc/SmallBlocker"), Unlocks(0, 0, "Land02"));
		Level level = LevelGenerator.CurrentLevelData;
		Hunter guard = Object.FindObjectsOfType<Hunter>().First(h => level.ObjectData.ContainsKey(h.I_ID));
		Vector3 c = Hole(level), x = Vector3.right, z = Vector3.forward * 16;
		Assert.Equal(0, Seen(guard, c - x * 10, c + x * 9));
		Assert.True(Seen(guard, c - x * 10 + z, c + x * 9 + z) > 0);

		Vector3 rock = Object.FindObjectOfType<DestroyableEnvironment>().transform.position, v = new[] { x, -x, Vector3.forward, Vector3.back }.First(d => Ground(level, rock - d * 12));
		Assert.Equal(0, Seen(guard, rock - v * 12, rock + v * 4));
		Assert.True(P.IsDucking);
		Assert.True(Seen(guard, rock - v * 12, rock - v * 5) > 0);
		Assert.True(P.IsDucking);
	}

	/// Lingering at a small interactable springs its hide: the player is hidden and silent (a whistle rings no ring) and
	/// finds a throwable; when the hide ends the whistle rings again, its ring taken from the pool the last one went to.
	[Fact]
	public void ASprungHideSilencesThePlayerAndTheRingsComeFromThePool()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Misc/Interactable", h => Convert.ToInt32(h["bs"]) == 1), Unlocks(0, 0));
		InteractableObjectIndex hide = Object.FindObjectOfType<InteractableObjectIndex>();
		Stand(hide.tamperCollider.transform.position + new Vector3(1, 0, 1));
		Assert.True(Until(() => P.IsSneaking, 200));
		Assert.Equal(1, P.CountInv<Throwable>());
		Whistle();
		Assert.Null(Effect("WhistlePing"));

		Assert.True(Until(() => !P.IsSneaking, 200));
		Whistle();
		GameObject ring = Effect("WhistlePing");
		Assert.NotNull(ring);
		StandIn.StepSeconds(2);
		Assert.False(ring.activeInHierarchy);
		Whistle();
		Assert.Same(ring, Effect("WhistlePing"));
	}

	[Fact]
	public void LingeringAtAMediumInteractableDropsAShockMineThatHoldsThePlayer()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Misc/Interactable", h => Convert.ToInt32(h["bs"]) == 2), Unlocks(-1));
		InteractableObjectIndex trap = Object.FindObjectsOfType<InteractableObjectIndex>().First(i => i.tamperType == InteractableObjectIndex.TamperType.Sound);
		Vector3 at = trap.tamperCollider.transform.position + new Vector3(1, 0, 1);
		Stand(at);
		// While the dropped mine is still in flight, down on the player, a guard of the level walks into it too.
		Assert.True(Until(() => Object.FindObjectOfType<Shocker>(), 200));
		StandIn.StepSeconds(0.3f);
		Vector3 mine = Object.FindObjectOfType<Shocker>().transform.position;
		AIBase guard = Object.FindObjectsOfType<AIBase>().First();
		guard.transform.position = new Vector3(mine.x - 1, at.y, mine.z - 1);
		StandIn.Step();
		Assert.True(Until(() => P.ImmobilityTimer > 0, 200));
		Assert.NotNull(Effect("Shock mine active"));
		Tap(Player.StartPosition);
		StandIn.StepSeconds(1);
		Assert.Equal(at.x, P.transform.position.x, 1);
		Assert.True(Until(() => !Object.FindObjectOfType<Shocker>(), 90));
		Assert.NotNull(Effect("Shock mine destroy"));
	}

	[Fact]
	public void ARockPickedUpAndThrownRingsOutWhereItLands()
	{
		StandIn.Reset();
		Func<Level, float> far = d => d.ObjectData.Values.Where(o => o.ID == "Prefabs/Collectables/Rock").Select(o => Vector3.Distance(o.Position, LevelGenerator.TableCoordinate.ToWorld(d.PlayerStartPosition, d.CurrentTerrainGridSize, LevelGenerator.CellSize) + new Vector3(4, 0, 4))).DefaultIfEmpty(99).Min();
		Play(d => far(d) > 12 && far(d) < 30, Unlocks(-1));
		RockController rock = Object.FindObjectsOfType<RockController>().OrderBy(r => Vector3.Distance(r.transform.position, P.transform.position)).First();
		Assert.True(Until(() => { if (Time.frameCount % 30 == 0) Tap(rock.transform.position); return !rock; }, 900));
		Assert.Equal(1, P.CountInv<Throwable>());
		Press(AbilityManager.AbilityID.Throwable);
		StandIn.Step();
		Vector3 spot = Player.StartPosition;
		Tap(spot);
		Assert.True(Until(() => Object.FindObjectsOfType<ParticleSystem>().Any(p => p.name == "AudioRing" && p.startColor == Color.yellow && Vector3.Distance(p.transform.position, spot) < 2), 90));
		Assert.Equal(0, P.CountInv<Throwable>());
	}

	/// The hulk smashes the cover rock, whose mesh gives it size and so property damage; the ability then cools down and
	/// its effect shows.
	[Fact]
	public void TheHulkSmashesARockForDamageAndTheCooledAbilityShowsItsEffect()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Misc/SmallBlocker"), Unlocks(0, 0));
		float damage = PassiveData.Instance.propertyDamage;
		Press(AbilityManager.AbilityID.Hulk);
		StandIn.StepSeconds(2.5f);
		DestroyableEnvironment rock = Object.FindObjectOfType<DestroyableEnvironment>();
		Stand(rock.transform.position);
		StandIn.Step();
		Assert.True(!rock);
		Assert.True(PassiveData.Instance.propertyDamage >= damage + 2);

		Assert.True(Until(() => !P.IsHulking, 1800));
		int log = StandIn.Log.Count;
		UnbiasedTime.StandInOffset += TimeSpan.FromSeconds(AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CookTime + 1);
		Assert.True(Until(() => Effect("CookFinished"), 30));
		Assert.Equal(P.transform, Effect("CookFinished").transform.parent);
		Assert.DoesNotContain(StandIn.Log.Skip(log), l => l.StartsWith("Error: "));
	}

	/// Inside a cache the roof fades, and its crystal is picked up without its smash pieces throwing.
	[Fact]
	public void ACachesRoofFadesAroundThePlayerWhoPicksUpItsCrystal()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Misc/Cache"), Unlocks(-1));
		CacheStructureReferenceIndex cache = Object.FindObjectOfType<CacheStructureReferenceIndex>();
		VertexColorSub roof = cache.topHalfHolder.GetComponent<VertexColorSub>();
		Item crystal = Object.FindObjectsOfType<Item>().Where(i => i.itemType == ItemType.Crystal).OrderBy(i => Vector3.Distance(i.transform.position, cache.transform.position)).First();
		int log = StandIn.Log.Count, gems = LevelGenerator.CurrentLevelData.ToAddCrystal;
		Stand(crystal.transform.position);
		StandIn.Step(60);
		Assert.True(!crystal);
		Assert.True(LevelGenerator.CurrentLevelData.ToAddCrystal > gems);
		Assert.True(roof.Tint.a < 100);
		Assert.DoesNotContain(StandIn.Log.Skip(log), l => l.StartsWith("Exception: "));
	}

	/// A run on the pad toward a hound lays footprints it follows; the prints laid then are its green stank prints.
	[Fact]
	public void AHoundOnTheTrailTurnsThePrintsToStankPrints()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Actors/NativeHound"), Unlocks(-1));
		Dog dog = Object.FindObjectsOfType<Dog>().OrderBy(d => Vector3.Distance(d.transform.position, P.transform.position)).First();
		int log = StandIn.Log.Count;
		Vector2 centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		PointerEventData e = new PointerEventData(null) { position = centre };
		GamePad.Instance.OnBeginDrag(e);
		Transform pad = CameraController.Instance.GamePadTransformHelper;
		Assert.True(Until(() =>
		{
			Vector3 to = (dog.transform.position - P.transform.position).normalized;
			e.position = centre + new Vector2(Vector3.Dot(to, pad.right), Vector3.Dot(to, pad.forward)) * 300;
			GamePad.Instance.OnDrag(e);
			return Object.FindObjectsOfType<FootPrintDetection>().Any(f => f.name == "Stankprint(Clone)");
		}, 900));
		GamePad.Instance.OnEndDrag(e);
		Renderer print = Object.FindObjectsOfType<FootPrintDetection>().First(f => f.name == "Stankprint(Clone)").GetComponentInChildren<Renderer>();
		Assert.Equal(new Color(0f, 0.8f, 0f, 0.8f), print.sharedMaterial.GetColor("_TintColor"));
		Assert.DoesNotContain(StandIn.Log.Skip(log), l => l.StartsWith("Exception: "));
	}

	/// The first land from the game's start: the player who never moves is not found.
	[Fact]
	public void APlayerWhoStandsStillAtTheStartIsNotCaught()
	{
		StandIn.Reset();
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		Assert.False(Until(() => P.isDead || Shown(ST.Lose), 30 * 60));
	}

	/// The Clearing piece's secret, a blank placeholder, stands where the piece puts it; every object the level names shows.
	[Fact]
	public void TheClearingsSecretStandsWhereThePiecePutsIt()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Collectables/Secret"), Unlocks(0, 0));
		Vector3 at = LevelGenerator.CurrentLevelData.ObjectData.Values.First(o => o.ID == "Prefabs/Collectables/Secret").Position;
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "Secret(Clone)" && t.position == at);
		Assert.DoesNotContain(StandIn.Log, l => l.Contains("No level object at"));
	}

	/// With every unlock bit, levels deal the camera crew (its helicopter's cone, from the Village piece) and the alarmed cage.
	[Fact]
	public void EveryUnlockDealsTheCameraCrewAndTheAlarmedCage()
	{
		StandIn.Reset();
		Play(d => Has(d, "Prefabs/Actors/CameraCrew") && Has(d, "Prefabs/Collectables/Cage", h => Convert.ToInt32(h["t"]) == (int)Cage.Type.Alarmed), Unlocks(-1));
		Assert.NotNull(Object.FindObjectOfType<Helicopter>().GetComponentInChildren<HeliCone>());
		Assert.True(Object.FindObjectsOfType<Cage>().First(c => c.myType == Cage.Type.Alarmed).Alarmed.activeSelf);
	}
}
