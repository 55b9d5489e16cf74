/// <summary>
/// ToString() is used as the global shader keyword.
/// </summary>
public enum ShaderQuality {
	Low,
	Medium,
	High
}
