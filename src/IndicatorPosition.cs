/*
 * Each LateUpdate, moves this indicator to the anchor the linked data gives for Keyword and turns
 * it toward the camera or the gamepad helper.
 */
using UnityEngine;

public class IndicatorPosition : MonoBehaviour
{
    iIndicatorData Parent;
    public bool RotateToCam;
    public string Keyword = "Position";
    public void Link(iIndicatorData indi)
    {
        // Link must run before the first LateUpdate with a main camera, since Parent is used
        // without a null check.
        Parent = indi;
    }
  
    void LateUpdate()
    {
        if (!Camera.main)
            return;

        
        Vector3 pos;
        float height;
        Parent.GetAnchorData(Keyword, out pos, out height);

        // Height is applied along the camera's up axis, not world up, because the offset goes
        // through the camera rotation.
        Matrix4x4 rot = Matrix4x4.TRS(pos, Camera.main.transform.rotation, Vector3.one);
        transform.position = rot.MultiplyPoint3x4(Vector3.up * height);
        if (RotateToCam)
            transform.rotation = Camera.main.transform.rotation;
        else if (CameraController.Instance.GamePadTransformHelper)
        {
            transform.forward = CameraController.Instance.GamePadTransformHelper.forward;
            // Keeps only the yaw of the helper's forward.
            Vector3 curEuler = transform.eulerAngles;
            curEuler.x = 0;
            curEuler.z = 0;
            transform.eulerAngles = curEuler;
        }
    }


}
