using UnityEngine;
using UnityEngine.EventSystems;

public class PhysicalDragThreshold : MonoBehaviour {
	// Centimetres per inch.
	private const float inchToCm = 2.54f;
	
	[SerializeField] private EventSystem eventSystem;
	// Drag threshold in centimetres.
	[SerializeField] private float dragThresholdCM = 0.5f;
	
	private void Start () {
		// Fall back to the event system on this object if none was assigned in the inspector.
		if (eventSystem == null)
		{
			eventSystem = GetComponent<EventSystem>();
		}
		if (eventSystem != null && Screen.dpi > 0)
		{
			// Convert the threshold from centimetres to pixels using the screen DPI.
			eventSystem.pixelDragThreshold = (int)( dragThresholdCM *  ( Screen.dpi / inchToCm ) );
		}
	}
}
