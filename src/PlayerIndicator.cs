/*
 * Keeps a floating indicator above an anchor given by UpdateAnchor, offset along the camera's up
 * axis each LateUpdate, facing the camera or yawing to a gamepad helper. Keys clamps to 0..100,
 * shows the number only from 2 up, and has the player show the indicator while any keys remain.
 * Alpha fades the indicator and key groups together.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerIndicator : MonoBehaviour
{
	public CanvasGroup IndicatorGrp;
	public CanvasGroup ButtonGrp;
	public CanvasGroup KeyGrp;
	
	private float _Alpha;
	
	private float alpTimer;
	
	public bool LookAtCamera = true;

	private float AnchorOffset;
	private Vector3 Anchor;
	
	public int activeChild = -1;
	
	public Sprite keyIcon;
	
	public int keys = 0;

	public int Keys
	{
		get { return keys; }
		set 
		{
			keys = Mathf.Clamp(value, 0, 100);
			
			Text t = KeyGrp.GetComponentInChildren<Text>(true);
			
			// A single key shows just the icon, with no number.
			if (keys < 2)
			{
				t.text = string.Empty;
			}
			else
			{
				t.text = keys.ToString();
			}
			
			UpdateIcons();

			if (Player.Instance)
			{
				Player.Instance.ShowHideIndicator(keys > 0);
			}
		}
	}

	public float Alpha
	{
		get { return _Alpha; }
		set 
		{ 
			_Alpha = value;
			
			IndicatorGrp.alpha = _Alpha;

			if (KeyGrp)
			{
				KeyGrp.alpha = _Alpha;
			}
		}
	}

	void Awake ()
	{
		UpdateIcons();
		gameObject.SetActive(false);
	}
	
	public void ClearActive ()
	{
		if (activeChild == -1) return;
		
		activeChild = -1;
		alpTimer = 0;
	}
	
	public void UpdateAnchor (Vector3 pos, float offset)
	{
		Anchor = pos;
		AnchorOffset = offset;
	}

	void LateUpdate ()
	{
		if (!Camera.main) return;

		// Building the matrix from the camera rotation makes the offset follow the camera's up
		// direction rather than world up.
		Matrix4x4 matrix = Matrix4x4.TRS (Anchor, Camera.main.transform.rotation, Vector3.one);

		transform.position = matrix.MultiplyPoint3x4 (Vector3.up * AnchorOffset);

		if (LookAtCamera)
		{
			transform.rotation = Camera.main.transform.rotation;
		}

		else if (CameraController.Instance.GamePadTransformHelper)
		{
			transform.forward = CameraController.Instance.GamePadTransformHelper.forward;
			
			// Zeroing pitch and roll leaves only the helper's yaw.
			Vector3 vec = transform.eulerAngles;
			vec.x = 0;
			vec.z = 0;
			
			transform.eulerAngles = vec;
		}
	}
	
	void UpdateIcons()
	{
	}
	
	public void OnClick (int childIndex)
	{
		CanvasController.self.OpenPanel (CanvasController.ScreenType.AbilitySelect, null);

		gameObject.SetActive (false);
	}
}
