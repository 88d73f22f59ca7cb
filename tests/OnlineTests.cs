// An online match through the relay stand-in, started in-process on a free port. One player is
// this process's game (real-time frames: the network needs the clock), the other the host program
// in its own process, fed commands on standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The host program in its own process (real time), fed commands on standard input.</summary>
sealed class HostProcess : IDisposable
{
    readonly Process m_process;
    readonly StringBuilder m_output = new StringBuilder();

    public HostProcess(params (string name, string value)[] settings)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        info.Environment.Remove("HOST_FAST");
        foreach (var (name, value) in settings)
        {
            info.Environment[name] = value;
        }
        m_process = Process.Start(info);
        m_process.OutputDataReceived += (_, e) => { lock (m_output) m_output.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
        Assert.True(Net.Until(() => Output.Contains("== showing"), 20), "the host process did not start");
    }

    public string Output { get { lock (m_output) return m_output.ToString(); } }

    /// <summary>Runs the commands and returns the screen printed after the last.</summary>
    public string Do(params string[] commands)
    {
        int start = Output.Length;
        foreach (var command in commands.Append("zz"))
        {
            m_process.StandardInput.WriteLine(command);
        }
        Assert.True(Net.Until(() => Output.IndexOf("unknown command zz", start) > 0, 20), "no answer to " + commands.Last());
        string output = Output;
        int end = output.IndexOf("> zz", start);
        return output.Substring(start, end - start);
    }

    public void Dispose()
    {
        if (!m_process.HasExited)
        {
            m_process.Kill();
        }
        m_process.Dispose();
    }
}

static class Net
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static bool Until(Func<bool> done, double seconds)
    {
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(20))
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Runs this process's game at the clock's pace until done (false after the given seconds).</summary>
    public static bool Pump(HostSession host, Func<bool> done, double seconds) =>
        Until(() => { host.Run(HostSession.FrameTime); return done(); }, seconds);
}

public class OnlineTests
{
    static string Board(string screen) => string.Join("|", System.Text.RegularExpressions.Regex.Matches(screen, @"(?m)^ +\d \S{10}$").Select(m => m.Value.Trim()));

