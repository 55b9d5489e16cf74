using System;

/// <summary>
/// Tutorial progress. Level is the current step (0 on a new save), kept in SaveData under
/// "TutorialLevel"; each change is announced through OnTutorialLevelChange. Extra tutorials (shown
/// once, outside the steps; 0 is the notoriety one) are marked as shown in "TutorialExtra".
/// </summary>
public static class TutorialManager
{
	public static event Action<int> OnTutorialLevelChange;

	public static int Level
	{
		get { return SaveData.Get("TutorialLevel", 0); }
		set
		{
			// Level select rewrites the same step every frame, which is no change.
			if (value == Level)
				return;
			SaveData.Set("TutorialLevel", value);
			if (OnTutorialLevelChange != null)
				OnTutorialLevelChange(value);
		}
	}

	/// <summary>
	/// Level select stays on the cave while a step waits for a tap on it: 510 (learn an ability) and
	/// 2010 (train one).
	/// </summary>
	public static bool BlockLSMovement
	{
		get
		{
			int level = Level;
			return level == 510 || level == 2010;
		}
	}

	/// <summary>
	/// kind is 1 for the pad's drag and 2 for a destination. At step 30 the tutorial walks the player
	/// itself (Player.TutorialChangeCheck, which skips this gate), so neither may interrupt it.
	/// </summary>
	public static bool AllowPlayerMovement(int kind)
	{
		return Level != 30;
	}

	public static bool AllowExtra(int id)
	{
		return (SaveData.Get("TutorialExtra", 0) & (1 << id)) == 0;
	}

	public static void LockExtraTutorial(int id)
	{
		SaveData.Set("TutorialExtra", SaveData.Get("TutorialExtra", 0) | (1 << id));
	}
}
