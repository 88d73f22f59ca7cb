// The vs-computer modes and what rests on them (surrender, disconnection, emoticons, connection
// debug). Boards are set the way the computer's own turn sets them: GridMap.DrawMapWhenBeginTurn(map,
// turn); turns past 5 keep the computer's choice deterministic. Seed 1: you move first; you hold 27 ##/##/##, 16, 09 (Score) or
// 27, 04 ###, 02 ## (Killer); the computer holds 26 ###/###, 17, 08 (Score) or 05 #/#/#, 28, 07 #./## (Killer).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class VsComputerTests
{
    /// <summary>
    /// Prefs mark the tutorial and FirstPlay as done, and the extra key/value pairs follow them. A
    /// name is typed because vs modes refuse to start without one. Then one second runs before the
    /// match is handed back.
    /// </summary>
    internal static HostSession Vs(string mode, int seed, params object[] prefs)
    {
        // The extra pairs come after the defaults and NewPrefs writes the pairs in order, so a
        // repeated key keeps its later value.
        var host = TestGame.Start(TestGame.NewPrefs(new object[] { "DoneTutorial", 1, "FirstPlay", 1 }.Concat(prefs).ToArray()), seed);
        host.Play("type NameInput Alice", "click " + mode, "click Watch", "wait 1");
        return host;
    }

    /// <summary>A 10x10 map: empty rows on top, then the given rows ('.' empty, digits colours).</summary>
    static string Map(params string[] bottom) => string.Concat(Enumerable.Repeat("..........", 10 - bottom.Length).Concat(bottom)).Replace('.', '0');

    /// <summary>A full board with one lone hole in each row and column, at (r, 3r mod 10), and the given holes.</summary>
    static string Holed(params (int r, int c)[] holes) => string.Concat(Enumerable.Range(0, 100)
        .Select(i => i % 10 == i / 10 * 3 % 10 || holes.Contains((i / 10, i % 10)) ? '0' : '3'));

    /// <summary>
    /// This is read again on each use, so the asserts see the profile as the match left it.
    /// </summary>
    static PlayerInfo Profile => DataManager.instance.P_PlayerData.playerInfo;

    /// <summary>
    /// Each board line in the print is spaces, the row number, a space and the cells. For "   0
    /// 44........", Row(screen, 0) gives "44........".
    /// </summary>
    static string Row(string screen, int row) => Regex.Match(screen, @"\n +" + row + @" (\S+)").Groups[1].Value;

    [Fact]
    public void ScoreMode_WithoutAServerAComputerOpponentComes_AndTurnsAlternate()
    {
        // Seed 3 fixes the computer opponent's name and avatar asserted below.
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1), 3);
        string screen = host.Play("type NameInput Alice", "click Score", "click Watch");
        Assert.Contains("Looking for an opponent", screen);
        // The Photon connection fails because there is no server, and a computer opponent with a
        // name takes its place.
        Assert.Contains("Photon: connecting failed", screen);
        Assert.Contains("OpponentName \"Chloe\"", screen);
        Assert.Contains("OpponentAvatar picture 900000000000010", screen);
        Assert.Contains("lives: you 3, opponent 3; turn: you", screen);

        screen = host.Play("drag 1 0 0");
        Assert.Equal("44........", Row(screen, 0));
        Assert.Contains("turn: opponent", screen);
        // After five seconds the computer has moved: its first slot is empty and its piece shows
        // in row 4.
        screen = host.Play("wait 5");
        Assert.Contains("turn: you", screen);
        Assert.Contains("opponent's pieces: 1: -", screen);
        Assert.Equal("..9.......", Row(screen, 4));
        // The whole engine log must be free of exceptions, not just the last print.
        Assert.DoesNotContain("Exception", string.Join("\n", Engine.Log));
    }

    [Fact]
    public void VsModes_WantANameAndTheInternet()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1));
        // With no name typed, NoName is shown and loading never starts.
        string screen = host.Play("click Score", "click Watch");
        Assert.Contains("NoName: NoNameText \"Enter your name first\"", screen);
        Assert.DoesNotContain("Loading", screen);
        Assert.DoesNotContain("showing: NoName", host.Play("click NoNameOK"));

        // The reachability setting is changed by hand and put back in finally, so later tests see
        // the old value.
        string old = Environment.GetEnvironmentVariable("INTERNET_REACHABILITY");
        Environment.SetEnvironmentVariable("INTERNET_REACHABILITY", "NotReachable");
        try
        {
            foreach (var mode in new[] { "Score", "Killer" })
            {
                // With a name but no internet, each mode stays on the menu behind NoInternet, and
                // OK closes it before the next mode is tried.
                screen = host.Play("type NameInput Alice", "click " + mode, "click Watch");
                Assert.Contains("NoInternet: NoInternetText \"No internet connection\"", screen);
                Assert.DoesNotContain("Loading", screen);
                Assert.Contains("Menu:", screen);
                host.Play("click NoInternetOK");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("INTERNET_REACHABILITY", old);
        }
    }

    [Fact]
    public void TheTurnTimer_TakesALifeAndPassesTheTurn_AndTheLastLifeLosesTheMatch()
    {
        var host = Vs("Score", 3);
        // After 13 s it is still your turn with three lives, and 1.2 s later a life is gone and
        // the turn has passed. So the limit falls between 13 and 14.2 s.
        Assert.Contains("lives: you 3, opponent 3; turn: you", host.Play("wait 13"));
        string screen = host.Play("wait 1.2");
        Assert.Contains("lives: you 2, opponent 3; turn: opponent", screen);

        // Further timeouts take your last two lives, and losing the last one counts as a loss in
        // loseAIGetScore.
        screen = host.Play("wait 40");
        Assert.Contains("ResultText \"You lose!\"", screen);
        Assert.Contains("lives: you 0", screen);
        Assert.Equal(1, Profile.loseAIGetScore);
        Assert.Equal(0, Profile.winAIGetScore);
    }

    [Fact]
    public void ScoreMode_ClearingYourTargetWins_AndAWinAddsThreeMedalPoints()
    {
        // KEY_DATA preloads winAIGetScore at 6, so a win's +3 gives the 9 used by the
        // congratulation text and the medal. totalScore is set to 2 before the match starts.
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "KEY_DATA", "{\"playerInfo\":{\"winAIGetScore\":6}}"), 1);
        CalculateValueMap.Instance.totalScore = 2;
        host.Play("type NameInput Alice", "click Score", "click Watch");
        // At turn 6, rows 7 to 9 are full except columns 0 and 1. Your 27 ##/##/## at (7,0) fills
        // those six cells and clears all three rows for 3 points.
        GridMap.Instance.DrawMapWhenBeginTurn(Map("..33333333", "..33333333", "..33333333"), 6);
        string screen = host.Play("drag 1 7 0", "wait 1");
        Assert.Contains("PlayerPoints \"3\"", screen);
        // The computer answers your clear with one of these emoticons.
        Assert.Matches("Emoticon image (ANGRY|SAD|THINKING)_", screen);
        screen = host.Play("wait 2");
        Assert.Contains("ResultText \"You win!\"", screen);
        Assert.Equal(9, Profile.winAIGetScore);
        Assert.Equal(0, Profile.loseAIGetScore);

        screen = host.Play("click ResultOK");
        // 6 + 3 = 9 points, and Claim then shows medal_2 on the Score medal.
        Assert.Contains("CongratText \"You have won 9 points, a new medal has been unlocked\"", screen);
        Assert.Contains("MedalAI_SCORE image medal_2", host.Play("click Claim", "wait 2"));
    }

    [Fact]
    public void ScoreMode_TheComputerTakesTheMoveThatClearsMost_AndReachingItsTargetLoses()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1), 1);
        CalculateValueMap.Instance.totalScore = 2;
        host.Play("type NameInput Alice", "click Score", "click Watch");
        // 08 ##/#. at (7,3) clears rows 7 and 8; blocks alone would count more for 26 ###/### at (2,7).
        GridMap.Instance.DrawMapWhenBeginTurn(Map("3....3....", "33...3....", "33...3..3.", "333..3..33",
            "333..33.33", "333..33333", "333.333333", "3...333333"), 7);
        // After 5.5 s the computer has cleared and shows a happy emoticon. After 6.5 s more its
        // third slot is the one used, its other two pieces are still hidden, and its 2 points lose
        // you the match.
        string screen = host.Play("wait 5.5");
        Assert.Matches("Emoticon image (HAPPY|LOVE)_", screen);
        screen = host.Play("wait 6.5");
        Assert.Contains("opponent's pieces: 1: 26 ###/### (hidden)   2: 17 #../#../### (hidden)   3: -", screen);
        Assert.Contains("OpponentPoints \"2\"", screen);
        Assert.Contains("ResultText \"You lose!\"", screen);
        Assert.Equal(1, Profile.loseAIGetScore);
        Assert.Equal(0, Profile.winAIGetScore);
    }

    [Fact]
    public void ScoreMode_BothStuckWithEqualTargets_EndsOnceAsAWin()
    {
        // CountWin starts at 2. A Holed board at turn 6 leaves only lone holes, and both sides are
        // stuck.
        var host = Vs("Score", 1, "CountWin", 2);
        GridMap.Instance.DrawMapWhenBeginTurn(Holed(), 6);
        // The prints from before and after the wait are joined, so a second Game Over would be
        // counted.
        string screen = host.Screen() + host.Play("wait 3");
        Assert.Single(Regex.Matches(screen, "Game OVer!!"));
        Assert.Contains("ResultText \"You win!\"", screen);
        // The win adds 3 to winAIGetScore, and CountWin stays at 2 in Score mode.
        Assert.Equal((3, 0, 0, 2), (Profile.winAIGetScore, Profile.loseAIGetScore, Profile.loseAIKiller, PlayerPrefs.GetInt("CountWin")));
    }

    [Fact]
    public void KillerMode_TheComputerTakesYourLastPlace_AndWhoeverCannotMoveLoses()
    {
        var host = Vs("Killer", 1, "CountWin", 2);
        // Your ## fits only at (1,7); the computer's #./## fits only there too (its #/#/# fits at (5,1)).
        GridMap.Instance.DrawMapWhenBeginTurn(Holed((0, 7), (1, 7), (1, 8), (5, 1), (6, 1)), 5);
        // After 20 s you have not moved. The computer's #./## has taken (1,7), the only place your
        // ## fitted, so you cannot move: you lose and CountWin drops from 2 to 0.
        string screen = host.Play("wait 20");
        Assert.Contains("opponent's pieces: 1: 05 #/#/# (hidden)   2: 28 ####/#### (hidden)   3: -", screen);
        Assert.Contains("ResultText \"You lose!\"", screen);
        Assert.Equal(1, Profile.loseAIKiller);
        Assert.Equal(0, PlayerPrefs.GetInt("CountWin"));
    }

    [Fact]
    public void KillerMode_WhenNoPlaceScores_TheComputerStillPlaysAPieceThatFits()
    {
        var host = Vs("Killer", 1);
        // Of its pieces only #./## fits, at (8,8) among full cells (nothing to gain there); your ## fits at (2,0).
        GridMap.Instance.DrawMapWhenBeginTurn(string.Concat("33333333.3", "33333.3333", "..33333333", "333333333.", "333333.333",
            "333.333333", "3333333.33", "33.3333333", "3333.333.3", ".3333333..").Replace('.', '0'), 5);
        string screen = host.Play("wait 12");
        // Your two free cells in row 2 stay empty. The computer's piece shows as digits in rows 8
        // and 9, and \d leaves its colour open.
        Assert.Equal("..33333333", Row(screen, 2));
        Assert.Matches(@"^3333\.333\d3$", Row(screen, 8));
        Assert.Matches(@"^\.3333333\d\d$", Row(screen, 9));
        Assert.Contains("turn: you", screen);
    }

    [Fact]
    public void KillerMode_LeavingTheComputerNoMoveWins_AndTheWinStreakMakesItPlayHarder()
    {
        // The prefs path is kept so the second start reads the same file, which by then holds
        // CountWin 3.
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "CountWin", 2);
        var host = TestGame.Start(prefs, 1);
        host.Play("type NameInput Alice", "click Killer", "click Watch");
        // Row 0's lone hole is at column 0, so the holes at 7 to 9 make a run of three. Your 04
        // ### from slot 2 fills that run and leaves the computer only lone holes.
        GridMap.Instance.DrawMapWhenBeginTurn(Holed((0, 7), (0, 8), (0, 9)), 6);
        string screen = host.Play("drag 2 0 7", "wait 3");
        Assert.Contains("ResultText \"You win!\"", screen);
        Assert.Equal(3, Profile.winAIKiller);
        Assert.Equal(3, PlayerPrefs.GetInt("CountWin"));

        // Three wins in a row: the same opening meets another answer than a new player's.
        host = TestGame.Start(prefs, 1);
        // Same seed and opening after three wins: the computer answers in row 1. A new player from
        // Vs gets the answer in row 3.
        screen = host.Play("type NameInput Alice", "click Killer", "click Watch", "drag 1 0 0", "wait 5");
        Assert.Equal("11...2222.", Row(screen, 1));
        screen = Vs("Killer", 1).Play("drag 1 0 0", "wait 5");
        Assert.Equal("11........", Row(screen, 1));
        Assert.Equal("..2222....", Row(screen, 3));
    }

    [Fact]
    public void TurnDataThatIsNotWellFormed_IsIgnored()
    {
        var host = Vs("Score", 1);
        // The board rows are taken before the bad data is sent, so they can be compared
        // afterwards.
        string board = string.Concat(Enumerable.Range(0, 10).Select(r => Row(host.Screen(), r)));
        // A map four cells long and a map with a letter are both dropped, and neither throws.
        GridMap.Instance.DrawMapWhenBeginTurn("1234", 6);
        GridMap.Instance.DrawMapWhenBeginTurn(Map("..x3333333"), 6);
        string screen = host.Play("wait 1");
        Assert.Equal(board, string.Concat(Enumerable.Range(0, 10).Select(r => Row(screen, r))));
        Assert.DoesNotContain("Exception", string.Join("\n", Engine.Log));

        // Online turn data also carries both trays (pool numbers) and the move's row and column.
        var valid = typeof(GridMap).GetMethod("IsValidTurnData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // IsValidTurnData is private, so it is called by reflection with true for online data.
        Func<string, bool> online = data => (bool)valid.Invoke(GridMap.Instance, new object[] { data, true });
        string map = Map("..33333333");
        // After the 100 map cells come two trays of three two-digit pool numbers each, then one
        // digit each for row and column.
        Assert.True(online(map + "070200" + "332901" + "45"));
        Assert.False(online(map + "070200" + "343301" + "45"));
        // A letter in a tray or in the row/column digits makes the data invalid.
        Assert.False(online(map + "07a200" + "332901" + "45"));
        Assert.False(online(map + "070200" + "332901" + "4x"));
    }

    [Fact]
    public void Surrender_TakesAWinsPointsAway_AndEndsTheMatchAsALoss()
    {
        // The Surrender button first opens a confirmation. Yes takes 3 from winAIGetScore, so 5
        // becomes 2, and the match ends as a loss.
        var host = Vs("Score", 3, "KEY_DATA", "{\"playerInfo\":{\"winAIGetScore\":5}}");
        Assert.Contains("showing: SurrenderConfirm", host.Play("click SurrenderButton"));
        string screen = host.Play("click SurrenderYes", "wait 1");
        Assert.Contains("ResultText \"You surrendered. You lose!\"", screen);
        Assert.Equal(2, Profile.winAIGetScore);
        Assert.Contains("showing: Menu", host.Play("click ResultOK", "wait 1"));
    }

    [Fact]
    public void Surrender_NoKeepsPlaying_AndPointsStopAtZero()
    {
        var host = Vs("Killer", 3, "KEY_DATA", "{\"playerInfo\":{\"winAIKiller\":2,\"winAIGetScore\":7}}");
        // No closes the confirmation, and no result is shown.
        string screen = host.Play("click SurrenderButton", "click SurrenderNo", "wait 1");
        Assert.DoesNotContain("SurrenderConfirm", screen);
        Assert.DoesNotContain("Result", screen);
        screen = host.Play("click SurrenderButton", "click SurrenderYes", "wait 3");
        Assert.Contains("You surrendered. You lose!", screen);
        // winAIKiller 2 minus 3 stops at 0. winAIGetScore is left at 7 because this match is
        // Killer.
        Assert.Equal(0, Profile.winAIKiller);
        Assert.Equal(7, Profile.winAIGetScore);
    }

    [Fact]
    public void AMatchLeftInTheBackgroundOver20Seconds_IsDisconnected_AndOKEndsItAsALoss()
    {
        var host = Vs("Score", 3);
        // 19 s in the background is under the limit and the match goes on. 21 s is over it.
        string screen = host.Play("background 19", "wait 1");
        Assert.DoesNotContain("Disconnected", screen);
        Assert.Contains("turn: you", screen);

        screen = host.Play("background 21", "wait 3");
        Assert.Contains("Disconnected: DisconnectedText \"You were disconnected\"", screen);
        // The Disconnected dialog pauses the game at timeScale 0. OK sets it back to 1 and ends
        // the match as a loss.
        Assert.Equal(0f, Time.timeScale);
        screen = host.Play("click DisconnectedOK", "wait 3");
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("ResultText \"You lose!\"", screen);
        Assert.Equal(1, Profile.loseAIGetScore);
        Assert.Contains("showing: Menu", host.Play("click ResultOK", "wait 1"));
    }

    [Fact]
    public void TheDebugButton_ShowsTheConnectionStateWhileToggledOn()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1));
        // Toggled on before any connection, the debug line shows PeerCreated.
        Assert.Contains("[DebugConnection] | State \"PeerCreated\"", host.Play("click DebugConnection"));
        // Choosing a vs mode connects first (and fails here: no server); then the name is missing.
        Assert.Contains("State \"Disconnected\"", host.Play("click Score", "click Watch"));
        // Toggling it off removes the State line from the screen.
        Assert.DoesNotContain("State \"", host.Play("click NoNameOK", "click DebugConnection"));
    }
}
