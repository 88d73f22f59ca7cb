/*
 * The reminder notification. Going to the background schedules a reminder only when every
 * canPushNotifyIOS handler allows it; coming back clears a scheduled one.
 */
using System;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
    private static NotificationManager _instance;
    public static NotificationManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Each subscriber votes on whether a reminder may be scheduled; with no subscribers, pausing
    /// schedules one.
    /// </summary>
    public event Func<bool> canPushNotifyIOS;

    /// <summary>
    /// Set when a pause schedules the reminder and reset on the next resume.
    /// </summary>
    private bool m_isScheduled;

    void Awake()
    {
        _instance = this;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            bool canPush = true;
            if (canPushNotifyIOS != null)
            {
                // Calling the event directly would return only the last handler's bool, so each
                // handler is called from the invocation list; all of them run even after one
                // returns false.
                foreach (Func<bool> handler in canPushNotifyIOS.GetInvocationList())
                {
                    if (!handler())
                    {
                        canPush = false;
                    }
                }
            }

            if (canPush)
            {
                m_isScheduled = true;
                Debug.Log("Reminder notification scheduled");
            }
        }
        else if (m_isScheduled)
        {
            // A resume clears only a reminder that a pause set, so a resume without one logs
            // nothing.
            m_isScheduled = false;
            Debug.Log("Reminder notification cleared");
        }
    }
}
