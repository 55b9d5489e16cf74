/*
 * Owns the in-game HUD buttons and forwards pointer input on the world canvas to CameraController.
 * HideButtons fires the Exit animation on the active HUD and ability animators, and a coroutine
 * disables them 0.3 seconds later. ShowButtons stops those pending coroutines, reactivates and
 * rebinds the animators, and shows the objective icons again. OnLoseFocus and OnGainFocus switch
 * the canvas GraphicRaycaster off and on. A true reply from the camera on click, begin drag or
 * pointer down clears eligibleForClick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GameMenuController : MonoBehaviour,
    IPointerClickHandler,
    IPointerDownHandler,
    IPointerUpHandler,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler {

    static public GameMenuController active;
    IEnumerator delayedShutoff;
    /// <summary>
    /// Holds every shutoff coroutine started by HideButtons; only ShowButtons stops and clears
    /// them.
    /// </summary>
    List<IEnumerator> pendingShutoffs = new List<IEnumerator>();
    public Animator[] enterExitAnimators = new Animator[0];
    public AbilitySelector abilitySelector;
    static int ExitAnimHash = Animator.StringToHash("Exit");

    void Awake() {
        active = this;
    }

    public void Pause() {
        CanvasController.self.OpenPanel(CanvasController.ScreenType.Pause);
        HideButtons();
    }

    /// <summary>
    /// Exceptions is matched by substring, so an animator stays visible when its name appears
    /// anywhere in the string, for example "Pause,Cages". The word "Cages" also keeps the objective
    /// icons shown.
    /// </summary>
    public void HideButtons(string exceptions = "") {
        List<GameObject> go = new List<GameObject>();
        foreach (Animator a in enterExitAnimators) {
            if (a.gameObject.activeInHierarchy) {
                if (exceptions == string.Empty || !exceptions.Contains(a.name)) {
                    a.SetTrigger(ExitAnimHash);
                    go.Add(a.gameObject);
                }
            }
        }
        if (abilitySelector != null) {
            foreach (Animator a in abilitySelector.anims) {
                if (a.gameObject.activeInHierarchy) {
                    // Ability animators are matched by their first child's name rather than their
                    // own.
                    if (exceptions == string.Empty || !exceptions.Contains(a.transform.GetChild(0).name)) {
                        a.SetTrigger(ExitAnimHash);
                        go.Add(a.gameObject);
                    }
                }
            }
        }

        // The 0.3 second delay gives the Exit animations time to play before the objects are
        // disabled.
        delayedShutoff = DelayedShutOff(.3f,
            go.ToArray(), !exceptions.Contains("Cages"));

        pendingShutoffs.Add(delayedShutoff);
        StartCoroutine(delayedShutoff);
    }

    public void ShowButtons() {
        // Stopping the pending shutoffs keeps them from disabling buttons that are being shown again.
        foreach (IEnumerator e in pendingShutoffs) {
            StopCoroutine(e);
        }
        pendingShutoffs.Clear();

        // Every animator is activated, including ones that were inactive before hiding, and Rebind
        // clears any leftover Exit state.
        foreach (Animator a in enterExitAnimators) {
            a.gameObject.SetActive(true);
            a.Rebind();
        }
        if (abilitySelector != null) {
            foreach (Animator a in abilitySelector.anims) {
                a.gameObject.SetActive(true);
                a.Rebind();
            }
        }
        ObjectiveProgressController OpC =
            CanvasController.self.GetComponentInChildren<ObjectiveProgressController>();
        if (OpC != null) {
            OpC.ShowIcons();
        }
    }

    IEnumerator DelayedShutOff(float delay, GameObject[] objects, bool hideCages) {
        yield return new WaitForSeconds(delay);

        foreach (GameObject a in objects) {
            a.SetActive(false);
        }
        if (hideCages) {
            ObjectiveProgressController OpC =
                CanvasController.self.GetComponentInChildren<ObjectiveProgressController>();
            if (OpC != null) {
                OpC.HideIcons();
            }
        }
    }

    UnityEngine.UI.GraphicRaycaster _World;
    /// <summary>
    /// The raycaster is fetched lazily from DORBEDEX_Tools.CanvasInstance and fetched again if the
    /// cached one was destroyed.
    /// </summary>
    UnityEngine.UI.GraphicRaycaster World {
        get {
            if (!_World) {
                _World = DORBEDEX_Tools.CanvasInstance.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            }
            return _World;
        }
    }

    public void ToggleZoom() {
        CameraController.ZoomedIn = !CameraController.ZoomedIn;
    }

    public void OnLoseFocus() {
        World.enabled = false;
    }
    public void OnGainFocus() {
        World.enabled = true;
    }

    #region IInput

    public void OnPointerClick(PointerEventData eventData) {
        if (CameraController.Instance != null && CameraController.Instance.RecieveClick(eventData)) {
            // Clearing eligibleForClick stops the event system from also treating this press as a
            // click.
            eventData.eligibleForClick = false;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (CameraController.Instance != null)
            if (CameraController.Instance.RecieveBeginDrag(eventData)) {
                eventData.eligibleForClick = false;
            }
    }


    public void OnDrag(PointerEventData eventData) {
        if (CameraController.Instance != null)
            CameraController.Instance.RecieveDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (CameraController.Instance != null)
            CameraController.Instance.RecieveEndDrag(eventData);
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (CameraController.Instance != null)
            if (CameraController.Instance.RecievePointerDown(eventData)) {
                eventData.eligibleForClick = false;
            }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (CameraController.Instance != null)
            CameraController.Instance.RecievePointerUp(eventData);
    }
    #endregion
}
