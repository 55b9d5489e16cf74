using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Drive;
using Object = UnityEngine.Object;
using ST = CanvasController.ScreenType;

/// The animator's states and events as the game relies on them: the land's crate drop after a won level, the hero's
/// steps; and the legacy animation of the pit trap.
public class AnimationTests
{
	static bool LevelSelect() { return LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen); }

	/// The example from its start to the level of the land in the middle of level select.
	static void ToALevel()
	{
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(LevelSelect));
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		StandIn.Step(30);
	}

	/// A won level's return to level select: the land drops its crate (CageDrop), whose "Rewards" event flies in the pack
	/// that the level paid.
	[Fact]
	public void AWonLevelsReturnDropsTheCrateWhoseEventPaysTheRewards()
	{
		StandIn.Reset();
		ToALevel();
		foreach (Cage cage in Object.FindObjectsOfType<Cage>().OrderBy(c => Vector3.Distance(c.transform.position, P.transform.position)).ToArray())
			Go(() => cage.transform.position, () => !cage);
		Exit exit = Object.FindObjectOfType<Exit>();
		Go(() => exit.transform.position, () => Shown(ST.Tally));
		int pack = RewardDistributor.packOnReturn;
		Assert.True(pack > 0);

		Press(ST.Tally, "Return");
		Assert.True(Until(LevelSelect));
		Animator land = LS_WorldManager.active.GetCenterArt().GetComponent<Animator>();
		// A finger dragging the ring while the crate drops leaves it on the land, whose crate still pays.
		int index = LS_WorldManager.active.CurrentIndex;
		Vector2 centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		PointerEventData e = new PointerEventData(null) { position = centre, pressPosition = centre };
		LS_WorldManager.active.OnBeginDrag(e);
		for (int i = 1; i <= 30; i++)
		{
			e.position = centre - new Vector2(10 * i, 0);
			LS_WorldManager.active.OnDrag(e);
			StandIn.Step();
		}
		LS_WorldManager.active.OnEndDrag(e);
		Assert.Equal(index, LS_WorldManager.active.CurrentIndex);
		Assert.True(Until(() => GameObject.Find("PackageReward"), 150));
		Assert.True(land.GetCurrentAnimatorStateInfo(0).IsName("CageDrop"));
		Assert.Equal(0, RewardDistributor.packOnReturn);
		Assert.Equal(Math.Min(pack, 10), Object.FindObjectsOfType<Transform>().Count(t => t.name == "PackageReward"));
		Assert.True(Until(() => !land.GetCurrentAnimatorStateInfo(0).IsName("CageDrop") && !LevelSelectScreen.active.LevelCompleteRewarder.RewardsAreBeingDistributed, 150));
	}

	/// The first level (every kind of object allowed) that wants, handed to the level scene as level select hands its
	/// manifest over.
	static void Play(Func<LG_V3.LevelGenerator.LevelInstanceData, bool> want)
	{
		TutorialManager.Level = 5000;
		for (int seed = 1; QuickGenerate.LevelInfo.Empty && seed < 100; seed++)
		{
			IEnumerator gen = LG_V3.LevelGenerator.GenerateAsync(new LG_V3.LevelGenerationOptions(0) { Seed = seed, Difficulty = 9, _Dependancies = -1, LandID = "Land01" }, d =>
			{
				if (!d.HasError && want(d))
					QuickGenerate.LevelInfo.Manifest = d;
			});
			while (gen.MoveNext()) { }
		}
		Scenes.Register();
		SceneManager.LoadScene("Random");
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		StandIn.Step(30);
	}

	/// Whether the level has an object of the id within reach of its start.
	static bool Near(LG_V3.LevelGenerator.LevelInstanceData d, string id, float reach)
	{
		Vector3 a = LG_V3.LevelGenerator.TableCoordinate.ToWorld(d.PlayerStartPosition, d.CurrentTerrainGridSize, LG_V3.LevelGenerator.CellSize);
		return d.ObjectData.Values.Any(o => o.ID == id && Vector3.Distance(o.Position, a) < reach);
	}

	/// A run on the pad toward a hound: the steps' noise makes it seek, and it picks up the footprints they leave.
	[Fact]
	public void RunningOnThePadMakesNoiseAndLaysFootprintsThatAHoundFollows()
	{
		StandIn.Reset();
		Play(d => Near(d, "Prefabs/Actors/NativeHound", 30));
		Dog dog = Object.FindObjectsOfType<Dog>().OrderBy(d => Vector3.Distance(d.transform.position, P.transform.position)).First();
		Vector2 centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		PointerEventData e = new PointerEventData(null) { position = centre };
		GamePad.Instance.OnBeginDrag(e);
		Transform pad = CameraController.Instance.GamePadTransformHelper;
		while (Vector3.Distance(dog.transform.position, P.transform.position) > 12)
		{
			Vector3 to = (dog.transform.position - P.transform.position).normalized;
			e.position = centre + new Vector2(Vector3.Dot(to, pad.right), Vector3.Dot(to, pad.forward)) * 300;
			GamePad.Instance.OnDrag(e);
			StandIn.Step();
			Assert.True(Time.frameCount < 2000);
		}
		GamePad.Instance.OnEndDrag(e);
		Assert.True(P.LittleBigFoot.GetCurrentAnimatorStateInfo(0).IsName("Run"));
		Assert.True(Object.FindObjectsOfType<FootPrintDetection>().Length > 3);
		Assert.True(Until(() => dog.State != AIBase.GenericStateAI.Idle, 150));
		Assert.True(Until(() => P.DogsFollowing == 1 && CreateFootPrint.followed, 150));

		// The level goes with the hound on the trail: the next level's prints are plain.
		Press(ST.Game, "Pause");
		Press(ST.Pause, "Quit");
		Assert.True(Until(LevelSelect));
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = centre });
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the next level did not start");
		Assert.Equal(0, P.DogsFollowing);
		Assert.False(CreateFootPrint.followed);
	}

	/// The pit's cover plays its clip as the pit opens under the player, and nothing throws while it is open.
	[Fact]
	public void APitsCoverPlaysItsClipAsItOpens()
	{
		StandIn.Reset();
		Play(d => Near(d, "Prefabs/Hazards/PitFall", 40));
		Pitfall pit = Object.FindObjectsOfType<Pitfall>().OrderBy(p => Vector3.Distance(p.transform.position, P.transform.position)).First();
		Animation cover = pit.Leaves.GetComponent<Animation>();
		// The player walked there unseen.
		P.transform.position = pit.Rotator.transform.position;
		Assert.True(Until(() => pit.Triggered, 60));
		int errors = StandIn.Log.Count(l => l.StartsWith("Exception"));
		Assert.True(cover.isPlaying);
		StandIn.Step(60);
		Assert.False(cover.isPlaying);
		Assert.Equal(errors, StandIn.Log.Count(l => l.StartsWith("Exception")));
	}
}
