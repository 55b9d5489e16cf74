/*
 * Converts an object to and from a dictionary of its data.
 */
using System.Collections;

public interface iJSON {
	IDictionary Serialize();
	void Deserialize(IDictionary data);
}
