/*
 * The start-up object. Awake loads the player data, starts the sign-in SDK, the ad SDK and
 * analytics; the methods below are the game's single entry points to those services: design
 * events, paced interstitials, rewarded videos with a result callback, sign-in, the store page
 * and the licence check.
 */
using System;
using UnityEngine;
using GameAnalyticsSDK;
using IRONSOURCE_PACKER;

public class CoreManager : MonoBehaviour
{
    private static CoreManager _instance;
    public static CoreManager Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private string m_adsAppKey;

    [SerializeField]
    private string m_storeUrl;

    private Action<bool> m_rewardAdsCallback;

    void Awake()
    {
        _instance = this;

        DataManager.instance.InitData();

        FBHelper.Init();

        IronSourceEventHandler.Instance.onRewardAds += OnRewardAds;
        IronSourceEventHandler.Instance.onAdsSkipped += OnAdsSkipped;
        IronSourceEventHandler.Instance.onRewardAdsClosed += OnRewardAdsClosed;
        IronSourceEventHandler.Instance.InitAds(m_adsAppKey);

        GameAnalytics.Initialize();
    }

    public void sendTracking(string eventName)
    {
        GameAnalytics.NewDesignEvent(eventName);
    }

    /// <summary>
    /// Shows an interstitial only when one is loaded and GridMap.timerDelayShowInter seconds have
    /// passed since the last one (or since start-up). The flag is the one the callers pass; no
    /// value of it skips the pacing.
    /// </summary>
    public void showInterstitial(bool flag)
    {
        if (Time.realtimeSinceStartup - GridMap.timeShowInter >= GridMap.Instance.timerDelayShowInter
            && IronSource.Agent.isInterstitialReady())
        {
            IronSource.Agent.showInterstitial();
            GridMap.timeShowInter = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// The callback waits for the next rewarded video's result and is called once: true when the
    /// reward is granted, false when the video fails, is closed without a reward or is not
    /// available.
    /// </summary>
    public void setRewardAdsCallback(Action<bool> callback)
    {
        m_rewardAdsCallback = callback;
    }

    public void showRewardedAds()
    {
        if (IronSource.Agent.isRewardedVideoAvailable())
        {
            IronSource.Agent.showRewardedVideo();
        }
        else
        {
            SendRewardResult(false);
        }
    }

    void OnRewardAds(IronSourcePlacement placement)
    {
        SendRewardResult(true);
    }

    void OnAdsSkipped()
    {
        SendRewardResult(false);
    }

    void OnRewardAdsClosed()
    {
        // The reward event comes before the close, so a callback still waiting here got no reward.
        SendRewardResult(false);
    }

    void SendRewardResult(bool isSuccess)
    {
        Action<bool> callback = m_rewardAdsCallback;
        m_rewardAdsCallback = null;
        if (callback != null)
        {
            callback(isSuccess);
        }
    }

    public void loginFacebook()
    {
        FBHelper.Login();
    }

    public void showRating()
    {
        Application.OpenURL(m_storeUrl);
    }

    /// <summary>
    /// True only for a genuine (unmodified) build.
    /// </summary>
    public bool CheckDRM()
    {
        return Application.genuine;
    }
}
