/// <summary>
/// One results entry for TallyScreen: the counter's value before and after the level.
/// </summary>
public class TallyObject {
	public TallyScreen.TallyType Type;
	public int Old;
	public int New;
}
