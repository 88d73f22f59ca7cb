// Stand-in for the ironSource ads SDK's IronSource.Agent: written from the game's calls, no real ads.
// Ads "show" by raising IronSourceEvents on the main thread in the player loop (UnityEngine.Engine.Post),
// in the order an ad network reports them, and everything that happens is logged as "[IronSource] ...".
// Setting: ADS_REWARDED_FAIL=1 makes every rewarded show fail (show-failed event), read at each show.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
    private static readonly IronSource s_agent = new IronSource();

    /// <summary>The one agent every call goes through.</summary>
    public static IronSource Agent { get { return s_agent; } }

    private string m_appKey;
    private readonly HashSet<string> m_units = new HashSet<string>();
    private bool m_interstitialReady;
    private bool m_interstitialLoading;
    private bool m_interstitialShowing;
    private bool m_rewardedShowing;
    private IronSourceBannerSize m_bannerSize;
    private IronSourceBannerPosition m_bannerPosition;
    private bool m_bannerLoaded;

    private IronSource() { }

    private bool Has(string unit) { return m_appKey != null && m_units.Contains(unit); }

    private static void Log(string message) { Debug.Log("[IronSource] " + message); }

    public void reportAppStarted()
    {
        Log("app started reported");
    }

    public void validateIntegration()
    {
        Log("integration check: stand-in SDK, no ad networks, client-side callbacks "
            + (IronSourceConfig.Instance.ClientSideCallbacks ? "on" : "off"));
    }

    /// <summary>Starts the SDK for the given ad units; the rewarded unit then loads its video on its own.</summary>
    public void init(string appKey, params string[] adUnits)
    {
        if (string.IsNullOrEmpty(appKey))
            Log("warning: init with an empty app key (the stand-in checks no key)");
        m_appKey = appKey ?? "";
        if (adUnits == null || adUnits.Length == 0)
            adUnits = new[] { IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL,
                              IronSourceAdUnits.OFFERWALL, IronSourceAdUnits.BANNER };
        foreach (string unit in adUnits)
            m_units.Add(unit);
        Log("init app key " + appKey + " with units " + string.Join(", ", adUnits));
        if (m_units.Contains(IronSourceAdUnits.REWARDED_VIDEO))
            Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(true));
    }

    // ---- banner ----

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        if (!Has(IronSourceAdUnits.BANNER))
        {
            Log("banner load failed: banner unit not initialised");
            return;
        }
        m_bannerSize = size ?? IronSourceBannerSize.BANNER;
        m_bannerPosition = position;
        m_bannerLoaded = true;
        Log("banner loaded (" + m_bannerSize + ", " + position + ")");
    }

    public void displayBanner()
    {
        if (!m_bannerLoaded)
        {
            Log("banner not displayed: no banner loaded");
            return;
        }
        Log("banner displayed (" + m_bannerSize + ", " + m_bannerPosition + ")");
    }

    // ---- interstitial ----

    /// <summary>
    /// Loads an interstitial: the ready event comes in the next frame. Before init it is only logged:
    /// no load-failed event, since the game's handler retries a failed load at once, which would spin
    /// without end inside one frame of the engine stand-in.
    /// </summary>
    public void loadInterstitial()
    {
        if (!Has(IronSourceAdUnits.INTERSTITIAL))
        {
            Log("interstitial not loaded: interstitial unit not initialised (call init first)");
            return;
        }
        if (m_interstitialReady || m_interstitialLoading)
        {
            Log("interstitial load skipped: one is already " + (m_interstitialReady ? "ready" : "loading"));
            return;
        }
        m_interstitialLoading = true;
        Log("interstitial loading");
        Engine.Post(() =>
        {
            m_interstitialLoading = false;
            m_interstitialReady = true;
            Log("interstitial ready");
            IronSourceEvents.RaiseInterstitialAdReady();
        });
    }

    public bool isInterstitialReady()
    {
        return m_interstitialReady && !m_interstitialShowing;
    }

    /// <summary>Shows the loaded interstitial: opened, show succeeded, closed. It is used up; a new load is needed.</summary>
    public void showInterstitial()
    {
        if (!isInterstitialReady())
        {
            Log("interstitial not shown: none ready (load one first)");
            return;
        }
        m_interstitialReady = false;
        m_interstitialShowing = true;
        Log("interstitial ad shown");
        Engine.Post(IronSourceEvents.RaiseInterstitialAdOpened);
        Engine.Post(IronSourceEvents.RaiseInterstitialAdShowSucceeded);
        Engine.Post(() =>
        {
            m_interstitialShowing = false;
            Log("interstitial ad closed");
            IronSourceEvents.RaiseInterstitialAdClosed();
        });
    }

    // ---- rewarded video ----

    /// <summary>True once the rewarded unit is initialised and no video is playing.</summary>
    public bool isRewardedVideoAvailable()
    {
        return Has(IronSourceAdUnits.REWARDED_VIDEO) && !m_rewardedShowing;
    }

    public void showRewardedVideo()
    {
        showRewardedVideo(IronSourcePlacement.DefaultRewardedVideoName);
    }

    /// <summary>
    /// Plays the rewarded video: opened, (no longer available), started, ended, rewarded with the
    /// placement, closed, (available again). With ADS_REWARDED_FAIL=1, or when no video is available,
    /// only the show-failed event is raised.
    /// </summary>
    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable())
        {
            string why = m_rewardedShowing ? "a video is already playing" : "rewarded unit not initialised";
            Log("rewarded video show failed: " + why);
            Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAdShowFailed(new IronSourceError(509, "No ads to show: " + why)));
            return;
        }
        if (RewardedShowFailSetting())
        {
            Log("rewarded video show failed (ADS_REWARDED_FAIL is set)");
            Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAdShowFailed(new IronSourceError(509, "Show failed (ADS_REWARDED_FAIL)")));
            return;
        }
        var placement = new IronSourcePlacement(placementName ?? IronSourcePlacement.DefaultRewardedVideoName,
                                                IronSourcePlacement.DefaultRewardName, 1);
        m_rewardedShowing = true;
        Log("rewarded video ad shown (placement " + placement.getPlacementName() + ")");
        Engine.Post(IronSourceEvents.RaiseRewardedVideoAdOpened);
        Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(false));
        Engine.Post(IronSourceEvents.RaiseRewardedVideoAdStarted);
        Engine.Post(IronSourceEvents.RaiseRewardedVideoAdEnded);
        Engine.Post(() =>
        {
            Log("rewarded video reward granted: " + placement);
            IronSourceEvents.RaiseRewardedVideoAdRewarded(placement);
        });
        Engine.Post(() =>
        {
            m_rewardedShowing = false;
            Log("rewarded video ad closed");
            IronSourceEvents.RaiseRewardedVideoAdClosed();
        });
        Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(true));
    }

    private static bool RewardedShowFailSetting()
    {
        string value = Environment.GetEnvironmentVariable("ADS_REWARDED_FAIL");
        return !string.IsNullOrEmpty(value) && value != "0" && !value.Equals("false", StringComparison.OrdinalIgnoreCase);
    }
}
