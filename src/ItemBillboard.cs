using UnityEngine;

public class ItemBillboard : MonoBehaviour {
    // Update is called once per frame
    private void Update () {
        // Turns to face the main camera every frame; a scene needs a camera tagged MainCamera.
        transform.LookAt(Camera.main.transform.position);
	}
}
