// Stand-in for the ironSource ads SDK's IronSource.Agent: written from the game's calls, no real ads.
// Ads "show" by raising IronSourceEvents on the main thread in the player loop (UnityEngine.Engine.Post),
// in the order an ad network reports them, and everything that happens is logged as "[IronSource] ...".
// Setting: ADS_REWARDED_FAIL=1 makes every rewarded show fail (show-failed event), read at each show.
using System;
using UnityEngine;

public class IronSource
{
    private static readonly IronSource s_agent = new IronSource();

    public static IronSource Agent { get { return s_agent; } }

    private bool m_interstitialReady;
    private bool m_rewardedShowing;
    private IronSourceBannerSize m_bannerSize;
    private IronSourceBannerPosition m_bannerPosition;

    private IronSource() { }

    private static void Log(string message) { Debug.Log("[IronSource] " + message); }

    public void reportAppStarted()
    {
        Log("app started reported");
    }

    public void validateIntegration()
    {
        Log("integration check: stand-in SDK, no ad networks");
    }

    /// <summary>Starts the SDK; the rewarded video then becomes available.</summary>
    public void init(string appKey, params string[] adUnits)
    {
        Log("init app key " + appKey + " with units " + string.Join(", ", adUnits));
        Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(true));
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        m_bannerSize = size;
        m_bannerPosition = position;
        Log("banner loaded (" + size + ", " + position + ")");
    }

    public void displayBanner()
    {
        Log("banner displayed (" + m_bannerSize + ", " + m_bannerPosition + ")");
    }

    /// <summary>Loads an interstitial: it is ready, and the ready event comes, in the next frame.</summary>
    public void loadInterstitial()
    {
        Log("interstitial loading");
        Engine.Post(() =>
        {
            m_interstitialReady = true;
            Log("interstitial ready");
            IronSourceEvents.RaiseInterstitialAdReady();
        });
    }

    public bool isInterstitialReady()
    {
        return m_interstitialReady;
    }

    /// <summary>Shows the loaded interstitial: opened, show succeeded, closed. It is used up; a new load is needed.</summary>
    public void showInterstitial()
    {
        m_interstitialReady = false;
        Log("interstitial ad shown");
        Engine.Post(IronSourceEvents.RaiseInterstitialAdOpened);
        Engine.Post(IronSourceEvents.RaiseInterstitialAdShowSucceeded);
        Engine.Post(() =>
        {
            Log("interstitial ad closed");
            IronSourceEvents.RaiseInterstitialAdClosed();
        });
    }

    /// <summary>False while a video is playing.</summary>
    public bool isRewardedVideoAvailable()
    {
        return !m_rewardedShowing;
    }

    /// <summary>
    /// Plays the rewarded video: opened, (no longer available), started, ended, rewarded with the
    /// placement, closed, (available again). With ADS_REWARDED_FAIL=1 only the show-failed event is raised.
    /// </summary>
    public void showRewardedVideo()
    {
        if (Environment.GetEnvironmentVariable("ADS_REWARDED_FAIL") == "1")
        {
            var error = new IronSourceError(509, "Show failed (ADS_REWARDED_FAIL)");
            Log("rewarded video show failed: " + error);
            Engine.Post(() => IronSourceEvents.RaiseRewardedVideoAdShowFailed(error));
            return;
        }
        var placement = new IronSourcePlacement("DefaultRewardedVideo", "Reward", 1);
        m_rewardedShowing = true;
        Log("rewarded video ad shown");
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
}
