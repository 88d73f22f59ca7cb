/*
 * Keeps the player's name: Start fills the name field from the saved nickname. ApplyUserIdAndConnect
 * saves a typed name under NickName (ChatConnect reads it there), makes it the Photon player name
 * and connects to the game server unless already connected.
 */
using UnityEngine;
using UnityEngine.UI;

public class RpsDemoConnect : MonoBehaviour
{
    public static RpsDemoConnect Instance;

    public InputField InputField;

    private const string NickNamePlayerPrefsKey = "NickName";
    private const string GameVersion = "1.0";

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        string prefsName = PlayerPrefs.GetString(NickNamePlayerPrefsKey);
        if (InputField != null && !string.IsNullOrEmpty(prefsName))
        {
            InputField.text = prefsName;
        }
    }

    public void ApplyUserIdAndConnect()
    {
        if (InputField != null && !string.IsNullOrEmpty(InputField.text))
        {
            PlayerPrefs.SetString(NickNamePlayerPrefsKey, InputField.text);
            PhotonNetwork.playerName = InputField.text;
        }

        if (!PhotonNetwork.connected)
        {
            PhotonNetwork.ConnectUsingSettings(GameVersion);
        }
    }
}
