/*
 * Maps a player's stored progress to a medal tier by scanning the configured medal records against
 * one threshold column per play mode. GetConfigByMode reads the current value from DataManager's
 * player info and sends it to the matching threshold scan. GetListScoreByMode returns the raw
 * thresholds of one column, one entry per record, in record order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfigMedal : BYDataTable<ConfigMedalData>
{
    public ConfigMedal()
    {
    }

    /// <summary>
    /// Keeps the last record, in records order, whose 10x10 threshold is at or below the score, or
    /// null if none is. With thresholds 0, 100 and 300 in that order, a score of 250 returns the
    /// 100 record.
    /// </summary>
    public ConfigMedalData GetConfigByScore10x10(int score)
    {
        ConfigMedalData data = null;
        foreach (ConfigMedalData item in records)
        {
            if (item.score10x10 <= score)
            {
                data = item;
            }
        }
        return data;
    }

    public ConfigMedalData GetConfigByScore8x8(int score)
    {
        ConfigMedalData data = null;
        foreach (ConfigMedalData item in records)
        {
            if (item.score8x8 <= score)
            {
                data = item;
            }
        }
        return data;
    }

    /// <summary>
    /// Uses the same last-match scan as the score lookups, but compares against the AI score-mode
    /// win points, which DataManager raises by 3 per win.
    /// </summary>
    public ConfigMedalData GetConfigByWinGetScore(int countWin)
    {
        ConfigMedalData data = null;
        foreach (ConfigMedalData item in records)
        {
            if (item.winGetScore <= countWin)
            {
                data = item;
            }
        }
        return data;
    }

    public ConfigMedalData GetConfigByWinKiller(int countWin)
    {
        ConfigMedalData data = null;
        foreach (ConfigMedalData item in records)
        {
            if (item.winKiller <= countWin)
            {
                data = item;
            }
        }
        return data;
    }

    public ConfigMedalData GetConfigByMode(ePlayMode playMode)
    {
        ConfigMedalData data = null;
        // Modes other than the four listed leave data null.
        switch (playMode)
        {
            case ePlayMode.OFFLINE_10x10:
                data = GetConfigByScore10x10(DataManager.instance.P_PlayerData.playerInfo.score10x10);
                break;
            case ePlayMode.OFFLINE_8x8:
                data = GetConfigByScore8x8(DataManager.instance.P_PlayerData.playerInfo.score8x8);
                break;
            case ePlayMode.AI_SCORE:
                data = GetConfigByWinGetScore(DataManager.instance.P_PlayerData.playerInfo.winAIGetScore);
                break;
            case ePlayMode.AI_KILL:
                data = GetConfigByWinKiller(DataManager.instance.P_PlayerData.playerInfo.winAIKiller);
                break;
        }
        return data;
    }

    public List<int> GetListScoreByMode(ePlayMode playMode)
    {
        List<int> list = new List<int>();
        foreach (ConfigMedalData item in records)
        {
            int threshold = 0;
            // For any other mode the record still adds a 0, so the list length always equals the
            // record count.
            switch (playMode)
            {
                case ePlayMode.OFFLINE_10x10:
                    threshold = item.score10x10;
                    break;
                case ePlayMode.OFFLINE_8x8:
                    threshold = item.score8x8;
                    break;
                case ePlayMode.AI_SCORE:
                    threshold = item.winGetScore;
                    break;
                case ePlayMode.AI_KILL:
                    threshold = item.winKiller;
                    break;
            }
            list.Add(threshold);
        }
        return list;
    }

    /// <summary>
    /// On duplicate ids the last matching record is returned, and null comes back when the id is
    /// absent.
    /// </summary>
    public ConfigMedalData GetConfigById(int id)
    {
        ConfigMedalData data = null;
        foreach (ConfigMedalData item in records)
        {
            if (item.id == id)
            {
                data = item;
            }
        }
        return data;
    }
}
