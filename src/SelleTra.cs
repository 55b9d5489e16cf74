/*
 * Holds the static progression tables and the lookups built on them. The static constructor fills
 * the per-level experience thresholds, the unlock thresholds for level-generation dependencies and
 * the tutorial screens. It then copies the unlocks into a list sorted by experience.
 * DependanciesAt walks that sorted list to combine every dependency already reached. GetLevelInfo
 * binary-searches the level thresholds for the level, the progress toward the next level and its
 * threshold, and the remaining methods map difficulty or notoriety to fixed counts and a hero to
 * an ambient colour.
 */
using UnityEngine;
using System.Collections.Generic;
using LG_V3;
using P31RestKit;

public static class SelleTra
{
    static SelleTra()
    {
        // Index i holds the least experience for level i + 1. The values must rise strictly
        // because GetLevelInfo binary-searches them, and the first is 0 so any non-negative
        // experience lands on a level.
        ExperienceToLevel = new int[] {
            0,      //Level 1
            14,     //Level 2
            85,    //Level 3
            215,    //Level 4
            350,    //Level 5
            600,    //Level 6
            900,    //Level 7
            1300,   //Level 8
            1800,   //Level 9
            2400,   //Level 10
            3100,   //Level 11
            3900,   //Level 12
            4800,   //Level 13
            5800,   //Level 14
            6900,   //Level 15
            8100,   //Level 16
            9400,   //Level 17
            10800,  //Level 18
            12300,  //Level 19
            13900,  //Level 20
            15600,  //Level 21
            17400,  //Level 22
            19300,  //Level 23
            21300,  //Level 24
            23400,  //Level 25
            25600,  //Level 26
            27900,  //Level 27
            30300,  //Level 28
            32800,  //Level 29
            35400   //Level 30
        };

        // Entries need not be in experience order, as a sorted copy is built below; the first
        // entry is read directly, so the list cannot be empty.
        LevelUnlockList = new List<LevelUnlocks>()
        {
            new LevelUnlocks(
                250
                , LevelGenerationDependanies.UnlockedTimedCage),
            new LevelUnlocks(
                170
                , LevelGenerationDependanies.UnlockedPitfall),
            new LevelUnlocks(
                400
                , LevelGenerationDependanies.UnlockedBearTrap),
            new LevelUnlocks(
                140
                , LevelGenerationDependanies.UnlockedTrooper),

            new LevelUnlocks(
                900
                , LevelGenerationDependanies.UnlockedCamera),
            new LevelUnlocks(
                500
                , LevelGenerationDependanies.UnlockedGlassCage),
            new LevelUnlocks(
                600
                , LevelGenerationDependanies.UnlockedDog),

            new LevelUnlocks(
                2400
                , LevelGenerationDependanies.UnlockedLockedCage),
            new LevelUnlocks(
                620
                , LevelGenerationDependanies.UnlockedSocksDog),
        };

        TutorialLookup = new List<TutorialUnlockLookup>()
        {
            new TutorialUnlockLookup()
            {
                // Keeps the field defaults: tutorialLevel and cagesNeeded of 0, a Condition that
                // always returns true and SetLevelIfNotCondition of -1.
                screenName = "IntroComic"
            },
            new TutorialUnlockLookup()
            {
                screenName = "AfterFirst",
                tutorialLevel = 100
            },
            new TutorialUnlockLookup()
            {
                screenName = "AfterSecond",
                tutorialLevel = 300
            },
            new TutorialUnlockLookup()
            {
                screenName = "LearnAbility",
                tutorialLevel = 500
            },
            new TutorialUnlockLookup()
            {
                screenName = "TribeCounting",
                tutorialLevel = 1100
            },
            new TutorialUnlockLookup()
            {
                screenName = "TrainAbility",
                Condition = () => { return !CharacterManager.GetInfo(CharacterManager.CharacterID.L1_1).TrainData[1].IsTrained; },
                SetLevelIfNotCondition = 2100,
                tutorialLevel = 2000,
                cagesNeeded = 105
            },
        };

        // Insertion sort with a cursor that walks back when the new threshold is lower than the
        // cursor's and forward otherwise. AddFirst and AddLast move the cursor, while AddAfter and
        // AddBefore leave it on the neighbour. Tracing the list above from 250: 170 goes first,
        // 400 last, 140 first, 900 last, 500 after 400, 600 before 900, 2400 last and 620 after
        // 600, giving 140, 170, 250, 400, 500, 600, 620, 900, 2400.
        SortedUnlockList = new LinkedList<ListSortItem<SelleTra.LevelUnlocks, int>>();
        var iter = SortedUnlockList.AddFirst(new ListSortItem<SelleTra.LevelUnlocks, int>(SelleTra.LevelUnlockList[0], SelleTra.LevelUnlockList[0].Experience));
        for (int i = 1; i < SelleTra.LevelUnlockList.Count; i++)
        {
            // A threshold equal to the cursor's takes the forward branch, which stops at once and
            // inserts before it.
            if (iter.Value.Sorter > SelleTra.LevelUnlockList[i].Experience)
            {
                while (iter != null && iter.Value.Sorter > SelleTra.LevelUnlockList[i].Experience)
                    iter = iter.Previous;
                // The walk ran off the front, so every node is larger and the item becomes the new
                // head.
                if (iter == null)
                {
                    iter = SortedUnlockList.AddFirst(new ListSortItem<SelleTra.LevelUnlocks, int>(SelleTra.LevelUnlockList[i], SelleTra.LevelUnlockList[i].Experience));
                }
                else
                    SortedUnlockList.AddAfter(iter, new ListSortItem<SelleTra.LevelUnlocks, int>(SelleTra.LevelUnlockList[i], SelleTra.LevelUnlockList[i].Experience));
            }
            else
            {
                while (iter != null && iter.Value.Sorter < SelleTra.LevelUnlockList[i].Experience)
                    iter = iter.Next;
                // Running off the end means every node is smaller, so the item becomes the tail.
                if (iter == null)
                    iter = SortedUnlockList.AddLast(new ListSortItem<SelleTra.LevelUnlocks, int>(SelleTra.LevelUnlockList[i], SelleTra.LevelUnlockList[i].Experience));
                else
                    SortedUnlockList.AddBefore(iter, new ListSortItem<SelleTra.LevelUnlocks, int>(SelleTra.LevelUnlockList[i], SelleTra.LevelUnlockList[i].Experience));
            }
        }

    }
    public const int ExperiencePerCage = 7;

