// Stand-in for the GameAnalytics SDK for Unity (GameAnalyticsSDK): nothing is sent anywhere; each
// event is logged as "[GameAnalytics] <kind> \"<id>\"".
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Complete
    }

    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Debug.Log("[GameAnalytics] initialised");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Debug.Log("[GameAnalytics] progression " + progressionStatus + " \"" + progression01 + "\"");
        }

        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("[GameAnalytics] design \"" + eventName + "\"");
        }
    }
}
