/// <summary>
/// Marker for components whose bounds are recalculated after their mesh changes.
/// </summary>
public interface IReBound {
}
