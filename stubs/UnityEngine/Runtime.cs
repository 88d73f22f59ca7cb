// Stand-in for Unity's runtime services: Time, Screen, Camera, Input, Debug, Application,
// attributes, and the render, sound and effect components (they keep their state; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad => time;

        internal static void Reset()
        {
            deltaTime = time = realtimeSinceStartup = 0;
            timeScale = 1;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 750x1334 in this stub, unlike Unity, where Screen.width and Screen.height
        /// report the actual window or display size.
        /// </summary>
        public static int width => 750;
        public static int height => 1334;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 9f / 16;

        /// <summary>
        /// Returns any Camera found in this stub, unlike Unity, which returns the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>Orthographic mapping: the screen's height spans 2 x orthographicSize world units.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            float pixelsPerUnit = Screen.height / (2 * orthographicSize);
            Vector3 c = transform.position;
            return new Vector3(Screen.width / 2f + (w.x - c.x) * pixelsPerUnit, Screen.height / 2f + (w.y - c.y) * pixelsPerUnit, w.z - c.z);
        }
    }

    public enum KeyCode
    {
        Return,
        Escape,
        KeypadEnter,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        public static bool GetKey(KeyCode key) => s_held.Contains(key) || s_down.Contains(key);

        /// <summary>Presses a key for the next frame (the host's keyboard).</summary>
        public static void PressKey(KeyCode key)
        {
            s_down.Add(key);
        }

        /// <summary>Holds or releases a key.</summary>
        public static void HoldKey(KeyCode key, bool held)
        {
            if (held)
            {
                s_held.Add(key);
            }
            else
            {
                s_held.Remove(key);
            }
        }

        internal static void EndFrame()
        {
            s_down.Clear();
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        /// <summary>
        /// Appends to Engine.Log under a lock instead of writing to Unity's console and player log.
        /// </summary>
        public static void Log(object message)
        {
            lock (Engine.Log)
            {
                Engine.Log.Add(Convert.ToString(message));
            }
        }

        public static void LogError(object message) => Log("Error: " + message);

        public static void LogException(Exception exception) =>
            Log("Exception: " + exception.GetType().Name + ": " + exception.Message + " " + exception.StackTrace?.Split('\n')[0].Trim());
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>From the setting INTERNET_REACHABILITY (a NetworkReachability name); reachable by default.</summary>
        public static NetworkReachability internetReachability =>
            Enum.TryParse(Environment.GetEnvironmentVariable("INTERNET_REACHABILITY"), out NetworkReachability r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The stand-in can verify no build, so it is never genuine.</summary>
        public static bool genuine => false;

        public static void OpenURL(string url)
        {
            // Only logs the address; Unity opens it in the browser.
            Debug.Log("[Application] OpenURL " + url);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name)
        {
            this.name = name;
        }
    }

    public class Renderer : Component
    {
        public Material material;

        /// <summary>
        /// Uses the position and world scale as a box in this stub, unlike Unity, which measures
        /// the drawn mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class Canvas : Behaviour { }

    public sealed class Animation : Behaviour
    {
        public bool Play() => true;
    }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }

        public void Stop() { }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool mute;
        [NonSerialized] float m_playingUntil = -1;

        public bool isPlaying => Time.realtimeSinceStartup < m_playingUntil;

        public void PlayOneShot(AudioClip clip)
        {
            if (!mute && clip != null)
            {
                // A muted source never counts as playing here, while in Unity a muted source still
                // plays, silently.
                m_playingUntil = Math.Max(m_playingUntil, Time.realtimeSinceStartup + clip.length);
            }
        }

        public void Stop()
        {
            m_playingUntil = -1;
        }
    }
}
