/// <summary>
/// FO land.
/// </summary>
using System.Collections;
using LG_V3;
using UnityEngine;
using static LBF_Tools;

/// <summary>
/// Level-select floating object for one LandID. It keeps a generated or tutorial level manifest in
/// SaveData under LandID + "_Manifest" and its lock flag under LandID + "_LS_Unlocked", and
/// rebuilds its info panel data whenever either one changes.
/// </summary>
public class FO_Land : FloatingObject
{
    static FO_Land()
    {

    }

    public FO_Land()
    {

    }

    /// <summary>
    /// Removes the three RedoData handlers that Awake added, so SaveData changes stop reaching this
    /// object once it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        SaveData.UnsubscribeForChanges("softtotal", RedoData);
        SaveData.UnsubscribeForChanges("Experience", RedoData);
        SaveData.UnsubscribeForChanges("Pack", RedoData);

    }

    /// <summary>
    /// Subscriptions are made in Awake and dropped in OnDestroy, so any change to soft
    /// currency, experience or pack rebuilds the info panel data.
    /// </summary>
    private void Awake()
    {
        SaveData.SubscribeForChanges("softtotal", RedoData);
        SaveData.SubscribeForChanges("Experience", RedoData);
        SaveData.SubscribeForChanges("Pack", RedoData);
        // DidTriggerNotoriety is static, so any FO_Land waking up clears it for every land.
        DidTriggerNotoriety = false;
        // Loads the stored lock flag, then re-checks it against the current tribe count. That
        // check may flip the flag and save it straight away.
        _IsUnlocked = SaveData.Get(LandID + "_LS_Unlocked", false);
        CheckForLockChange();
    }
    private bool _IsUnlocked;
    public override bool IsUnlocked
    {
        get
        {
            return _IsUnlocked;
        }
    }
    public override bool AllowReset
    {
        get
        {
            // True only when a manifest is loaded, has already been played, and its SetTutLevel is
            // -1.
            return (manifest != null && manifest.DidPlay && manifest.SetTutLevel == -1);
        }
    }
    public LandID LandID;
    public string Summary;
    public string LevelName;
    /// <summary>
    /// Tribe-count thresholds read by CheckForLockChange. Reaching UnlockedAtTribeCount unlocks the
    /// land, and falling below LockedAtTribeCount locks it again.
    /// </summary>
    public int UnlockedAtTribeCount;
    public int LockedAtTribeCount;

    /// <summary>
    /// Refreshes the lock state first, so the result matches the current tribe count. Key "t" tells
    /// readers which case applies: 2 means locked, 0 means unlocked with a manifest, and 3 means
    /// unlocked while the manifest is still null, for example during generation.
    /// </summary>
    public override System.Collections.IDictionary GetInfoData()
    {
        CheckForLockChange();
        System.Collections.Hashtable res = new System.Collections.Hashtable();
        if (!IsUnlocked)
        {
            res.Add("t", 2);
            // With UnlockedAtTribeCount 1500, N0 formatting gives "1,500+" in an en-US culture.
            res.Add("s", UnlockedAtTribeCount.ToString("N0") + "+");
			res.Add ("wn", Title);
        }
        else if (manifest != null)
        {
            res.Add("t", 0);
            res.Add("cc", manifest.NumberOfLBF.ToString("N0"));
            res.Add("sb", !manifest.DidPlay);
            res.Add("ta", manifest.DidPlay);
			int cost = CostForLevel();
            res.Add("bc", cost.ToString("N0"));
            // The cost is shown in red while SoftTotal is below the entry cost, and in white
            // otherwise.
            res.Add("bcolor", (PersistantPlayerData.SoftTotal < cost) ? Color.red : Color.white);
            res.Add("n", NotorietyManager.GetNoteriety(LandID));
			res.Add ("wn", Title);
        }
        else
        {
            res.Add("t", 3);
        }
        return res;
    }
    /// <summary>
    /// Set to true when CreateManifest starts. It is cleared only after a usable manifest has been
    /// saved.
    /// </summary>
    private bool IsGenerating;
    /// <summary>
    /// Set by Load_FO when the finished level's stats hold "GN". DoCrate uses it up and resets it.
    /// </summary>
    private bool GainedNotoriety;
    public static bool DidTriggerNotoriety;
    private LG_V3.LevelGenerator.LevelInstanceData manifest;
    private bool Lock = true;
    /// <summary>
    /// Load_FO contains no yield, so its body runs at once when called and then hands back base's
    /// enumerator.
    /// </summary>
    public override IEnumerator Load_FO(bool async)
    {

        System.Collections.IDictionary data = SaveData.Get(LandID + "_Manifest", new System.Collections.Hashtable());
        if (data == null || data.Count == 0)
        {
            // With no stored manifest, generation starts in the background on LevelPump. The
            // tutorial path at level 0 loads synchronously, so manifest can already be set when
            // this call returns.
            LevelPump.StartCoroutine(CreateManifest());
        }
        else
        {
            manifest = LG_V3.LevelGenerator.LevelInstanceData.Deserialize(data);
            // Stored manifests flagged for reload, or with a Version other than 1, are thrown away
            // and rebuilt.
            if (manifest.ReloadFlag || manifest.Version != 1)
            {
                CreateNewManifest();

            }
        }
        int notverity = NotorietyManager.GetNoteriety(LandID);
        // Stored game-over stats mean this level was completed. The gained notoriety count is
        // taken from "GN" when present, the crate animation is handed to Lockout, and a fresh
        // manifest is started.
        if (manifest != null && manifest.GameOverStats!=null)
        {
            if(manifest.GameOverStats.Contains("GN"))
            {
                notverity = int.Parse(manifest.GameOverStats["GN"].ToString());
                GainedNotoriety = true;
            }

            Lockout = DoCrate();

            //set up for new level, since this level part is already complete
            CreateNewManifest();
        }
        else
        {
            //ensure our cage is not present
            Transform trans = Art.transform.FindChild("Cage");
            if (trans)
            {
                trans.gameObject.SetActive(false);
            }
        }

        // A notoriety of 2 becomes index 1, so tiers 0 and 1 show their Socks art.
        UpdateReferenceArt(notverity - 1);
        return base.Load_FO(async);
    }

    /// <summary>
    /// Dispatches on the event ID. For "AC_Foo", the asset "Foo" is spawned at the position of the
    /// object that raised the event. Flavor and LandShake spawn assets named after LandID at the
    /// center art.
    /// </summary>
    public override void HandleAnimationEvent(string ID, GameObject Go)
    {
        GameObject ArtScope = LS_WorldManager.active.GetCenterArt();
        if (ID == "Rewards")
        {
            LevelSelectScreen.active.LevelCompleteRewarder.GiveRewards();
        }
        else if (ID.StartsWith("AC_"))
        {
            AssetCatalog.Instantiate(ID.Substring(3), Go.transform.position);
        }
        else if (ID == "Flavor")
        {
            AssetCatalog.Instantiate("LS_Flavor_" + LandID, ArtScope.transform.position);
        }
        else if (ID == "LandShake")
        {
            AssetCatalog.Instantiate("LS_Shake_" + LandID, ArtScope.transform.position);
        }
    }

    public override void HandleClickEvent(FO_Event Event, ForwardClickEvent eventer)
    {
        // A click on a land that is not selected only moves the selection to it. This is skipped
        // below tutorial level 600 or while BlockLSMovement is set.
        if (!LS_WorldManager.active.IsSelected(this))
        {
            if (TutorialManager.Level < 600)
                return;
            if (TutorialManager.BlockLSMovement) return;
            LS_WorldManager.active.SetIndex(this);
            return;
        }

        // Only a click on the already selected, unlocked land tries to start play. The base
        // handler still runs afterwards.
        if (Event == FO_Event.Click && IsUnlocked)
        {
            CheckPlayLevel();
        }
        base.HandleClickEvent(Event, eventer);
    }

    public override void SecondaryButtonHit()
    {
        // Discards the current manifest and generates a new one.
        CreateNewManifest();
    }

    /// <summary>
    /// Both properties look up the world manager's center art on every access, not this object's
    /// Art.
    /// </summary>
    private GameObject CurrentArt { get { return LS_WorldManager.active.GetCenterArt(); } }

    private Animator CurrentAnimator { get { return CurrentArt.GetComponent<Animator>(); } }

    /// <summary>
    /// Coroutine. It drops the cage, and after a notoriety gain it swaps each tier up to
    /// notoriety-1 from Normal to Socks with an animation. Each animation is awaited by polling
    /// first the transition into the state and then the state itself.
    /// </summary>
    public IEnumerator DoCrate()
    {
        yield return 0;
        CurrentAnimator.SetTrigger("CageDrop");
        // Gives the animator a frame to act on the trigger before the loops below poll its state.
        yield return 0;
        while (CurrentAnimator.GetNextAnimatorStateInfo(0).IsName("CageDrop"))
            yield return 0;
        while (CurrentAnimator.GetCurrentAnimatorStateInfo(0).IsName("CageDrop"))
            yield return 0;
        if (GainedNotoriety)
        {
            float t = 0;
            // Waits about one second of frame time before the tier animations start.
            while (t < 1)
            {
                t += Time.deltaTime;
                yield return 0;
            }
            DidTriggerNotoriety = true;
            GainedNotoriety = false;
            EnvironmentData[] SocksTiers = CurrentArt.GetComponentsInChildren<EnvironmentData>(true);
            int not = NotorietyManager.GetNoteriety(LandID) - 1;
            // With 3 tiers and notoriety 4, index 3 is out of range. The coroutine then ends here
            // and skips both UpdateReferenceArt and the reward wait.
            if (SocksTiers.Length <= not)
                yield break;
            for (int x = 0; x < SocksTiers.Length && x <= not; x++)
            {
                if (SocksTiers[x].Normal.activeSelf)
                {
                    Animator anim = SocksTiers[x].GetComponent<Animator>();
                    anim.SetTrigger("SocksBeGone");
                    yield return 0;
                    // Socks is shown one frame after the trigger, but Normal is hidden only once
                    // SocksBeGone has finished, so both are visible during the animation.
                    SocksTiers[x].Socks.SetActive(true);
                    while (anim.GetNextAnimatorStateInfo(0).IsName("SocksBeGone"))
                        yield return 0;
                    while (anim.GetCurrentAnimatorStateInfo(0).IsName("SocksBeGone"))
                        yield return 0;
                    SocksTiers[x].Normal.SetActive(false);

                }
            }
            UpdateReferenceArt(not);
        }
        Debug.Log("End");
        if (LS_WorldManager.active.DetermineTutorial() != string.Empty)//avoid while loop freeze
        {
            RewardDistributor rd = LevelSelectScreen.active.LevelCompleteRewarder;
            while (rd.RewardsAreBeingDistributed)
                yield return 0;
        }
    }

    public void CreateNewManifest()
    {
        // The saved manifest is cleared before regeneration, so a reload in mid-generation finds
        // empty data and regenerates. RedoData then reports whatever state generation has reached
        // by that point.
        manifest = null;
        SaveData.Set(LandID + "_Manifest", new Hashtable());
        LevelPump.StartCoroutine(CreateManifest());
        RedoData();
    }

    /// <summary>
    /// Requires a non-null manifest. DidPlay is set and saved only on the first play, and the
    /// manifest then goes to QuickGenerate.LevelInfo before the loading screen opens.
    /// </summary>
    public void PlayLevel()
    {
        LS_WorldManager.active.GetCenterArt().GetComponent<Animator>().SetTrigger("Clicked");
        if (!manifest.DidPlay)
        {
            manifest.DidPlay = true;
            SaveData.Set(LandID + "_Manifest", manifest.Serialize());
            SaveData.MarkForSave = true;
        }
        QuickGenerate.LevelInfo = new QuickGenerate.LoadLevelInfo() { Manifest = manifest, isNight = LS_WorldManager.active.IsNight };
        LevelSelectScreen.active.RunUpdate = false;
        LS_WorldManager.active.SetLastOpenedIndex(this);
        CanvasController cc = CanvasController.self;
        CanvasController.ScreenType st = CanvasController.ScreenType.LoadingScreen;
        cc.OpenPanel(st, new Hashtable() { { "s", "Random" } });
    }

    private int CostForLevel()
    {
        // Entry is free below tutorial level 1000.
        return TutorialManager.Level >= 1000 ? Calculator.GetLevelEnterCost(0) : 0;
    }

    private void RedoData()
    {
        // Pushes fresh info data to OnDataChange listeners, if there are any.
        if (OnDataChange != null)
            OnDataChange(GetInfoData());
    }
    /// <summary>
    /// Tier x shows Socks when x is at most not, and Normal otherwise. With not = 1, tiers 0 and 1
    /// show Socks and tier 2 shows Normal. With -1, every tier shows Normal. This method works on
    /// this object's Art.
    /// </summary>
    private void UpdateReferenceArt(int not)
    {
        EnvironmentData[] SocksTiers = Art.GetComponentsInChildren<EnvironmentData>(true);
        for (int x = 0; x < SocksTiers.Length; x++)
        {
            SocksTiers[x].Normal.SetActive(not < x);
            SocksTiers[x].Socks.SetActive(not >= x);
        }
        LS_WorldManager.active.ForceRespawnOfArt();
    }

    private void CheckPlayLevel()
    {
        if (manifest == null)
            return;
        // Replays are free. Because the cost is taken before PlayLevel sets DidPlay, a manifest is
        // charged at most once.
        if (manifest.DidPlay)
            PlayLevel();
        else
        {
            int cost = CostForLevel();
            if (cost == 0)
                PlayLevel();
            else if (PersistantPlayerData.SoftTotal >= cost)
            {
                // With a cost of 50 and a SoftTotal of 80, the total drops to 30 and the level
                // starts.
                PersistantPlayerData.SoftTotal -= cost;
                PlayLevel();
            }
            else
            {
                // When the player is short, the popup's callback starts the level only if it
                // reports true.
                CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowNeedBones, new Hashtable()
                {
                    {"d", new NeedBonesScreen.Data(){cost=cost,OnComplete=b=>{if(b) PlayLevel();}}}
                });
            }
        }
    }

    private void CheckForLockChange()
    {
        // With UnlockedAt 10 and LockedAt 5, a count of 12 unlocks the land and a later count of 4
        // locks it. A count of 7 changes nothing in either state.
        if (_IsUnlocked && PersistantPlayerData.TribeCount < LockedAtTribeCount)
            SetLockState(false);
        else if (!_IsUnlocked && PersistantPlayerData.TribeCount >= UnlockedAtTribeCount)
            SetLockState(true);
    }

    private void SetLockState(bool t)
    {
        _IsUnlocked = t;
        // Saves the new state and forces the art to respawn so it shows the change.
        SaveData.Set(LandID + "_LS_Unlocked", _IsUnlocked);
        SaveData.MarkForSave = true;
        LS_WorldManager.active.ForceRespawnOfArt();
    }

    private IEnumerator CreateManifest()
    {
        IsGenerating = true;
        IEnumerator yielder;
        // The Tutorial land picks a fixed file by exact TutorialManager.Level, and only level 0
        // loads instantly. Otherwise Tutorial08 is used from 230 experience up to level 4000, and
        // random generation after that. All other lands are always generated randomly.
        if (LandID == LandID.Tutorial)
        {
            if (TutorialManager.Level == 0)
                yielder = CreateTutorial("Tutorial01", true);
            else if (TutorialManager.Level == 100)
                yielder = CreateTutorial("Tutorial02");
            else if (TutorialManager.Level == 300)
                yielder = CreateTutorial("Tutorial04");
            else if (TutorialManager.Level == 500)
                yielder = CreateTutorial("Tutorial11");
            else if (TutorialManager.Level == 700)
                yielder = CreateTutorial("Tutorial03");
            else if (TutorialManager.Level == 900)
                yielder = CreateTutorial("Tutorial05");
            else if (TutorialManager.Level == 1100)
                yielder = CreateTutorial("Tutorial07");
            else if (TutorialManager.Level == 1300)
                yielder = CreateTutorial("Tutorial06");
            else if (PersistantPlayerData.Experience >= 230 && TutorialManager.Level < 4000)
                yielder = CreateTutorial("Tutorial08");
            else
                yielder = CreateRandom();
        }
        else
            yielder = CreateRandom();
        // Steps the chosen enumerator by hand and forwards its yields, so LevelPump handles the
        // waits. RedoData runs once generation is done.
        while (yielder.MoveNext())
            yield return yielder.Current;
        RedoData();
    }

    private IEnumerator CreateTutorial(string fileName, bool Instant = false)
    {
        TextAsset ta;
        if (Instant)
        {
            // The blocking load means the manifest is ready before any yield.
            ta = Resources.Load<TextAsset>("LevelGeneration/TutorialLevels/" + fileName);
        }
        else
        {
            ResourceRequest rr = Resources.LoadAsync<TextAsset>("LevelGeneration/TutorialLevels/" + fileName);
            yield return rr;
            ta = rr.asset as TextAsset;
        }
        if (ta)
        {
            manifest = LG_V3.LevelGenerator.LevelInstanceData.Deserialize(MiniJSON.Json.Deserialize(ta.text) as IDictionary);
            manifest.SaveID = LandID + "_Manifest";
            SaveData.Set(LandID + "_Manifest", manifest.Serialize());
            SaveData.MarkForSave = true;
            IsGenerating = false;


        }
        else
        {
            // A missing or unloadable tutorial file falls back to random generation.
            Debug.LogError("Unable to find/Load " + fileName);
            IEnumerator yielder = CreateRandom();
            while (yielder.MoveNext())
                yield return yielder.Current;
        }
    }

    private IEnumerator CreateRandom()
    {
        // Options come from player experience, with a random seed. The GenerateAsync callback
        // writes the result into manifest.
        LevelGenerationOptions options = new LevelGenerationOptions(PersistantPlayerData.Experience);
        options.Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        options.LandID = LandID.ToString();
        IEnumerator Generation = LG_V3.LevelGenerator.GenerateAsync(options, lm =>
            {
                manifest = lm;
            });
        while (Generation.MoveNext()) yield return 0;
        if (options != null)
            Debug.Log("options diff: " + options.Difficulty);
        // Retries with new seeds, up to 5 more times, while the result has an error or zero LBF. A
        // result that works the first time skips the loop.
        for (int trytotal = 0; (manifest.HasError || manifest.NumberOfLBF == 0) && trytotal < 5; trytotal++)
        {
            //regenerate because this level is unusable

            Debug.Log("Try again, Manifest Error : " + manifest.Error);
            options.Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);


            Generation = LG_V3.LevelGenerator.GenerateAsync(options, lm =>
            {
                manifest = lm;
            });
            while (Generation.MoveNext()) yield return 0;
            Debug.Log("Manifest redo complete, LBF now " + manifest.NumberOfLBF);
        }
        // An unusable result is never saved. It stays in manifest, and IsGenerating stays true.
        if (!manifest.HasError && manifest.NumberOfLBF != 0)
        {
            manifest.SaveID = LandID + "_Manifest";
            SaveData.Set(LandID + "_Manifest", manifest.Serialize());
            SaveData.MarkForSave = true;
            IsGenerating = false;
        }

    }
}
