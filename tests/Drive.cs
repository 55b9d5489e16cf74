using System;
using System.Collections;
using System.Linq;
using LG_V3;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Level = LG_V3.LevelGenerator.LevelInstanceData;
using ST = CanvasController.ScreenType;

/// What the tests do as the player does: wait for frames, read and press the screens, tap the level, walk to a place.
static class Drive
{
	public static bool Until(Func<bool> done, int frames = 900)
	{
		for (int i = 0; i < frames && !done(); i++)
			StandIn.Step();
		return done();
	}

	/// The first seed's level that passes want, handed to the level scene as level select hands it over, until play starts.
	public static void Play(Func<Level, bool> want, Func<int, LevelGenerationOptions> options)
	{
		TutorialManager.Level = 4000;
		for (int seed = 1; QuickGenerate.LevelInfo.Empty && seed < 200; seed++)
		{
			IEnumerator g = LevelGenerator.GenerateAsync(options(seed), d =>
			{
				if (!d.HasError && want(d))
					QuickGenerate.LevelInfo.Manifest = d;
			});
			while (g.MoveNext()) { }
		}
		Assert.False(QuickGenerate.LevelInfo.Empty, "no such level");
		Scenes.Register();
		SceneManager.LoadScene("Random");
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		StandIn.Step(30);
	}

	public static bool Has(Level d, string id, Func<IDictionary, bool> data = null)
	{
		return d.ObjectData.Values.Any(o => o.ID == id && (data == null || data(o.Data)));
	}

	public static GameObject Screen(ST t)
	{
		GameObject s;
		return CanvasController.self && CanvasController.self.Lookup.TryGetValue(t, out s) ? s : null;
	}

	public static bool Shown(ST t) { return Screen(t) && Screen(t).activeInHierarchy; }

	public static void Press(ST t, string button) { Screen(t).transform.Find(button).GetComponent<Button>().onClick.Invoke(); }

	public static Player P { get { return Player.Instance; } }

	/// A touch on the level, held for some frames, as the EventSystem hands it to the game screen; true when it was taken
	/// as a press rather than a click.
	public static bool Tap(Vector3 world, int hold = 0)
	{
		PointerEventData e = new PointerEventData(null) { position = CameraController.Instance.GetComponent<Camera>().WorldToScreenPoint(world), eligibleForClick = true };
		GameMenuController.active.OnPointerDown(e);
		StandIn.Step(hold);
		GameMenuController.active.OnPointerUp(e);
		if (e.eligibleForClick)
			GameMenuController.active.OnPointerClick(e);
		return !e.eligibleForClick;
	}

	/// Taps toward the target every second until done; the ad revives the player whenever a guard catches them.
	public static void Go(Func<Vector3> at, Func<bool> done, int frames = 3600)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			if (Shown(ST.Lose))
				Press(ST.Lose, "Video");
			if (i % 30 == 0 && !P.isDead)
				Tap(Toward(at()));
			StandIn.Step();
		}
		Assert.True(done());
	}

	/// The target, or a walkable point 40 units toward it when it lies farther off than the screen shows.
	public static Vector3 Toward(Vector3 at)
	{
		Vector3 from = P.transform.position, d = at - from;
		return d.magnitude < 40 ? at : (Vector3)AstarPath.active.GetNearest(from + d.normalized * 40, new Pathfinding.NNConstraint()).node.position;
	}
}
