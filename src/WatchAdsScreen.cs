/*
 * The "watch a video to play" screen. Show keeps the caller's callback; watching runs a rewarded
 * video and hands its result to the callback (the screen closes on success and stays for another
 * try otherwise); closing hands nothing and brings the menu back when it has slid off (a replay
 * from the game-over screen).
 */
using System;
using UnityEngine;

public class WatchAdsScreen : MonoBehaviour
{
    private static WatchAdsScreen _instance;
    public static WatchAdsScreen Instance
    {
        get
        {
            return _instance;
        }
    }

    private Action<bool> m_callback;

    void Awake()
    {
        _instance = this;
        transform.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }

    public void Show(Action<bool> callback)
    {
        m_callback = callback;
        gameObject.SetActive(true);
    }

    public void OnWatch_Clicked()
    {
        CoreManager.Instance.setRewardAdsCallback(OnRewardResult);
        CoreManager.Instance.showRewardedAds();
    }

    void OnRewardResult(bool isSuccess)
    {
        if (isSuccess)
        {
            gameObject.SetActive(false);
        }
        m_callback(isSuccess);
    }

    public void OnClose_Clicked()
    {
        gameObject.SetActive(false);
        if (MainMenu.Instance.GetComponent<RectTransform>().anchoredPosition.x != 0f)
        {
            MainMenu.Instance.Show();
        }
    }
}
