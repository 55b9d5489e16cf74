/*
 * Keeps a screen-space UI element positioned over this object's world position each frame, running
 * in LateUpdate so it follows wherever the object moved during the frame. The position is
 * projected through linkedCamera. The UI element is switched off when the point leaves the padded
 * screen area or falls behind the camera, and it is repositioned only while visible. The position
 * math differs by the canvas render mode. Clicks routed here through iClickable are passed on to
 * linkedButton's onClick listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIObjectLink : MonoBehaviour, iClickable
{
    public RectTransform linkedUI;
    public Button linkedButton;
    public Camera linkedCamera;

    public Vector3 uiOffset;
    /// <summary>
    /// Fraction of the screen width and height allowed past each edge before the UI hides; with 0.1
    /// on a 1000-pixel-wide screen, x from -100 to 1100 stays visible.
    /// </summary>
    public float visibleEdgeLimit;

    public Canvas canvas;
    bool isVisible = true;
    public bool IsVisible
    {
        get { return isVisible; }
    }

    public bool IsHome = false;
    /// <summary>
    /// Scales uiOffset by screen width relative to 1666 pixels, so at width 833 an overlay offset
    /// of 20 becomes 10.
    /// </summary>
    private static float resolutionFix
    {
        get { return (Screen.width / 1666.0f); }
    }

    void Start()
    {
        if (canvas == null && linkedUI != null)
        {
            canvas = linkedUI.GetComponentInParent<Canvas>();
        }
    }

    void LateUpdate()
    {
        if (canvas == null || linkedUI == null || linkedCamera == null) 
        {
            return;
        }
        Vector3 screenPos = linkedCamera.WorldToScreenPoint(transform.position);

        // The angle test catches points behind the camera, whose projected x and y can still land
        // inside the screen bounds.
        if (screenPos.x < -Screen.width*visibleEdgeLimit     ||  //off screen left
            screenPos.x > Screen.width*(1.0f+visibleEdgeLimit)  ||  //off screen right
            screenPos.y < -Screen.height*visibleEdgeLimit    ||
            screenPos.y > Screen.height*(1.0f+visibleEdgeLimit) ||
            Vector3.Angle(linkedCamera.transform.forward, (transform.position - linkedCamera.transform.position).normalized) >= 90)
        {
            //target is off screen or behind cam.
            if (isVisible)
                OnInvisible();
        }
        else
        {
            //target is on screen in front
            if (!isVisible)
                OnVisible();
        }

        screenPos.z = 0;	
        if(isVisible)
            SetUIPosition(screenPos);
    }

	void SetUIPosition(Vector3 screenPos)
	{
		float scaleFix = 1.0f;
		
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            linkedUI.position = screenPos + new Vector3(uiOffset.x * resolutionFix * scaleFix, uiOffset.y * resolutionFix * scaleFix);
        }
        else if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            RectTransform parent = linkedUI.parent.GetComponent<RectTransform>(); //localized ui rect.
            // Screen coordinates start at the bottom-left, while localPosition is measured from
            // the parent's pivot; with a centered pivot on 1920x1080, screen point (960,540)
            // becomes (0,0).
            screenPos -= new Vector3(parent.pivot.x * Screen.width, parent.pivot.y * Screen.height); // reposition to UI space.

            linkedUI.localPosition = (screenPos / canvas.scaleFactor) + uiOffset * scaleFix; // scale with canvase and set.
        }
    }

    void OnVisible()
    {
        if(isVisible == false)
        {
            if (linkedUI)
                linkedUI.gameObject.SetActive(true);

            isVisible = true;
        }
    }
    void OnInvisible()
    {
        if (isVisible) 
        {
            if (linkedUI != null)
                linkedUI.gameObject.SetActive(false);

            isVisible = false;
        }
    }

	/// <summary>
	/// Accepts input in every camera state and for every input type.
	/// </summary>
	public bool isValid(CameraState state, InputEventType InputType)
	{
		return true;
    }

    public bool RecieveInput_Click(Vector3 hitPosition)
    {
        OnClick();
        return true;
    }

    public void OnClick()
    {
        if (linkedButton != null)
        {
            linkedButton.onClick.Invoke();
        }
    }
}
