/*
 * The tip shown while a medal is held: placed at the medal, it lists the mode's five thresholds
 * and the player's saved progress in that mode (best score, or win points for the modes against
 * the computer).
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ProcessMedalPanel : MonoBehaviour
{
    private static ProcessMedalPanel _instance;
    public static ProcessMedalPanel Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private List<TextMeshProUGUI> m_listTextScore;//1 -> 5

    [SerializeField]
    private TextMeshProUGUI m_textProgress;

    void Awake()
    {
        _instance = this;
        gameObject.SetActive(false);
    }

    public void Show(ePlayMode playMode, Vector3 position)
    {
        transform.position = position;

        List<int> listScore = ConfigManager.configMedal.GetListScoreByMode(playMode);
        for (int i = 0; i < listScore.Count; i++)
        {
            m_listTextScore[i].text = listScore[i].ToString();
        }

        PlayerInfo info = DataManager.instance.P_PlayerData.playerInfo;
        int progress = 0;
        switch (playMode)
        {
            case ePlayMode.OFFLINE_10x10:
                progress = info.score10x10;
                break;
            case ePlayMode.OFFLINE_8x8:
                progress = info.score8x8;
                break;
            case ePlayMode.AI_SCORE:
                progress = info.winAIGetScore;
                break;
            case ePlayMode.AI_KILL:
                progress = info.winAIKiller;
                break;
        }
        m_textProgress.text = "Your points: " + progress.ToString();

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
