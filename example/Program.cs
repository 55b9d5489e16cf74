// The host's part: stands where Unity stands. Registers the game's scenes, loads the first one and runs frames,
// printing the log. Usage: dotnet run --project example [frames]
// or: dotnet run --project example editor <PieceName> (the level editor's host on a shipped piece)
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length > 1 && args[0] == "editor") return Editor(args[1]);
		if (args.Length > 0 && args[0] == "editor")
		{
			Console.WriteLine("Usage: dotnet run --project example -- editor <PieceName>");
			return 1;
		}
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		StandIn.Step(frames);
		Console.WriteLine("ran " + frames + " frames; scene " + SceneManager.GetActiveScene().name);
		return 0;
	}

	/// Opens the level editor's host on a shipped piece, selects its first object for a frame of drawing, and prints
	/// the objects placed and the piece the host saves.
	static int Editor(string piece)
	{
		LevelEditor host = null;
		StandIn.RegisterScene("Editor", () => { host = new GameObject("LevelEditor").AddComponent<LevelEditor>(); host.Load(piece); });
		SceneManager.LoadScene("Editor");
		if (host.Piece == null) return 1;
		host.Selected = host.Objects[0];
		StandIn.Step(1);
		foreach (CustomInspector c in host.Objects) Console.WriteLine(c.GetType().Name + " at " + ((Component)c).transform.position);
		Console.WriteLine(MiniJSON.Json.Serialize(host.Save()));
		return 0;
	}
}
