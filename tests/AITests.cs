using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using UnityEngine;
using Xunit;
using Level = LG_V3.LevelGenerator.LevelInstanceData;

public class AITests
{
	/// <summary>
	/// A generated level loaded as far as its masks and pathing grid, past the tutorial.
	/// </summary>
	static Level Level()
	{
		TutorialManager.Level = 1000;
		Level data = null;
		// A fixed seed and difficulty give one level; the tests name its objects by id (1, 2, 6
		// and 9).
		IEnumerator gen = LevelGenerator.GenerateAsync(new LevelGenerationOptions(0) { Seed = 30, Difficulty = 9, _Dependancies = -1 }, d => data = d);
		// The generator is run to its end at once; data is set only by the callback.
		while (gen.MoveNext()) { }
		// Only the first MoveNext of the load is taken, so loading advances a single step.
		LevelGenerator.LoadFromManifestAsync(data, 0).MoveNext();
		return data;
	}

	static Player Hero(Vector3 at)
	{
		GameObject go = new GameObject("Player");
		go.transform.position = at;
		go.AddComponent<CharacterController>();
		return go.AddComponent<Player>();
	}

	/// <summary>
	/// The level's object I_id as the level places it: on its spot, given its data.
	/// </summary>
	static T Actor<T>(Level level, int id) where T : AIBase
	{
		LevelGenerator.LevelObjectData o = level.ObjectData[id];
		GameObject go = new GameObject(o.ID);
		go.transform.position = o.Position;
		go.AddComponent<CharacterController>();
		T ai = go.AddComponent<T>();
		// The same data holds the "p" list that Route reads.
		ai.SetData(o.Data);
		return ai;
	}

	/// <summary>
	/// A scanner seeing all round to 20 units, with its cone.
	/// </summary>
	static Scanner Eyes(AIBase ai, Scanner.ScannerType type, Scanner.ValidDetectables sees)
	{
		GameObject cone = new GameObject("Cone");
		// worldPositionStays false keeps the cone at the actor's own origin.
		cone.transform.SetParent(ai.transform, false);
		cone.AddComponent<MeshFilter>();
		Scanner s = ai.gameObject.AddComponent<Scanner>();
		s.Visual = cone.AddComponent<VolumeScanner>();
		s.Type = type;
		s.ValidDetectable = sees;
		s.Radius = 20;
		s.Angle = 360;
		// Besides being a component, the scanner goes into the actor's own Scanners list.
		ai.Scanners.Add(s);
		return s;
	}

	/// <summary>
	/// Starts what was made and tells it the level has loaded.
	/// </summary>
	static void Go()
	{
		StandIn.Step();
		LevelLoadMenuController.OnLevelLoaded();
		StandIn.Step();
	}

	static List<Vector3> Route(Level level, int id)
	{
		// Each entry of the "p" list is a dictionary read through NodeInfo.FillData; a missing
		// entry or another shape throws here.
		return ((IList)level.ObjectData[id].Data["p"]).Cast<IDictionary>().Select(d => { NodeInfo n = new NodeInfo(); n.FillData(d); return n.position; }).ToList();
	}

	static Vector3 Walkable(Vector3 p)
	{
		// Snaps p onto the nearest pathing node's position, so a test point lies on the grid.
		return (Vector3)AstarPath.active.GetNearest(p, new Pathfinding.NNConstraint()).node.position;
	}

	static bool Near(Component c, Vector3 p, float d)
	{
		return Vector3.Distance(c.transform.position, p) <= d;
	}

	/// <summary>
	/// Steps until done or seconds pass; whether done.
	/// </summary>
	static bool Until(float seconds, System.Func<bool> done)
	{
		// Up to seconds * 30 steps: Until(40, ...) tries 1200. done is polled before each step and
		// once after the last, so a condition true at once costs no step.
		for (int f = 0; f < seconds * 30; f++)
		{
			if (done())
				return true;
			StandIn.Step();
		}
		return done();
	}

