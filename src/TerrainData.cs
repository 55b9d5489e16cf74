/*
 * Handles clicks and presses on level ground: a click on a walkable cell sends the player there,
 * and a thrown object hitting the ground makes a sound ring. It also retargets the camera when the
 * camera state changes, using two static helper transforms that all instances share. Awake creates
 * those transforms once and applies the current state. OnEnable and OnDisable subscribe and
 * unsubscribe StateChange from CameraController events. BeginPress stores the pointer data that
 * CameraDelta reads, and EndPress clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LG_V3;

public class TerrainData : MonoBehaviour, iRecieveThrows, iClickable, iPressable
{
    public bool setNewPlayerPosition;

    public float movementSpeed = 150.0f;

    Vector2 Bounds = new Vector2(25, 25);

    private bool StaticMinimapCamera = false;
    public Vector3 StaticMinimapCameraPosition;
    static Transform ZoomedOutCameraTarget;
    static Transform PathTarget;

    CameraState LastCamState;
    Vector3 CurrentPositionOfPath;

    PointerEventData LastPointerData;

    Vector3 MinimapCenter;
    bool UpdatedPath;

    PointerEventData pd;

    void Awake()
    {
        // Static, so the first instance creates these and later instances reuse them.
        if (!ZoomedOutCameraTarget)
            ZoomedOutCameraTarget = new GameObject("CameraZoomTarget").transform;
        if (!PathTarget)
            PathTarget = new GameObject("PathTarget").transform;
        if (CameraController.Instance)
        {
            StateChange(CameraController.Instance.State);
        }
    }

    Vector3 CameraDelta()
    {
        // Needs pd from BeginPress; between EndPress and the next press it is null.
        Vector3 deltaPosition = pd.delta;

        deltaPosition.x = deltaPosition.x / Screen.width;
        deltaPosition.y = deltaPosition.y / Screen.height;
        // Scales by screen size and moves screen vertical onto world z, e.g. delta (50, 100) on a
        // 1000×500 screen becomes (0.05, 0, 0.2) before any gamepad rotation.
        deltaPosition.z = deltaPosition.y;
        deltaPosition.y = 0;
        if (CameraController.Instance.GamePadTransformHelper)
        {
            deltaPosition = CameraController.Instance.GamePadTransformHelper.TransformDirection(deltaPosition);
            deltaPosition.y = 0;
        }
        return deltaPosition;
    }

    void OnEnable()
    {
        CameraController.OnStateChange += StateChange;
    }

    void OnDisable()
    {
        CameraController.OnStateChange -= StateChange;
    }

    public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
    {
        Vector3 v = collisionPoint;
        v.y = 0.01f;
        CreateAudioRing.CreateRingWithRadius(20.0f, v, true, SoundType.RockThrown, 1f, null, 0, null);
    }

    void StateChange(CameraState cs)
    {
        switch (cs)
        {
            case CameraState.Follow:
                if (Player.Instance)
                {
                    if (setNewPlayerPosition)
                    { Player.Instance.FindClosestPoint(ZoomedOutCameraTarget.position); }
                    CameraController.Instance.SetTarget(Player.Instance.transform);
                }
                break;
            case CameraState.Minimap:
                if (Player.Instance)
                {
                    // Clears the player's path before the minimap view takes over.
                    Player.Instance.ClearPath(true);
                }
                if (Player.Instance && ZoomedOutCameraTarget)
                {
                    // The zoomed-out view starts centred on the player.
                    ZoomedOutCameraTarget.position = Player.Instance.transform.position;
                    MinimapCenter = Player.Instance.transform.position;
                }
                CameraController.Instance.SetTarget(ZoomedOutCameraTarget);
                break;
            case CameraState.Path:
                CameraController.Instance.SetTarget(PathTarget);
                break;
        }
        LastCamState = cs;
    }

    public void BeginPress()
    {
        pd = CameraController.CurrentPointerData;
    }

    public void EndPress(bool Canceled)
    {
        pd = null;
    }

    public bool isValid(CameraState state, InputEventType type)
    {
        // Only clicks are accepted, so presses and drags on the ground are rejected.
        return type == InputEventType.Click;
    }

    public int CollisionLayerMask
    {
        get
        {
            return ((int)(CameraController.Instance.Data.InputMask));
        }
    }

    public void BeginGrab(Vector3 point)
    {
    }
    public void EndGrab(Vector3 point)
    {
    }

    public void UpdatePosition(Vector3 Collision)
    {
    }

    public bool RecieveInput_Click(Vector3 position)
    {
        LevelGenerator.LevelInstanceData.CollisionMaskObj[,] CM = LevelGenerator.CurrentLevelData.CollisionMask;
        // Cells are 4 units wide and the row is counted from the far end of z. For example, with
        // 20 rows and a click at (10, 0, 22), the cell read is [14, 2]. The move
        // happens only when that cell's Sight is 0.
        if (Player.Instance && CM.GetLength(1) > (int)position.x / 4 && CM.GetLength(0) > ((int)position.z / 4) && CM[CM.GetLength(0) - 1 - (int)position.z / 4, (int)position.x / 4].Sight == 0)
        {
            Player.Instance.SetDestination(position, true, 2, true, false, true);
            return true;
        }
        return false;
    }
}
