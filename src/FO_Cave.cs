/*
 * A floating world object that shows the current character's model and opens character selection
 * when clicked. It subscribes to OnCharacterChange in Awake and unsubscribes in OnDestroy. Each
 * change destroys the shown model and asynchronously loads the "LittleLow" resource for the new
 * character on DORBEDEX_Tools.LevelPump. A click while the object is not selected only selects it
 * in LS_WorldManager; a click while selected either collects bones or opens the selection panel.
 */
using UnityEngine;
using System.Collections;

public class FO_Cave : FloatingObject {
    public override bool IsUnlocked {
        get {
            // Counts as unlocked once the tutorial level reaches 500.
            return TutorialManager.Level >= 500;
        }
    }
    public Transform CharacterPosition;
    void Awake() {
        CharacterManager.OnCharacterChange += LoadCharacter;
        LoadCharacter();
    }
    void OnDestroy() {
        CharacterManager.OnCharacterChange -= LoadCharacter;
    }
    void LoadCharacter() {
        if (CurrentCharacter != null)
            Destroy(CurrentCharacter);
        DORBEDEX_Tools.LevelPump.StartCoroutine(LoadCharacterModel());
    }
    GameObject CurrentCharacter;
    IEnumerator LoadCharacterModel() {
        ResourceRequest rr = Resources.LoadAsync<GameObject>(
            CharacterManager.GetResourcePath(CharacterManager.CurrentCharacter, "LittleLow"));
        yield return rr;

        // The shown model is destroyed again after the load, so overlapping loads from quick
        // changes leave only the last finished model.
        if (CurrentCharacter)
            Destroy(CurrentCharacter);

        if (rr.asset) {
            CurrentCharacter = Instantiate(
                rr.asset as GameObject) as GameObject;

            CurrentCharacter.transform.SetParent(CharacterPosition, false);
            CurrentCharacter.transform.localPosition = Vector3.zero;
            // Forces a respawn of the world art when LS_WorldManager's CurrentIndex is 0.
            if (LS_WorldManager.active.CurrentIndex == 0) {
                LS_WorldManager.active.ForceRespawnOfArt();
            }
        }
    }

    public override void HandleClickEvent(FO_Event Event, ForwardClickEvent eventer) {
        if (!LS_WorldManager.active.IsSelected(this)) {
            // While the tutorial blocks movement, clicks on an unselected object do nothing.
            if (TutorialManager.BlockLSMovement) return;
            LS_WorldManager.active.SetIndex(this);
            return;
        }

        if (Event == FO_Event.BoneCollect && BonePit.CanCollectBones) {
            BonePit.CollectBones();
        } else OpenCharacterSelect();

        LS_WorldManager.active.GetCenterArt().GetComponent<Animator>().SetTrigger("Clicked");
        base.HandleClickEvent(Event, eventer);
    }

    private void OpenCharacterSelect() {
        var pramTab = new Hashtable();

        // Tutorial level 510 opens Tab2 with Lock set, 2010 opens Tab1 with Lock set, and any
        // other level opens Tab1 without Lock.
        if (TutorialManager.Level == 510) {
            pramTab.Add("Tab", "Tab2");
            pramTab.Add("Lock", 1);
        } else if (TutorialManager.Level == 2010) {
            pramTab.Add("Tab", "Tab1");
            pramTab.Add("Lock", 1);
        } else
            pramTab.Add("Tab", "Tab1");

        CanvasController.self.OpenPanel(CanvasController.ScreenType.CharacterSelect, pramTab);
    }

    public override System.Collections.IDictionary GetInfoData() {
        Hashtable t = new Hashtable();
        t.Add("t", 1);
        return t;
    }
}
