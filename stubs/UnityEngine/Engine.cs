// Stand-in for the Unity engine's player loop: no Unity can run here, so this drives the scripts.
// The host (or a test) calls Step with a time step; one Step is one frame: posted callbacks,
// pending Starts, Updates, resumed coroutines, tweens, end of frame. Time is simulated, so runs repeat.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>What Debug.Log and the stand-ins logged, in order; the host prints what is new.</summary>
        public static readonly List<string> Log = new List<string>();

        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int Frame;

        /// <summary>Runs the action on the main thread during the next frame (thread-safe).</summary>
        public static void Post(Action action)
        {
            s_posted.Enqueue(action);
        }

        /// <summary>Runs one frame of dt seconds (scaled by Time.timeScale for game time).</summary>
        public static void Step(float dt)
        {
            Frame++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += dt;

            RunPendingStarts();
            // Only what was posted before this frame: a callback that posts again runs next frame.
            for (int n = s_posted.Count; n > 0 && s_posted.TryDequeue(out Action action); n--)
            {
                Guard(action);
            }
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    mb.Invoke("Update");
                }
            }
            ResumeCoroutines(false);
            LeanTween.Update(Time.deltaTime);
            ResumeCoroutines(true);
            Input.EndFrame();
        }

        static void RunPendingStarts()
        {
            for (int i = 0; i < PendingStart.Count; i++)
            {
                var mb = PendingStart[i];
                if (mb.destroyed)
                {
                    PendingStart.RemoveAt(i--);
                }
                else if (mb.isActiveAndEnabled)
                {
                    PendingStart.RemoveAt(i--);
                    mb.started = true;
                    mb.Invoke("Start");
                    i = -1;
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (!co.done && co.lastFrame < Frame && co.Ready(endOfFrame))
                {
                    co.Advance();
                }
            }
            Coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Sends OnApplicationFocus and OnApplicationPause as a device does when the app leaves or regains the screen.</summary>
        public static void SetFocus(bool focus)
        {
            Send("OnApplicationFocus", focus);
            Send("OnApplicationPause", !focus);
        }

        /// <summary>Time that passes while the app is in the background: real time only, no frames.</summary>
        public static void PassRealtime(float seconds)
        {
            Time.realtimeSinceStartup += seconds;
        }

        public static void Quit()
        {
            Send("OnApplicationQuit");
        }

        /// <summary>Sends a message to every active, enabled behaviour.</summary>
        static void Send(string message, params object[] args)
        {
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb.isActiveAndEnabled)
                {
                    mb.Invoke(message, args);
                }
            }
        }

        /// <summary>Destroys every object and clears time, input, log and queues (tests start from here).</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            Objects.Clear();
            Behaviours.Clear();
            PendingStart.Clear();
            Coroutines.Clear();
            while (s_posted.TryDequeue(out _)) { }
            LeanTween.Clear();
            Resources.Clear();
            Time.Reset();
            Input.EndFrame();
            Log.Clear();
            Frame = 0;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }
    }
}
