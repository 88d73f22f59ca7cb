/*
 * Serializable profile shape that JsonUtility writes and reads. The constructors ensure playerInfo
 * exists and that all counters start at zero with a default name.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerData
{
    public PlayerInfo playerInfo;

    public PlayerData()
    {
        playerInfo = new PlayerInfo();
    }
}

[Serializable]
public class PlayerInfo
{
    public string name;

    public int score10x10;
    public int score8x8;

    /// <summary>
    /// The win fields hold points, three per win, rather than win counts.
    /// </summary>
    public int winAIGetScore;
    public int loseAIGetScore;

    public int winAIKiller;
    public int loseAIKiller;

    public PlayerInfo()
    {
        name = "Noname";

        score10x10 = 0;
        score8x8 = 0;

        winAIGetScore = 0;
        loseAIGetScore = 0;

        winAIKiller = 0;
        loseAIKiller = 0;
    }
}