    static int[] ExperienceToLevel;
    static List<LevelUnlocks> LevelUnlockList;

    public static List<TutorialUnlockLookup> TutorialLookup;

    /// <summary>
    /// the function to determine if this tutorial to be shown
    /// </summary>
    public delegate bool GetTutBool();

    public class TutorialUnlockLookup
    {
        public string screenName;
        public int tutorialLevel;
        public int cagesNeeded;
        /// <summary>
        /// if this is not set, then the level will not be skipped
        /// </summary>
        public int SetLevelIfNotCondition = -1;
        /// <summary>
        /// if the function returns true, show the tutorial
        /// </summary>
        public GetTutBool Condition = () => { return true; };
    }

    /// <summary>
    /// Pairs an experience threshold with the dependency flags it unlocks; DependanciesAt ORs these
    /// together.
    /// </summary>
    public class LevelUnlocks
    {
        public LevelUnlocks(int E, LevelGenerationDependanies D)
        {
            Experience = E;
            Dependancy = D;
        }
        public int Experience;
        public LevelGenerationDependanies Dependancy;
    }

    static LinkedList<ListSortItem<LevelUnlocks, int>> SortedUnlockList;

    /// <summary>
    /// Relies on SortedUnlockList rising in experience. It ORs the dependency of each entry whose
    /// threshold is at or below Experience and stops at the first higher one. For example, 260
    /// combines UnlockedTrooper, UnlockedPitfall and UnlockedTimedCage from 140, 170 and 250, then
    /// stops at 400.
    /// </summary>
    public static LevelGenerationDependanies DependanciesAt(int Experience)
    {
        LevelGenerationDependanies ret = (LevelGenerationDependanies)0;
        var listIter = SortedUnlockList.First;
        // Below the lowest threshold nothing is unlocked, so an empty set of flags comes back.
        if (listIter.Value.Sorter > Experience)
        {
            return (LevelGenerationDependanies)0;
        }
        else
        {
            while (listIter != null && listIter.Value.Sorter <= Experience)
            {
                ret |= listIter.Value.Object.Dependancy;
                listIter = listIter.Next;
            }
        }

        return ret;
    }
    /// <summary>
    /// Get the amount of enemies for the level, based on the difficulty level
    /// </summary>
    public static int EnemyCount(int diff)
    {
        // Difficulty 1 to 9 gives 3 to 9 enemies; any other value, including 0 and negatives,
        // gives 100.
        switch (diff)
        {
            case 1: return 3;
            case 2: return 4;
            case 3: return 5;
            case 4: return 5;
            case 5: return 6;
            case 6: return 8;
            case 7: return 8;
            case 8: return 9;
            case 9: return 9;
            default: return 100;
        }
    }
    /// <summary>
    /// Gets the amount of smashables types that should be in the level
    /// </summary>
    public static int RockCount(int diff)
    {
        // Any difficulty outside 1 to 9, including 0, falls to the largest count, 4.
        switch (diff)
        {
            case 1:
            case 2: return 1;
            case 3:
            case 4:
            case 5: return 2;
            case 6:
            case 7:
            case 8:
            case 9: return 3;
            default: return 4;
        }
    }
    /// <summary>
    /// Determines how many breakables will be in the perk/free mode level for a given notoriety
    /// </summary>
    public static int CrystalCount(int notoriety)
    {
        // Only notoriety 1 to 5 yields breakables; 0, anything above 5 and negatives give none.
        switch (notoriety)
        {
            case 0: return 0;

            case 1: return 1;
            case 2:
            case 3:
                return 2;
            case 4:
            case 5:
                return 3;

            default: return 0;
        }
    }
    /// <summary>
    /// Gets the amount of critters to start with in the level, based on the difficulty level
    /// </summary>
    public static int CritterCount(int diff)
    {
        // Counts level off at 8 from difficulty 5; values outside 1 to 9 fall back to 3, the same
        // as difficulty 1.
        switch (diff)
        {
            case 1: return 3;
            case 2: return 5;
            case 3: return 6;
            case 4: return 7;
            case 5: return 8;
            case 6: return 8;
            case 7: return 8;
            case 8: return 8;
            case 9: return 8;
            default: return 3;
        }
    }
    /// <summary>
    /// Makes an ambient color for the level, based on the hero in play, and the time of day
    /// </summary>
    public static Vector4 GetAmbient(int heroID, bool isDay)
    {  
        // Components are on a 0 to 255 scale; only hero 0 gets a separate night colour, and every
        // other hero gets the day value both day and night.
        switch(heroID)
        {
            case 0: return isDay ? new Vector4(158f, 158f, 158f, 255f) : new Vector4(70f, 101f, 229f, 255f);
            default: return new Vector4(158f, 158f, 158f, 255f);
        }
    }
    
