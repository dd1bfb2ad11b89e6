/*
 * Builds and saves one adventure as a list of (back id, level id) pairs plus one additional-task
 * save string per level, sized by CommonFunctions.GetLevelsInAdventureCount. Init first tries to
 * rebuild each list from the user flags "adventure_levels" and "adventure_tasks". It generates
 * fresh random data only for a list that fails to restore. Generated data goes straight back to
 * those flags as underscore-joined strings, which the restore methods split again and accept only
 * when the piece count matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdventureInfo
{
    /// <summary>
    /// Key is the back id and Value the level id; GenerateLevels keeps pairs unique and never puts
    /// the same back id in two neighbouring entries.
    /// </summary>
    public List<KeyValuePair<int, int>> m_adventureLevels;
    public List<string> m_levelAdditionalTasksInfo;
    /// <summary>
    /// Starts at 2*24*60*60 = 172800 and is replaced by the saved "adventure_time_left" value only
    /// when the levels restore from save.
    /// </summary>
    public float m_activeTimeLeft = 2 * 24 * 60 * 60f;
    public void Init()
    {
        // Both lists must exist before the restore methods run, because those methods append to
        // them rather than creating them.
        m_adventureLevels = new List<KeyValuePair<int, int>>();
        m_levelAdditionalTasksInfo = new List<string>();
        // Levels and tasks restore independently, so valid saved tasks are kept even when the
        // levels are regenerated, and the other way round.
        if (!TryRestoreLevelsIdFromSave())
        {
            GenerateLevels();
            if (CommonFunctions.IsAllLevelsCompleted())
            {
                Globals.gGameApp.User.SetFlag("was_adv_tutor", "");
            }
        }

        if (!TryRestoreTasksFromSave())
        {
            GenerateTasks();
        }
    }
    void GenerateTasks()
    {
        m_levelAdditionalTasksInfo = new List<string>();
        string saveStr = "";
        // One task per level; the current list count doubles as the level index passed to
        // LevelAdditionalTask.Init.
        while (m_levelAdditionalTasksInfo.Count < CommonFunctions.GetLevelsInAdventureCount())
        {
            LevelAdditionalTask levelTask = new LevelAdditionalTask();

            int levelsInAdventureCount = CommonFunctions.GetLevelsInAdventureCount();
            // Type follows position. With 9 levels the thirds fall at 3 and 6: indices 0-2 get 2;
            // indices 3-6 alternate on the parity of 3 - index, giving 3,2,3,2 (C# % keeps the
            // sign, so -1 % 2 is -1, not 0); indices 7-8 get 3.
            int type = 2;
            if (m_levelAdditionalTasksInfo.Count >= levelsInAdventureCount / 3 && m_levelAdditionalTasksInfo.Count <= 2 * levelsInAdventureCount / 3)
            {
                int levells = levelsInAdventureCount / 3 - m_levelAdditionalTasksInfo.Count;
                if (levells % 2 == 0)
                {
                    type = 3;
                }
                else
                {
                    type = 2;
                }
            }
            else if (m_levelAdditionalTasksInfo.Count >= 2 * levelsInAdventureCount / 3)
            {
                type = 3;
            }
            levelTask.Init(type, m_levelAdditionalTasksInfo.Count);
            string additionalTask = levelTask.BuildSaveString();
            m_levelAdditionalTasksInfo.Add(additionalTask);
            if (saveStr.Length > 0)
            {
                saveStr += "_";
            }
            saveStr += additionalTask;
        }
        Globals.gGameApp.User.SetFlag("adventure_tasks", saveStr);
    }
    void GenerateLevels()
    {
        m_adventureLevels = new List<KeyValuePair<int, int>>();
        string saveStr = "";
        int levelCount = CommonFunctions.GetLevelsInAdventureCount();
        // Back ids are drawn from minBackId to maxBackId inclusive. The two checks below keep that
        // range non-empty: a maximum of 3 gives 2..3, and a maximum of 2 or less falls back to
        // 1..2.
        int minBackId = 3;
        int maxBackId = CommonFunctions.GetMaxAvailableBackId();
        while (m_adventureLevels.Count < levelCount)
        {
            if (minBackId >= maxBackId)
            {
                minBackId = maxBackId - 1;
            }
            if (minBackId <= 1)
            {
                CommonFunctions.myassert(false, "ADVENTURE RANDOM ERROR 1");
                minBackId = 1;
                maxBackId = 2;
            }
            // Integer Random.Range excludes its upper bound, hence the +1 so that maxBackId can be
            // drawn.
            int backId = UnityEngine.Random.Range(minBackId, maxBackId + 1);
            // For entry index n the draw is n-2..n+1, then clamped to 1..20. Index 0 draws -2..1
            // and always becomes 1; index 5 draws 3..6.
            int levelId = UnityEngine.Random.Range(m_adventureLevels.Count - 2, m_adventureLevels.Count + 2);
            if (levelId <= 1)
            {
                levelId = 1;
            }
            if (levelId >= 20)
            {
                levelId = 20;
            }
            // A rejected draw just loops again, so a pair is added only when it is new and its
            // back id differs from the previous entry's.
            if (IsHaveLevel(backId, levelId))
            {
                continue;
            }
            if (m_adventureLevels.Count > 0)
            {
                if (m_adventureLevels[m_adventureLevels.Count - 1].Key == backId)
                {
                    continue;
                }
            }

            m_adventureLevels.Add(new KeyValuePair<int, int>(backId, levelId));
            if (saveStr.Length > 0)
            {
                saveStr += "_";
            }
            // Pairs are written as back_level and all joined by '_', e.g. "4_1_7_2", which is why
            // restoring expects twice the level count of pieces.
            saveStr += backId.ToString() + "_";
            saveStr += levelId.ToString();

        }
        Globals.gGameApp.User.SetFlag("adventure_levels", saveStr);
    }
    bool TryRestoreTasksFromSave()
    {
        string savedStr = Globals.gGameApp.User.GetFlag("adventure_tasks");
        // Tasks are accepted only when the split yields exactly one piece per level; anything else
        // makes Init regenerate them.
        string[] savedTasks = savedStr.Split('_');
        if (savedTasks.Length == CommonFunctions.GetLevelsInAdventureCount())
        {
            for (int i = 0; i < savedTasks.Length; i++)
            {
                m_levelAdditionalTasksInfo.Add(savedTasks[i]);
            }
            return true;
        }
        return false;
    }
    bool TryRestoreLevelsIdFromSave()
    {
        string savedStr = Globals.gGameApp.User.GetFlag("adventure_levels");
        string[] savedIds = savedStr.Split('_');
        if (savedIds.Length == CommonFunctions.GetLevelsInAdventureCount() * 2)
        {
            // The time left is read before the ids are parsed, so it is overwritten even if
            // parsing fails later.
            m_activeTimeLeft = Globals.gGameApp.User.GetIntFlag("adventure_time_left", 0);
            for (int i = 0; i < savedIds.Length; i += 2)
            {
                int backId = 0;
                int levelId = 0;
                bool backIdParsed = Int32.TryParse(savedIds[i], out backId);
                bool levelIdParsed = Int32.TryParse(savedIds[i + 1], out levelId);
                m_adventureLevels.Add(new KeyValuePair<int, int>(backId, levelId));
                // On any unparsable piece the partly filled list is dropped and false is returned,
                // so Init falls back to GenerateLevels.
                if (!backIdParsed || !levelIdParsed)
                {
                    CommonFunctions.myassert(false, "CAN'T RESTORE levels from save");
                    m_adventureLevels = new List<KeyValuePair<int, int>>();
                    return false;
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Linear search for an exact (back id, level id) pair among the entries added so far.
    /// </summary>
    bool IsHaveLevel(int backId, int levelId)
    {
        if (m_adventureLevels == null)
        {
            CommonFunctions.myassert(false, "ADVENTURE RANDOM LOGIC ERROR 1");
            return false;
        }
        for (int i = 0; i < m_adventureLevels.Count; i++)
        {
            if (m_adventureLevels[i].Key == backId)
            {
                if (m_adventureLevels[i].Value == levelId)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
