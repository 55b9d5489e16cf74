/// <summary>
/// ToString() gives the land folder name ("Land01"...).
/// </summary>
public enum LandID {
	None,
	Land01,
	Land02,
	Tutorial
}
