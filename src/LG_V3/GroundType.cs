namespace LG_V3
{
	/// <summary>
	/// Marks of the pathing mask; 0 is an unmarked cell.
	/// </summary>
	public enum GroundType
	{
		Exit = 1,
		GrassTileUncarvable,
		Pitfall,
		SmallBlocker
	}
}
