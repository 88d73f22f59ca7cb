// Stand-in for the GameAnalytics SDK for Unity (GameAnalyticsSDK): records the game's analytics events in
// GameAnalytics.Events (nothing is sent anywhere) and logs each as "[GameAnalytics] ...".
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Complete
    }

    /// <summary>One recorded event: a progression (with its status) or a design event.</summary>
    public sealed class GAEventRecord
    {
        private readonly string m_kind;

        public GAEventRecord(string kind, string name)
        {
            m_kind = kind;
            Name = name;
        }

        /// <summary>The progression or design event id.</summary>
        public string Name { get; private set; }

        public override string ToString() { return m_kind + " \"" + Name + "\""; }
    }

    public static class GameAnalytics
    {
        private static readonly List<GAEventRecord> s_events = new List<GAEventRecord>();

        /// <summary>Every event recorded since start, oldest first.</summary>
        public static List<GAEventRecord> Events { get { return s_events; } }

        public static void Initialize()
        {
            Debug.Log("[GameAnalytics] initialised");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Record(new GAEventRecord("progression " + progressionStatus, progression01));
        }

        public static void NewDesignEvent(string eventName)
        {
            Record(new GAEventRecord("design", eventName));
        }

        private static void Record(GAEventRecord record)
        {
            s_events.Add(record);
            Debug.Log("[GameAnalytics] " + record);
        }
    }
}
