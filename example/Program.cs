// The host's part: stands where Unity stands. Registers the game's scenes, loads the first one and runs frames,
// printing the log. Usage: dotnet run --project example [frames]
// or: dotnet run --project example editor <PieceName> (the level editor's host on a shipped piece)
// or: dotnet run --project example debug <frames> [<button> ...] (a developer build's start, with the developer panel)
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
		if (args.Length > 1 && args[0] == "debug") return Developer(int.Parse(args[1]), args[2..]);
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

	/// A developer build's start: the game from its first scene with the on-screen log shown; once level select is up the
	/// developer panel goes on the screens' canvas and the named buttons are pressed a second apart, then the frames run
	/// and the panel's frame rate and the overlay's lines are printed.
	static int Developer(int frames, string[] buttons)
	{
		Transform template = Resources.Load<GameObject>("UI/DebugPanel").transform;
		foreach (string b in buttons)
			if (!template.Find(b) || !template.Find(b).GetComponent<Button>())
			{
				Console.WriteLine(b + " is not a button of the developer panel");
				return 1;
			}
		OnScreenDebug.showLog = true;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		for (int i = 0; i < 1800 && !(LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy); i++)
			StandIn.Step();
		GameObject panel = UnityEngine.Object.Instantiate(template.gameObject, CanvasController.self.transform, false);
		panel.name = template.name;
		foreach (string b in buttons)
		{
			panel.transform.Find(b).GetComponent<Button>().onClick.Invoke();
			StandIn.StepSeconds(1);
		}
		StandIn.Step(frames);
		Console.WriteLine("FPS " + panel.GetComponentInChildren<FPS>().GetComponent<Text>().text);
		foreach (string line in StandIn.GuiTexts)
			Console.WriteLine(line.TrimEnd('\n'));
		return 0;
	}
}
