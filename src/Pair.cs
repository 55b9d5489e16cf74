/// <summary>
/// A class, so members of a dictionary entry can be assigned in place.
/// </summary>
public class Pair<T1, T2> {
	public T1 one;
	public T2 Two;

	public Pair(T1 one, T2 two) {
		this.one = one;
		Two = two;
	}
}
