/*
 * Carries source and target objects with current and target progress values.
 */
using UnityEngine;

public class ObjectiveProgressEvent {

	public GameObject source;
	public GameObject target;
	public int currentValue;
	public int targetValue;
}
