/*
 * Drives one entry in a character-selection list. Set receives a CharacterManager.CharacterInfo,
 * decides from the player's experience whether the character is reachable, and toggles the locked,
 * unlocked and new groups. It also starts a coroutine that loads the portrait prefabs before
 * playing the entry animation. A click makes the entry the shared static Selected one, moves the
 * fitting action buttons (info, train, purchase, use) into the ButtonPositions slots, and sets the
 * animator's State integer to how many were placed. While enabled, the entry follows
 * OnCharacterChange so its selected background keeps marking the current character.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class CharacterSelectionSwapButton : MonoBehaviour {
    public Text NameText;
    public Text LockedText;

    /// <summary>
    /// ButtonTypeHolder is the parking parent for action buttons that are not in a slot; OnClick
    /// moves slot contents back here before laying out again.
    /// </summary>
    public GameObject ButtonTypeHolder = null,
        NewGroup,
        LockedImage,
        UnlockedImage,
        LockedGroup,
        UnlockedGroup;

    /// <summary>
    /// Slots are filled in array order, so index 0 receives the first button OnClick decides on.
    /// </summary>
    public GameObject[] ButtonPositions = new GameObject[0];

    public Animator anim = null;

    public Image SelectedBG;

    public GameObject TrainSprite = null;

    public GameObject Button_Info,
        Button_Purchase,
        Button_Use,
        Button_Train;
    /// <summary>
    /// The State integer is set to -1 on focus, 0 for the idle entry, and the count of placed
    /// buttons while the entry is expanded.
    /// </summary>
    private int AnimStateHash = Animator.StringToHash("State");

    /// <summary>
    /// Shared by all entries, so at most one entry counts as expanded at a time.
    /// </summary>
    public static CharacterSelectionSwapButton Selected;

    /// <summary>
    /// Rebind returns the animator to its default state, and clearing Selected makes the next click
    /// on this entry expand it rather than collapse it.
    /// </summary>
    public void OnGainFocus() {
        CheckToSeeIfSelected();
        SetAnimState(-1);
        anim.Rebind();
        if (this == Selected) Selected = null;
    }

    CharacterManager.CharacterInfo Info = null;

    bool AtLevel;
    bool DataLoaded = false;
    /// <summary>
    /// AtLevel is true once the level requirement is met or the character is already unlocked. For
    /// example, requirement 5, level 4 and not unlocked gives the locked group, a blank name and
    /// "Unlock at Level 5". Set can run more than once; DataLoaded keeps the prefabs from loading
    /// again, and later calls only reset State to 0.
    /// </summary>
    public void Set(CharacterManager.CharacterInfo Info, float stagger) {
        this.Info = Info;
        int level = SelleTra.GetLevel(PersistantPlayerData.Experience);
        AtLevel = Info.LevelRequirement <= level || Info.IsUnlocked;

        // NewGroup shows only when the level equals the requirement exactly: at level 5 with
        // requirement 5 it shows, at level 6 it is hidden.
        NewGroup.SetActive(level == Info.LevelRequirement);
        LockedGroup.SetActive(!AtLevel);
        UnlockedGroup.SetActive(AtLevel);

        NameText.text = Info.Name;
        LockedText.text = UnlockText(Info.LevelRequirement);

        if (!AtLevel)
            NameText.text = string.Empty;
        else
            NameText.text = Info.Name;
        // The train badge needs both an unlocked character and a non-null result from
        // IsTrainAvailable(false).
        TrainSprite.SetActive(Info.IsTrainAvailable(false) != null && Info.IsUnlocked);

        // When TutorialManager.Level is 2010, the L1_1 entry gets tutorial arrows on itself and on
        // its train button.
        if (Info.ID == CharacterManager.CharacterID.L1_1 && TutorialManager.Level == 2010) {
            CreateTutArrow c = gameObject.AddComponent<CreateTutArrow>();
            c.FinalParent = transform;
            c.b = GetComponent<Button>();
            c.Translate = new Vector3(0, -50, 0);
            c.SpawnAtLevel = 2010;
            Button but = Button_Train.GetComponentInChildren<Button>();
            c = but.gameObject.AddComponent<CreateTutArrow>();
            c.FinalParent = transform;
            c.b = but;
            c.SpawnAtLevel = 2010;

            // Turning the object off and on again re-runs OnDisable and OnEnable on its
            // components.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }
        if (!DataLoaded) {
            DataLoaded = true;
            // The coroutine runs on DORBEDEX_Tools.LevelPump rather than on this object, so it can
            // outlive this entry; LoadData therefore checks for destruction after every wait.
            DORBEDEX_Tools.LevelPump.StartCoroutine(LoadData(Info, stagger));
        } else SetAnimState(0);
    }

    void Start() {
        if (Info.ID == CharacterManager.CharacterID.L1_1 && TutorialManager.Level == 2010) {
            transform.SetAsLastSibling();
        }
    }

    IEnumerator LoadData(CharacterManager.CharacterInfo Info, float stagger) {
        ResourceRequest rr = Resources.LoadAsync<GameObject>(Info.GetCharSelection() + "_Locked");
        yield return rr;
        // Unity's bool conversion of a destroyed object is false, so the coroutine stops once the
        // entry is gone.
        if (!this) yield break;
        // A missing prefab leaves that image slot empty and loading continues.
        if (rr.asset) {
            GameObject go = Instantiate(rr.asset) as GameObject;
            go.transform.SetParent(LockedImage.transform, false);
        }

        rr = Resources.LoadAsync<GameObject>(Info.GetCharSelection() + "_Unlocked");
        yield return rr;
        if (!this) yield break;
        if (rr.asset) {
            GameObject go = Instantiate(rr.asset) as GameObject;
            go.transform.SetParent(UnlockedImage.transform, false);
        }

        // The entrance animation waits stagger seconds after both loads finish.
        yield return new WaitForSeconds(stagger);
        SetAnimState(0);
    }

    void OnEnable() {
        CharacterManager.OnCharacterChange += CheckToSeeIfSelected;
    }
    void OnDisable() {
        CharacterManager.OnCharacterChange -= CheckToSeeIfSelected;
    }

    /// <summary>
    /// Entries that have not been given Info yet ignore character changes.
    /// </summary>
    void CheckToSeeIfSelected() {
        if (Info == null) return;
        SelectedBG.enabled = CharacterManager.CurrentCharacter.ID == Info.ID;
    }

    public void SetAnimState(int State) {
        if (anim) {
            anim.SetInteger(AnimStateHash, State);
        }
    }

    /// <summary>
    /// Ignored before Set, for NotLoaded characters, and for every character except L1_1 while the
    /// tutorial level is 2010.
    /// </summary>
    public void OnClick() {
        if (Info == null) return;
        if (Info.ID == CharacterManager.CharacterID.NotLoaded) return;
        if (TutorialManager.Level == 2010 && Info.ID != CharacterManager.CharacterID.L1_1)
            return;

        if (Selected == this) {
            SetAnimState(0);
            Selected = null;
            return;
        } else {
            if (Selected != null) {
                Selected.SetAnimState(0);
            }
            // Empties every slot back into ButtonTypeHolder, so the slots hold only the buttons
            // chosen by this click.
            for (int i = 0; i < ButtonPositions.Length; i++) {
                foreach (Transform t in ButtonPositions[i].transform) {
                    t.SetParent(ButtonTypeHolder.transform, false);
                }
            }
        }

        List<GameObject> ObjectOrder = new List<GameObject>();

        // Chosen order: a locked entry shows Info only. An unlocked entry with training shows
        // Train, otherwise Info. Purchase is added if the character is not bought, and Use is
        // added if it is bought but not current. For example, reachable but not bought gives Info
        // and Purchase, so State becomes 2.
        if (!AtLevel)
            ObjectOrder.Add(Button_Info);
        else {
            CharacterManager.CharacterInfo.TrainInfo TrainData = Info.IsTrainAvailable(false);

            if (Info.IsUnlocked && TrainData != null) {
                int Cost = TrainData.Cost;

                Text T = Button_Train.GetComponentInChildren<Text>();
                T.text = Cost.ToString("N0");
                // The cost turns red when soft currency is below it; the button is still shown.
                T.color = PersistantPlayerData.SoftTotal < Cost ? Color.red : Color.white;
                ObjectOrder.Add(Button_Train);
            } else {
                ObjectOrder.Add(Button_Info);
            }

            if (!Info.IsUnlocked) {
                int TrueCost = Info.PurchaseCost;
                Text T = Button_Purchase.GetComponentInChildren<Text>();
                T.text = TrueCost.ToString("N0");
                T.color = PersistantPlayerData.HardTotal < TrueCost ? Color.red : Color.white;
                ObjectOrder.Add(Button_Purchase);
            }

            // SelectedBG.enabled marks the current character, so Use is left out for it.
            if (Info.IsUnlocked && !SelectedBG.enabled)
                ObjectOrder.Add(Button_Use);
        }

        int i1;
        // i1 stops at the smaller of the slot count and the button count, so extra buttons are not
        // placed. Three buttons with two slots give State 2.
        for (i1 = 0; i1 < ButtonPositions.Length && i1 < ObjectOrder.Count; i1++) {
            ObjectOrder[i1].transform.SetParent(ButtonPositions[i1].transform, false);
        }

        SetAnimState(i1);
        // Moving to the last sibling draws the expanded entry above its neighbours.
        transform.SetAsLastSibling();
        Selected = this;
    }

    /// <summary>
    /// Uses the same guards as OnClick, then replaces the current panel with the character info
    /// panel and passes Info under key "D".
    /// </summary>
    public void OpenCharacterInfo() {
        if (Info == null) return;
        if (Info.ID == CharacterManager.CharacterID.NotLoaded) return;
        if (TutorialManager.Level == 2010 && Info.ID != CharacterManager.CharacterID.L1_1)
            return;

        CanvasController.self.CloseCurrent();
        CanvasController.self.OpenPanel(CanvasController.ScreenType.CharacterInfo,
        new Hashtable() { { "D", Info } });
    }

    public void SelectCharacter() {
        if (Info == null) return;

        CharacterManager.SetCharacter(Info.ID);

        CanvasController.self.CloseCurrent();
    }

    /// <summary>
    /// Builds rich text with a sized prefix and a coloured level. For example, UnlockText(7) gives
    /// "Unlock at " at size 10 followed by "Level 7".
    /// </summary>
    public static string UnlockText(int level, string Predecessor = "Unlock at", int size = 10) {
        return string.Format("<size={2}>{0} </size><color=#FF9BFFFF>Level {1}</color>", Predecessor, level, size);
    }
}
