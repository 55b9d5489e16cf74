using System.Collections.Generic;
using P31;
using UnityEngine;

/// <summary>
/// Exposes saved player values as static properties over SaveData keys, with each getter supplying
/// a default when the key is absent. The currency setters and AddToExperience set MarkForSave,
/// while the other setters only write the value.
/// </summary>
public static class PersistantPlayerData
{
    public static int HardTotal
    {
        get
        {
            return SaveData.Get("hardtotal", 100);
        }
        set
        {
            SaveData.Set("hardtotal", value);
            SaveData.MarkForSave = true;
        }
    }

    public static int SoftTotal
    {
        get
        {
            return SaveData.Get("softtotal", 250);
        }
        set
        {
            SaveData.Set("softtotal", value);
            SaveData.MarkForSave = true;
        }
    }

    public static int Experience
    {
        get
        {
            return SaveData.Get("Experience", 0);
        }
        private set
        {
            SaveData.Set("Experience", value);
        }
    }

    public static List<LG_V3.LevelGenerationDependanies> AddToExperience(int exp)
    {
        // Unlocks are compared before and after the gain, and clearing bits that were already set
        // leaves only newly reached flags, e.g. 0b0011 to 0b0111 leaves 0b0100.
        LG_V3.LevelGenerationDependanies currentFlags = SelleTra.DependanciesAt(Experience);
        Experience += exp;
        LG_V3.LevelGenerationDependanies newFlags = SelleTra.DependanciesAt(Experience);
        newFlags &= ~currentFlags;
        // for each set bit in flags that wasn't set bit in otherFlags
        List<LG_V3.LevelGenerationDependanies> newlyAdded = new List<LG_V3.LevelGenerationDependanies>(32);
        for(int i = 0; i < 32; i++)
        {
            // Each of the 32 bit positions is tested, and every set bit is returned as its own
            // single-flag value.
            if((newFlags & unchecked((LG_V3.LevelGenerationDependanies)(1 << i))) == (unchecked((LG_V3.LevelGenerationDependanies)(1 << i)))) // if bit i is set
            {
                newlyAdded.Add(unchecked((LG_V3.LevelGenerationDependanies)(1 << i))); // add this singular flag to return list
            }
        }

        SaveData.MarkForSave = true;
        return newlyAdded;
    }

    public static int TribeCount
    {
        get
        {
            return SaveData.Get("Pack", 0);
        }
        set
        {
            SaveData.Set("Pack", value);
            // When pack recording is on, every write also submits the new value to the pack
            // leaderboard.
            if(SocialManager.RecordingPackSize)
                SocialManager.SubmitLeaderBoardScore(SocialManager.PackLeaderBoardID, value);
        }
    }

    public static int DaisyPoints
    {
        get
        {
            return SaveData.Get("DaisyPoints", 0);
        }
        set
        {
            SaveData.Set("DaisyPoints", value);
        }
    }
}
