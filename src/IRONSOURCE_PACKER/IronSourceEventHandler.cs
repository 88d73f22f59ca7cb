/*
 * Wires the ironSource SDK's static ad events to handlers on one persistent object and starts the
 * SDK with rewarded video, interstitial, offerwall and banner units. Rewarded video outcomes are
 * passed on to game code through three C# events, while interstitials are kept loaded by
 * requesting a new one after each close or load failure. Start must run before ads are shown, or
 * SDK callbacks reach no handler.
 */
using UnityEngine;
using UnityEngine.Events;
namespace IRONSOURCE_PACKER
{
    public class IronSourceEventHandler : Singleton_Template<IronSourceEventHandler>
    {
        /// <summary>
        /// Raised with the SDK's placement object once a rewarded video grants its reward, so
        /// listeners can read which reward to give.
        /// </summary>
        public delegate void OnRewardAds(IronSourcePlacement obj);
        public event OnRewardAds onRewardAds;
        public delegate void OnAdsSkipped();
        /// <summary>
        /// Raised only when a rewarded video fails to show, not when a player leaves it early.
        /// </summary>
        public event OnAdsSkipped onAdsSkipped;

        public delegate void OnRewardAdsClosed();
        /// <summary>
        /// Raised whenever a rewarded video closes, whether or not it granted a reward.
        /// </summary>
        public event OnRewardAdsClosed onRewardAdsClosed;
        // Start is called before the first frame update
        void Start()
        {
            // Subscriptions are made once in Start and never removed, so each SDK event reaches
            // this object's handler.
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += IronSourceEvents_onRewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += IronSourceEvents_onRewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += IronSourceEvents_onRewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += IronSourceEvents_onRewardedVideoAdShowFailedEvent;
            IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
            IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
            IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
            IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
            IronSourceEvents.onInterstitialAdRewardedEvent += InterstitialAdRewardedEvent;
            IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        }

        public void InitAds(string sAppId)
        {
            IronSource.Agent.reportAppStarted();
            // Turns on client-side callbacks for the SDK; it is set here before init runs on the
            // next lines.
            IronSourceConfig.Instance.setClientSideCallbacks(true);
            IronSource.Agent.validateIntegration();

            // All four ad units start in one call, so each can be loaded and shown later without a
            // separate init.
            IronSource.Agent.init(sAppId, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.OFFERWALL, IronSourceAdUnits.BANNER);
            // The banner is requested at the bottom and then displayed right after the
            // interstitial request, so it appears once loaded.
            IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
            IronSource.Agent.loadInterstitial();
            IronSource.Agent.displayBanner();
        }

        void IronSourceEvents_onRewardedVideoAdShowFailedEvent(IronSourceError obj)
        {
            Debug.Log("ALEX - IRONSRC IronSourceEvents_onRewardedVideoAdShowFailedEvent");
            // Show failures are reported to listeners the same way as a skipped ad.
            onAdsSkipped?.Invoke();
        }

        void IronSourceEvents_onRewardedVideoAdRewardedEvent(IronSourcePlacement obj)
        {
            Debug.Log("ALEX - IRONSRC IronSourceEvents_onRewardedVideoAdRewardedEvent");
            onRewardAds?.Invoke(obj);

        }

        void IronSourceEvents_onRewardedVideoAdEndedEvent()
        {
            Debug.Log("ALEX - IRONSRC IronSourceEvents_onRewardedVideoAdEndedEvent");
        }

        void IronSourceEvents_onRewardedVideoAdStartedEvent()
        {
            Debug.Log("ALEX - IRONSRC IronSourceEvents_onRewardedVideoAdStartedEvent");
        }

        void RewardedVideoAvailabilityChangedEvent(bool obj)
        {
            Debug.Log("ALEX - IRONSRC RewardedVideoAvailabilityChangedEvent");
        }

        void RewardedVideoAdOpenedEvent()
        {
            Debug.Log("ALEX - IRONSRC RewardedVideoAdOpenedEvent");
        }

        void RewardedVideoAdClosedEvent()
        {
            Debug.Log("ALEX - IRONSRC RewardedVideoAdClosedEvent");
            onRewardAdsClosed?.Invoke();
        }


        void InterstitialAdOpenedEvent()
        {
        }

        void InterstitialAdClosedEvent()
        {
            Debug.Log("ADS LOAD INTERS");
            // A new interstitial is requested as soon as one closes, so another is ready for the
            // next show.
            IronSource.Agent.loadInterstitial();
        }

        void InterstitialAdShowSucceededEvent()
        {
            
        }

        void InterstitialAdRewardedEvent()
        {
        }

        void InterstitialAdReadyEvent()
        {
        }

        void InterstitialAdLoadFailedEvent(IronSourceError obj)
        {
            Debug.Log("ADS RELOAD INTERS");
            // A failed load is retried at once with no delay or limit.
            IronSource.Agent.loadInterstitial();
        }
    }
}
