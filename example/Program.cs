// The host's part: stands where Unity stands. Registers the game's scenes, loads the first one and runs frames,
// printing the log. Usage: dotnet run --project example [frames]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		StandIn.Step(frames);
		Console.WriteLine("ran " + frames + " frames; scene " + SceneManager.GetActiveScene().name);
		return 0;
	}
}
