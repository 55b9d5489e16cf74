using UnityEngine;

/// <summary>
/// Time-scale channels. The game sets the base scales (the _TimeScale fields); the scripts read the effective
/// ones, which include the game scale, so Game_TimeScale = 0 (pause, level loading) stops AI, player
/// and their animation too. UnityEngine.Time.timeScale is left alone: menus, fades and the camera
/// keep running.
/// </summary>
public static class TimeController
{
	public static float Game_TimeScale = 1f;
	public static float Player_TimeScale = 1f;
	public static float AI_TimeScale = 1f;
	public static float AIAnimation_TimeScale = 1f;
	/// <summary>
	/// Slows the whole game while a drag aims; set back to 1 when the aim ends.
	/// </summary>
	public static float Drag_TimeScale = 1f;

	public static float Game
	{
		get { return Game_TimeScale * Drag_TimeScale; }
	}

	public static float Player
	{
		get { return Game * Player_TimeScale; }
	}

	public static float AI
	{
		get { return Game * AI_TimeScale; }
	}

	public static float AIAnimation
	{
		get { return Game * AIAnimation_TimeScale; }
	}

	public static float DeltaTime(float scale)
	{
		return Time.deltaTime * scale;
	}

	public static float FixedDeltaTime(float scale)
	{
		return Time.fixedDeltaTime * scale;
	}
}
