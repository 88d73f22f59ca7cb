// Stand-in for the ironSource ads SDK's IronSourceEvents: the static ad events the game subscribes to.
// The stand-in agent (IronSource.cs) raises them on the main thread through the Raise* methods.
using System;

public static class IronSourceEvents
{
    // rewarded video
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    // interstitial
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action onInterstitialAdRewardedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;

    internal static void RaiseRewardedVideoAdOpened() { onRewardedVideoAdOpenedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdClosed() { onRewardedVideoAdClosedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAvailabilityChanged(bool available) { onRewardedVideoAvailabilityChangedEvent?.Invoke(available); }
    internal static void RaiseRewardedVideoAdStarted() { onRewardedVideoAdStartedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdEnded() { onRewardedVideoAdEndedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdRewarded(IronSourcePlacement placement) { onRewardedVideoAdRewardedEvent?.Invoke(placement); }
    internal static void RaiseRewardedVideoAdShowFailed(IronSourceError error) { onRewardedVideoAdShowFailedEvent?.Invoke(error); }

    /// <summary>
    /// No raiser exists for onInterstitialAdLoadFailedEvent or onInterstitialAdRewardedEvent, so
    /// this stub never fires them. The ironSource SDK fires the load-failed event when an
    /// interstitial cannot load.
    /// </summary>
    internal static void RaiseInterstitialAdClosed() { onInterstitialAdClosedEvent?.Invoke(); }
    internal static void RaiseInterstitialAdOpened() { onInterstitialAdOpenedEvent?.Invoke(); }
    internal static void RaiseInterstitialAdReady() { onInterstitialAdReadyEvent?.Invoke(); }
    internal static void RaiseInterstitialAdShowSucceeded() { onInterstitialAdShowSucceededEvent?.Invoke(); }
}
