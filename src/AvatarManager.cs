/*
 * Keeps the player's avatar texture and the opponent's avatar texture, and copies each into its
 * own list of UI images. On Awake it loads ten built-in textures keyed avatar_1 to avatar_10. It
 * then restores the saved choice from PlayerPrefs, where a stored profile picture (base64 PNG)
 * takes precedence over the built-in pick, and builds the selection panel from the same
 * dictionary. The panel tracks one selected entry, and OK saves that entry's key and makes it the
 * current avatar. The opponent images are filled either from a random computer profile or, online,
 * from the other player's room property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AvatarManager : MonoBehaviour
{
    /// <summary>
    /// Keys run from avatar_1 to avatar_10. The same keys are saved in PlayerPrefs and read from
    /// room properties, so the indexer throws KeyNotFoundException for any stored key outside that
    /// set.
    /// </summary>
    public Dictionary<string, Texture2D> m_dicTexture = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Holds either the built-in m_avatarLocal or a decoded profile picture, and comparing it with
    /// m_avatarLocal tells the two cases apart.
    /// </summary>
    private Texture2D m_currentAvatar;
    /// <summary>
    /// Used both for computer opponents and for the remote player in online rooms.
    /// </summary>
    private Texture2D m_avatarAI;
    private Texture2D m_avatarLocal;

    private const string AVATAR_FB = "AvatarFB";
    private const string AVATAR_LOCAL = "AvatarLocal";
    private const string URL_FB = "Url_FB";

    [SerializeField] AvatarEntry avatarEntryPrefab;
    [SerializeField] Transform m_avatarContainer;
    [SerializeField] List<RawImage> m_listPlayerAvatar;
    [SerializeField] List<RawImage> m_listAIAvatar;

    AvatarEntry m_currentSelect;

    private static AvatarManager _instance = null;
    public static AvatarManager Instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        // The instance is assigned before the loads. LoadAllAvatar must run before InitPanel,
        // because InitPanel reads m_avatarLocal to preselect an entry.
        _instance = this;
        transform.localPosition = Vector3.zero;

        gameObject.SetActive(false);
        LoadAllAvatar();
        InitPanel();
    }

    public Texture2D CurrentAvatar { get { return m_currentAvatar; } }
    public Texture2D AvatarAI { get { return m_avatarAI; } }

    //Random Avatar AI
    public void RandomAvatarAI()
    {
        // Range(0, 100) returns 0 to 99, so values 80 to 99 (20 of the 100) pick a built-in
        // texture and 0 to 79 load a profile picture. For example, 85 picks a built-in texture.
        int percent = UnityEngine.Random.Range(0, 100);
        if (percent >= 80)
        {
            //Random trong 10 avatar sẵn có
            List<Texture2D> listValue = new List<Texture2D>(m_dicTexture.Values);
            int random = UnityEngine.Random.Range(0, listValue.Count);
            m_avatarAI = listValue[random];
            UpdateAvatarAI();
        }
        else
        {
            //FB Avatar
            var profile = ConfigManager.configName.GetConfigID(NetworkPhoton.Instance.randomAIProfile);
            // The load is asynchronous, and if no texture comes back, m_avatarAI and the images
            // keep their previous value.
            FBHelper.LoadFriendImgFromID(profile.idfb, (Texture avtTexture) => {
                if (avtTexture != null)
                {
                    m_avatarAI = (Texture2D)avtTexture;
                    UpdateAvatarAI();
                }
            });
        }
    }

    public void UpdateAvatarAI()
    {
        foreach (var img in m_listAIAvatar)
        {
            img.texture = m_avatarAI;
        }
    }

    //Set Avatar FB to cache
    public void SetAvatarFB(Texture2D texture)
    {
        m_currentAvatar = texture;
        // The PNG bytes are converted to base64 because PlayerPrefs stores strings, and
        // LoadAllAvatar reverses this in the next session.
        byte[] byteTexture = texture.EncodeToPNG();
        string textureString = Convert.ToBase64String(byteTexture);

        PlayerPrefs.SetString(AVATAR_FB, textureString);
        PlayerPrefs.SetString(URL_FB, FBHelper.MyFBProfileData.ImgUrl);

        UpdateAvatar();
    }

    //Load list Avatar assets
    void LoadAllAvatar()
    {
        for (int i = 1; i <= 10; i++)
        {
            string avatarNameIndex = "avatar_" + i.ToString();
            Texture2D objTexture = Resources.Load<Texture2D>("Avatar/" + avatarNameIndex);
            m_dicTexture[avatarNameIndex] = objTexture;
        }

        //Check file Avatar local
        string localName = PlayerPrefs.GetString(AVATAR_LOCAL, "avatar_1");
        // Falls back to avatar_1 when no built-in avatar has been chosen yet.
        m_avatarLocal = m_dicTexture[localName];

        //Check file Avatar FB
        bool hasFBAvatar = PlayerPrefs.HasKey(AVATAR_FB);
        if (hasFBAvatar)
        {
            byte[] byteTexture = Convert.FromBase64String(PlayerPrefs.GetString(AVATAR_FB));
            // LoadImage replaces the 1x1 size with the dimensions of the decoded PNG.
            m_currentAvatar = new Texture2D(1, 1);
            m_currentAvatar.LoadImage(byteTexture);
        }
        else
        {
            m_currentAvatar = m_avatarLocal;
        }

        // UpdateAvatar calls MainMenu.Instance directly, so it is skipped while no menu exists.
        if (MainMenu.Instance != null)
            UpdateAvatar();
    }

    // Init popup Avatar
    void InitPanel()
    {
        foreach (var item in m_dicTexture)
        {
            AvatarEntry entry = Instantiate(avatarEntryPrefab, m_avatarContainer);
            entry.gameObject.name = item.Key;
            entry.SetAvatar(item.Value);
            // Textures loaded from Resources are named after their files, so this matches the
            // saved key.
            if (item.Key == m_avatarLocal.name)
            {
                entry.Select = true;
                m_currentSelect = entry;
            }
            entry.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Keeps exactly one entry selected, and clicking the entry that is already
                // selected changes nothing.
                if (entry != m_currentSelect)
                {
                    m_currentSelect.Select = false;
                    entry.Select = true;
                    m_currentSelect = entry;
                }
            });
        }
    }

    public void OnOK_Clicked()
    {
        string tempName = m_currentSelect.gameObject.name;
        // Only a changed pick replaces the current avatar. Confirming the built-in avatar that is
        // already saved leaves a profile picture in place.
        if (tempName != m_avatarLocal.name)
        {
            m_avatarLocal = m_dicTexture[tempName];
            PlayerPrefs.SetString(AVATAR_LOCAL, tempName);
            m_currentAvatar = m_avatarLocal;
        }
        UpdateAvatar();
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    //Update Avatar in scene offline
    public void UpdateAvatar()
    {
        // The flag is true when a profile picture, rather than the built-in pick, is the current
        // avatar.
        MainMenu.Instance.UpdateAvatar(m_currentAvatar != m_avatarLocal);
        foreach (var img in m_listPlayerAvatar)
        {
            img.texture = m_currentAvatar;
        }
    }

    //Update Avatar in scene online
    public void LoadAvatarOpponent()
    {
        // Each side reads the other player's property: the master client shows ClientAvt and the
        // other client shows MasterAvt.
        if (PhotonNetwork.isMasterClient)
        {
            string clientAvt = (string)PhotonNetwork.room.customProperties["ClientAvt"];
            if (clientAvt != null)
            {
                // Values longer than 20 characters are loaded as image URLs, and shorter ones are
                // looked up as built-in keys such as avatar_7.
                if (clientAvt.Length > 20)
                {
                    FBHelper.LoadImgFromURL(clientAvt, (Texture avtTexture) =>
                    {
                        if (avtTexture != null)
                        {
                            m_avatarAI = (Texture2D)avtTexture;
                            UpdateAvatarAI();
                        }
                    });
                }
                else
                {
                    m_avatarAI = m_dicTexture[clientAvt];
                    UpdateAvatarAI();
                }
            }
        }
        else
        {
            string hostAvt = (string)PhotonNetwork.room.customProperties["MasterAvt"];
            if (hostAvt != null)
            {
                if (hostAvt.Length > 20)
                {
                    FBHelper.LoadImgFromURL(hostAvt, (Texture avtTexture) =>
                    {
                        if (avtTexture != null)
                        {
                            m_avatarAI = (Texture2D)avtTexture;
                            UpdateAvatarAI();
                        }
                    });
                }
                else
                {
                    m_avatarAI = m_dicTexture[hostAvt];
                    UpdateAvatarAI();
                }
            }
        }
    }
}
