/// <summary>
/// Receives its level-select island from LS_WorldManager.
/// </summary>
public interface iReadFloatingObject {
	void SetData(FloatingObject fo, bool isCenter);
}
