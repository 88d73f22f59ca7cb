/*
 * The player's local settings, each kept in PlayerPrefs under its own key: the chosen background
 * theme, whether a game was played and the tutorial done, and the rating schedule (games played
 * since the last rating prompt, and the count that shows it next; -1 once the player rated).
 */
using UnityEngine;

public class LocalPlayerProfile
{
    private static LocalPlayerProfile _instance = null;
    public static LocalPlayerProfile Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LocalPlayerProfile();
            }
            return _instance;
        }
    }

    private const string KEY_CURRENT_MAP = "CurrentMap";
    private const string KEY_FIRST_PLAY = "FirstPlay";
    private const string KEY_DONE_TUTORIAL = "DoneTutorial";
    private const string KEY_PLAY_COUNT = "PlayCount";
    private const string KEY_NEXT_RATE = "NextRate";

    public int CurrentMap
    {
        get { return PlayerPrefs.GetInt(KEY_CURRENT_MAP, 0); }
        set { PlayerPrefs.SetInt(KEY_CURRENT_MAP, value); }
    }

    public bool FirstPlay
    {
        get { return PlayerPrefs.GetInt(KEY_FIRST_PLAY, 0) == 1; }
        set { PlayerPrefs.SetInt(KEY_FIRST_PLAY, value ? 1 : 0); }
    }

    public bool DoneTutorial
    {
        get { return PlayerPrefs.GetInt(KEY_DONE_TUTORIAL, 0) == 1; }
        set { PlayerPrefs.SetInt(KEY_DONE_TUTORIAL, value ? 1 : 0); }
    }

    public int PlayCount
    {
        get { return PlayerPrefs.GetInt(KEY_PLAY_COUNT, 0); }
        set { PlayerPrefs.SetInt(KEY_PLAY_COUNT, value); }
    }

    /// <summary>
    /// The play count at which the rating screen shows; -1 means never again.
    /// </summary>
    public int NextRate
    {
        get { return PlayerPrefs.GetInt(KEY_NEXT_RATE, 3); }
        set { PlayerPrefs.SetInt(KEY_NEXT_RATE, value); }
    }

    public bool CheckCanShowRating()
    {
        return NextRate != -1 && PlayCount >= NextRate;
    }
}
