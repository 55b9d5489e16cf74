/*
 * An on-screen virtual stick that turns a drag into the public Velocity vector. BeginDrag places
 * Center at the touch point and records the pointer id. OnDrag moves FingerSprite within Center's
 * half-size and computes Velocity. InvalidateDrag, run on drag end or through Clear, hides the
 * stick and zeroes its state. Update rescales the stick and eases Center toward
 * WantedCenterPosition, which OnDrag pushes outward when the finger goes far. ControlScheme 4
 * disables dragging and Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GamePad : MonoBehaviour, IPointerClickHandler,
IBeginDragHandler, IDragHandler, IEndDragHandler {
    public static GamePad Instance;
    public GameObject FingerSprite, Center;
    private int HexBGcID,
        HexFingcID = 2;
    private Vector2 Max;
    private float MaxMag;
    private int _PointerID;

    public int PointerID {
        get { return _PointerID; }
        private set { _PointerID = value; }
    }
    bool IsRunning;

    private bool DragValid = true;

    // Use this for initialization
    void Start() {

        Instance = this;
        FingerSprite.transform.localPosition = Vector2.zero;

        // Max is half of Center's size, the finger's reach on each axis. MaxMag takes only the x
        // half as the running radius.
        Max = (Center.transform as RectTransform).sizeDelta;
        Max.x /= 2;
        Max.y /= 2;

        MaxMag = Max.x;

        OriginalBG = Center.transform.localScale;
        OriginalFinger = FingerSprite.transform.localScale;
        // Hides the stick until the first drag.
        InvalidateDrag();
    }
    bool SmallUI = false;
    Vector3 OriginalBG, OriginalFinger;
    float RatioR = 1;
    Vector3 WantedCenterPosition = Vector3.zero;
    // Update is called once per frame
    void Update() {

        if (Player.ControlScheme == 4) return;

        // Under scheme 3, RatioR moves 2 per second between 0.5 and 1, shrinking while SmallUI is
        // set; other schemes fix it at 0.5. At 0.5 the background is half its original scale and
        // the finger twice its original scale.
        if (Player.ControlScheme == 3)
            RatioR = Mathf.Clamp(RatioR + Time.deltaTime * (!SmallUI ? 1 : -1) * 2, .5f, 1f);
        else
            RatioR = .5f;

        Center.transform.localScale = OriginalBG * RatioR;
        FingerSprite.transform.localScale = OriginalFinger / RatioR;

        Center.transform.localPosition = Vector3.Lerp(
            Center.transform.localPosition,
            WantedCenterPosition, Time.deltaTime * 10);
    }

    public void OnBeginDrag(PointerEventData eventData) {
        BeginDrag(eventData);
    }
    public bool BeginDrag(PointerEventData eventData) {
        // Returns false and leaves the stick untouched when the tutorial forbids movement. A drag
        // at tutorial level 10 advances it to 15.
        if (!TutorialManager.AllowPlayerMovement(1)) return false;

        if (TutorialManager.Level == 10) TutorialManager.Level = 15;
        if (Player.ControlScheme == 4) return false;
        PointerID = eventData.pointerId;
        DragValid = true;
        Velocity = Vector2.zero;
        FingerSprite.transform.localPosition = Vector2.zero;
        // Copying the new local position into WantedCenterPosition stops Update's Lerp from
        // pulling Center back to the old spot.
        Center.transform.position = eventData.position;
        WantedCenterPosition = Center.transform.localPosition;
        Center.SetActive(true);
        return true;
    }

    public void OnDrag(PointerEventData eventData) {
        if (!DragValid || Player.ControlScheme == 4) return;
        Vector2 local = Center.transform.InverseTransformPoint(eventData.position);

        float lM = local.sqrMagnitude;

        // Squared lengths are compared, so no square root is needed to test for running.
        IsRunning = lM > MaxMag * MaxMag;

        if (IsRunning) {
            SmallUI = true;

            Velocity = local.normalized;

            // If the finger, scaled by Center's scale, is beyond twice MaxMag, the target moves
            // toward it by the excess. With MaxMag 100 and a scaled distance of 260, Center is
            // pushed 60 along the drag direction.
            float tooFar = MaxMag * 2;
            Vector3 t = local;
            t.x *= Center.transform.localScale.x;
            t.y *= Center.transform.localScale.y;
            if (t.sqrMagnitude > tooFar * tooFar)
                WantedCenterPosition = Center.transform.localPosition + (Vector3)Velocity * (t.magnitude - tooFar);

            // While running, the finger sprite is pinned to the rim of the Max ellipse in the drag
            // direction.
            local.x = Max.x * Velocity.x;
            local.y = Max.y * Velocity.y;
        } else {
            // Inside the radius, Velocity is proportional. With Max (100, 100), local (50, 0)
            // gives (0.5, 0).
            Velocity.x = local.x / Max.x;
            Velocity.y = local.y / Max.y;
        }

        // SmallUI stays set until InvalidateDrag, so after running once any offset yields a
        // unit-length Velocity.
        if (SmallUI) {
            Velocity = local.normalized;
        }

        FingerSprite.transform.localPosition = local;
    }

    public void OnEndDrag(PointerEventData eventData) {
        InvalidateDrag();
    }

    static public void Clear() {
        if (Instance) {
            Instance.InvalidateDrag();
        }
    }

    public void InvalidateDrag() {
        DragValid = false;
        Velocity = Vector2.zero;
        IsRunning = false;
        SmallUI = false;
        FingerSprite.transform.localPosition = Vector2.zero;
        // PointerID is -10 whenever no drag is active.
        PointerID = -10;
        Center.SetActive(false);
    }

    public Vector2 Velocity = Vector2.zero;

    public void OnPointerClick(PointerEventData eventData) {
    }

    public void SwapThumbSprites(bool billyMode) {

    }
}
