/// <summary>
/// Kind of pointer event the camera hands to iClickable / iPressable.isValid.
/// </summary>
public enum InputEventType {
	Click,
	Press
}
