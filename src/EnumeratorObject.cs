/// <summary>
/// A load step the loader can wait on through Waiter.
/// </summary>
public abstract class EnumeratorObject {
	public abstract object Waiter { get; }
}
