using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

/// <summary>
/// The level camera. It follows its target from behind and above using the current CameraData
/// (zoomed in, zoomed out, minimap, or data a script set), shakes, and turns every touch that the
/// game screen forwards into clicks and presses on the iClickable / iPressable under it.
/// </summary>
public class CameraController : MonoBehaviour
{
	public static CameraController Instance;
	public static bool ZoomedIn { get; set; }
	public static event Action<CameraState> OnStateChange;
	/// <summary>
	/// The pointer that is down, from RecievePointerDown until RecievePointerUp.
	/// </summary>
	public static PointerEventData CurrentPointerData;

	[Serializable]
	public class CameraData
	{
		/// <summary>
		/// x is the distance behind the focus, y the height above it.
		/// </summary>
		public Vector2 DistanceHeight;
		public float PositionDampening, RotationDampening, CameraShakeScale, FOV, YRotation;
		/// <summary>
		/// Layers the input rays hit.
		/// </summary>
		public LayerMask InputMask = Physics.DefaultRaycastLayers;

		public static CameraData Lerp(CameraData a, CameraData b, float t)
		{
			return new CameraData()
			{
				DistanceHeight = Vector2.Lerp(a.DistanceHeight, b.DistanceHeight, t),
				PositionDampening = Mathf.Lerp(a.PositionDampening, b.PositionDampening, t),
				RotationDampening = Mathf.Lerp(a.RotationDampening, b.RotationDampening, t),
				CameraShakeScale = Mathf.Lerp(a.CameraShakeScale, b.CameraShakeScale, t),
				FOV = Mathf.Lerp(a.FOV, b.FOV, t),
				YRotation = Mathf.LerpAngle(a.YRotation, b.YRotation, t),
				InputMask = t < 0.5f ? a.InputMask : b.InputMask
			};
		}
	}

	/// <summary>
	/// Handlers that get the camera's pointer events before its own handling while set; a true
	/// result means the event was used.
	/// </summary>
	public class CameraForwardPointer
	{
		public Func<PointerEventData, bool> OnClick, Drag, EndDrag;
	}

	public CameraData ZoomedInData = new CameraData() { DistanceHeight = new Vector2(12, 22), PositionDampening = 4, RotationDampening = 4, CameraShakeScale = 1, FOV = 45 };
	public CameraData ZoomedOutData = new CameraData() { DistanceHeight = new Vector2(18, 34), PositionDampening = 4, RotationDampening = 4, CameraShakeScale = 1, FOV = 50 };
	public CameraData MinimapData = new CameraData() { DistanceHeight = new Vector2(30, 80), PositionDampening = 3, RotationDampening = 3, CameraShakeScale = 0.5f, FOV = 55 };

	public CameraState State { get; private set; }
	public Transform CurrentTarget { get; set; }
	/// <summary>
	/// A flat transform turned to the camera's yaw, for camera-relative directions.
	/// </summary>
	public Transform GamePadTransformHelper { get; private set; }
	/// <summary>
	/// While set, the camera runs on unscaled time (the pause screen stops game time).
	/// </summary>
	public bool overrideTimeController { get; set; }
	/// <summary>
	/// Multiplies the AI-scaled time the camera runs on; throw aiming sets the inverse of the AI
	/// slow-down so the camera keeps its speed.
	/// </summary>
	public float TimeModifier { get; set; } = 1;
	/// <summary>
	/// Run cooldown: refilled to 1 s while the followed player runs and counted down after, the
	/// player's run look-ahead fading out with it. 0 drops the look-ahead at once.
	/// </summary>
	public float RunCD;

	CameraData overrideData;
	/// <summary>
	/// Data set by a script wins until it is set to null; otherwise the minimap or zoom default.
	/// </summary>
	public CameraData Data
	{
		get { return overrideData ?? (State == CameraState.Minimap ? MinimapData : ZoomedIn ? ZoomedInData : ZoomedOutData); }
		set { overrideData = value; }
	}
	public bool OverriddenData { get { return overrideData != null; } }

	Camera cam;
	bool placed;
	float shake;
	iPressable pressed;
	bool forwardDrag, panDrag;
	Dictionary<string, CameraForwardPointer> forwards = new Dictionary<string, CameraForwardPointer>();

	void Awake()
	{
		Instance = this;
		cam = GetComponent<Camera>();
		GamePadTransformHelper = new GameObject("GamePadTransformHelper").transform;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
		if (GamePadTransformHelper)
			Destroy(GamePadTransformHelper.gameObject);
	}

	public void SetState(CameraState state)
	{
		State = state;
		if (OnStateChange != null)
			OnStateChange(state);
	}

	public void SetTarget(Transform target)
	{
		CurrentTarget = target;
	}

	public void CameraShake(float amount)
	{
		shake = Mathf.Max(shake, amount * Data.CameraShakeScale);
	}

