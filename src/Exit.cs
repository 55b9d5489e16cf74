/*
 * Controls a level exit that stays shut until the cage pickups reach the level's NumberOfLBF. It
 * also drives an on-screen marker that guides the player first to the last remaining cage and then
 * to the exit. When a level finishes loading, Start's handler creates the marker under the game
 * menu, stores the exit position in the level data and seeds the pickup count. Item pickups and
 * tutorial level changes then re-run CheckActivationState, which calls Activate to open the exit
 * or retarget the marker. LateUpdate projects the marker's target onto the screen each frame, and
 * TriggerEnter ends the level when the player touches an open exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LG_V3;


public class Exit : MonoBehaviour, iTrigger        
{

    /// <summary>
    /// Cage pickups so far, seeded from the level's collected count on load; CheckActivationState
    /// compares it with NumberOfLBF.
    /// </summary>
    int Count;
    int caged;

    int EvidenceCount;

    /// <summary>
    /// True once the exit is open; TriggerEnter only wins for an open exit, and LateUpdate only
    /// turns the arrow child while it is set.
    /// </summary>
    public bool isActivated = false;
    /// <summary>
    /// Set on the winning touch so Win is called at most once.
    /// </summary>
    bool triggered = false;
    /// <summary>
    /// Set by the first Activate call; until then LateUpdate does not position the marker.
    /// </summary>
    bool markerActivated = false;


    public RectTransform exitMarkerPrefab;
    [SerializeField]
    RectTransform exitMarker;
    public float exitMarkerOffset = 2f;
    /// <summary>
    /// -1 means no tutorial gate; otherwise the exit opens only when the tutorial level is at least
    /// this value.
    /// </summary>
    public int EnabledAtTutorialLevel = -1;

    /// <summary>
    /// World point the marker guides toward: a cage while one remains, then the exit itself.
    /// </summary>
    Vector3 targetPos = Vector3.zero;

    /// <summary>
    /// Tutorial level applied when the player exits; -1 leaves it alone, and a higher current level
    /// is never lowered.
    /// </summary>
    public int SetTutLevelAtEnd = -1;

    void Start()
    {
        // The marker only exists after this handler runs, and Activate uses it without a null
        // check, so activation depends on a level having loaded.
        LevelLoadMenuController.OnLevelLoaded += delegate()
        {
            GameMenuController parent = CanvasController.self.GetComponentInChildren<GameMenuController>();
            Debug.Log("parent is " + parent);
            exitMarker = ((GameObject)GameObject.Instantiate(exitMarkerPrefab.gameObject)).GetComponent<RectTransform>();
            exitMarker.SetParent(parent.GetComponent<RectTransform>());
            exitMarker.localScale = Vector3.one;

            // Kept hidden until Activate picks a target.
            exitMarker.gameObject.SetActive(false);
            LevelGenerator.CurrentLevelData.ExitPos = transform.position;
            Count = LevelGenerator.CurrentLevelData.NumberOfLBF_Collected;

            // Checked once at load so an exit whose cages are already all collected opens at once.
            CheckActivationState(TutorialManager.Level);
        };
    }

    /// <summary>
    /// Level data overrides: "A" sets the tutorial gate and "B" the level set on exit, parsed from
    /// their string form; missing keys keep the field defaults.
    /// </summary>
    void SetData(IDictionary hash)
    {

        if (hash.Contains("A"))
            EnabledAtTutorialLevel = int.Parse(hash["A"].ToString());
        if(hash.Contains("B"))
            SetTutLevelAtEnd = int.Parse(hash["B"].ToString());
        
    }

    void LateUpdate()
    {
        if (exitMarker && markerActivated)
        {
            if (Camera.main)
            {
                float distTarget = Vector3.Distance(Player.Instance.transform.position, targetPos);
                // Within 30 units the marker is hidden.
                if (distTarget > 30)
                {
                    if (!exitMarker.gameObject.activeSelf)
                        exitMarker.gameObject.SetActive(true);
                    Vector3 pos = targetPos + Vector3.up * exitMarkerOffset;
                    Vector3 lookPos = targetPos;

                    // Beyond 50 units the marker follows a point 50 units from the player toward
                    // the target; lookPos equals pos there, so the arrow only turns when the
                    // clamping below moves the marker.
                    if (Vector3.Distance(Player.Instance.transform.position, targetPos) > 50)
                    {
                        Vector3 direction = targetPos - Player.Instance.transform.position;
                        // The vertical component aims at the offset point above the target,
                        // relative to the player, before the vector is normalized.
                        direction.y = targetPos.y + exitMarkerOffset - Player.Instance.transform.position.y;
                        direction.Normalize();

                        pos = Player.Instance.transform.position + direction*50;
                        lookPos = pos;
                    }

                    pos = Camera.main.WorldToScreenPoint(pos);
                    lookPos = Camera.main.WorldToScreenPoint(lookPos);

                    // Keeps the marker on screen with a 40 pixel margin, e.g. a 60 pixel wide
                    // marker has x clamped between 70 and Screen.width minus 70; the two-argument
                    // constructor also sets z to 0.
                    pos = new Vector3(Mathf.Clamp(pos.x, exitMarker.rect.width / 2 + 40, Screen.width - (exitMarker.rect.width / 2 + 40)),
                        Mathf.Clamp(pos.y, exitMarker.rect.height / 2 + 40, Screen.height - (exitMarker.rect.height / 2 + 40)));
                    exitMarker.position = pos;
                    // Matching z keeps the comparison and the arrow direction in the screen plane.
                    lookPos.z = pos.z;

                    // The arrow child points from the clamped marker toward the projected target,
                    // only for an open exit.
                    if(pos != lookPos && isActivated)
                        exitMarker.GetChild(0).up = (lookPos - pos).normalized;

                }
                else
                    if (exitMarker.gameObject.activeSelf)
                        exitMarker.gameObject.SetActive(false);

            }
        }
        else
            if (exitMarker && exitMarker.gameObject.activeSelf)
            {
                // While the marker is visible but not activated, it is reparented each frame to
                // the game menu found in the scene.
                if (Camera.main)
                {
                    GameMenuController parent = GameObject.FindObjectOfType<GameMenuController>();
                    exitMarker.SetParent(parent.transform);

                }
            }
    }

    #region iTrigger Implementation
    public void TriggerExit(Collider other)
    {
    }

    public void TriggerEnter(Collider other)
    {
        if (triggered) return;

        Player player = other.GetComponent<Player>();
        if (player && isActivated)
        {
            // E.g. current level 2 with SetTutLevelAtEnd 4 becomes 4, while current level 5 stays
            // 5.
            if (SetTutLevelAtEnd != -1)
            {
                if (TutorialManager.Level < SetTutLevelAtEnd)
                {

                    TutorialManager.Level = SetTutLevelAtEnd;
                }
            }

            triggered = true;
            player.Win();
        }
    }
    #endregion

    public static void PreProccessData(Matrix4x4 transform, IDictionary dict, LevelGenerator.LevelInstanceData Data)
    {
        // Marks the exit's origin, moved into level space, as Exit ground in the pathing mask
        // during generation.
        LevelGenerator.ModifyPathingMask(transform.MultiplyPoint3x4(Vector3.zero), GroundType.Exit, Data);
    }

    void OnEnable()
    {
        Item.OnItemPickup += OnItemPickup;
        TutorialManager.OnTutorialLevelChange += CheckTutLevel;
    }
    void OnDisable()
    {
        Item.OnItemPickup -= OnItemPickup;
        TutorialManager.OnTutorialLevelChange -= CheckTutLevel;
    }

    private void CheckTutLevel(int nl)
    {
        CheckActivationState(nl);
    }

    void Activate(bool openExit, ItemPickupEvent e = null)
    {
        // Returns only when the exit is already open and asked to open again, so the LevelExit
        // object is spawned once; close requests always run and retarget.
        if (isActivated == openExit && isActivated) return;
        markerActivated = true;
        isActivated = openExit;

        if (openExit)
        {
            targetPos = transform.position;
            AssetCatalog.Instantiate("LevelExit", transform.position);
        }

        exitMarker.gameObject.SetActive(true);

        if (openExit)
        {
            // Child 0 is the exit icon, which LateUpdate also turns, and child 1 the cage icon;
            // markers with fewer than two children keep their children as they are.
            if (exitMarker.childCount > 1)
            {
                exitMarker.GetChild(0).gameObject.SetActive(true);
                exitMarker.GetChild(1).gameObject.SetActive(false);
            }
        }
        else
        {
            if (e == null)
            {

                // Without a pickup event, the first Cage under the level objects becomes the
                // target; with none the marker is hidden.
                Cage foundCage = LevelGenerator.CurrentLevelData.LevelObjects.GetComponentInChildren<Cage>();

                if (foundCage != null)
                {
                    targetPos = foundCage.transform.position;
                    if (exitMarker.childCount > 1)
                    {
                        exitMarker.GetChild(0).gameObject.SetActive(false);
                        exitMarker.GetChild(1).gameObject.SetActive(true);
                    }
                }
                else
                {
                    exitMarker.gameObject.SetActive(false);
                }
            }
            else
            {
                // After a pickup, the picked cage may still be in the hierarchy, so cages within 1
                // unit of the event's TargetPos are skipped and the first other cage is targeted.
                Cage[] cages = LevelGenerator.CurrentLevelData.LevelObjects.GetComponentsInChildren<Cage>();

                bool foundNonPickedUpCage = false;
                if (cages.Length > 0)
                {

                    for (int i = 0; i < cages.Length; i++)
                    {
                        Cage c = cages[i];
                        if (Vector3.Distance(c.transform.position, e.TargetPos) > 1)
                        {
                            targetPos = c.transform.position;
                            if (exitMarker.childCount > 1)
                            {
                                exitMarker.GetChild(0).gameObject.SetActive(false);
                                exitMarker.GetChild(1).gameObject.SetActive(true);
                            }

                            foundNonPickedUpCage = true;
                            break;
                        }

                    }
                }

                if (!foundNonPickedUpCage)
                    exitMarker.gameObject.SetActive(false);
            }
        }
    }

    public void OnItemPickup(ItemPickupEvent e)
    {
        // Events with a negative value change no counts and trigger no check.
        if (e.value < 0) return; 
        if (e.target == ItemType.Evidence)
            EvidenceCount++;
        if (e.target == ItemType.Cage)
        {
            Count++;
        }

        CheckActivationState(TutorialManager.Level, e);
    }

    void CheckActivationState(int tutLevel, ItemPickupEvent e = null)
    {
        // E.g. EnabledAtTutorialLevel 3 allows opening at tutorial level 3 or above; -1 always
        // allows it.
        bool canOpenExitForTut = (EnabledAtTutorialLevel == -1 || tutLevel >= EnabledAtTutorialLevel);

        // E.g. NumberOfLBF 3 and Count 3 opens the exit; an open exit passes again, and Activate
        // returns early.
        if (LevelGenerator.CurrentLevelData.NumberOfLBF - Count <= 0 || isActivated) //'open exit since all lbfs are collected (or has been opened before)
        {
            if (canOpenExitForTut)
            {
                Activate(true, e);
                return;
            }
        }

        // Reached also when the tutorial gate blocks opening. Levels with one cage get no cage
        // marker; otherwise the marker points at the last cage once exactly one remains, e.g.
        // NumberOfLBF 3 and Count 2.
        if (LevelGenerator.CurrentLevelData.NumberOfLBF > 1)
        {
            if (LevelGenerator.CurrentLevelData.NumberOfLBF - Count == 1)
            {
                Activate(false, e);
            }
        }
    }

}
