// Stand-in for the GameAnalytics SDK for Unity (GameAnalyticsSDK): records the game's analytics events in
// GameAnalytics.Events (nothing is sent anywhere) and logs each as "[GameAnalytics] ...". As with a real
// analytics SDK, events sent before Initialize() are dropped (and the drop is logged).
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined = 0,
        Start = 1,
        Complete = 2,
        Fail = 3
    }

    /// <summary>One recorded event: a progression (with its status) or a design event.</summary>
    public sealed class GAEventRecord
    {
        public GAEventRecord(string kind, GAProgressionStatus status, string name)
        {
            Kind = kind;
            Status = status;
            Name = name;
        }

        /// <summary>"progression" or "design".</summary>
        public string Kind { get; private set; }
        /// <summary>The progression status; Undefined for design events.</summary>
        public GAProgressionStatus Status { get; private set; }
        /// <summary>The progression or design event id.</summary>
        public string Name { get; private set; }

        public override string ToString()
        {
            return Kind == "progression" ? "progression " + Status + " \"" + Name + "\"" : "design \"" + Name + "\"";
        }
    }

    public static class GameAnalytics
    {
        private static readonly List<GAEventRecord> s_events = new List<GAEventRecord>();

        /// <summary>Every event recorded since start, oldest first.</summary>
        public static List<GAEventRecord> Events { get { return s_events; } }

        public static bool Initialized { get; private set; }

        public static void Initialize()
        {
            if (Initialized)
            {
                Debug.Log("[GameAnalytics] already initialised");
                return;
            }
            Initialized = true;
            Debug.Log("[GameAnalytics] initialised");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Record(new GAEventRecord("progression", progressionStatus, progression01));
        }

        public static void NewDesignEvent(string eventName)
        {
            Record(new GAEventRecord("design", GAProgressionStatus.Undefined, eventName));
        }

        private static void Record(GAEventRecord record)
        {
            if (!Initialized)
            {
                Debug.Log("[GameAnalytics] not initialised, event dropped: " + record);
                return;
            }
            if (string.IsNullOrEmpty(record.Name))
            {
                Debug.Log("[GameAnalytics] event without an id dropped: " + record);
                return;
            }
            s_events.Add(record);
            Debug.Log("[GameAnalytics] " + record);
        }
    }
}
