/// <summary>
/// Names five achievements, numbered zero to four in declaration order.
/// </summary>
public enum AchievementEnum {
	InnerBeast,
	Hunter,
	Gatherer,
	MakingFriends,
	LittleTerror
}
