/*
 * Runs one step of a tutorial sequence, chosen by the myAction type. TutorialScreen.Setup links
 * each step to the next, and TutorialScreen.Open activates the first. Activate records the step as
 * the screen's current action and performs it. Most steps then call Close, which activates the
 * next step, so a run of instant steps completes within a single call chain. Steps that wait (a
 * popup click, a button press, a delay, exit animations or a camera move) call Close later, from
 * Update, a listener or a coroutine. The last step's Close cleans up and closes the screen, and
 * static fields carry camera state from one step to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[System.Serializable]
public class TutorialAction
{
    public enum ActionType
    {
        PopupInfo,
        GenerateLevel,
        OpenLevel,
        MoveCamera,
        ChangeClouds,
        ShowGuide,
        HideGuide,
        ActivateObject,
        SetTutorialLevel,
        ForceButtonPress,
        FocusObject,
        FocusOff,
        Delay,
        UnlockRegion,
        HoldForInput,
        FocusUI,
        PushToBack,
        SetLSCurrentIndex,
        SetExtra
    }

    public static int ExitAnimHash = Animator.StringToHash("Exit");
    public static int CycleAnimHash = Animator.StringToHash("Cycle");
    /// <summary>
    /// AnimDelay waits the bubble time first and then only the remainder, so with both parts
    /// hiding, the guide hides 1 - 0.133 = 0.867 s after the bubble.
    /// </summary>
    private static float GuideExitTime = 1f;
    private static float BubbleExitTime = 0.133f;

    [Tooltip("Not really important, an organization thing for you to label it in the list, not used by the game in any way whatsoever")]
    public string actionTag;
    public ActionType myAction;

    /// <summary>
    /// Both of these are set by Setup. A null nAction marks the last step, whose Close ends the
    /// screen.
    /// </summary>
    private TutorialScreen pScreen;
    private TutorialAction nAction;
    public string infoText;
    /// <summary>
    /// The meaning depends on the step type: an integer, an "x,y" pair of screen fractions, a
    /// GameObject name, flag words (BG, INPUT, GUIDE, TEXT), a number of seconds, or "END".
    /// </summary>
    public string infoLookup;
    public CameraActionData cameraActionData;
    public ArrowFocusData arrowFocusData;

    [Serializable]
    public struct CameraActionData
    {
        public Vector3 DestPos;
        public float MoveTime;
        public float StartZoom;
        public float DestZoom;

        public CameraController.CameraData inLevelData;
        public AnimationCurve animCurve;
    }

    [Serializable]
    public struct ArrowFocusData
    {
        public Vector2 focalPoint;
        public float dist;
        public float rotation;
    }

    /// <summary>
    /// These are shared by every step. cachedCamData and cachedFocalPoint hold the camera state
    /// from before the tutorial took the camera over. cameraFocalPoint is the helper transform the
    /// camera is pointed at. Cleanup destroys the helper and clears the caches.
    /// </summary>
    static CameraController.CameraData cachedCamData;
    static Transform cachedFocalPoint;
    static Transform cameraFocalPoint;

    public void Setup(TutorialScreen parentScreen, TutorialAction nextAction)
    {
        pScreen = parentScreen;
        nAction = nextAction;
    }

    /// <summary>
    /// TutorialScreen.Update forwards to this method only for its currentAction. Only these two
    /// types advance on a left mouse press; Activate leaves them waiting.
    /// </summary>
    public void Update()
    {
        if (myAction == ActionType.PopupInfo || myAction == ActionType.HoldForInput)
        {
            if (Input.GetMouseButtonDown(0))
                Close();
        }
    }

    public void Activate()
    {
        int x;
        // This is read before being overwritten. Open sets currentAction to null before activating
        // the first step, so a null here means this is the sequence's first step, which HideGuide
        // treats differently.
        TutorialAction prevAction = pScreen.currentAction;

        pScreen.currentAction = this;
        switch (myAction)
        {
            case ActionType.SetExtra:
                // If infoLookup is not an integer, nothing is locked and the sequence still
                // advances.
                if (int.TryParse(infoLookup, out x))
                    TutorialManager.LockExtraTutorial(x);

                Close();
                break;
            case ActionType.PushToBack:
                // The first sibling is drawn first, so the tutorial screen ends up behind the
                // other UI under the same parent.
                pScreen.transform.SetAsFirstSibling();
                Close();
                break;
            case ActionType.SetLSCurrentIndex:
                if (int.TryParse(infoLookup, out x))
                {
                    LS_WorldManager.active.SetIndex(x);
                }

                Close();
                break;
            case ActionType.PopupInfo:
                PopupController pc = pScreen.popupText;
                // This runs only when the popup is hidden, so the menu buttons are hidden when the
                // popup first appears, not again for each text change.
                if (!pScreen.popupText.gameObject.activeInHierarchy)
                {
                    pScreen.popupText.gameObject.SetActive(true);
                    GameMenuController gmc = CanvasController.self.GetComponentInChildren<GameMenuController>();
                    if (gmc)
                        gmc.HideButtons(string.Empty);
                }
                pc.popupData.body = infoText;
                pc.Init();
                // PopupInfo does not call Close; the step waits for a click in Update.
                if (infoLookup != string.Empty)
                {
                    string prefix = string.Empty;
                    string suffix = string.Empty;

                    int lastIndex = 0;
                    // The first comma-separated token becomes prefix (x) and the second becomes
                    // suffix (y). For "a,b,c", prefix is "a", suffix is "b", and "c" is dropped.
                    for (int index = 0; index < infoLookup.Length; index++)
                    {
                        if (infoLookup[index] == ',')
                        {
                            if (prefix == string.Empty)
                                prefix = infoLookup.Substring(lastIndex, index - lastIndex);
                            else if (suffix == string.Empty)
                                suffix = infoLookup.Substring(lastIndex, index - lastIndex);

                            lastIndex = index + 1;
                        }
                    }
                    // This takes the text after the last comma. With no comma at all, "0.5"
                    // becomes prefix only, so y stays 0.
                    if (prefix == string.Empty)
                        prefix = infoLookup.Substring(lastIndex, infoLookup.Length - lastIndex);
                    else if (suffix == string.Empty)
                        suffix = infoLookup.Substring(lastIndex, infoLookup.Length - lastIndex);

                    Vector2 pos = new Vector2();
                    // An unparsable token leaves 0, because TryParse writes 0 when it fails.
                    if (prefix != string.Empty)
                        float.TryParse(prefix, out pos.x);
                    if (suffix != string.Empty)
                        float.TryParse(suffix, out pos.y);

                    //convert pos to the related pixel return in screenspace 0-1 to 0 screenwidth
                    pos.x = pos.x * pScreen.GetComponentInParent<Canvas>().pixelRect.size.x;
                    pos.y = pos.y * pScreen.GetComponentInParent<Canvas>().pixelRect.size.y;

                    pc.screenHolder.transform.position = pos;
                }
                break;
            case ActionType.GenerateLevel:
                Close();
                break;
            case ActionType.OpenLevel:
                LS_WorldManager.active.GetFloatingObject<FO_Land>(LandID.Tutorial).PlayLevel();
                Close();
                break;
            case ActionType.MoveCamera:
                // Close is called by the coroutine when the move ends.
                if(CameraController.Instance)
                    pScreen.StartCoroutine(GCameraMotion());
                break;
            case ActionType.SetTutorialLevel:
                if (int.TryParse(infoLookup, out x))
                {
                    TutorialManager.Level = x;
                }
                // The level is saved even when parsing failed, so the current
                // TutorialManager.Level is written back unchanged.
                SaveData.Set("TutorialLevel", TutorialManager.Level);
                Close();
                break;
            case ActionType.ChangeClouds:
                    Close();
                break;
            case ActionType.ShowGuide:
                // Flags name what to leave off. "BG" gives a clear background instead of bgColor,
                // "INPUT" disables the Image so it neither draws nor catches clicks, and "GUIDE"
                // keeps the guide hidden.
                Image bg = pScreen.GetComponent<Image>();
                if (bg)
                {
                    bg.color = !infoLookup.Contains("BG") ? pScreen.bgColor : Color.clear;
                    bg.enabled = !infoLookup.Contains("INPUT");
                }

                if (pScreen.tutorialGuyImage)
                    pScreen.tutorialGuyImage.gameObject.SetActive(!infoLookup.Contains("GUIDE"));
                if (pScreen.tutorialGuyImage.gameObject.activeSelf)
                    pScreen.tutorialGuyImage.GetComponent<Animator>().Rebind();
                Close();
                break;
            case ActionType.HideGuide:
                // In this case the flags name what to keep. "BG" keeps bgColor, "INPUT" keeps the
                // Image enabled, and "GUIDE" and "TEXT" keep the guide and the popup visible.
                Image bgMod = pScreen.GetComponent<Image>();
                if (bgMod)
                {
                    bgMod.color = !infoLookup.Contains("BG") ? Color.clear : pScreen.bgColor;
                    bgMod.enabled = infoLookup.Contains("INPUT");
                }

                // A later step plays the exit animations, and AnimDelay closes when they finish.
                // As the first step, it switches the parts instantly and closes at once.
                if (prevAction != null)
                {
                    pScreen.StartCoroutine(AnimDelay(!infoLookup.Contains("GUIDE"), !infoLookup.Contains("TEXT")));
                }
                else
                {
                    if (pScreen.tutorialGuyImage)
                        pScreen.tutorialGuyImage.gameObject.SetActive(infoLookup.Contains("GUIDE"));
                    if (pScreen.popupText)
                    {
                        pScreen.popupText.gameObject.SetActive(infoLookup.Contains("TEXT"));
                        if (!infoLookup.Contains("TEXT"))
                        {
                            GameMenuController gmc = CanvasController.self.GetComponentInChildren<GameMenuController>();
                            if (gmc)
                                gmc.HideButtons(string.Empty);
                        }

                    }
                    Close();
                }
                break;
            case ActionType.ForceButtonPress:
                // The first Button under the named object is used, searching inactive children
                // too. The step only advances when that button is clicked.
                GameObject go = GameObject.Find(infoLookup);
                if (go)
                {
                    Button b = go.GetComponentInChildren<Button>(true);
                    if (b)
                    {
                        // Closing is pushed to end of frame; the listener removes itself on the
                        // first press, so later presses of the same button do not close again.
                        UnityAction onPress = null;
                        onPress = delegate { //This can cause double closes if we close on the same frame!! YOU HAVE BEEN WARNED YOU STUPID STUPID BABY PERSON!
                            b.onClick.RemoveListener(onPress);
                            pScreen.StartCoroutine(EndFrameClose());
                        };
                        b.onClick.AddListener(onPress);
                    }
                }
                break;
            case ActionType.Delay:
                // "END" cleans up without calling Close. The arrow link is kept, no next step
                // runs, and the screen is not closed here.
                if (infoLookup == "END")
                    Cleanup(false);
                else
                    pScreen.StartCoroutine(Delay());
                break;
            case ActionType.ActivateObject:
                GameObject go2 = GameObject.Find(infoLookup);
                // Every component on the object and its children that has an Activate method is
                // called. Objects without one are ignored.
                if (go2)
                    go2.BroadcastMessage("Activate", SendMessageOptions.DontRequireReceiver);
                Close();
                break;
            case ActionType.FocusObject:
                // With a name in infoLookup, the link is placed on that object and focalPoint
                // serves only as uiOffset. Otherwise focalPoint is read as screen pixels.
                pScreen.arrowImage.enabled = true;
                pScreen.arrowImage.transform.localRotation = Quaternion.Euler(0, 0, arrowFocusData.rotation);
                pScreen.arrowLink.uiOffset = arrowFocusData.focalPoint;
                if (infoLookup != string.Empty)
                {
                    GameObject linkedObject = GameObject.Find(infoLookup);
                    if (linkedObject)
                        pScreen.arrowLink.transform.position = linkedObject.transform.position;
                }
                else
                {
                    try
                    {
                        Camera cam = GameObject.Find("Canvas_Camera").GetComponent<Camera>();
                        // The screen point is turned into a world point at the depth of the
                        // tutorial screen from the canvas camera.
                        pScreen.arrowLink.transform.position = cam.ScreenToWorldPoint(new Vector3(arrowFocusData.focalPoint.x, arrowFocusData.focalPoint.y, Vector3.Distance(cam.transform.position, pScreen.transform.position)));
                    }
                    catch { }
                }
                Close();
                break;
            case ActionType.FocusUI:
                pScreen.arrowImage.enabled = true;
                if (infoLookup != string.Empty)
                {
                    GameObject linkedObjectUI = GameObject.Find(infoLookup);
                    if (linkedObjectUI)
                        pScreen.arrowImage.transform.position = linkedObjectUI.transform.position;
                }
                // The offset is added to the arrow's current position. Without a name, repeated
                // FocusUI steps therefore add their offsets on top of each other.
                pScreen.arrowImage.transform.position += (Vector3)arrowFocusData.focalPoint;
                pScreen.arrowImage.transform.localRotation = Quaternion.Euler(0, 0, arrowFocusData.rotation);
                Close();
                break;
            case ActionType.FocusOff:
                pScreen.arrowImage.enabled = false;
                Close();
                break;
            case ActionType.UnlockRegion:
                Close();
                break;
            #region UI_ONLY
            case ActionType.HoldForInput:
                // This step does nothing on activation; Update closes it on the next click.
                break;
            #endregion
        }

    }

    /// <summary>
    /// This only advances the sequence.
    /// </summary>
    public void LGenDelay()
    {
        Close();
    }

    /// <summary>
    /// The call recurses into the next step's Activate. Cleanup and the screen close happen only
    /// after the last step.
    /// </summary>
    public void Close()
    {
        if(nAction != null)
        {
            nAction.Activate();
        }
        else if(pScreen != null)
        {
            Cleanup();
            pScreen.CloseCurrent();
        }
        else
        {
            Cleanup();
        }
    }

    private void Cleanup(bool destroyArrow = true)
    {
        if (CameraController.Instance != null)
        {
            // This clears the tutorial's camera override, and the camera goes back to the target
            // it had before the tutorial moved it.
            CameraController.Instance.Data = null;
            if (CameraController.Instance.CurrentTarget == cameraFocalPoint)
                CameraController.Instance.CurrentTarget = cachedFocalPoint;
        }

        // Unity treats a destroyed object as equal to null, so GCameraMotion builds a fresh helper
        // on its next run.
        if (cameraFocalPoint)
        {
            UnityEngine.Object.Destroy(cameraFocalPoint.gameObject);
        }
        if (destroyArrow && pScreen && pScreen.arrowLink)
        {
            UnityEngine.Object.Destroy(pScreen.arrowLink.gameObject);
        }
        GameMenuController gmc = CanvasController.self.GetComponentInChildren<GameMenuController>();
        if (gmc)
            gmc.ShowButtons();
        // The caches are cleared so the next camera move caches the camera state afresh.
        cachedCamData = null;
        cachedFocalPoint = null;
    }

    /// <summary>
    /// Deferring Close to the end of the frame lets the rest of the button's click handling finish
    /// first.
    /// </summary>
    IEnumerator EndFrameClose()
    {
        Debug.Log("Close");
        yield return new WaitForEndOfFrame();
        Close();
    }

    IEnumerator Delay()
    {
        float time = 0;
        // If infoLookup is not a number, the wait is 0 seconds.
        float.TryParse(infoLookup, out time);
        yield return new WaitForSeconds(time);
        Close();
    }

	IEnumerator AnimDelay(bool hideGuide, bool hideBubble)
	{
        // The Exit triggers start both animations together. The waits below then hide each part
        // once its exit time has passed.
        if (hideBubble)
            pScreen.popupText.GetComponentInChildren<Animator>().SetTrigger(ExitAnimHash);
        if (hideGuide)
            pScreen.tutorialGuyImage.GetComponent<Animator>().SetTrigger(ExitAnimHash);

        float gDelay = !hideGuide ? 0 : GuideExitTime;
        float bDelay = !hideBubble ? 0 : BubbleExitTime;

        if (hideBubble)
        {
            yield return new WaitForSeconds(bDelay);
            pScreen.popupText.gameObject.SetActive(false);

            GameMenuController gmc = CanvasController.self.GetComponentInChildren<GameMenuController>();
            if (gmc)
                gmc.ShowButtons();
        }

        if (hideGuide)
        {
            // The second wait is measured from the bubble's hide. With the guide only, bDelay is
            // 0, so the wait is the full 1 s.
            yield return new WaitForSeconds(gDelay - bDelay);
            pScreen.tutorialGuyImage.gameObject.SetActive(false);
        }
        
        Close();
	}

    IEnumerator GCameraMotion()
    {
        // A zero move time would divide by zero in time / MoveTime. With 0.0001 s the loop is
        // normally skipped, because time starts at one frame's delta.
        if (cameraActionData.MoveTime == 0)
            cameraActionData.MoveTime = 0.0001f;

        Camera cam = Camera.main;
        CameraController camController = CameraController.Instance;
        CameraController.CameraData initialData = CameraController.Instance.Data;
        Vector3 startPos = camController.CurrentTarget.position;
        Vector3 endPos = cameraActionData.DestPos;
        Transform EndTransform = null;
        if(infoLookup != string.Empty)
        {
            GameObject go = GameObject.Find(infoLookup);
            if(go)
            {
                EndTransform = go.transform;
            }
        }
       
        // The camera state is cached only when it is not already overridden, so chained moves keep
        // the state from before the first move.
        if (!CameraController.Instance.OverriddenData)
        {
            cachedCamData = initialData;
            cachedFocalPoint = camController.CurrentTarget;
        }

        if (cameraFocalPoint == null)
        {
            GameObject tutCamera = new GameObject("tutorialCameraHelper");
            cameraFocalPoint = tutCamera.GetComponent<Transform>();
        }

        camController.CurrentTarget = cameraFocalPoint;
        // This tests for a "return" curve, one that falls and ends near 0. For example, a curve
        // going from 1 to 0 passes (0 < 1 and |0| < 0.01). Such a move starts from the cached
        // original state.
        if (cameraActionData.animCurve != null && cameraActionData.animCurve.Evaluate(1.0f) < cameraActionData.animCurve.Evaluate(0.0f) && Mathf.Abs(cameraActionData.animCurve.Evaluate(1.0f)) < 0.01f)
        {
            initialData = cachedCamData;
            cameraActionData.inLevelData = camController.Data;
            startPos = cachedFocalPoint.transform.position;
        }

        cam = camController.GetComponent<Camera>();
        if (cameraActionData.animCurve == null)
        {
            // defaulting the anim curve if none was set
            cameraActionData.animCurve = new AnimationCurve();
            // The default curve is linear, from (0,0) to (1,1), so it is never taken for a return
            // curve.
            const int count = 2;
            Keyframe[] keyframes = new Keyframe[count];
            keyframes[0] = new Keyframe(0f, 0f, 1f, 1f);
            keyframes[1] = new Keyframe(1f, 1f, 1f, 1f);
            AnimationCurve tmpCurve = new AnimationCurve(keyframes);
            cameraActionData.animCurve = tmpCurve;
        }

        float time = Time.deltaTime;
        CameraController.CameraData Data = CameraController.CameraData.Lerp(cameraActionData.inLevelData, cameraActionData.inLevelData, 0.0f);
        CameraController.CameraData one = cameraActionData.inLevelData;
        // This clears the override, so two is whatever Data reads back afterwards. The loop blends
        // the dampening from inLevelData toward it.
        camController.Data = null;
        CameraController.CameraData two = CameraController.Instance.Data;
        while (time < cameraActionData.MoveTime)
        {
            // The curve value only blends the dampening, and only when following a named object.
            // The helper is set to its destination every frame.
            float t = cameraActionData.animCurve.Evaluate(time / cameraActionData.MoveTime);

            if (EndTransform)
            {
                Data.PositionDampening = one.PositionDampening + (two.PositionDampening - one.PositionDampening) * t;
                Data.RotationDampening = one.RotationDampening + (two.RotationDampening - one.RotationDampening) * t;
            }
            camController.Data = Data;
            cameraFocalPoint.position = !EndTransform ? endPos : EndTransform.position + endPos;
            yield return null;
            time += Time.deltaTime;
        }

        // A return move hands the camera back to its cached target with no override. Any other
        // move holds inLevelData at the destination.
        if (cameraActionData.animCurve.Evaluate(1.0f) < cameraActionData.animCurve.Evaluate(0.0f) && Mathf.Abs(cameraActionData.animCurve.Evaluate(1.0f)) < 0.01f)
        {
            camController.Data = null;
            camController.CurrentTarget = cachedFocalPoint;
        }
        else
        {
            camController.Data = cameraActionData.inLevelData;
            cameraFocalPoint.position = !EndTransform ? endPos : EndTransform.position + endPos;
        }

        Close();
        yield break;
    }
}
