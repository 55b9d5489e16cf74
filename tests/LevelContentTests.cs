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
using Level = LG_V3.LevelGenerator.LevelInstanceData;
using Object = UnityEngine.Object;
using ST = CanvasController.ScreenType;

/// What a level holds: walls and blockers, silence, shock mines, rocks, art that has size, the catalogue, the start,
/// and the actors and cages play reaches.
public class LevelContentTests
{
	static bool Until(Func<bool> done, int frames = 900)
	{
		for (int i = 0; i < frames && !done(); i++)
			StandIn.Step();
		return done();
	}

	static GameObject Screen(ST t)
	{
		GameObject s;
		return CanvasController.self && CanvasController.self.Lookup.TryGetValue(t, out s) ? s : null;
	}

	static bool Shown(ST t) { return Screen(t) && Screen(t).activeInHierarchy; }

	static Player P { get { return Player.Instance; } }

	/// The example from its start: level select, then a tap on the first land, which starts its level.
	static void FromTheStart()
	{
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
	}

	[Fact]
	public void APlayerWhoStandsStillAtTheStartIsNotCaught()
	{
		StandIn.Reset();
		FromTheStart();
		Level l = LevelGenerator.CurrentLevelData;
		Console.WriteLine("start " + l.PlayerStartPosition.row + "," + l.PlayerStartPosition.column + " size " + l.CurrentTerrainGridSize + " " + Player.StartPosition);
		foreach (var o in l.ObjectData.Values) if (o.IsEnemy) Console.WriteLine(o.ID + " " + o.Position + " " + MiniJSON.Json.Serialize(o.Data["p"]));
		int f = 0;
		bool caught = false;
		for (; f < 30 * 60 && !caught; f++) { StandIn.Step(); caught = P.isDead || Shown(ST.Lose); }
		Console.WriteLine("caught " + caught + " at " + f / 30f);
		Assert.False(caught);
	}
}
