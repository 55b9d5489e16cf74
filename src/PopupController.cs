/*
 * Shows a tooltip or dialog from a PopupData struct: it fills the texts, shows none, one or two
 * buttons depending on which callbacks are set, and, with rewards supported, shows bone, crystal
 * and character icons and turns the first button into grant-and-close. Open reads "rData", "pData"
 * and "pos" from a dictionary, reruns Init and moves the popup near a point. CreatePopup loads a
 * prefab by type and runs Init itself, and Start runs Init only if nothing has yet. Pending
 * rewards are granted on any close through CloseCurrent. Escape or a tooltip click closes the
 * popup once Open has run, unless the popup sits under a TutorialScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for any kind of pop up
/// </summary>
public class PopupController : MonoBehaviour
{
    public PopupType popupType;
    //to move the popup to a screenspace position, move the screenholder
    public RectTransform screenHolder;
    public RectTransform popupBG;
    public Text headline;
    public Text body;

    public RectTransform buttonSingle;
    public RectTransform buttonLeft;
    public RectTransform buttonRight;

    public PopupData popupData;
    /// <summary>
    /// Stays at its default (zero counts, null character list) until Open receives an "rData"
    /// entry, so until then DoRewardsSetup activates none of the reward holders.
    /// </summary>
    private RewardData rewardData;

    private Animator anim;

    public bool supportsRewards;
    /// <summary>
    /// Set when reward icons are shown; while it is set, CloseCurrent grants the rewards first, so
    /// closing by Escape or click still pays out. RewardItems clears it, which keeps the button
    /// path from paying twice.
    /// </summary>
    private bool markForRewards;
    public RectTransform bonesHolder;
    public RectTransform crystalsHolder;
    public RectTransform characterHolderPrefab;

    /// <summary>
    /// Lets Start skip Init when CreatePopup or Open already ran it.
    /// </summary>
    private bool hasInit;

    //sizeing
    public float BGEdgeBuffer = 5f;
    public float popupOffset = 5f;

    /// <summary>
    /// Three icons sit at -iconDelta, unchanged and +iconDelta; two sit at plus and minus half of
    /// it, which is 32.5 with the default 65.
    /// </summary>
    public float iconDelta = 65f;

    /// <summary>
    /// Starts true, so Update ignores close input until Open runs. Open sets it true again when a
    /// TutorialScreen is a parent. A popup made only through CreatePopup never has it cleared.
    /// </summary>
    bool tutInit = true;

    public void Init()
    {
        // The search includes inactive children, and once an Animator is found it is reused by
        // later Init calls.
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>(true);
        }

        SetupData();

        // Only tooltips size their background to the body text; dialog boxes keep their prefab
        // size.
        if (popupType == PopupType.Tooltip)
        {
            Resize();
        }

        if (anim != null)
        {
            // Rebind resets the animator, so a popup reinitialised by Open plays from its default
            // state again.
            anim.Rebind();
        }

        hasInit = true;
    }

    private void SetupData()
    {
        if (headline)
        {
            headline.text = popupData.headline;
        }
        if (body)
        {
            body.text = popupData.body;
        }

        //set up rewards - if the machines are there, change anim, apply rewards in GLC
        //also a reward check on button pressing would work as well
        if (supportsRewards)
        {
            // Must run before the button scheme is worked out, because DoRewardsSetup can replace
            // button1Call; the replacement then counts as a set first button even when the data
            // had none.
            DoRewardsSetup();
        }

        // 0 means no buttons, 1 a single button, 2 left and right. A button2Call without a
        // button1Call still gives 0, and a scheme whose holders are missing falls to the last
        // branch, which hides all three.
        int buttonScheme = 0;
        if (popupData.button1Call != null)
        {
            buttonScheme = 1;
            if (popupData.button2Call != null)
            {
                buttonScheme = 2;
            }
        }

        if (buttonScheme == 1 && buttonSingle != null)
        {
            buttonSingle.gameObject.SetActive(true);

            if (buttonLeft != null)
            {
                buttonLeft.gameObject.SetActive(false);
            }
            if (buttonRight != null)
            {
                buttonRight.gameObject.SetActive(false);
            }

            Button b = buttonSingle.GetComponentInChildren<Button>(true);
            if (b != null)
            {
                Debug.Log("popup call " + popupData.button1Call);
                // Init can run more than once on the same popup, so earlier listeners are removed
                // first; otherwise a click would fire stale or repeated callbacks.
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(popupData.button1Call);

                Text t = buttonSingle.GetComponentInChildren<Text>(true);
                if (t)
                {
                    t.text = popupData.button1Name;
                }
            }
            else
            {
                buttonSingle.gameObject.SetActive(false); //hide the whole button
            }
        }
        else if (buttonScheme == 2 && buttonLeft != null && buttonRight != null)
        {
            buttonLeft.gameObject.SetActive(true);
            buttonRight.gameObject.SetActive(true);
            if (buttonSingle != null)
            {
                buttonSingle.gameObject.SetActive(false);
            }

            Button bL = buttonLeft.GetComponentInChildren<Button>(true);
            Button bR = buttonRight.GetComponentInChildren<Button>(true);

            if (bL)
            {
                bL.onClick.RemoveAllListeners();
                bL.onClick.AddListener(popupData.button1Call);

                Text t = buttonLeft.GetComponentInChildren<Text>();
                if (t)
                {
                    t.text = popupData.button1Name;
                }
            }
            else
            {
                buttonLeft.gameObject.SetActive(false);
            }
            if (bR)
            {
                bR.onClick.RemoveAllListeners();
                bR.onClick.AddListener(popupData.button2Call);

                Text t = buttonRight.GetComponentInChildren<Text>();
                if (t)
                {
                    t.text = popupData.button2Name;
                }
            }
            else
            {
                buttonRight.gameObject.SetActive(false);
            }
        }
        else
        {
            if (buttonSingle != null)
            {
                buttonSingle.gameObject.SetActive(false);
            }
            if (buttonLeft != null)
            {
                buttonLeft.gameObject.SetActive(false);
            }
            if (buttonRight != null)
            {
                buttonRight.gameObject.SetActive(false);
            }
        }
    }

    //call only if we're supporting rewards (and you went through setup)
    private void DoRewardsSetup()
    {
        // Counts visible reward holders. Each holder is shown only when its amount is positive,
        // and a null holder adds nothing.
        int objCount = 0;
        if (bonesHolder != null)
        {
            bonesHolder.gameObject.SetActive(supportsRewards && rewardData.bonesToReward > 0);

            if (bonesHolder.gameObject.activeSelf)
            {
                objCount++;

                Text t = bonesHolder.GetComponentInChildren<Text>(true);
                if (t != null)
                {
                    t.text = rewardData.bonesToReward.ToString();
                }
            }
        }
        if (crystalsHolder != null)
        {
            crystalsHolder.gameObject.SetActive(supportsRewards && rewardData.crystalsToReward > 0);

            if (crystalsHolder.gameObject.activeSelf)
            {
                objCount++;

                Text t = crystalsHolder.GetComponentInChildren<Text>(true);
                if (t != null)
                {
                    t.text = rewardData.crystalsToReward.ToString();
                }
            }
        }
        if (characterHolderPrefab != null)
        {
            characterHolderPrefab.gameObject.SetActive(supportsRewards && rewardData.rewardCharacters != null && rewardData.rewardCharacters.Count > 0);

            if (characterHolderPrefab.gameObject.activeSelf)
            {
                objCount++;
            }
        }

        //what if we don't claim rewards?
        if (supportsRewards && objCount > 0)
        {
            markForRewards = true;

            // Visible holders fill left, middle and right in the fixed order bones, character,
            // crystals. For example, character and crystals alone become left and middle.
            RectTransform rtLeft = null;
            RectTransform rtMid = null;
            RectTransform rtRight = null;

            if (bonesHolder.gameObject.activeSelf)
            {
                rtLeft = bonesHolder;
            }
            if (characterHolderPrefab.gameObject.activeSelf)
            {
                if (rtLeft != null)
                {
                    rtMid = characterHolderPrefab;
                }
                else
                {
                    rtLeft = characterHolderPrefab;
                }
            }
            if (crystalsHolder.gameObject.activeSelf)
            {
                if (rtLeft != null && rtMid != null)
                {
                    rtRight = crystalsHolder;
                }
                else if (rtLeft != null)
                {
                    rtMid = crystalsHolder;
                }
                else
                {
                    rtLeft = crystalsHolder;
                }
            }

            //reposition
            if (objCount == 3)
            {
                // With three icons the middle one keeps its prefab position; with one icon nothing
                // is moved.
                rtLeft.localPosition = new Vector3(-iconDelta, rtLeft.localPosition.y, rtLeft.localPosition.z);
                rtRight.localPosition = new Vector3(iconDelta, rtRight.localPosition.y, rtRight.localPosition.z);
            }
            else if (objCount == 2)
            {
                rtLeft.localPosition = new Vector3(-iconDelta / 2, rtLeft.localPosition.y, rtLeft.localPosition.z);
                rtMid.localPosition = new Vector3(iconDelta / 2, rtMid.localPosition.y, rtMid.localPosition.z);
            }

            // Overrides any first-button callback the data carried: pressing it grants the
            // rewards, clears the flag so CloseCurrent does not grant them again, then closes.
            // Since popupData is a struct field, only this popup's copy changes.
            popupData.button1Call = delegate
            {
                RewardItems();
                markForRewards = false;
                CloseCurrent();
            };
        }
    }

    private void Resize()
    {
        //set width, and change to height
        RectTransform bodyRT = body.GetComponent<RectTransform>();
        // A width of zero or less means the body's current layout width is used. That width is
        // written back to popupData, so later Resize calls reuse it.
        if (popupData.fixedWidth <= 0)
        {
            popupData.fixedWidth = bodyRT.sizeDelta.x;
        }

        bodyRT.sizeDelta = new Vector2(popupData.fixedWidth, bodyRT.sizeDelta.y);
        // The width is applied before measuring, so preferredHeight reflects text wrapped to that
        // width.
        body.CalculateLayoutInputVertical();
        bodyRT.sizeDelta = new Vector2(bodyRT.sizeDelta.x, body.preferredHeight);
        // The background gets the buffer on every side and is never shorter than minHeight: width
        // 200, buffer 5, text height 40 and minHeight 60 give 210 by 70.
        popupBG.sizeDelta = new Vector2(popupData.fixedWidth + BGEdgeBuffer * 2, Mathf.Max(body.preferredHeight, popupData.minHeight) + BGEdgeBuffer * 2);

    }

    public void Reposition(Vector3 clickPos)
    {
        //if in a canvas, reposition the screen holder
        Canvas c = GetComponentInParent<Canvas>();
        if (c != null)
        {
            RectTransform rt = c.GetComponent<RectTransform>();
            Vector3 actPos = clickPos;
            // Allowed centre area, treating clickPos as measured from the canvas's bottom-left in
            // canvas units. For an 800 by 600 canvas and a 200 by 100 background, x stays in
            // 100..700 and y in 50..550, so the background stays inside the canvas.
            Rect cSize = new Rect(popupBG.sizeDelta.x / 2, popupBG.sizeDelta.y / 2, rt.sizeDelta.x - popupBG.sizeDelta.x , rt.sizeDelta.y - popupBG.sizeDelta.y);

            //flip it to be above or below if tooltip
            if (actPos.y > rt.sizeDelta.y / 2)
            {
                // A click in the upper half places the popup below it, otherwise above it, by half
                // its height plus popupOffset; with the default offset of 5, a click at y 500 on
                // that canvas moves to 445.
                actPos.y -= (popupBG.sizeDelta.y / 2) + popupOffset;
            }
            else
            {
                actPos.y += (popupBG.sizeDelta.y / 2) + popupOffset;
            }

            actPos = new Vector3(Mathf.Clamp(actPos.x, cSize.xMin, cSize.xMax), Mathf.Clamp(actPos.y, cSize.yMin, cSize.yMax), actPos.z);

            if (c.renderMode == RenderMode.WorldSpace)
            {
                screenHolder.position = actPos;
            }
            else
            {
                // Screen-space canvases need an offset from the canvas centre, so (100, 445)
                // becomes (-300, 145). This Vector3 also drops z to zero.
                actPos = new Vector3(actPos.x - rt.sizeDelta.x / 2, actPos.y - rt.sizeDelta.y / 2);
                screenHolder.localPosition = actPos;
            }
        }
    }

    public void CloseCurrent()
    {
        Debug.Log("Close called?");

        // Every close path pays out rewards that are still pending.
        if(markForRewards)
        {
            RewardItems();
        }

        CanvasController.self.CloseCurrent();
    }

    private void Start()
    {
        if(!hasInit)
        {
            Init();
        }

        
    }

    private void Update()
    {
        if(!tutInit)
        {
            // Escape closes any popup; a left click anywhere closes tooltips only.
            if (Input.GetKeyDown(KeyCode.Escape) || (popupType == PopupType.Tooltip && Input.GetMouseButtonDown(0)))
            {
                CloseCurrent();
            }
        }
    }

    //fire from canvas controler open panel - have to convert data to PopupController.PopupData first
    public void Open(System.Collections.IDictionary data)
    {
        bool reInit = false;

        // Reward data is stored before popup data, and Init runs after both, so DoRewardsSetup
        // sees the new rewards.
        if (data.Contains("rData"))
        {
            rewardData = (RewardData)data["rData"];
            reInit = true;
        }

        if (data.Contains("pData"))
        {
            popupData = (PopupData)data["pData"];
            reInit = true;
        }

        if (reInit)
        {
            Init();
        }
        // Positioning comes after Init because it reads popupBG's size, which Resize sets for
        // tooltips.
        if (data.Contains("pos"))
        {
            Vector3 pos = (Vector3)data["pos"];

            Reposition(pos);
        }

        // While a TutorialScreen is a parent, tutInit stays true, which disables Escape and click
        // closing.
        if(GetComponentInParent<TutorialScreen>() != null)
        {
            tutInit = true;
        }
        else
        {
            tutInit = false;
        }

        Debug.Log("tutinit?" + tutInit);
    }

    public enum PopupType
    {
        Tooltip,
        DialogBox,
    }

    [Serializable]
    public struct PopupData
    {
        //Main text
        public string headline;
        public string body;
        //buttons are optional, and symmetrical - thus, if one is null, the other should also be, unless left over.
        public string button1Name;
        public string button2Name;

        //width of the body - taken from the layout when not set
        public float fixedWidth;

        //minimum height
        public float minHeight;

        public UnityEngine.Events.UnityAction button1Call;
        public UnityEngine.Events.UnityAction button2Call;
    }

    //Lookups for regular prefabs in resources
    private static string tooltipLookup = "Screens/Tooltips";
    private static string dialogLookup = "Screens/PopUpWindows";

    public static PopupController CreatePopup(System.Collections.IDictionary data)
    {
        // The "t" entry must hold a boxed int, which is unboxed and then cast to the enum. An
        // unmatched value leaves the lookup empty, and the method returns null.
        PopupType t = (PopupType)(int)data["t"];

        string prefLookup = string.Empty;
        switch (t)
        {
            case PopupType.Tooltip:
                prefLookup = tooltipLookup;
                break;
            case PopupType.DialogBox:
                prefLookup = dialogLookup;
                break;
            default:
                break;
        }

        if (prefLookup == string.Empty)
        {
            return null;
        }

        GameObject popup = Instantiate(Resources.Load(prefLookup)) as GameObject;

        PopupController pc = popup.GetComponent<PopupController>();

        // The "p" entry must be a PopupData. Init runs here, so the prefab's Start skips it later.
        // No reward data is passed, so the reward holders stay hidden.
        pc.popupData = (PopupData)data["p"];
        pc.Init();

        return pc;
    }

    public static PopupData PrebuiltData(string lookup, string headline, string text)
    {
        PopupData pd = new PopupData();

        pd.headline = headline;
        pd.body = text;

        // Only the "TEST" lookup adds a button. Any other key yields text only, and SetupData then
        // hides all buttons.
        switch (lookup)
        {
            case "TEST":
                pd.button1Name = "The \"Hi\" Button";
                pd.button1Call = delegate
                {
                    Debug.Log("hi");
                };
                break;
            default:
                break;
        }

        return pd;
    }

    //actual rewards: distribute rewards, called by distritubtor, complete translation added to GLC
    private void RewardItems()
    {
        RewardItem reward = null;

        // This local dictionary shadows the rewardData field, which is read here as
        // this.rewardData. The same instance goes to every CreateItem call, with Count rewritten
        // before each one.
        Dictionary<string, object> rewardData = new Dictionary<string, object>();
        rewardData.Add("Count", 0);


        // Every reward sprite starts from the single button's position.
        rewardData["StartPosition"] = buttonSingle.transform.position;

        // Staggers the effects: bones start at 0, crystals 1.5 later, then each character 0.5
        // apart. So bones, crystals and two characters start at 0, 1.5, 3 and 3.5.
        float delayStart = 0;

        if (this.rewardData.bonesToReward > 0)
        {
            rewardData["Count"] = this.rewardData.bonesToReward; 
            reward = RewardItem.CreateItem(RewardItem.ItemType.Bone, rewardData);
            reward.GenerateSprites(false, LBF_Tools.LevelPump, 0);
            delayStart += 1.5f;
        }
        if (this.rewardData.crystalsToReward > 0)
        {
            rewardData["Count"] = this.rewardData.crystalsToReward;
            reward = RewardItem.CreateItem(RewardItem.ItemType.Crystal, rewardData);
            reward.GenerateSprites(false, LBF_Tools.LevelPump, delayStart);
            delayStart += 1.5f;
        }
        if (this.rewardData.rewardCharacters != null && this.rewardData.rewardCharacters.Count > 0)
        {
            // Each character gets its own item with Count 1 and is unlocked as that item is made.
            rewardData["Count"] = 1;

            for (int i = 0; i < this.rewardData.rewardCharacters.Count; i++)
            {
                reward = RewardItem.CreateItem(RewardItem.ItemType.Character, rewardData);

                //awaken the character
                CharacterManager.GetInfo(this.rewardData.rewardCharacters[i], true).Unlock();

                reward.GenerateSprites(false, LBF_Tools.LevelPump, delayStart);
                delayStart += .5f;
            }
        }

        // After the sound, the shared notification rewards are cleared, while this popup's own
        // rewardData keeps its counts.
        AudioManager.PlaySoundEffect("UIGetRewardsSFX", Vector3.zero);

        //mark all as looted
        LevelSelectScreen.notificationRewards.bonesToReward = 0;
        LevelSelectScreen.notificationRewards.crystalsToReward = 0;
        LevelSelectScreen.notificationRewards.rewardCharacters = null;

        markForRewards = false;
    }

    [Serializable]
    public struct RewardData
    {
        public int crystalsToReward;
        public int bonesToReward;
        /// <summary>
        /// A null or empty list shows no character holder and grants no characters.
        /// </summary>
        public List<CharacterManager.CharacterID> rewardCharacters;
    }

}
