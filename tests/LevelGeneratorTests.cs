/*
 * Generates levels from seeded options, then saves, reloads and loads them as manifests, all
 * without input or screens. Checks cover the start and exit, which objects each piece lays, the
 * cells that hooks mark, and the pathing grid a manifest builds. Generate runs the generator's
 * coroutine to its end on the calling thread. Canon turns a serialized level into JSON with sorted
 * keys, so two levels compare as plain strings. Each test starts from StandIn.Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using MiniJSON;
using Pathfinding;
using UnityEngine;
using Xunit;
using Level = LG_V3.LevelGenerator.LevelInstanceData;

public class LevelGeneratorTests
{
	/// <summary>
	/// Calls MoveNext until the coroutine ends and ignores what it yields. The level comes only
	/// through the callback, so null is returned if the generator never calls it. The land is
	/// always Land01. A dependancies of -1 sets every bit, so every unlock is given.
	/// </summary>
	static Level Generate(int seed, int difficulty, int dependancies)
	{
		LevelGenerationOptions opts = new LevelGenerationOptions(0) { Seed = seed, Difficulty = difficulty, LandID = "Land01" };
		opts._Dependancies = dependancies;
		Level level = null;
		IEnumerator run = LevelGenerator.GenerateAsync(opts, l => level = l);
		while (run.MoveNext()) { }
		return level;
	}

	/// <summary>JSON with every dictionary's keys in order, so two levels compare as text.</summary>
	static string Canon(object o)
	{
		// Sorts each dictionary's keys in ordinal order. Each value is canonicalised first and
		// then parsed back, so nested dictionaries are sorted too and are written as objects, not
		// as quoted strings. For example, {"b":1,"a":{"d":2,"c":3}} becomes
		// {"a":{"c":3,"d":2},"b":1}.
		IDictionary d = o as IDictionary;
		if (d != null)
		{
			SortedDictionary<string, object> s = new SortedDictionary<string, object>(StringComparer.Ordinal);
			foreach (DictionaryEntry e in d) s[e.Key.ToString()] = Json.Deserialize(Canon(e.Value));
			return Json.Serialize(s);
		}
		IList l = o as IList;
		// Lists keep their element order, with each element canonicalised in the same way. Any
		// other value is serialized as it is.
		return l != null ? Json.Serialize(l.Cast<object>().Select(x => Json.Deserialize(Canon(x))).ToList()) : Json.Serialize(o);
	}

	static LevelGenerator.TableCoordinate Cell(Level l, Vector3 p)
	{
		return LevelGenerator.TableCoordinate.FromWorld(p, l.CurrentTerrainGridSize);
	}

	[Fact]
	public void ASeedGivesALevelWithStartExitAndThePiecesObjects_AndTheSameLevelAgain()
	{
		StandIn.Reset();
		Level level = Generate(1234, 9, -1);
		Assert.False(level.HasError, level.Error);
		LevelGenerator.TableCoordinate start = level.PlayerStartPosition, exit = level.Exit;
		Assert.True(level.GroundMask[start.row, start.column] > 0);
		Assert.NotEqual(start, exit);
		// The exit's own pre-process hook marked its cell.
		Assert.Equal(GroundType.Exit, level.GroundData_PathingMask[exit.row, exit.column]);
		// ToWorld gives a cell's corner, and the offset of 4 moves to the middle of the 8-unit
		// cell. For example, a corner at (40,0,40) puts the exit at (44,0,44).
		Vector3 exitAt = LevelGenerator.TableCoordinate.ToWorld(exit, level.CurrentTerrainGridSize, LevelGenerator.CellSize) + new Vector3(4, 0, 4);
		Assert.Contains(level.ObjectData.Values, o => o.ID == "Prefabs/Misc/Exit" && o.Position == exitAt);
		// Difficulty 9 lays six pieces, so each of the five pieces is used; all their kinds of objects are there, on the ground.
		string[] kinds = { "Collectables/Cage", "Misc/Bush", "Collectables/Secret", "Misc/Interactable", "Hazards/FallTrap", "Hazards/BearTrap", "Hazards/PitFall",
			"Hazards/TripWire", "Hazards/Camera", "Actors/NativeWalker", "Actors/NativeShooter", "Actors/CameraCrew", "Hazards/Audio Satelite", "Misc/Cache" };
		foreach (string kind in kinds)
			Assert.Contains(level.ObjectData.Values, o => o.ID == "Prefabs/" + kind);
		foreach (KeyValuePair<int, LevelGenerator.LevelObjectData> o in level.ObjectData)
		{
			LevelGenerator.TableCoordinate at = Cell(level, o.Value.Position);
			// An object that is neither an enemy nor one of the listed kinds may lie off the
			// ground. Every other object must stand on a ground cell. The ID is the failure
			// message.
			Assert.True(!o.Value.IsEnemy && !kinds.Any(k => o.Value.ID.EndsWith(k)) || level.GroundMask[at.row, at.column] > 0, o.Value.ID);
			// Each object's data repeats its dictionary key under I_id.
			Assert.Equal(o.Key, o.Value.Data["I_id"]);
		}
		// The level's LBF count equals the number of cages laid.
		Assert.Equal(level.ObjectData.Values.Count(o => o.ID == "Prefabs/Collectables/Cage"), level.NumberOfLBF);
		LevelGenerator.LevelObjectData enemy = level.ObjectData.Values.First(o => o.IsEnemy);
		// Reads the enemy's route nodes from "p" through NodeInfo.FillData. The first node is
		// where the enemy stands.
		Assert.Equal(enemy.Position, ((IList)enemy.Data["p"]).Cast<IDictionary>().Select(n => { NodeInfo i = new NodeInfo(); i.FillData(n); return i.position; }).First());
		// The pitfall's hook marked its cell.
		LevelGenerator.LevelObjectData pitfall = level.ObjectData.Values.First(o => o.ID == "Prefabs/Hazards/PitFall");
		// Moves the local point (0.5,0,0.5) by the pitfall's position and Y rotation to find the
		// cell it covers. At rotation 0 and position (40,0,40), this gives (40.5,0,40.5).
		LevelGenerator.TableCoordinate pit = Cell(level, Matrix4x4.TRS(pitfall.Position, Quaternion.Euler(0, pitfall.Rotation, 0), Vector3.one).MultiplyPoint3x4(new Vector3(0.5f, 0, 0.5f)));
		Assert.Equal(GroundType.Pitfall, level.GroundData_PathingMask[pit.row, pit.column]);

		// The same seed gives the same text, and a different seed gives different text.
		Assert.Equal(Canon(level.Serialize()), Canon(Generate(1234, 9, -1).Serialize()));
		Assert.NotEqual(Canon(level.Serialize()), Canon(Generate(4321, 9, -1).Serialize()));
	}

	[Fact]
	public void ALevelSavedTheWayFO_LandSavesItLoadsTheSame()
	{
		StandIn.Reset();
		Level level = Generate(77, 9, -1);
		level.SaveID = "Land01_Manifest";
		SaveData.Set("Land01_Manifest", level.Serialize());
		SaveData.MarkForSave = true;

		// Reads the save back, with an empty Hashtable as the fallback.
		Level back = Level.Deserialize(SaveData.Get("Land01_Manifest", new Hashtable()));
		Assert.False(back.HasError);
		Assert.Equal(1, back.Version);
		Assert.Equal(Canon(level.Serialize()), Canon(back.Serialize()));
		Assert.Equal(level.NumberOfLBF, back.NumberOfLBF);
		Assert.Equal(level.PlayerStartPosition, back.PlayerStartPosition);

		// What a finished run leaves is kept too.
		back.ToAddCount = 2;
		// The assertion below expects the ToAddCount of 2 to arrive in NumberOfLBF_Collected.
		back.CommitChanges(Vector3.zero, new List<iCollectable>(), false);
		back.GameOverStats = new Hashtable { { "GN", 1 } };
		back.SaveID = "Land01_Manifest";
		back.Save();
		Level again = Level.Deserialize(SaveData.Get("Land01_Manifest", new Hashtable()));
		Assert.Equal(2, again.NumberOfLBF_Collected);
		// Compared as text, so it doesn't matter which numeric type the JSON round trip returns.
		Assert.Equal("1", again.GameOverStats["GN"].ToString());
	}

	[Fact]
	public void LoadingAManifestBuildsItsObjectsWithTheirDataAndTheGridThePlayerWalks()
	{
		StandIn.Reset();
		TextAsset ta = Resources.Load<TextAsset>("LevelGeneration/TutorialLevels/Tutorial01");
		Level level = Level.Deserialize(Json.Deserialize(ta.text) as IDictionary);
		List<float> progress = new List<float>();
		// Every float the loader yields is a progress value, and the last one must be 1. Other
		// yields are skipped.
		IEnumerator load = LevelGenerator.LoadFromManifestAsync(level, 0);
		while (load.MoveNext())
		{
			if (load.Current is float)
				progress.Add((float)load.Current);
		}
		Assert.Same(level, LevelGenerator.CurrentLevelData);
		Assert.False(LevelGenerator.IsLoadingLevel);
		Assert.Equal(1f, progress.Last());

		// The exit got its data through its private SetData.
		Exit exit = level.LevelObjects.GetComponentInChildren<Exit>();
		Assert.Equal(100, exit.SetTutLevelAtEnd);
		Assert.Equal(new Vector3(52, 0, 52), exit.transform.position);

		// 4-unit nodes over the 8 by 8 cells; the walls around the ground are closed.
		GridGraph grid = AstarPath.active.graphs[0] as GridGraph;
		// 16 nodes of 4 units span 64 units.
		Assert.Equal(16, grid.width);
		Assert.False(grid.FastGetNode(0, 0).Walkable);
		Assert.Equal(new Vector3(12, 0, 12), Player.StartPosition);
		Seeker player = new GameObject("Walker").AddComponent<Seeker>();
		// traversableTags is a bit mask: -1 allows every tag, and 1 allows only tag 0. So the exit
		// must be reachable on untagged ground as well.
		foreach (int tags in new[] { -1, 1 })
		{
			player.traversableTags = tags;
			Path p = player.StartPath(Player.StartPosition, exit.transform.position);
			Assert.False(p.error);
			Assert.Equal(exit.transform.position, p.vectorPath.Last());
		}

		// A generated level: the pitfall registers itself under its id.
		Level generated = Generate(5, 9, -1);
		load = LevelGenerator.LoadFromManifestAsync(generated, 0);
		while (load.MoveNext()) { }
		int pit = generated.ObjectData.First(o => o.Value.ID == "Prefabs/Hazards/PitFall").Key;
		Assert.IsType<Pitfall>(generated.RegisteredObjects[pit]);
		Assert.Same(generated, LevelGenerator.CurrentLevelData);
	}

	[Fact]
	public void APieceTheOptionsDoNotAllowIsNeverUsed()
	{
		StandIn.Reset();
		string[] locked = { "Hazards/BearTrap", "Hazards/PitFall", "Hazards/TripWire", "Hazards/Camera", "Actors/NativeHound", "Actors/SOCKSHound",
			"Actors/NativeWalker", "Actors/NativeShooter", "Actors/CameraCrew", "Hazards/Audio Satelite", "Misc/Cache" };
		// Seeds 0 to 7. Each seed is tried at difficulty 0 with every unlock, and at difficulty 9
		// with none.
		for (int seed = 0; seed < 8; seed++)
		{
			// Too hard for difficulty 0, or needing unlocks that are not given.
			foreach (Level level in new[] { Generate(seed, 0, -1), Generate(seed, 9, 0) })
			{
				Assert.False(level.HasError, level.Error);
				foreach (string kind in locked)
					Assert.DoesNotContain(level.ObjectData.Values, o => o.ID == "Prefabs/" + kind);
			}
			// Without unlocks the cages are basic and the enemies hunters.
			Level plain = Generate(seed, 9, 0);
			// Cage type 0 is the basic cage.
			Assert.All(plain.ObjectData.Values.Where(o => o.ID == "Prefabs/Collectables/Cage"), o => Assert.Equal(0, o.Data["t"]));
			Assert.All(plain.ObjectData.Values.Where(o => o.IsEnemy), o => Assert.Equal("Prefabs/Actors/Hunter", o.ID));
		}
		// A pitfall does appear when the options allow one: seed 0, difficulty 2, dependancies 11.
		Assert.Contains(Generate(0, 2, 11).ObjectData.Values, o => o.ID == "Prefabs/Hazards/PitFall");
	}
}
