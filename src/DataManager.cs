/*
 * Holds the single saved player profile and keeps it as one JSON string in PlayerPrefs. Awake
 * publishes the instance, InitData loads or creates the profile, and every counter or score change
 * below rewrites the whole profile through SaveData. The profile is null until InitData has run,
 * so the mutators and ConfigMedal.GetConfigByMode depend on it having run first.
 */
using System;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    public static DataManager instance;

    private PlayerData playerData;
    private const string KEY_DATA = "KEY_DATA";

    public DataManager() { }

    public PlayerData P_PlayerData { get => playerData; private set => playerData = value; }

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// A new profile gets a random GUID as its name and is not written until the first change. The
    /// callback runs after either branch.
    /// </summary>
    public void InitData(Action callBack = null)
    {
        if (PlayerPrefs.HasKey(KEY_DATA))
        {
            var data = PlayerPrefs.GetString(KEY_DATA);
            this.playerData = JsonUtility.FromJson<PlayerData>(data);
        }
        else
        {
            playerData = new PlayerData();
            playerData.playerInfo.name = Guid.NewGuid().ToString();
        }

        callBack?.Invoke();
    }

    public void AddWinAIGetScore()
    {
        P_PlayerData.playerInfo.winAIGetScore += 3;
        SaveData();
    }

    public void AddLoseAIGetScore()
    {
        P_PlayerData.playerInfo.loseAIGetScore += 1;
        SaveData();
    }

    /// <summary>
    /// Removes one win's worth of points and clamps at zero, so 2 points become 0, not -1.
    /// </summary>
    public void SubPointSurrenderGetScore()
    {
        P_PlayerData.playerInfo.winAIGetScore -= 3;
        if (P_PlayerData.playerInfo.winAIGetScore < 0)
        {
            P_PlayerData.playerInfo.winAIGetScore = 0;
        }
        SaveData();
    }

    public void AddWinAIKiller()
    {
        P_PlayerData.playerInfo.winAIKiller += 3;
        SaveData();
    }

    public void AddLoseAIKiller()
    {
        P_PlayerData.playerInfo.loseAIKiller += 1;
        SaveData();
    }

    public void SubPointSurrenderKiller()
    {
        P_PlayerData.playerInfo.winAIKiller -= 3;
        if (P_PlayerData.playerInfo.winAIKiller < 0)
        {
            P_PlayerData.playerInfo.winAIKiller = 0;
        }
        SaveData();
    }

    /// <summary>
    /// Overwrites the stored score whether it is higher or lower.
    /// </summary>
    public void SaveScore10x10(int score)
    {
        P_PlayerData.playerInfo.score10x10 = score;
        SaveData();
    }

    public void SaveScore8x8(int score)
    {
        P_PlayerData.playerInfo.score8x8 = score;
        SaveData();
    }

    private void SaveData()
    {
        var json = JsonUtility.ToJson(P_PlayerData);
        PlayerPrefs.SetString(KEY_DATA, json);
    }
}
