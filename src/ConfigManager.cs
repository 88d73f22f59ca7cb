/*
 * Holds the game's data tables, read once, on first use, from the JSON files in Resources:
 * ConfigMedal (the five medal tiers) and ConfigName (the computer opponents' names and ids).
 */
using UnityEngine;

public class ConfigManager
{
    public static ConfigMedal configMedal;
    public static ConfigName configName;

    static ConfigManager()
    {
        configMedal = JsonUtility.FromJson<ConfigMedal>(Resources.Load<TextAsset>("ConfigMedal").text);
        configName = JsonUtility.FromJson<ConfigName>(Resources.Load<TextAsset>("ConfigName").text);
    }
}
