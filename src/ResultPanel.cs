/*
 * The result of a match against the computer or online. GridMap activates its resultPanel, sets
 * isPlayerWin and calls ShowResult; OK (or the back key) hides the panel and returns to the menu,
 * through the congratulation popup when a medal was won.
 */
using UnityEngine;
using TMPro;

public class ResultPanel : MonoBehaviour
{
    private static ResultPanel _instance;
    public static ResultPanel Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool isPlayerWin;

    [SerializeField]
    private TextMeshProUGUI m_textResult;

    void Awake()
    {
        _instance = this;
    }

    public void ShowResult(bool isSurrender)
    {
        if (isPlayerWin)
        {
            m_textResult.text = "You win!";
        }
        else if (isSurrender)
        {
            m_textResult.text = "You surrendered. You lose!";
        }
        else
        {
            m_textResult.text = "You lose!";
        }
    }

    public void OnOKResult()
    {
        GridMap.Instance.resultPanel.SetActive(false);

        if (MainMenu.Instance.isLevelUp)
        {
            CongratPopup.Instance.Show(true);
        }
        else
        {
            MainMenu.Instance.Show();
        }
    }
}
