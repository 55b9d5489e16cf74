using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Xunit;

public class LevelEditorTests
{
	/// The types 23-25 (tutorial volume, re-blocker, tap point) are placed only in tutorial levels, not in the shipped pieces.
	const string TutorialPiece = "{\"m\": \"11|11\", \"d\": [{\"i\": 23, \"p\": [4, 0, 4], \"t\": 2}, {\"i\": 24, \"p\": [12, 0, 4], \"t\": 1}, {\"i\": 25, \"p\": [4, 0, 12], \"s\": 3, \"a\": 0}]}";
	/// A shooter whose route is walked there and back (its panel's Reverse Path).
	const string ReversedShooterPiece = "{\"D\": 1024, \"m\": \"11|11\", \"d\": [{\"i\": 2, \"p\": [{\"p\": [4, 0, 4], \"w\": 2}, {\"p\": [12, 0, 4], \"w\": 1}, {\"p\": [12, 0, 12], \"w\": 1}], \"r\": true, \"a\": 32}]}";

	/// JSON with the keys in order, so two dictionaries with the same content compare equal.
	static string Canon(object v)
	{
		if (v is IDictionary d) return "{" + string.Join(",", d.Keys.Cast<object>().Select(k => k.ToString()).OrderBy(k => k, StringComparer.Ordinal).Select(k => k + ":" + Canon(d[k]))) + "}";
		if (v is IList l) return "[" + string.Join(",", l.Cast<object>().Select(Canon)) + "]";
		return Json.Serialize(v);
	}

	[Fact]
	public void APieceLoadedAndSavedGivesTheSamePieceForEveryPlacementType()
	{
		StandIn.Reset();
		LevelEditor host = new GameObject("LevelEditor").AddComponent<LevelEditor>();
		IDictionary pieces = (IDictionary)Json.Deserialize(Resources.Load<TextAsset>("LevelGeneration/Pieces").text);
		pieces["Tutorial"] = Json.Deserialize(TutorialPiece);
		pieces["ReversedShooter"] = Json.Deserialize(ReversedShooterPiece);
		var placed = new HashSet<string>();
		foreach (string name in pieces.Keys)
		{
			host.Load((IDictionary)pieces[name]);
			// Each object selected for a frame, as the editor's user looks it over: its panel keeps what it was loaded with.
			foreach (CustomInspector c in host.Objects)
			{
				placed.Add(c.GetType().Name);
				host.Selected = c;
				StandIn.Step(1);
			}
			IDictionary saved = host.Save();
			SerializedPiece before = SerializedPiece.Create(pieces[name]), after = SerializedPiece.Create(saved);
			Assert.Equal(before.serializedMask, after.serializedMask);
			Assert.Equal(before.Dependancies, after.Dependancies);
			Assert.Equal(before.Difficulty, after.Difficulty);
			Assert.Equal(name + Canon(before.ObjectData), name + Canon(after.ObjectData));
		}
		string src = Path.GetDirectoryName(StandIn.ResourcesRoot);
		string[] all = Directory.GetFiles(src, "Editor_*.cs").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
		Assert.Equal(26, all.Length);
		Assert.Equal(all, placed.OrderBy(n => n).ToArray());
	}

	[Fact]
	public void ShowsPreviewsAndRoutesAndClearsThemOnTheNextLoad()
	{
		StandIn.Reset();
		LevelEditor host = new GameObject("LevelEditor").AddComponent<LevelEditor>();
		host.Load("Village");
		Editor_Cache cache = host.Objects.OfType<Editor_Cache>().Single();
		Transform preview = cache.transform.Find("Preview");
		Assert.Equal(new Vector3(20, 0.5f, 28), preview.position);
		Assert.Equal(new Vector3(24, 24, 24), preview.localScale);
		// Type 18 is the walker when its entry holds a route, the native otherwise.
		Editor_NativeWalker walker = host.Objects.OfType<Editor_NativeWalker>().Single();
		Assert.Equal(new Vector3(4, 0, 4), walker.transform.position);
		Assert.Equal(new Vector3(44, 0, 44), host.Objects.OfType<Editor_Native>().Single().transform.position);
		Assert.Equal(new Vector3(44, 0, 4), GameObject.Find("Native").transform.position);

		host.Selected = cache;
		StandIn.Step(1);
		host.Load("Clearing");
		Assert.Null(GameObject.Find("Native"));
		Assert.Null(GameObject.Find("Editor_Cache"));
		Assert.Single(host.Objects.OfType<Editor_Interactable>());
	}
}
