/*
 * Game-over screen singleton: Show slides the panel into view with a result texture and score,
 * Hide moves it below the screen and clears the textures, and the button handlers route to the
 * menu, shop, replay or rating. Instance is set in Awake, so it is null before that runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameoverView : MonoBehaviour {

    private static GameoverView _instance;
    public static GameoverView Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    RawImage m_resultHolder;

    [SerializeField]
    TMPro.TextMeshProUGUI m_textScore;

    [SerializeField]
    RawImage m_screenFull;

    [SerializeField]
    private RectTransform m_title;

    private void Awake()
    {
        _instance = this;
    }
    // Use this for initialization
    void Start () {

        RectTransform holderRect = m_resultHolder.GetComponent<RectTransform>();
        var size = holderRect.sizeDelta;
        // Height is scaled so the holder matches the screen aspect, e.g. width 600 on a 1080x1920
        // screen gives 1066.7.
        size.y = Screen.height * size.x / Screen.width;
        holderRect.sizeDelta = size;

        UpdateBackground();
    }

    public void UpdateBackground()
    {
        GetComponent<Image>().sprite = SpriteManager.Instance.Backgrounds[LocalPlayerProfile.Instance.CurrentMap];
    }

    public void Show(Texture2D texture, int score)
    {        
        m_resultHolder.texture = texture;
        m_screenFull.texture = texture;

        m_textScore.text = score.ToString();

        RectTransform rect = GetComponent<RectTransform>();
        rect.anchoredPosition = Vector2.zero;

        if (MainMenu.Instance.isLevelUp)
        {
            CongratPopup.Instance.Show(false);
            
        }
    }

    public void Hide()
    {
        RectTransform rect = GetComponent<RectTransform>();
        // Twice its own height below the anchor keeps the panel off-screen; Show brings it back by
        // zeroing the position.
        rect.anchoredPosition = new Vector2(0, -rect.rect.height * 2);

        m_resultHolder.texture = null;
        m_screenFull.texture = null;
    }

    public void OnHome_Clicked()
    {
        Hide();
        MainMenu.Instance.Show();
    }

    public void OnTheme_Clicked()
    {
        ShopView.Instance.Show();
    }

    public void OnReplay_Clicked()
    {
        // Any mode other than OFFLINE_10x10 replays the 8x8 game.
        if (CongratPopup.Instance.currentPlayMode == ePlayMode.OFFLINE_10x10)
        {
            MainMenu.Instance.OnChooseOffline();
        }
        else
        {
            MainMenu.Instance.OnChooseOffline8x8();
        }
        
        Hide();


    }
    public void OnRating_Clicked()
    {
        Utils.RateGame();
    }

    public void OnEye_DownEvent()
    {
        // Holding the eye button shows the full-screen texture's parent; releasing it hides it
        // again.
        m_screenFull.transform.parent.gameObject.SetActive(true);
    }

    public void OnEye_UpEvent()
    {
        m_screenFull.transform.parent.gameObject.SetActive(false);
    }
}