    public static int GetLevel(int Exp = -1)
    {
        // -1 is a sentinel for reading the stored experience, so an actual value of -1 cannot be
        // passed through.
        if (Exp == -1)
        Exp = PersistantPlayerData.Experience;
        int lvl, nextLevelExp;
        float percentToLevel;
        GetLevelInfo(Exp, out lvl, out percentToLevel, out nextLevelExp);
        return lvl;
    }
    public static void GetLevelInfo(int Experience, out int Level, out float percentTillNext, out int nextLevelExp)
    {
        // BinarySearch returns the index on an exact match, else the complement of the first
        // larger index, so ~Level - 1 is the last threshold not above Experience. For 100, 215 at
        // index 3 is first larger, so Level becomes 2, progress is (100 - 85) / (215 - 85), about
        // 0.115, and next is 215. For 14, the exact hit gives index 1, progress 0 and next 85.
        Level = System.Array.BinarySearch(ExperienceToLevel, Experience);
        if (Level < 0)
        {
            Level = ~Level - 1;
        }
        // At the last entry there is no next threshold, so progress is held at 1 and nextLevelExp
        // repeats the top threshold, 35400.
        if (Level >= ExperienceToLevel.Length - 1)
            percentTillNext = 1;
        else
            percentTillNext = ((float)Experience - ExperienceToLevel[Level]) / (ExperienceToLevel[Level + 1] - ExperienceToLevel[Level]);
        nextLevelExp = ExperienceToLevel[Mathf.Min(ExperienceToLevel.Length - 1, Level + 1)];
        // Turns the zero-based index into a level number, so 100 experience reports level 3.
        Level++;
    }
}
