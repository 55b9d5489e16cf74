// The scenes the game loads by name, as the host holds them: each builder makes that scene's root objects.
using UnityEngine;

public static class Scenes
{
	public const string First = "Boot";

	public static void Register()
	{
		StandIn.RegisterScene(First, BuildFirst);
		StandIn.RegisterScene("LevelSelect", BuildLevelSelect);
		StandIn.RegisterScene("Random", BuildRandom);
	}

	static void BuildFirst()
	{
	}

	static void BuildLevelSelect()
	{
	}

	static void BuildRandom()
	{
	}
}
