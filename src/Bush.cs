/*
 * Turns a bush into a hiding spot for the Player. Entering and leaving the trigger toggle the
 * player's hidden state through SetBush and switch a child "HidingSpot" animator according to
 * animStyle. A floating indicator fades in while a player is registered and fades out otherwise.
 * Update makes the collider solid while the player's ability is active, so the bush cannot be
 * entered then. Enabling and disabling mark and clear a 2x2 block of collision cells, and clicking
 * the bush sends the player to it.
 */
using Prion;
using LG_V3;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Bush : MonoBehaviour, iEnvironmentPass, iClickable
{
    public Animator anim;
    public int animStyle = 0;
    public Transform occupiedIndicator;


    private float indFade = 0;
    private CanvasGroup cg;

    void Start()
    {
        // The last child Animator named "HidingSpot" wins, and inactive children are searched too;
        // if there is none, anim keeps its inspector value.
        Animator[] allAnim = GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < allAnim.Length; i++)
        {
            if (allAnim[i].name == "HidingSpot")
            {
                anim = allAnim[i];
            }
        }
        // Style 2 rests frozen at its bind pose until a player enters; style 1 plays while the
        // bush is empty and is frozen on entry.
        if (animStyle == 2)
        {
            anim.Rebind();
            anim.enabled = false;
        }
        if (occupiedIndicator)
        {
            // The indicator moves under the shared canvas, 9 units above the bush; its alpha
            // starts at indFade (0), so it stays hidden until a player arrives.
            occupiedIndicator.SetParent(LBF_Tools.CanvasInstance.transform);
            occupiedIndicator.transform.position = transform.position + Vector3.up * 9;
            cg = occupiedIndicator.GetComponent<CanvasGroup>();
            if (cg)
            {
                cg.alpha = indFade;
            }
        }
    }

    private bool Active;
    private Player Registered;
    public void OnTriggerEnter(Collider other)
    {
        Player i = other.gameObject.GetComponent<Player>();
        if (i == null)
        {
            return;
        }

        // Animation and indicator placement run only for the first player to enter; another enter
        // while one is registered just replaces Registered.
        if (Registered)
        {
        }
        else
        {
            if (animStyle == 1)
            {
                anim.Rebind();
                anim.enabled = false;
            }
            else if (animStyle == 2)
            {
                anim.enabled = true;
            }
            if (occupiedIndicator)
            {
                occupiedIndicator.transform.position = transform.position + Vector3.up * 9;
                // Copying the main camera's rotation makes the indicator face the view at the
                // moment of entry.
                occupiedIndicator.transform.rotation = Camera.main.transform.rotation;
            }
        }
        Registered = i;

        if (Registered && !Registered.IsHulking)
        {
            // With a GamePad instance, any player not already hidden is hidden and its drag is
            // cancelled; without one, the player hides only if its destination is this bush.
            if (GamePad.Instance != null)
            {
                if (!Registered.IsInBush)
                {
                    GamePad.Instance.InvalidateDrag();
                    Registered.SetBush(true, transform.position + Vector3.up * 0.1f);
                }
            }
            else if (Registered.DestinationIsBush(transform.position))
            {
                Registered.SetBush(true, transform.position + Vector3.up * 0.1f);
            }
        }
    }

    public static void PreProccessData(Matrix4x4 transform, IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        // Local (0.5, 0, 0.5) is the centre of the unit tile under this object, mapped to world
        // space by the placement matrix.
        LevelGenerator.ModifyPathingMask(transform.MultiplyPoint3x4(new Vector3(0.5f, 0, 0.5f)), GroundType.GrassTileUncarvable, Data);
    }

    public void OnTriggerExit(Collider other)
    {
        Player i = other.gameObject.GetComponent<Player>();
        // Only the registered player can end the hiding, so other colliders leaving have no
        // effect.
        if (i && i == Registered)
        {
            Registered.SetBush(false, transform.position + Vector3.up * 0.1f);
            Registered = null;

            // Reverses, for each style, the animation switch made on entry.
            if (animStyle == 2)
            {
                anim.Rebind();
                anim.enabled = false;
            }
            else if (animStyle == 1)
            {
                anim.enabled = true;
            }
        }
    }
    bool CanHide = true;
    int chasing = 0;
    void Update()
    {
        // CanHide tracks the current trigger state, so the collider is switched only on
        // transitions; the trigger returns only once InAbility is back to -1 and chasing is 0.
        if (CanHide && Player.Instance.InAbility > -1)
        {
            GetComponent<Collider>().isTrigger = false;
            CanHide = false;
        }
        else if (!CanHide && chasing == 0 && Player.Instance.InAbility == -1)
        {
            GetComponent<Collider>().isTrigger = true;
            CanHide = true;
        }
        if (occupiedIndicator && Registered)
        {
            // indFade moves one unit per second of game time, so a full fade takes one second and
            // is clamped to 0..1.
            if (indFade < 1)
            {
                indFade += TimeController.DeltaTime(TimeController.Game);
                indFade = Mathf.Min(indFade, 1f);
                if (cg)
                {
                    cg.alpha = indFade;
                }
            }
        }
        else if (occupiedIndicator && !Registered)
        {
            if (indFade > 0)
            {
                indFade -= TimeController.DeltaTime(TimeController.Game);
                indFade = Mathf.Max(indFade, 0f);
                if (cg)
                {
                    cg.alpha = indFade;
                }
            }
        }
    }

    void OnEnable()
    {
        LevelController.AutoSubscribe(this);
        // i and ii take only -1 and 0, so four local points are marked: (-1,-1), (-1,0), (0,-1)
        // and (0,0).
        for (int i = -1; i < 1; i++)
        {
            for (int ii = -1; ii < 1; ii++)
            {
                LevelGenerator.ModifyCollisionMask(transform.TransformPoint(new Vector3(i, 0, ii)), true, LevelGenerator.CurrentLevelData, 0, false, 3u);
            }
        }
    }
    void OnDisable()
    {
        LevelController.AutoUnsubsribe(this);
        for (int i = -1; i < 1; i++)
        {
            for (int ii = -1; ii < 1; ii++)
            {
                // Mirrors OnEnable over the same four points.
                LevelGenerator.ModifyCollisionMask(transform.TransformPoint(new Vector3(i, 0, ii)), false, LevelGenerator.CurrentLevelData, 1, true, 4u);
            }
        }
    }

    public IEnumerator EnvironmentPass(string LandID, IDictionary Data)
    {
        ResourceRequest rr = Resources.LoadAsync<GameObject>("Prefabs/Misc/" + LandID + "/Bush");
        yield return rr;
        // A missing land-specific bush asset leaves the bush without an added visual.
        if (rr.asset)
        {
            GameObject go = Instantiate(rr.asset) as GameObject;
            go.transform.parent = transform;
            go.transform.localPosition = new Vector3(0f, 0f, 0.0f);
            go.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }
    }

    // IClickable
    public bool isValid(CameraState state, InputEventType type)
    {
        // Only click events are accepted, whatever the camera state.
        return type == InputEventType.Click;
    }

    public bool RecieveInput_Click(Vector3 position)
    {
        // Asks the player to path to the bush centre and always reports true.
        Player.Instance.SetDestination(transform.position, true, 2, true, false, true);
        return true;
    }
}
