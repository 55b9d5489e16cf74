using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// Before any test: a save folder of the tests' own (never the player's), and a fixed seed so every run repeats.
static class StandInSetup
{
	[ModuleInitializer]
	internal static void Init()
	{
		StandIn.PersistentDataPath = Path.Combine(Path.GetTempPath(), "standin-tests-" + System.Environment.ProcessId);
		StandIn.RandomSeed = 12345;
	}
}
