/*
 * Slides the rating panel on and off screen by moving its anchored position, and records the
 * player's choice in the local profile: -1 in NextRate after rating, or 5 with the play count
 * reset after closing.
 */
using UnityEngine;

public class RatingScreen : MonoBehaviour
{

    private static RatingScreen _instance;

    [SerializeField] RectTransform m_rectHubRating;

    public static RatingScreen Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    public void Show()
    {
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    public void Hide()
    {
        RectTransform hubPanel = GetComponent<RectTransform>();
        // Twice the panel's height above its anchor puts it off screen.
        hubPanel.anchoredPosition = new Vector2(0f, hubPanel.rect.height * 2);
    }

    public void OnRating_Clicked()
    {

        LocalPlayerProfile.Instance.NextRate = -1;

        Utils.RateGame();
        Hide();
    }
    public void OnClose_Clicked()
    {
        Hide();
        LocalPlayerProfile.Instance.NextRate = 5;
        LocalPlayerProfile.Instance.PlayCount = 0;
    }
}
