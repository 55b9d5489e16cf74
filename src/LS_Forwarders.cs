/// <summary>
/// LS_ forwarders.
/// </summary>
using UnityEngine;

/// <summary>
/// Sends animation events raised on an art object to the FloatingObject given by SetData. The
/// IsCenter argument is ignored.
/// </summary>
public class ForwardAnimationEvent : MonoBehaviour, iReadFloatingObject
{
    private FloatingObject FO;
    public void SetData(FloatingObject fo, bool IsCenter)
    {
        FO = fo;
    }

    public void RunEvent(string ID)
    {
        FO.HandleAnimationEvent(ID, gameObject);
    }
}

/// <summary>
/// Sends clicks to the FloatingObject together with this forwarder's configured Event. Every camera
/// state and input type counts as valid, and each click reports itself handled.
/// </summary>
public class ForwardClickEvent : MonoBehaviour, iClickable, iReadFloatingObject
{
    public FO_Event Event;
    private FloatingObject FO;
    public void SetData(FloatingObject fo, bool isCenter)
    {
        FO = fo;
    }
    public bool isValid(CameraState State, InputEventType InputType)
    {
        //All valid for level select
        return true;
    }

    public bool RecieveInput_Click(Vector3 hitPosition)
    {
        FO.HandleClickEvent(Event, this);
        return true;
    }
}
