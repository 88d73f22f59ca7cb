// The host: does Unity's part for the scripts. It builds the scene, runs the player loop in real
// time, takes one command a line from standard input as the player's touches and prints the screen.
// Settings: PLAYERPREFS_FILE (the prefs file), RANDOM_SEED, HOST_FAST=1 (no waiting for the clock),
// and the stand-ins' own (PHOTON_SERVER, http_proxy, INTERNET_REACHABILITY, FB_ACCOUNTS, ADS_REWARDED_FAIL).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HostSession
{
    public const float FrameTime = 1f / 30;
    const float Settle = 0.5f;

    public readonly Scene Scene;
    readonly bool m_realTime;
    int m_logPrinted;

    public HostSession(bool realTime)
    {
        m_realTime = realTime;
        Scene = SceneBuilder.Build();
        Run(Settle);
    }

    /// <summary>Runs frames for the given seconds, at the clock's pace in real time.</summary>
    public void Run(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime)
        {
            Engine.Step(FrameTime);
            if (m_realTime)
            {
                Thread.Sleep((int)(FrameTime * 1000));
            }
        }
    }

    /// <summary>Carries out one command and lets the game run on a moment; false on quit.</summary>
    public bool Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click":
                var button = Find<Button>(arg);
                if (button == null || !button.enabled)
                {
                    return Say("no button " + arg + " on the screen");
                }
                try
                {
                    button.onClick.Invoke();
                }
                catch (Exception e)
                {
                    // As Unity's event system does: the handler's exception is logged and the game goes on.
                    Debug.LogException(e);
                }
                break;
            case "type":
                var field = Find<InputField>(arg);
                if (field == null)
                {
                    return Say("no field " + arg + " on the screen");
                }
                field.text = string.Join(" ", words.Skip(2));
                Input.HoldKey(KeyCode.Return, true);
                field.onEndEdit.Invoke(field.text);
                Input.HoldKey(KeyCode.Return, false);
                break;
            case "press":
            case "release":
                if (!Scene.Holdables.TryGetValue(arg, out var hold) || Find<Graphic>(arg) == null)
                {
                    return Say("nothing to hold at " + arg);
                }
                (words[0] == "press" ? hold.Key : hold.Value)();
                break;
            case "drag":
                Drag(int.Parse(arg), int.Parse(words[2]), int.Parse(words[3]));
                break;
            case "key":
                Input.PressKey(arg.ToLowerInvariant() == "enter" ? KeyCode.Return : Enum.Parse<KeyCode>(arg, true));
                break;
            case "wait":
                Run(float.Parse(arg, CultureInfo.InvariantCulture));
                return true;
            case "background":
                Engine.SetFocus(false);
                Engine.PassRealtime(float.Parse(arg, CultureInfo.InvariantCulture));
                Engine.SetFocus(true);
                break;
            case "show":
                return true;
            case "quit":
                Engine.Quit();
                return false;
            default:
                return Say("unknown command " + words[0]);
        }
        Run(Settle);
        return true;
    }

    bool Say(string message)
    {
        Debug.Log("[host] " + message);
        return true;
    }

    /// <summary>
    /// Tray piece T dropped with its first block on the cell, through the events a finger sends:
    /// press, begin drag, drag over the board, release.
    /// </summary>
    void Drag(int index, int row, int col)
    {
        var tray = GridMap.Instance.firstThreeTile;
        var piece = index >= 1 && index <= tray.Count ? tray[index - 1] : null;
        if (piece == null || !piece.activeInHierarchy || !piece.GetComponent<Canvas>().enabled)
        {
            Say("no piece " + index + " to touch");
            return;
        }
        var camera = Camera.main;
        var pick = piece.GetComponent<PickTile>();
        var drag = piece.GetComponent<Draggable>();
        Input.mousePosition = camera.WorldToScreenPoint(piece.transform.position);
        pick.OnMouseDownEvent();
        drag.OnBeginDrag(new PointerEventData(EventSystem.current) { position = Input.mousePosition });
        Engine.Step(FrameTime);
        Vector3 cell = GridMap.Instance.GetWorldPositionFromGridPosition(row, col);
        Vector3 target = cell - piece.transform.localScale.x * piece.transform.GetChild(0).localPosition;
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(target.x, target.y - pick.OffsetY, 0));
        drag.OnDrag(new PointerEventData(EventSystem.current) { position = Input.mousePosition });
        Engine.Step(FrameTime);
        pick.OnMouseUpEvent();
    }

    T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name && IsShowing(c.gameObject));

    /// <summary>Active, and not slid off the screen.</summary>
    static bool IsShowing(GameObject go)
    {
        Vector3 p = go.transform.position;
        return go.activeInHierarchy && Math.Abs(p.x) < UnityEngine.Screen.width && Math.Abs(p.y) < UnityEngine.Screen.height;
    }

    /// <summary>The screen print: screens and their texts, the board, the trays, lives, and the new log lines.</summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        var showing = Scene.Screens.Where(s => IsShowing(s.Value)).ToList();
        sb.AppendLine("== showing: " + string.Join(", ", showing.Select(s => s.Key)));
        foreach (var screen in showing)
        {
            string texts = Texts(screen.Value, showing.Select(s => s.Value).Where(v => v != screen.Value).ToList());
            if (texts.Length > 0)
            {
                sb.AppendLine("  " + screen.Key + ": " + texts);
            }
        }
        if (showing.Any(s => s.Key == "LeaderboardList") && LeaderboardManager.Instance.LeaderboardData.Count > 0)
        {
            sb.AppendLine("  leaderboard: " + string.Join(" | ", LeaderboardManager.Instance.LeaderboardData.Select((e, i) =>
                (i + 1) + ". " + (string.IsNullOrEmpty(e.fbProfieData.Name) ? e.fbProfieData.ID : e.fbProfieData.Name) + " " + e.Score + (e == LeaderboardManager.Instance.MyLeaderboardEntry ? " (me)" : ""))));
        }
        var grid = GridMap.Instance;
        if (!showing.Any(s => s.Key == "Menu" || s.Key == "GameOver") && grid.blockOnMap != null)
        {
            PrintGame(sb, grid);
        }
        lock (Engine.Log)
        {
            foreach (var line in Engine.Log.Skip(m_logPrinted))
            {
                sb.AppendLine("  log: " + line);
            }
            m_logPrinted = Engine.Log.Count;
        }
        return sb.ToString();
    }

    static string Texts(GameObject screen, List<GameObject> others)
    {
        var parts = new List<string>();
        Collect(screen.transform, others, parts);
        return string.Join(" | ", parts);
    }

    static void Collect(Transform t, List<GameObject> others, List<string> parts)
    {
        if (!t.gameObject.activeInHierarchy || others.Contains(t.gameObject))
        {
            return;
        }
        string text = t.GetComponent<TextMeshProUGUI>()?.text ?? t.GetComponent<Text>()?.text ?? t.GetComponent<InputField>()?.text;
        if (!string.IsNullOrEmpty(text))
        {
            parts.Add(t.name + " \"" + text + "\"");
        }
        else if (t.GetComponent<Button>() != null && t.GetComponent<Button>().enabled)
        {
            parts.Add("[" + t.name + "]");
        }
        var raw = t.GetComponent<RawImage>();
        if (raw != null && raw.texture != null)
        {
            parts.Add(t.name + " picture " + raw.texture.name + " " + raw.texture.width + "x" + raw.texture.height);
        }
        var image = t.GetComponent<Image>();
        if (image != null && image.sprite != null && t.GetComponent<Button>() == null)
        {
            parts.Add(t.name + " image " + image.sprite.name);
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Collect(t.GetChild(i), others, parts);
        }
    }

    void PrintGame(StringBuilder sb, GridMap grid)
    {
        foreach (var hud in new[] { NetworkPhoton.Instance.uiOffline, NetworkPhoton.Instance.uiAITurn })
        {
            if (hud.activeInHierarchy)
            {
                sb.AppendLine("  " + hud.name + ": " + Texts(hud, new List<GameObject>()));
            }
        }
        int size = GridMap.BoardSize;
        var hints = new HashSet<(int, int)>();
        foreach (var marker in Scene.Root.transform.Find("PoolManager/31").GetComponentsInChildren<Transform>().Skip(1))
        {
            Vector2 cell = grid.GetGridCellMapPosition(marker.position);
            hints.Add(((int)cell.x, (int)cell.y));
        }
        foreach (var step in Scene.Root.GetComponentsInChildren<Tutorial>())
        {
            if (step.transform.Find("Hand") != null && step.transform.Find("Hand").gameObject.activeInHierarchy)
            {
                hints.Add((step.RowCanPlace, step.ColCanPlace));
            }
        }
        sb.AppendLine("  board " + size + "x" + size + " (digits: colours, *: hint or opponent's move)");
        sb.AppendLine("     " + string.Concat(Enumerable.Range(0, size).Select(c => c % 10)));
        for (int row = 0; row < size; row++)
        {
            var line = new StringBuilder();
            for (int col = 0; col < size; col++)
            {
                var block = grid.blockOnMap[row, col];
                line.Append(block != null && block.activeSelf ? block.GetComponent<SpriteRenderer>().sprite.name
                    : hints.Contains((row, col)) ? "*" : ".");
            }
            sb.AppendLine("  " + row.ToString().PadLeft(2) + " " + line);
        }
        sb.AppendLine("  tray: " + Tray(grid.firstThreeTile));
        if (NetworkPhoton.Instance.uiAITurn.activeInHierarchy)
        {
            sb.AppendLine("  opponent's pieces: " + Tray(grid.enemyTileList));
            bool opponentsTurn = GridMap.turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  lives: you {0}, opponent {1}; turn: {2}, {3:F0} s left",
                NetworkPhoton.Instance.lsLifePlayer.Count(l => l.activeSelf), NetworkPhoton.Instance.lsLifeAI.Count(l => l.activeSelf),
                opponentsTurn ? "opponent" : "you", NetworkPhoton.remainingTimeInTurn));
        }
    }

    /// <summary>Each piece as its pool number and its rows of blocks, e.g. 07 #./##.</summary>
    static string Tray(List<GameObject> pieces)
    {
        return string.Join("   ", pieces.Select((p, i) =>
        {
            string label = (i + 1) + ": ";
            if (p == null || !p.activeInHierarchy || p.transform.childCount == 0)
            {
                return label + "-";
            }
            var cells = Enumerable.Range(0, p.transform.childCount).Select(c => p.transform.GetChild(c).localPosition)
                .Select(v => ((int)Math.Round(-v.y / 0.58f), (int)Math.Round(v.x / 0.58f))).ToList();
            int minRow = cells.Min(c => c.Item1), minCol = cells.Min(c => c.Item2);
            var rows = Enumerable.Range(minRow, cells.Max(c => c.Item1) - minRow + 1).Select(r => string.Concat(
                Enumerable.Range(minCol, cells.Max(c => c.Item2) - minCol + 1).Select(c => cells.Contains((r, c)) ? '#' : '.')));
            var pick = p.GetComponent<PickTile>();
            return label + p.name + " " + string.Join("/", rows) + (pick.isGrayScale ? " (grey)" : "")
                + (p.GetComponent<Canvas>().enabled ? "" : " (hidden)");
        }));
    }
}

public static class Program
{
    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (int.TryParse(Environment.GetEnvironmentVariable("RANDOM_SEED"), out int seed))
        {
            UnityEngine.Random.InitState(seed);
        }
        bool realTime = Environment.GetEnvironmentVariable("HOST_FAST") != "1";
        var host = new HostSession(realTime);
        Console.Write(host.Screen());

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string command, (int)(HostSession.FrameTime * 1000)))
            {
                Console.WriteLine("> " + command);
                bool goOn = host.Execute(command);
                Console.Write(host.Screen());
                if (!goOn)
                {
                    return;
                }
            }
            else if (realTime)
            {
                Engine.Step(HostSession.FrameTime);
            }
        }
        Engine.Quit();
    }
}