	[Fact]
	public void APatrollingGuardWalksItsRoute()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 1);
		Go();
		List<Vector3> route = Route(level, 1);
		// The points must come in order 1, 2, 3, then back to 0, each within 0.5 units and 40
		// seconds.
		Assert.True(Until(40, () => Near(hunter, route[1], 0.5f)));
		Assert.True(Until(40, () => Near(hunter, route[2], 0.5f)));
		Assert.True(Until(40, () => Near(hunter, route[3], 0.5f)));
		Assert.True(Until(40, () => Near(hunter, route[0], 0.5f)));
		Assert.Equal(AIBase.GenericStateAI.Idle, hunter.State);
	}

	[Fact]
	public void AGuardThatSeesThePlayerRaisesPressureAndChases()
	{
		StandIn.Reset();
		Level level = Level();
		Player player = Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 2);
		Eyes(hunter, Scanner.ScannerType.Warning, Scanner.ValidDetectables.Player);
		Go();
		// 15 units along -x, inside the scanner's 20-unit all-round reach.
		Vector3 at = hunter.transform.position + new Vector3(-15, 0, 0);
		player.transform.position = at;
		// Seeking comes first and Chasing after it, each within 3 seconds.
		Assert.True(Until(3, () => hunter.State == AIBase.GenericStateAI.Seeking));
		Assert.True(Until(3, () => hunter.State == AIBase.GenericStateAI.Chasing));
		Assert.True(Until(5, () => Near(hunter, at, 4)));
	}

	[Fact]
	public void AHeardWhistleDrawsAGuardToTheSound()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 2);
		Go();
		// Point 3 of the other guard's route (id 1) places the sound.
		Vector3 sound = Route(level, 1)[3];
		CreateAudioRing.CreateRingWithRadius(20, sound, false, SoundType.PlayerWhistle);
		StandIn.Step();
		Assert.Equal(AIBase.GenericStateAI.Seeking, hunter.State);
		Assert.True(Until(12, () => Near(hunter, sound, 2)));
		// Nothing there: it cools down and goes back to its post.
		Assert.True(Until(15, () => hunter.State == AIBase.GenericStateAI.Idle));
		Assert.True(Until(15, () => Near(hunter, Route(level, 2)[0], 0.5f)));
	}

	[Fact]
	public void ADecoyCallMakesAGuardChaseToIt()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 2);
		Go();
		Vector3 decoy = Route(level, 1)[3];
		CreateAudioRing.CreateRingWithRadius(60, decoy, false, SoundType.DecoyCall, 100);
		StandIn.Step();
		// Unlike the whistle, a decoy call leaves the guard Chasing, not Seeking, after one step.
		Assert.Equal(AIBase.GenericStateAI.Chasing, hunter.State);
		Assert.True(Until(5, () => Near(hunter, decoy, 2)));
	}

	[Fact]
	public void ADogFindsFootprintsAndFollowsThem()
	{
		StandIn.Reset();
		Level level = Level();
		Player player = Hero(Vector3.zero);
		SOCKSDog dog = Actor<SOCKSDog>(level, 6);
		Eyes(dog, Scanner.ScannerType.Sniffer, Scanner.ValidDetectables.Footprints);
		Go();
		Vector3 at = Walkable(dog.transform.position + new Vector3(0, 0, 12));
		GameObject print = new GameObject("Footprint");
		print.transform.position = at;
		print.AddComponent<FootPrintDetection>();
		Assert.True(Until(8, () => Near(dog, at, 1)));
		// Suspicious, yet a footprint alone never alerts it.
		Assert.Equal(AIBase.GenericStateAI.Idle, dog.State);
		// Following a print is counted on the player and flagged in the static
		// CreateFootPrint.followed.
		Assert.Equal(1, player.DogsFollowing);
		Assert.True(CreateFootPrint.followed);
		// The print fades, the dog forgets it and goes back to its round.
		Assert.True(Until(15, () => !CreateFootPrint.followed));
		Assert.True(Until(20, () => Near(dog, Route(level, 6)[1], 0.5f)));
	}

	[Fact]
	public void ANativeThatSeesThePlayerRunsToReportToAHunter()
	{
		StandIn.Reset();
		Level level = Level();
		Player player = Hero(Vector3.zero);
		NativeWalker native = Actor<NativeWalker>(level, 9);
		Hunter hunter = Actor<Hunter>(level, 2);
		Eyes(native, Scanner.ScannerType.Warning, Scanner.ValidDetectables.Player);
		Go();
		Vector3 at = native.transform.position + new Vector3(0, 0, 15);
		player.transform.position = at;
		Assert.True(Until(5, () => native.ReportTo == hunter));
		Assert.True(Until(15, () => hunter.State == AIBase.GenericStateAI.Seeking));
		Assert.True(Near(native, hunter.transform.position, 6));
		Assert.Null(native.ReportTo);
		// The hunter looks where the player stood; only x and z are compared, so height is
		// ignored.
		Assert.Equal(new Vector2(at.x, at.z), new Vector2(hunter.VisualTarget.x, hunter.VisualTarget.z));
	}

	[Fact]
	public void AStunnedGuardStopsTillItWearsOff()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 1);
		Go();
		StandIn.StepSeconds(3);
		((iCanHear)hunter).AudioStun(Vector3.zero, 5, 2);
		StandIn.Step();
		Vector3 stunned = hunter.transform.position;
		// Still on the same spot 1.9 seconds after the stun, moving again a second later.
		StandIn.StepSeconds(1.9f);
		Assert.Equal(stunned, hunter.transform.position);
		StandIn.StepSeconds(1);
		Assert.NotEqual(stunned, hunter.transform.position);
		Assert.Equal(AIBase.GenericStateAI.Idle, hunter.State);
	}

	[Fact]
	public void AKilledGuardPlaysItsDeathAndIsRemovedAndCounted()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 1);
		Go();
		List<iKillable> killable = new List<iKillable>();
		LevelController.Iterate<iKillable>(killable.Add);
		Assert.Contains(hunter, killable);
		int kills = PassiveData.Instance.humanKillCount;
		Vector3 pit = hunter.transform.position + new Vector3(2, 0, 0);
		hunter.Kill(CauseOfDeath.Pitfall, pit);
		StandIn.StepSeconds(0.5f);
		Assert.True(hunter.transform.position.y < -2);
		// Unity's == on a destroyed object gives true, so this waits until the guard is destroyed.
		Assert.True(Until(3, () => hunter == null));
		Assert.Equal(kills + 1, PassiveData.Instance.humanKillCount);
		Assert.False(level.ObjectData.ContainsKey(1));
	}

	[Fact]
	public void AShoutBlastsAGuardAwayFromTheShouter()
	{
		StandIn.Reset();
		Level level = Level();
		Hero(Vector3.zero);
		Hunter hunter = Actor<Hunter>(level, 1);
		Go();
		Vector3 shout = hunter.transform.position + new Vector3(-3, 0, 0);
		((iCanHear)hunter).AudioStun(shout, 5, 2);
		StandIn.StepSeconds(1);
		// Within a second the guard is flung more than 10 units beyond the shout on +x and above a
		// height of 5, then destroyed within 2 seconds.
		Assert.True(hunter.transform.position.x > shout.x + 10);
		Assert.True(hunter.transform.position.y > 5);
		Assert.True(Until(2, () => hunter == null));
	}
}
