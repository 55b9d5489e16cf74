/*
 * Defines a guard's detection zone: a ring between GraceRadius and Radius, limited to a cone of
 * Angle degrees around the object's forward. Property setters push changes to the VolumeScanner
 * visual and recompute CalculatedAngle, the cosine threshold that IsInZone tests against. The
 * visual is shown and faded by distance to the shared RayCastTransform, and the component stays
 * disabled until a level has loaded.
 */
using UnityEngine;

public class Scanner : MonoBehaviour {
	public enum ScannerType {
		Warning,
        Death,
		Sniffer
	}

	public VolumeScanner Visual;

	public ScannerType Type;

    //How much of the arc and radius is normal detection
    public float Radius {
        get {
            return _Radius;
        }
        set {
            if(_Radius != value) {
                _Radius = value;
                if (Visual) {
                    Visual.Radius = Radius;
                }
                RegionChanged();
            }
        }
    }

    public float GraceRadius {
        get {
            return _GraceRadius;
        }
        set {
            if (_GraceRadius != value) {
                _GraceRadius = value;
                if (Visual) {
                    Visual.DeadZone = GraceRadius;
                }
                RegionChanged();
            }
        }
    }

    public float Angle {
        get {
            return RealAngle;
        }
        set {
            if (RealAngle != value) {
                RealAngle = value;
                if (Visual) {
                    Visual.Angle = Angle;
                }
                RegionChanged();
            }
        }
    }

    public int FinalCheckMask {
        get {
            // Sniffer scanners return an empty layer mask; every other type returns a mask with
            // only bit 17 set.
            if(Type == ScannerType.Sniffer) {
                return 0;
            } else {
                return 1 << 17;
            }
        }
    }


    [SerializeField]
    private float _Radius = 1f, _GraceRadius;
    [SerializeField]
    private float RealAngle = 95f;
    [SerializeField]
    private VolumeScanner.MeshType MeshType;



    public static Transform RayCastTransform;
	public bool Render = true;


	public Color VisualColor = Color.white;

    [System.Flags]
    public enum ValidDetectables {
        Player = 1,
        Actor = 2,
        Footprints = 4
    }

    [HideInInspector]
    public float CalculatedAngle;

    [DORBEDEX_Tools.EnumFlagsAttribute]
    public ValidDetectables ValidDetectable = ValidDetectables.Player;

	/// <summary>
	/// Computes CalculatedAngle from the serialized RealAngle, since the Angle setter only
	/// recomputes when the value changes.
	/// </summary>
	private void Awake () {
		RegionChanged();
	}

	// Use this for initialization
	private void Start () {
		Visual.Angle = Angle;
		Visual.DeadZone = GraceRadius;
		Visual.Radius = Radius;
		Visual.TintColor = VisualColor;
		Visual.Type = MeshType;
        // Start disables the component and its visual, and only this level-loaded handler turns
        // the component back on.
        LevelLoadMenuController.OnLevelLoaded += () => {
            enabled = true;
        };
        enabled = false;
		Visual.enabled = false;
	}
	
	// Update is called once per frame
	private void Update () {
		Enabler();
	}

	private void Enabler () {
		if (!RayCastTransform || !Render) return;
		float dist = Vector3.Distance(transform.position, RayCastTransform.position);
		// The visual shows within 50 units and fades over the last 10: at 45 units Alpha is 1 -
		// 0.5 = 0.5, and at 40 or closer it is 1.
		Visual.enabled = dist < 50;
		if (Visual.enabled) {
			Visual.Alpha = 1 - Mathf.Clamp((dist - 40) / 10, 0, 1);
		}
	}

    private void RegionChanged() {
        // Rotates forward toward right by half the cone and takes the dot with forward, giving
        // cos(Angle/2), so Angle 95 gives about 0.68. RotateTowards stops at the 90 degrees
        // between the two rotations, so any Angle of 180 or more gives 0, a front half-plane.
        Quaternion HalfRotation = Quaternion.RotateTowards(Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.right),Angle / 2);
        CalculatedAngle = Vector3.Dot(HalfRotation * Vector3.forward, Vector3.forward);
        return;
    }

    private void OnEnable() {
        Enabler();
    }

	private void OnDisable () {
		Visual.enabled = false;
		Visual.Alpha = 0;
	}

    Vector3 CalcCenter;
    float CalcDistance;
    bool CalcinArea;

    /// <summary>
    /// With DoFilter, players and footprints are rejected unless their flag is set in
    /// ValidDetectable; other detectables always pass the filter.
    /// </summary>
    public bool IsInZone(iDetectable t, bool DoFilter = true) {

        if (DoFilter) {
            if (t is Player && !ValidDetectable.Has(ValidDetectables.Player)) {
                return false;
            }

            if (t is FootPrintDetection && !ValidDetectable.Has(ValidDetectables.Footprints)) {
                return false;
            }
        }

        CalcCenter = transform.position;
        CalcCenter.y = 0;

        CalcDistance = Vector3.Distance(t.transform.position, CalcCenter);

        CalcinArea = CalcDistance < Radius && CalcDistance > GraceRadius;

        if (!CalcinArea) {
            return false;
        }

        // Exactly 360 skips the cone test; other wide angles still use the half-plane threshold.
        if(Angle == 360) {
            return true;
        }

        return Vector3.Dot(transform.forward, (t.transform.position - CalcCenter).normalized) >= CalculatedAngle;
    }
}
