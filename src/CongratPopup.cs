/*
 * Popup that announces a newly unlocked medal for currentPlayMode. Awake registers the instance,
 * centres the popup and hides it. Show builds the message from the mode's threshold in the medal
 * config and sets the large medal sprite. It then fills each child entry of the container with
 * that mode's target from the config record at the same index, and only after that activates the
 * popup. Claiming hides it again and, if Show asked for it, returns to the main menu. The glow
 * image spins while the popup is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CongratPopup : MonoBehaviour
{
    private static CongratPopup _instance;

    public static CongratPopup Instance
    {
        get { return _instance; }
    }

    [SerializeField]
    private TextMeshProUGUI m_textDesc;

    [SerializeField]
    private Image m_imgBigMedal;

    [SerializeField]
    private Image m_imgGlow;
    
    [SerializeField]
    private List<Sprite> m_listBigMedalSprite;//1 -> 5

    [SerializeField]
    private Transform m_medalContainer;

    public ePlayMode currentPlayMode;

    private void Awake()
    {
        _instance = this;

        transform.localPosition = Vector3.zero;

        // The instance is registered first, so Show can be reached through Instance while the
        // popup stays hidden.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Turns -50 degrees per second whatever the frame rate; at 60 fps that is about 0.83
        // degrees clockwise each frame.
        m_imgGlow.rectTransform.Rotate(0, 0, -50f * Time.deltaTime);
    }

    /// <summary>
    /// Show sets this flag and OnClaim_Clicked reads it.
    /// </summary>
    private bool m_backMainmenuWhenClose;
    public void OnClaim_Clicked()
    {
        gameObject.SetActive(false);

        if(m_backMainmenuWhenClose)
        {
            MainMenu.Instance.Show();
        }
    }

    public void Show(bool backMainmenuWhenClose = false)
    {
        m_backMainmenuWhenClose = backMainmenuWhenClose;

        //show popup unlock medal
        ConfigMedalData medal = ConfigManager.configMedal.GetConfigByMode(currentPlayMode);
        string text = string.Empty;

        // With no medal for the mode the popup stays hidden, but the close flag above is still
        // stored.
        if (medal != null)
        {
            if(currentPlayMode == ePlayMode.OFFLINE_10x10 || currentPlayMode == ePlayMode.OFFLINE_8x8)
            {
                int point = currentPlayMode == ePlayMode.OFFLINE_10x10 ? medal.score10x10 : medal.score8x8;
                text = "You have reached " + point.ToString() + " points, ";
            }
            else
            {
                // Here AI_SCORE uses winGetScore and every other non-offline mode, AI_KILL
                // included, uses winKiller.
                int point = currentPlayMode == ePlayMode.AI_SCORE ? medal.winGetScore : medal.winKiller;
                text = "You have won " + point.ToString() + " points, ";
            }

            text += "a new medal has been unlocked";
            //1 -> 5
            m_imgBigMedal.sprite = m_listBigMedalSprite[medal.id - 1];
            m_textDesc.text = text;

            //update list medal target
            for(int i = 0; i < m_medalContainer.childCount; i++)
            {
                CongratMedalEntry entry = m_medalContainer.GetChild(i).GetComponent<CongratMedalEntry>();
                // Child i is paired with record i, so records needs at least as many entries as
                // the container has children.
                ConfigMedalData config = ConfigManager.configMedal.records[i];
                int point = 0;
                // A mode not listed below leaves the entry showing 0.
                switch (currentPlayMode)
                {
                    case ePlayMode.OFFLINE_10x10:
                        point = config.score10x10;
                        break;
                    case ePlayMode.OFFLINE_8x8:
                        point = config.score8x8;
                        break;
                    case ePlayMode.AI_SCORE:
                        point = config.winGetScore;
                        break;
                    case ePlayMode.AI_KILL:
                        point = config.winKiller;
                        break;
                }
                entry.m_textNumber.text = point.ToString();
            }

            gameObject.SetActive(true);
        }
    }
}
