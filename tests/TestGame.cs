// Starts the game as the host does, on a fresh engine, fresh statics and its own prefs file, with
// frames that don't wait for the clock. Tests run one at a time: the engine is one static world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    static Dictionary<FieldInfo, object> s_initial;

    /// <summary>A new start of the app; prefs keeps the PlayerPrefs file of an earlier start (a restart).</summary>
    public static HostSession Start(string prefs = null, int seed = 1)
    {
        Engine.Reset();
        // Every static of the game and the stand-ins goes back to its value before the first start.
        var statics = new[] { typeof(GridMap).Assembly, typeof(Engine).Assembly }.SelectMany(a => a.GetTypes())
            .Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<'))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral);
        s_initial = s_initial ?? statics.ToDictionary(f => f, f => Copy(f.GetValue(null)));
        foreach (var pair in s_initial)
        {
            if (!pair.Key.IsInitOnly)
            {
                pair.Key.SetValue(null, Copy(pair.Value));
            }
            else if (pair.Value is IList list)
            {
                var live = (IList)pair.Key.GetValue(null);
                live.Clear();
                foreach (var item in list)
                {
                    live.Add(item);
                }
            }
            else if (pair.Value != null && !pair.Value.GetType().IsValueType && !(pair.Value is IDictionary) && pair.Value.GetType().Assembly != typeof(object).Assembly)
            {
                // A readonly singleton of a stand-in (the ad SDK's agent): its fields go back.
                foreach (var field in pair.Value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsInitOnly))
                {
                    field.SetValue(pair.Key.GetValue(null), field.GetValue(pair.Value));
                }
            }
        }
        PlayerPrefs.UseFile(prefs ?? NewPrefs());
        UnityEngine.Random.InitState(seed);
        return new HostSession(false);
    }

    static object Copy(object value)
    {
        if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
        {
            return value;
        }
        if (value is IList || value is IDictionary)
        {
            return Activator.CreateInstance(value.GetType(), value);
        }
        return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
    }

    /// <summary>A prefs file for a player who has done the tutorial (and anything else given as key, value).</summary>
    public static string NewPrefs(params object[] keyValues)
    {
        string path = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + ".prefs.json");
        PlayerPrefs.UseFile(path);
        for (int i = 0; i < keyValues.Length; i += 2)
        {
            if (keyValues[i + 1] is int n)
            {
                PlayerPrefs.SetInt((string)keyValues[i], n);
            }
            else
            {
                PlayerPrefs.SetString((string)keyValues[i], (string)keyValues[i + 1]);
            }
        }
        PlayerPrefs.Save();
        return path;
    }

    /// <summary>Runs the commands one by one and returns the screen print after the last.</summary>
    public static string Play(this HostSession host, params string[] commands)
    {
        host.Screen();
        foreach (var command in commands)
        {
            host.Execute(command);
        }
        return host.Screen();
    }

    /// <summary>A saved classic game in GridMap's own format: rows of colour digits ('.' empty) and the tray's pool names.</summary>
    public static string SavedMap(int score, string[] tray, params string[] rows) =>
        Newtonsoft.Json.JsonConvert.SerializeObject(new { score, map = string.Concat(rows).Replace('.', '0'), firstThreeTile = tray });

    /// <summary>Runs the action with an environment setting of the stand-ins, then puts the old value back.</summary>
    public static void WithEnv(string name, string value, Action action)
    {
        string old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try
        {
            action();
        }
        finally
        {
            Environment.SetEnvironmentVariable(name, old);
        }
    }

    /// <summary>Runs frames until done (for work the stand-ins do on other threads, like file and web loads), at most 5 s.</summary>
    public static void RunUntil(this HostSession host, Func<bool> done)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 5;)
        {
            host.Run(HostSession.FrameTime);
            System.Threading.Thread.Sleep(5);
        }
    }
}
