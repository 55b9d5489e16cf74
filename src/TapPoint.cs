using UnityEngine;

/// <summary>
/// Marks the tutorial spot the player is asked to tap (placed by Editor_TapPoint).
/// </summary>
public class TapPoint : MonoBehaviour {
}
