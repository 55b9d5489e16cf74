/*
 * Holds named sequences of tutorial steps and runs them. Open picks a sequence by the dictionary's
 * "sLookup" value and creates a new arrow link. It chains the sequence's TutorialAction steps
 * through Setup and activates the first. Update clears the same-frame flag and forwards input
 * polling to the current step. A step ends the screen through CloseCurrent. Static helpers use the
 * last-awoken instance to build arrow pointers and compute angles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour
{
	private static TutorialScreen instance;

	[Serializable]
	public struct TutorialSequence
	{
		public string lookupName;
		public TutorialAction[] actionSequence;
	}

	public TutorialSequence[] tutorialSequence = new TutorialSequence[0];
	public RectTransform tutorialGuyImage;
	public Image arrowImage;
	public PopupController popupText;
	public Sprite ArrowSprite;
	public RuntimeAnimatorController ArrowController;
	[HideInInspector]
	public UIObjectLink arrowLink;

	/// <summary>
	/// Open sets this flag and the next Update clears it. Meanwhile, CloseCurrent retries once per
	/// frame through DelayedClose. A sequence made only of instant steps finishes inside Open, so
	/// its close waits one frame.
	/// </summary>
	private bool startedThisFrame = false;
	[HideInInspector]
    public TutorialAction currentAction;
	[HideInInspector]
	public Color bgColor = Color.clear;

    private void Awake()
    {
        instance = this;
    }


    public void CloseCurrent()
    {
        if (!startedThisFrame)
        {
            this.currentAction = null;
            CanvasController.self.CloseCurrent();
        }
        else
            StartCoroutine(DelayedClose());
    }

    private IEnumerator DelayedClose()
    {
        yield return null;
        CloseCurrent();
    }

    void Update()
    {
		this.startedThisFrame = false;
        if(currentAction != null)
        {
            currentAction.Update();
        }
    }

    void Open(IDictionary dict)
    {
		// A fresh link is made on every open, replacing any earlier one, and destroyed by the final step's Cleanup.
		if (this.arrowLink)
			Destroy(this.arrowLink.gameObject);
		this.arrowLink = new GameObject("TutArrowLink", typeof(UIObjectLink)).GetComponent<UIObjectLink>();
		this.arrowLink.canvas = GetComponentInParent<Canvas>();
		this.arrowLink.linkedCamera = CanvasController.self.GetComponent<Canvas>().worldCamera;
		this.arrowLink.linkedUI = this.arrowImage.rectTransform;

		Image bgImage = this.GetComponent<Image>();
		if(bgImage)
		{
			if(bgColor == Color.clear)
				bgColor = bgImage.color;
			else
				bgImage.color = bgColor;
		}
        arrowImage.enabled = false;
		this.startedThisFrame = true;

        bool foundScreen = false;

        if (dict.Contains("sLookup") && dict["sLookup"].ToString() != string.Empty)
        {
			Debug.Log("Opening tut menu : " + dict["sLookup"].ToString());
            string lookUp = dict["sLookup"].ToString();
            for(int i = 0;i < tutorialSequence.Length;i++)
            {
                if(tutorialSequence[i].lookupName == lookUp)
                {
                    foundScreen = true;
                    this.currentAction = null;
                    // A matched sequence with no steps opens the screen with no current action.
                    if(tutorialSequence[i].actionSequence.Length > 0)
                    {
                        for(int x = 0;x < tutorialSequence[i].actionSequence.Length;x++)
                        {
                            // Each step is given the one after it. The last step is given null, so
                            // its Close ends the screen.
                            tutorialSequence[i].actionSequence[x].Setup(this, x >= tutorialSequence[i].actionSequence.Length -1 ? null : tutorialSequence[i].actionSequence[x+1]);
                        }
                        tutorialSequence[i].actionSequence[0].Activate();
                    }
                    break;
                }
            }
        }

        // For a missing or unknown lookup, the new arrow link is destroyed and the screen is
        // closed.
        if(!foundScreen)
        {
            Destroy(this.arrowLink.gameObject);
            CloseCurrent();
        }
    }
    

    /// <summary>
    /// Builds a "Pointer" object holding an animated "Arrow" image, parented to the button with
    /// offset as its local position. It returns null before any TutorialScreen has awoken. A null
    /// button leaves the pointer unparented.
    /// </summary>
    public static GameObject CreateUIPointer(Button b, Vector3 offset)
    {
        if (!instance)
            return null;

        GameObject arrowObject = new GameObject("Pointer");
		arrowObject.AddComponent<RectTransform>();
		GameObject arrow = new GameObject("Arrow");
        //arrow
        arrow.transform.parent = arrowObject.transform;

        Image arrowSprite = arrow.AddComponent<Image>();
		arrowSprite.raycastTarget = false;
        arrowSprite.sprite = instance.ArrowSprite;
        arrowSprite.SetNativeSize();

        // The pivot is set to the sprite's bottom-left corner.
        arrowSprite.rectTransform.pivot = new Vector2(0, 0);

        if (b)
            arrowObject.transform.SetParent(b.transform);
        arrowObject.transform.localPosition = offset;
        arrowObject.transform.localScale = Vector3.one;

        offset.y = offset.y * -1;

        arrowObject.transform.localEulerAngles = new Vector3(0, 0, 0);

        Animator arrowAnimator = arrow.AddComponent<Animator>();
        arrowAnimator.runtimeAnimatorController = instance.ArrowController;

        return arrowObject;
    }

    /// <summary>
    /// Returns degrees clockwise from +y, in the range [0, 360). For example, (0,1) gives 0, (1,0)
    /// gives 90, (0,-1) gives 180, and (-1,0) gives 360 - 90 = 270.
    /// </summary>
    public static float Angle(Vector2 p_vector2)
    {
        if (p_vector2.x < 0)
        {
            return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg * -1);
        }
        else
        {
            return Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg;
        }
    }
}
