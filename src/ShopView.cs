/*
 * The theme shop. Start builds one button per background theme (named Theme0, Theme1, ...,
 * showing SpriteManager's shop sprite for that theme); picking one keeps it as the current map
 * and repaints the menu, the game-over screen and the board.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopView : MonoBehaviour
{
    private static ShopView _instance;
    public static ShopView Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private Button m_themeButtonPrefab;

    [SerializeField]
    private Transform m_themeContainer;

    void Awake()
    {
        _instance = this;
        transform.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }

    void Start()
    {
        for (int i = 0; i < SpriteManager.Instance.Backgrounds.Count; i++)
        {
            int index = i;
            Button button = Instantiate(m_themeButtonPrefab, m_themeContainer);
            button.gameObject.name = "Theme" + index.ToString();
            button.GetComponent<Image>().sprite = SpriteManager.Instance.ButtonShops[index];
            button.onClick.AddListener(() =>
            {
                OnTheme_Clicked(index);
            });
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void OnTheme_Clicked(int index)
    {
        LocalPlayerProfile.Instance.CurrentMap = index;

        MainMenu.Instance.UpdateBackground();
        GameoverView.Instance.UpdateBackground();
        GridMap.Instance.UpdateBG();
    }

    public void OnClose_Clicked()
    {
        gameObject.SetActive(false);
    }
}