    [Fact]
    public void TwoHostsMeetInARoom_SeeEachOther_TakeTurns_AClearCounts_AndOneWins()
    {
        int port = Net.FreePort();
        new RelayServer(IPAddress.Loopback, port).Start();
        string old = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + port);
        string bobPrefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "AvatarLocal", "avatar_5");
        try
        {
            using var bob = new HostProcess(("PHOTON_SERVER", "127.0.0.1:" + port), ("PLAYERPREFS_FILE", bobPrefs), ("RANDOM_SEED", "2"));
            var ann = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "AvatarLocal", "avatar_3"), 1);
            // The points a last match left on the screen go back to 0 when this one starts.
            foreach (var name in new[] { "scorePlayerTextGetScore", "scoreAITextGetScore" })
            {
                ((TMPro.TextMeshProUGUI)typeof(GridMap).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(GridMap.Instance)).text = "7";
            }
            ann.Play("type NameInput Ann", "click Score", "click Watch");
            Assert.True(Net.Pump(ann, () => PhotonNetwork.room != null, 5), "Ann has no room");
            bob.Do("type NameInput Bob", "click Score", "click Watch");

            // Ann made the room: she is the master; Bob's tray comes, then Ann begins turn 1, Bob's.
            Assert.True(Net.Pump(ann, () => 1.Equals(PhotonNetwork.room.customProperties["Turn"]), 10), "no first turn");
            Net.Pump(ann, () => false, 1);
            string screen = ann.Screen();
            Assert.Contains("OpponentName \"Bob\"", screen);
            Assert.Contains("PlayerPoints \"0\" | OpponentPoints \"0\"", screen);
            Assert.Contains("OpponentAvatar picture avatar_5", screen);
            string bobScreen = bob.Do("wait 1");
            Assert.Contains("OpponentName \"Ann\"", bobScreen);
            Assert.Contains("OpponentAvatar picture avatar_3", bobScreen);
            string Tray(string s, string label) => System.Text.RegularExpressions.Regex.Match(s, label + ": (.*)").Groups[1].Value.Replace(" (hidden)", "").Trim();
            Assert.Equal(Tray(bobScreen, "tray"), Tray(screen, "opponent's pieces"));
            Assert.Equal(Tray(screen, "tray"), Tray(bobScreen, "opponent's pieces"));

            bob.Do("drag 1 5 5");
            Assert.True(Net.Pump(ann, () => 2.Equals(PhotonNetwork.room.customProperties["Turn"]), 10), "Bob's move did not come");
            Net.Pump(ann, () => false, 0.5);
            string bobBoard = Board(bob.Do("show"));
            Assert.Matches(@"^0 \.{10}(\|\d \S{10}){9}$", bobBoard);
            Assert.Matches(@"[5-9] \S*\d", bobBoard);
            Assert.Equal(bobBoard, Board(ann.Screen()));

            // Ann's top row lacks just the top blocks of her first piece dropped at (0,2); the move clears it.
            var piece = GridMap.Instance.firstThreeTile[0].transform;
            float x0 = piece.GetChild(0).localPosition.x, y0 = piece.GetChild(0).localPosition.y;
            var gaps = Enumerable.Range(0, piece.childCount).Select(i => piece.GetChild(i).localPosition)
                .Where(p => Math.Abs(p.y - y0) < 0.1f).Select(p => 2 + (int)Math.Round((p.x - x0) / 0.58f)).ToList();
            string map = string.Concat(Enumerable.Range(0, 100).Select(i => i < 10 ? (gaps.Contains(i) ? '0' : '3')
                : GridMap.Instance.blockOnMap[i / 10, i % 10] != null ? GridMap.Instance.blockOnMap[i / 10, i % 10].GetComponent<SpriteRenderer>().sprite.name[0] : '0'));
            string Tiles(System.Collections.Generic.List<GameObject> tiles) => string.Concat(tiles.Select(t => t.activeInHierarchy ? t.name : "00"));
            GridMap.Instance.DrawMapWhenBeginTurn(map + Tiles(GridMap.Instance.firstThreeTile) + Tiles(GridMap.Instance.enemyTileList) + "55", 1);
            ann.Execute("drag 1 0 2");
            Assert.True(Net.Pump(ann, () => ann.Screen().Contains("PlayerPoints \"1\""), 5), "Ann's clear did not count");
            Assert.True(Net.Until(() => bob.Do("show").Contains("OpponentPoints \"1\""), 10), "Bob did not see Ann's clear");
            Assert.Contains("   0 ..........", bob.Do("show"));

            // Bob gives up: he loses, and Ann, left alone in the room, wins.
            Assert.Contains("You surrendered. You lose!", bob.Do("click SurrenderButton", "click SurrenderYes", "wait 3"));
            Assert.True(Net.Pump(ann, () => ann.Screen().Contains("ResultText \"You win!\""), 10), "Ann did not win");
            Assert.Equal(3, DataManager.instance.P_PlayerData.playerInfo.winAIGetScore);

            // A second match: with equal targets and no move for either, it ends once, as a win.
            ann.Play("click ResultOK", "click Claim", "wait 1");
            bob.Do("click ResultOK", "wait 1");
            ann.Play("click Score", "click Watch");
            Assert.True(Net.Pump(ann, () => PhotonNetwork.room != null, 5), "Ann has no second room");
            bob.Do("click Score", "click Watch");
            Assert.True(Net.Pump(ann, () => 1.Equals(PhotonNetwork.room.customProperties["Turn"]), 10), "no second match");
            ann.Screen();
            // Only lone cells are free; a 1x1 of Ann's would fit one, so it is put away.
            GridMap.Instance.firstThreeTile.Where(t => t.name == "01").ToList().ForEach(t => t.SetActive(false));
            GridMap.Instance.DrawMapWhenBeginTurn(string.Concat(ClassicTests.Holed(10)).Replace('.', '0') + Tiles(GridMap.Instance.firstThreeTile) + "262728" + "55", 1);
            Net.Pump(ann, () => false, 3);
            screen = ann.Screen();
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "Game OVer!!"));
            Assert.Contains("ResultText \"You win!\"", screen);
            Assert.Equal((6, 0), (DataManager.instance.P_PlayerData.playerInfo.winAIGetScore, DataManager.instance.P_PlayerData.playerInfo.loseAIGetScore));
        }
        finally
        {
            PhotonNetwork.Disconnect();
            Environment.SetEnvironmentVariable("PHOTON_SERVER", old);
        }
    }
}
