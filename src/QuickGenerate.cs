/*
 * Loads a level when the scene starts. A coroutine waits for LevelGenerator to initialise, then
 * takes the manifest from the static LevelInfo, from a named tutorial resource, or by generating
 * with fresh random seeds until generation succeeds. It then streams the load in batches while
 * reporting progress, refreshes lighting, hides the label object and starts passive data
 * recording. LevelInfo is static, so it can be filled before this scene starts; ClearStaticData
 * empties it again.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;
using LG_V3;

public class QuickGenerate : MonoBehaviour 
{
    public int seed = 0;

    static public QuickGenerate Instance;

    public static LoadLevelInfo LevelInfo;

    bool initialized = false;
    public GameObject CubMap;

    public EditorLandID LandID;
    public int SimulateNotoriety;
    public int SimulateDifficulty = -1;
    public int SimulateExperience = -1;
    public string LoadSpecificLevel = string.Empty;
    public Color nightAmbient = new Color(0.175f, 0.15f, 0.20f);
    public Color dayAmbient = new Color(0.50f, 0.50f, 0.50f);

    public enum EditorLandID
    {
        Land01,
        Land02,
    }

    public struct LoadLevelInfo
    {
        public LevelGenerator.LevelInstanceData Manifest;
        public LevelGenerationOptions opt;
        public bool isNight;
        
        /// <summary>
        /// Only the manifest is checked; opt and isNight do not affect this.
        /// </summary>
        public bool Empty
        {
            get
            {
                return Manifest == null;
            }
        }
    }

    GameObject levelLabels;

    /// <summary>
    /// Cached after the first lookup: GameObject.Find only returns active objects, so the cached
    /// reference lets labels be shown again after being hidden.
    /// </summary>
    GameObject LevelLabels
    {
        get
        {
            if (levelLabels == null)
                levelLabels = GameObject.Find("Identities");

            return levelLabels;
        }
    }

    private void Awake()
    {
        Instance = this;
    }
	void Start()
    {
        StartCoroutine(LoadManifest());
    }

    IEnumerator LoadManifest()
    {
        TimeController.Game_TimeScale = 0;
        CanvasController.self.INT_InstantInit();
        if (!LevelGenerator.Ready)
        {
            // The init enumerator is pumped by hand, waiting one frame per step.
            var waitc = LevelGenerator.Init();
            while (waitc.MoveNext())
                yield return 0;
        }
            int Notoriety = 0;
        if (LevelInfo.Empty)
        {
            // -1 keeps notoriety at 0; other values are clamped, so 7 becomes 5.
            Notoriety = SimulateNotoriety == -1 ? Notoriety : Mathf.Clamp(SimulateNotoriety, 0, 5);

            if (!string.IsNullOrEmpty(LoadSpecificLevel))
            {
                TextAsset ta = Resources.Load<TextAsset>("LevelGeneration/TutorialLevels/" + LoadSpecificLevel);
                if (ta)
                {
                    LevelInfo.Manifest = LevelGenerator.LevelInstanceData.Deserialize(Json.Deserialize(ta.text) as IDictionary);
                }
            }
            // Reached when no specific level was named or its resource did not yield a manifest.
            if (LevelInfo.Empty)
            {
                // The initializer runs after the constructor, so the Difficulty derived from
                // experience is replaced: by 0 when SimulateDifficulty is -1, else by that value.
                LevelGenerationOptions opt = new LevelGenerationOptions(SimulateExperience == -1 ? PersistantPlayerData.Experience : SimulateExperience)
                {
                    Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue),
                    Difficulty = SimulateDifficulty == -1 ? 0 : SimulateDifficulty,
                    LandID = LandID.ToString()
                };
                bool success = false;
                // Each failed attempt draws a new seed and generates again; the manifest from the
                // callback decides success.
                while (!success)
                {
                    var genWait = LevelGenerator.GenerateAsync(opt, (d) => LevelInfo.Manifest = d);
                    while (genWait.MoveNext())
                        yield return 0;
                    success = !LevelInfo.Manifest.HasError;
                    if (!success)
                        opt.Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                }
                LevelInfo.opt = opt;
            }
        }
        else
        {
            // A manifest supplied from outside takes its notoriety from its land.
            Notoriety = NotorietyManager.GetNoteriety(LevelInfo.Manifest.LandID);
        }

        yield return 0;
        LevelLoadMenuController.active.UpdateProgress(0);

        Debug.Log("Begin Async Load");

        // Advances the loader up to five steps per frame. Float values are progress reports and
        // are not yielded; anything else is handed to Unity. Every step counts toward the batch,
        // yielded or not.
        int actionsPerCycle = 5;
        int apc = 0;
        var wait = LevelGenerator.LoadFromManifestAsync(LevelInfo.Manifest, Notoriety);
        while (wait.MoveNext())
        {
            apc++;
            if (wait.Current is float)
            {
                LevelLoadMenuController.active.UpdateProgress((float)wait.Current);
            }
            else
            {
                yield return wait.Current;
            }
            if (apc >= actionsPerCycle)
            {
                yield return 0;
                apc = 0;
            }
        }
        if (CubMap)
        {
            // Includes inactive children.
            var CubSLight = CubMap.GetComponentsInChildren<VertexColorSub>(true);
            for (int i = 0; i < CubSLight.Length; i++)
            {
                CubSLight[i].UpdateEditor();
            }
        }
        LevelLoadMenuController.active.UpdateProgress(1);

        initialized = true;

        RenderSettings.ambientLight = LevelInfo.isNight ? nightAmbient : dayAmbient;
        ToggleLevelLabels(false);

        if(PassiveData.Instance == null)
        {
            PassiveData.Instance = new PassiveData();            
        }

        PassiveData.Instance.BeginRecord();

        yield return null;
    }


    // Update is called once per frame
    void Update ()
    {
    }

    public void RemoveLevelFromList()
    {
        ClearStaticData();
    }

    public void ClearStaticData()
    {
        LevelInfo.Manifest = null;
        LevelInfo.opt = null;
        SilenceVolume.ClearSubbedData();
    }

    public void ToggleLevelLabels(bool toggleOn)
    {
        LevelLabels.SetActive(toggleOn);
    }
}
