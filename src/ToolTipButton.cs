/*
 * Opens the Tooltip screen and passes it popupData and this button's position, under the pData and
 * pos keys.
 */
using UnityEngine;
using System.Collections;

public class ToolTipButton : MonoBehaviour {

	public PopupController.PopupData popupData;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnClick()
	{
		Debug.Log("clicked?");
		System.Collections.Hashtable ht = new System.Collections.Hashtable();
		ht.Add ("pData", popupData);

        Canvas c = CanvasController.self.GetComponent<Canvas>();
        RectTransform rt = c.GetComponent<RectTransform>();

        // Shifts the canvas-local point by half the canvas size: a button at the centre of an
        // 800×600 canvas gives (400, 300).
        Vector3 loc = c.transform.InverseTransformPoint(transform.position) + new Vector3 (rt.sizeDelta.x / 2.0f, rt.sizeDelta.y / 2.0f);

    
		ht.Add ("pos", loc);
		CanvasController.self.OpenPanel (CanvasController.ScreenType.Tooltip, ht);
	}
}
