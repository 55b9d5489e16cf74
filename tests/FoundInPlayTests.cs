/*
 * Plays the game through the same inputs a player gives it: scene loads, the level-select tap,
 * button onClick calls and pointer events on the level. It checks the results after stepping
 * frames. Two tests drive the LevelEditor component directly, and one runs Program.Main through
 * Run. FromTheStart sets the tutorial level and the bone count, loads the first scene and taps the
 * centre of level select; Playing then waits for the game screen at full time scale. Until, Go,
 * Press, Shown, Screen and P come from Drive through the static import.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Drive;
using Object = UnityEngine.Object;
using ST = CanvasController.ScreenType;

/// Faults found in play: each job from the game's start, or from the editor command.
public class FoundInPlayTests
{
	/// From the example's start: level select, then a tap on the land in the middle, which starts its level.
	static void FromTheStart()
	{
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		TapTheLand();
	}

	static void TapTheLand()
	{
		// The tap is sent only once level select is active and the loading screen is no longer
		// shown.
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy && !Shown(ST.LoadingScreen)));
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
	}

	static void Playing()
	{
		Assert.True(Until(() => Shown(ST.Game) && TimeController.Game_TimeScale == 1), "the level did not start");
		StandIn.Step(30);
	}

	static AbilityButton Ability(AbilityManager.AbilityID id)
	{
		// Passing true includes inactive buttons, which lets the ability bar test find the hidden
		// Invisible button.
		return GameMenuController.active.GetComponentsInChildren<AbilityButton>(true).First(b => b.ID == id);
	}

	[Fact]
	public void TheLoadingBarFillsWithTheLevelsProgress()
	{
		StandIn.Reset();
		FromTheStart();
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "Random"));
		Image bar = Screen(ST.LoadingScreen).GetComponent<LevelLoadMenuController>().ProgressBar;
		var seen = new System.Collections.Generic.List<float>();
		// Samples the bar once per step; the limit is the global Time.frameCount, not a count of
		// this loop.
		while (!Shown(ST.Game) && Time.frameCount < 2000)
		{
			StandIn.Step();
			seen.Add(bar.fillAmount);
		}
		// More than five distinct fill values means the bar moved through stages rather than
		// jumping straight to full.
		Assert.True(seen.Distinct().Count() > 5);
		Assert.Equal(1, bar.fillAmount);
	}

	[Fact]
	public void ReturnOnTheTallyGoesBackToLevelSelect()
	{
		StandIn.Reset();
		FromTheStart();
		Playing();
		Exit exit = Object.FindObjectOfType<Exit>();
		// The order is fixed once, nearest first from the start position. Each Go ends when the
		// cage's object has been destroyed and compares equal to null.
		foreach (Cage cage in Object.FindObjectsOfType<Cage>().OrderBy(c => Vector3.Distance(c.transform.position, P.transform.position)).ToArray())
			Go(() => cage.transform.position, () => !cage);
		Go(() => exit.transform.position, () => Shown(ST.Tally));
		Press(ST.Tally, "Return");
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "LevelSelect"));
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy));
	}

	[Fact]
	public void UpgradingTheInnerBeastMovesItsAchievement()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		TutorialManager.Level = 4030;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy));
		StandIn.Step(30);
		LevelSelectScreen.active.CaveButton.GetComponent<Button>().onClick.Invoke();
		StandIn.Step(60);
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2) });
		StandIn.Step(3);
		// Looks in the first active screen on the stack on every call, so each path resolves
		// against whichever screen the previous press opened.
		Func<string, Transform> find = p => CanvasController.self.ScreenStack.First(g => g.activeSelf).transform.Find(p);
		foreach (string b in new[] { "Tab2/Button", "Abilities/Hulk", "Abilities/Hulk/Slot0/Info", "Slot/Upgrade" })
		{
			find(b).GetComponent<Button>().onClick.Invoke();
			StandIn.Step(3);
		}
		Assert.Equal(1, AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CurrentLevel);
		Assert.Equal(1, SocialManager.GetAchievement("InnerBeast").Value);
	}

	[Fact]
	public void AChaseCountsOnceAfterPauses()
	{
		StandIn.Reset();
		FromTheStart();
		Playing();
		// Two pause and resume cycles run before the counter subscribes.
		for (int i = 0; i < 2; i++)
		{
			Press(ST.Game, "Pause");
			StandIn.Step(3);
			Press(ST.Pause, "Resume");
			StandIn.Step(3);
		}
		int chases = 0;
		// A Chasing event counts only while the actor's State is not yet Chasing, so a repeated
		// event for an actor already chasing is not counted again.
		AIBase.OnActorStateChange += e => { if (e.state == AIBase.GenericStateAI.Chasing && e.actor.State != e.state) chases++; };
		AIPather guard = Object.FindObjectsOfType<AIPather>().OrderBy(g => Vector3.Distance(g.transform.position, P.transform.position)).First();
		// The player stands before the guard, wherever it turns, until it gives chase.
		Assert.True(Until(() => { P.transform.position = guard.transform.position + guard.transform.forward * 6; return chases > 0; }, 300));
		Assert.Equal(chases, PassiveData.Instance.chaseCount);
	}

	[Fact]
	public void SelectingAHunterGuardInTheEditorKeepsItsKind()
	{
		StandIn.Reset();
		LevelEditor host = new GameObject("LevelEditor").AddComponent<LevelEditor>();
		host.Load("Ring");
		host.Selected = host.Objects.OfType<Editor_Guard>().First();
		StandIn.Step(1);
		// Takes the first saved entry whose "i" equals the guard's type id; if "d" is not a list,
		// guard is null and the next line throws.
		IDictionary guard = host.Save()["d"] is IList d ? d.Cast<IDictionary>().First(e => Convert.ToInt32(e["i"]) == Editor_Guard.TypeID_Static) : null;
		Assert.Equal(8, Convert.ToInt32(guard["a"]));
	}

	[Fact]
	public void ASpacedTextDrawsEachLetterShifted()
	{
		StandIn.Reset();
		GameObject g = new GameObject("Label");
		Text text = g.AddComponent<Text>();
		text.text = "ab";
		text.fontSize = 20;
		g.AddComponent<LetterSpacing>().spacing = 50;
		text.Rebuild(CanvasUpdate.PreRender);
		Vector3[] v = g.GetComponent<CanvasRenderer>().GetMesh().vertices;
		// Two letters with four vertices each make 8, so v[4] is the first vertex of the second
		// letter.
		Assert.Equal(8, v.Length);
		Assert.Equal(10 + 10, v[4].x - v[0].x);
	}

	[Fact]
	public void ALevelWithACrushedPitLoadsAgain()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		FromTheStart();
		Playing();
		Pitfall pit = Object.FindObjectsOfType<Pitfall>().OrderBy(p => Vector3.Distance(p.transform.position, P.transform.position)).First();
		Ability(AbilityManager.AbilityID.Hulk).GetComponent<Button>().onClick.Invoke();
		StandIn.Step(75);
		// Puts the player on the pit's Rotator 75 steps after Hulk is triggered, then allows 30
		// steps for the pit to be destroyed.
		P.transform.position = pit.Rotator.transform.position;
		Assert.True(Until(() => pit.Destroyed, 30));
		// The phone goes to its home screen and back, which saves the game.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		Press(ST.Game, "Pause");
		StandIn.Step(3);
		Press(ST.Pause, "Quit");
		// Records the log length so that only messages written after the quit are checked for
		// errors.
		int log = StandIn.Log.Count;
		TapTheLand();
		Playing();
		Assert.DoesNotContain(StandIn.Log.Skip(log), l => l.StartsWith("Error"));
		// The reloaded level must show at least one pit in its destroyed form, with the destroyed
		// model shown and the Rotator hidden.
		Assert.Contains(Object.FindObjectsOfType<Pitfall>(), p => p.Destroyed && p.DestroyedModel.activeInHierarchy && !p.Rotator.activeInHierarchy);
	}

	[Fact]
	public void TheAbilityBarShowsTheCooldownAndOnlyTheTrainedAbilities()
	{
		StandIn.Reset();
		FromTheStart();
		Playing();
		Assert.False(Ability(AbilityManager.AbilityID.Invisible).gameObject.activeInHierarchy);
		AbilityButton hulk = Ability(AbilityManager.AbilityID.Hulk);
		Image fill = hulk.GetComponent<Image>();
		Assert.Equal(1, fill.fillAmount);
		hulk.GetComponent<Button>().onClick.Invoke();
		StandIn.Step(2);
		Assert.True(fill.fillAmount < 0.1f);
		// Moving the clock forward by half of Hulk's CookTime should leave the fill at about half;
		// 0.45 to 0.6 allows for frame timing.
		UnbiasedTime.StandInOffset += TimeSpan.FromSeconds(AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CookTime / 2);
		StandIn.Step(2);
		Assert.InRange(fill.fillAmount, 0.45f, 0.6f);
	}

	/// The example's Main; the game's scenes are registered first, so they keep their build indices for later tests.
	static string Run(params string[] args)
	{
		StandIn.Reset();
		Scenes.Register();
		TextWriter was = Console.Out;
		StringWriter o = new StringWriter();
		Console.SetOut(o);
		// Main must return exit code 1. The finally block puts Console.Out back even when this
		// assert throws.
		try { Assert.Equal(1, Program.Main(args)); }
		finally { Console.SetOut(was); }
		return o.ToString();
	}

	[Fact]
	public void TheEditorCommandSaysWhatIsWrong()
	{
		// Checks two failures: a piece name that is not in Pieces, and a missing piece name, which
		// prints the usage line.
		Assert.Contains("NoSuchPiece is not in Pieces", Run("editor", "NoSuchPiece"));
		Assert.StartsWith("Usage: dotnet run --project example -- editor <PieceName>", Run("editor"));
	}
}
