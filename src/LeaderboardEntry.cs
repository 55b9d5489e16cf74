/// <summary>
/// One leaderboard row.
/// </summary>
public class LeaderboardEntry {
	public string playerName;
	public long score;
	public int level;
}