	void LateUpdate()
	{
		float dt = overrideTimeController ? Time.deltaTime : TimeController.DeltaTime(TimeController.AI) * TimeModifier;
		if (CurrentTarget)
		{
			CameraData d = Data;
			Vector3 focus = CurrentTarget.position;
			Player p = CurrentTarget.GetComponent<Player>();
			if (p)
			{
				RunCD = p.IsRunning ? 1 : Mathf.Max(0, RunCD - dt);
				focus += p.CameraRunOffset * RunCD;
			}
			Quaternion rot = Quaternion.Euler(Mathf.Atan2(d.DistanceHeight.y, d.DistanceHeight.x) * Mathf.Rad2Deg, d.YRotation, 0);
			Vector3 pos = focus - rot * Vector3.forward * d.DistanceHeight.magnitude;
			// The first placement is at once.
			float pt = placed ? dt * d.PositionDampening : 1, rt = placed ? dt * d.RotationDampening : 1;
			placed = true;
			transform.position = Vector3.Lerp(transform.position, pos, pt);
			transform.rotation = Quaternion.Slerp(transform.rotation, rot, rt);
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, d.FOV, pt);
		}
		if (shake > 0)
		{
			transform.position += UnityEngine.Random.insideUnitSphere * shake;
			shake = Mathf.MoveTowards(shake, 0, dt * 4);
		}
		GamePadTransformHelper.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
	}

	#region Input

	public Ray CreateInputRay(Vector2 screenPos)
	{
		return cam.ScreenPointToRay(screenPos);
	}

	/// <summary>
	/// GameMenuController switches the world canvas raycaster off while another screen has focus;
	/// touches that start then reach nothing.
	/// </summary>
	static bool HasFocus
	{
		get
		{
			GraphicRaycaster gr = DORBEDEX_Tools.CanvasInstance.GetComponent<GraphicRaycaster>();
			return !gr || gr.enabled;
		}
	}

	/// <summary>
	/// Everything under the screen point, nearest first, so a click can reach what lies behind
	/// objects that take none.
	/// </summary>
	RaycastHit[] Hits(Vector2 screenPos)
	{
		RaycastHit[] hits = Physics.RaycastAll(CreateInputRay(screenPos), Mathf.Infinity, Data.InputMask);
		Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		return hits;
	}

	/// <summary>
	/// Copied, since handlers clear their own forwarding.
	/// </summary>
	List<CameraForwardPointer> Forwards
	{
		get { return new List<CameraForwardPointer>(forwards.Values); }
	}

	public void SetForwardingPointer(string key, CameraForwardPointer handlers)
	{
		forwards[key] = handlers;
	}

	public void ClearForwarding(string key)
	{
		forwards.Remove(key);
	}

	public bool RecieveClick(PointerEventData eventData)
	{
		if (!HasFocus)
			return false;
		foreach (CameraForwardPointer f in Forwards)
			if (f.OnClick != null && f.OnClick(eventData))
				return true;
		foreach (RaycastHit hit in Hits(eventData.position))
		{
			iClickable c = hit.collider.gameObject.GetInterface<iClickable>() as iClickable;
			if (c != null && c.isValid(State, InputEventType.Click) && c.RecieveInput_Click(hit.point))
				return true;
		}
		return false;
	}

	public bool RecievePointerDown(PointerEventData eventData)
	{
		CurrentPointerData = eventData;
		// While aiming through forwarding handlers, a touch is not a press.
		if (!HasFocus || forwards.Count > 0)
			return false;
		foreach (RaycastHit hit in Hits(eventData.position))
		{
			iPressable p = hit.collider.gameObject.GetInterface<iPressable>() as iPressable;
			if (p != null && p.isValid(State, InputEventType.Press))
			{
				pressed = p;
				p.BeginPress();
				return true;
			}
		}
		return false;
	}

	public void RecievePointerUp(PointerEventData eventData)
	{
		if (pressed != null)
			pressed.EndPress(false);
		pressed = null;
		CurrentPointerData = null;
	}

	/// <summary>
	/// A drag goes to the forwarding handlers while any take drags; in the minimap it pans the view.
	/// </summary>
	public bool RecieveBeginDrag(PointerEventData eventData)
	{
		if (!HasFocus)
			return false;
		forwardDrag = Forwards.Exists(f => f.Drag != null || f.EndDrag != null);
		panDrag = !forwardDrag && State == CameraState.Minimap && CurrentTarget;
		return forwardDrag || panDrag;
	}

	public void RecieveDrag(PointerEventData eventData)
	{
		if (forwardDrag)
		{
			foreach (CameraForwardPointer f in Forwards)
				if (f.Drag != null && f.Drag(eventData))
					return;
		}
		else if (panDrag && CurrentTarget)
		{
			// The ground point under the finger stays under it.
			CurrentTarget.position += Ground(eventData.position - eventData.delta) - Ground(eventData.position);
		}
	}

	public void RecieveEndDrag(PointerEventData eventData)
	{
		if (forwardDrag)
		{
			foreach (CameraForwardPointer f in Forwards)
				if (f.EndDrag != null && f.EndDrag(eventData))
					break;
		}
		forwardDrag = panDrag = false;
	}

	/// <summary>
	/// Ends the drag in progress as if the finger had lifted over worldPos.
	/// </summary>
	public void ForceEndDrag(Vector3 worldPos)
	{
		if (forwardDrag || panDrag)
			RecieveEndDrag(new PointerEventData(null) { position = cam.WorldToScreenPoint(worldPos) });
	}

	/// <summary>
	/// Where the screen point's ray meets the level plane of the target.
	/// </summary>
	Vector3 Ground(Vector2 screenPos)
	{
		Ray r = CreateInputRay(screenPos);
		float t = Mathf.Abs(r.direction.y) < 0.0001f ? 0 : (CurrentTarget.position.y - r.origin.y) / r.direction.y;
		return r.origin + r.direction * t;
	}

	#endregion
}
