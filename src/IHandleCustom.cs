/// <summary>
/// Implementers draw their own tools, told whether they are selected.
/// </summary>
public interface IHandleCustom {
	void DrawTools(bool Selected);
}
