using UnityEngine;

public static class AnalyticsManager
{
    private static GoogleAnalyticsV4 ga;
    private static GoogleAnalyticsV4 GA
    {
        get
        {
            if (ga == null)
            {
                // Created lazily on first use and kept across scene loads. The helper component
                // gets pause and quit callbacks so totals are saved then.
                ga = MonoBehaviour.Instantiate(Resources.Load<GameObject>("GAv4")).GetComponent<GoogleAnalyticsV4>();
                UnityEngine.Object.DontDestroyOnLoad(ga);
                ga.gameObject.AddComponent<AnalyticsHelper>();
            }
            return ga;
        }
        set
        {
            ga = value;
        }
    }

    public static void Init()
    {
        OnScreenDebug.Log("Analytics Manager being INIT");
        // The session starts before the saved totals are loaded.
        GA.StartSession();
        VarInit();
        OnScreenDebug.Log("Analytics Manager INIT Complete?");
    }

    #region Log
    ////All logging are now routed through the analytics manager. Setting a standard identifier for internal logging in this Class is nice for searching for where analytibreaks are occuring. As well as allowing our code to verify that we called this and in case we ever want to move to another service/write custom functions that would not be as easy if transcoding at most places where we logged before.
    public static void LogMoneyPurchase(string packageLookup)
    {
        OnScreenDebug.Log("Logging Purchase of Crystals " + packageLookup);
        //Below tracks the purchase of packages from the Crystal Store
        string lookup = StoreManager.AnalyticsLookup[packageLookup] + "_" + GenerateTransactionID();
        // Index 1 of the PurchaseInfo entry is used as the price, both for the item and for the
        // transaction revenue.
        GA.LogItem(lookup, packageLookup, StoreManager.GetProductInfo(packageLookup), "Crystals", StoreManager.PurchaseInfo[packageLookup][1], 1);
        GA.LogTransaction(lookup, "Crystal Store", StoreManager.PurchaseInfo[packageLookup][1], 0, 0);
        // Sent immediately rather than left for the next scheduled dispatch.
        GA.DispatchHits();
    }

    public static void LogGamePurchase(string purchase, int cost, string context = "In-Game Store", bool hardPurchase = true)
    {
        string soft_hard = hardPurchase ? "Crystals" : "Bones";
        OnScreenDebug.Log("Logging Purchase using " + cost + " " + soft_hard + " to buy " + purchase + " through " + context);
        GA.LogEvent(context, soft_hard + "Purchase", purchase, cost);
    }

    public static void LogAdPurchase()
    {
        GA.LogEvent("Ad Purchase", "Ad Watched", "Ad Purchase", 1);
    }

    public static void LogEvent(string category, string action, string label, long value = 1)
    {
        OnScreenDebug.Log("Logging action " + action + " of " + label + " : " + value + " through " + category);
        GA.LogEvent(category, action, label, value);
    }

    /// <summary>
    /// Code modified slightly based on http://forum.unity3d.com/threads/check-every-second-for-array-duplicates.161610/#post-1446039
    /// Generates a Transaction ID with no repeats by using time and a Random.
    /// </summary>
    /// <returns></returns>
    public static string GenerateTransactionID()
    {
        // Combines the UTC time with a random integer so that two purchases logged at the same
        // moment get different IDs.
        return System.DateTime.UtcNow.ToString() + "_" + Random.Range(System.Int32.MinValue, System.Int32.MaxValue);
    }
    #endregion

    #region Events
    private static int lastLevel = -1;
    private static int levelsPlayed = -1;
    private static int savesActivated = -1;
    private static float savedTimeSinceStart = -1;
    private static float levelUpLast = -1;

    private static void VarInit()
    {
        lastLevel = SelleTra.GetLevel(PersistantPlayerData.Experience);
        levelsPlayed = SaveData.Get<int>("LevelsPlayedTotal", 0);
        savedTimeSinceStart = (float)SaveData.Get<double>("TimeSinceStart", 0);
        levelUpLast = (float)SaveData.Get<double>("LastLevelUpTime", 0);
    }

    public static void OnFinish(bool finishing)
    {
        // Reading through the properties loads any value still unloaded, so a -1 sentinel is never
        // written to save data.
        SaveData.Set("LevelsPlayedTotal", LevelsPlayed);
        SaveData.Set("TimeSinceStart", TimeSinceStart);
        // -1 means no level-up time was ever loaded; it is stored as 0 so the per-level timer
        // starts from the beginning of play.
        SaveData.Set("LastLevelUpTime", levelUpLast != -1 ? levelUpLast : 0);
        SaveData.Set("SavesActivatedTotal", SavesActivated);
        SaveData.ForceSave();
        // Pausing only saves the totals; the session length event is sent just on quit.
        if (finishing)
        {
            LogEvent("Game State", "Play Session", "Timer", (long)Time.time);
        }
    }
    //LevelsPlayed Total counts total levels played... or at least levels passed... XD
    public static int LevelsPlayed
    {
        get
        {
            // -1 marks "not loaded yet", letting the count be read before Init has run.
            if (levelsPlayed == -1)
            {
                levelsPlayed = SaveData.Get<int>("LevelsPlayedTotal", 0);
            }
            return levelsPlayed;
        }
        set
        {
            // Only increases are stored and logged; setting an equal or lower value is ignored, so
            // the total never goes down.
            if (levelsPlayed < value)
            {
                levelsPlayed = value;
                LogEvent("Level State", "Level Complete Count", "Timer", (long)value);
            }
        }
    }
    public static int SavesActivated
    {
        get
        {
            if (savesActivated == -1)
            {
                savesActivated = SaveData.Get<int>("SavesActivatedTotal", 0);
            }
            return savesActivated;
        }
        set
        {
            if (savesActivated < value)
            {
                savesActivated = value;
                LogEvent("In-Game Purchase", "Save Point Total", "BonesPurchase", (long)value);
            }
        }
    }
    public static float TimeSinceStart
    {
        get
        {
            if (savedTimeSinceStart == -1)
            {
                savedTimeSinceStart = (float)SaveData.Get<double>("TimeSinceStart", 0);
            }
            // Adds the play time of this run to the total restored from previous runs. Example:
            // 500s saved plus Time.time 40 gives 540.
            return savedTimeSinceStart + Time.time;
        }
    }

    public static void LevelUpCheck()
    {
        int curLevel = SelleTra.GetLevel(PersistantPlayerData.Experience);
        // lastLevel is seeded from current experience in VarInit, so levels already held at start
        // are not reported again; only gains made after Init log events.
        if (curLevel > lastLevel)
        {
            lastLevel = curLevel;
            LogEvent("Level Up", "Full Time To Level " + curLevel, "Timer", (long)TimeSinceStart);
            // Time since the previous level-up. levelUpLast is restored from save (0 if never
            // set), so the first level-up of a fresh install reports the same value as the full
            // time. Example: last level-up at 300s total, now 420s, logs 120.
            LogEvent("Level Up", "Per Time to Level " + curLevel, "Timer", (long)(TimeSinceStart - levelUpLast));
            levelUpLast = TimeSinceStart;
        }
    }
    #endregion
}

public class AnalyticsHelper : MonoBehaviour
{
    private void OnApplicationQuit()
    {
        AnalyticsManager.OnFinish(true);
    }

    private void OnApplicationPause()
    {
        AnalyticsManager.OnFinish(false);
    }
}
