// Classic 10x10 and 8x8 and the rules they rest on: clears and bonus, new tray, hint, save/restore.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts the game through TestGame with saved preferences and an optional random seed.
/// It feeds the game commands (click a name, drag a tray slot to a row and column, wait some
/// seconds) and reads the text screen it returns.
/// </summary>
public class ClassicTests
{
    /// <summary>
    /// Takes the board rows that follow the column ruler (a line of five spaces, 0 and more digits)
    /// up to the tray line; the lazy match stops at the first tray.
    /// </summary>
    static string Board(string screen) => Regex.Match(screen, @"\n     0\d+\n([\s\S]*?)  tray").Groups[1].Value;

    static string Tray(string screen) => Regex.Match(screen, @"tray: (.*)").Groups[1].Value;

    /// <summary>A full board with lone empty cells, two in every row and column (so one more block clears nothing), plus the given holes.</summary>
    internal static string[] Holed(int size, params (int row, int col)[] extra) => Enumerable.Range(0, size).Select(r => string.Concat(
        Enumerable.Range(0, size).Select(c => ((c - 3 * r) % (size / 2) + size) % (size / 2) == 0 || extra.Contains((r, c)) ? '.' : '3'))).ToArray();

    [Fact]
    public void Classic10x10_StartsAfterTheVideo_SavesEachMove_AndComesBackWhenChosenAgain()
    {
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1);
        var host = TestGame.Start(prefs, seed: 3);
        string screen = host.Play("click Classic");
        // Classic 10x10 first shows the WatchAds screen; the board appears only after Watch is
        // clicked.
        Assert.Contains("showing: WatchAds", screen);
        screen = host.Play("click Watch");
        Assert.Contains("board 10x10", screen);
        Assert.Contains("   0 ..........", screen);
        Assert.Matches(@"tray: 1: \d\d \S+   2: \d\d \S+   3: \d\d \S+", screen);

        screen = host.Play("drag 1 0 0", "wait 1");
        // Counts the digits in the board rows. One piece on an empty 10x10 board cannot fill a
        // line, so every filled cell is one point of score.
        int blocks = Regex.Matches(Board(screen), @"(?m)^ +\d+ (\S+)").Sum(m => m.Groups[1].Value.Count(char.IsDigit));
        Assert.True(blocks > 0);
        Assert.Contains("Score \"" + blocks + "\"", screen);
        Assert.Contains("\"score\":" + blocks, PlayerPrefs.GetString("SavedMap10"));
        string board = Board(screen);
        string tray = Tray(screen);

        // Restarts with another seed and the same prefs; the board, tray and score must match the
        // saved game.
        host = TestGame.Start(prefs, seed: 99);
        screen = host.Play("click Classic", "click Watch", "wait 1");
        Assert.Equal(board, Board(screen));
        // Grey marks are stripped before comparing, so only the pieces themselves must match.
        Assert.Equal(tray.Replace(" (grey)", ""), Tray(screen).Replace(" (grey)", ""));
        Assert.Contains("Score \"" + blocks + "\"", screen);
    }

    [Fact]
    public void FullRowsAndColumns_ClearWithTheirBonus_ScoreAndHighScoreCountUp_AndThreePiecesBringANewTray()
    {
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "HISCORE", 20, "SavedMap10", TestGame.SavedMap(0, new[] { "01", "01", "01" },
            "4.........", "4.........", "4.........", "4.........", "4.........", "4.........", "4.........", "4.........",
            ".555555555", "666666666."));
        var host = TestGame.Start(prefs);
        string screen = host.Play("click Classic", "click Watch");
        Assert.Contains("HighScore \"20\"", screen);

        // (8,0) fills row 8 and column 0 at once: 1 + 30; row 9 loses its first block.
        screen = host.Play("drag 1 8 0", "wait 1.5");
        Assert.Contains("   0 ..........", screen);
        Assert.Contains("   8 ..........", screen);
        Assert.Contains("   9 .66666666.", screen);
        Assert.Contains("Score \"31\"", screen);
        Assert.Contains("HighScore \"31\"", screen);

        // (9,0) clears nothing: 1; (9,9) fills row 9 alone: 1 + 10.
        screen = host.Play("drag 2 9 0", "drag 3 9 9", "wait 1.5");
        Assert.Contains("   9 ..........", screen);
        // 31 + 1 + 11 = 43; the high score follows because it passes the stored 20.
        Assert.Contains("Score \"43\"", screen);
        Assert.Equal(43, PlayerPrefs.GetInt("HISCORE"));
        // All three pieces were used, so the tray is full again.
        Assert.Matches(@"tray: 1: \d\d \S+   2: \d\d \S+   3: \d\d \S+", screen);
    }

    [Fact]
    public void WhenOnlyOnePlaceFitsTheLastPiece_TheHintMarksIt()
    {
        // The 2x2 piece fits only the square hole at (0,1); the 1x1 goes to a lone cell.
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1,
            "SavedMap10", TestGame.SavedMap(0, new[] { "01", "06", "00" }, Holed(10, (0, 1), (0, 2), (1, 1), (1, 2))));
        var host = TestGame.Start(prefs);
        string screen = host.Play("click Classic", "click Watch");
        // No hint is shown while two pieces remain.
        Assert.DoesNotContain("*", Board(screen));

        screen = host.Play("drag 1 9 7");
        Assert.Contains("   9 33.3333233", screen);
        Assert.Contains("   0 .**33.3333", screen);
        Assert.Contains("   1 3**.3333.3", screen);
        // Exactly four marks: the cells of the one spot where the remaining piece fits.
        Assert.Equal(4, Board(screen).Split('*').Length - 1);
    }

    [Fact]
    public void ANearlyFullBoard_StillGetsANewTray()
    {
        // The 2x2 fills rows 0 and 1 and columns 0 and 1: before they clear, eight cells are free.
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "SavedMap10", TestGame.SavedMap(0, new[] { "06", "00", "00" },
            Enumerable.Range(0, 10).Select(r => string.Concat(Enumerable.Range(0, 10).Select(c => (r < 2 ? c < 2 : c == r) ? '.' : '3'))).ToArray()));
        string screen = TestGame.Start(prefs).Play("click Classic", "click Watch", "drag 1 0 0", "wait 1.5");
        Assert.Contains("   0 ..........", screen);
        Assert.Matches(@"tray: 1: \d\d \S+   2: \d\d \S+   3: \d\d \S+", screen);
        // Dealing a tray on this crowded board must log no exception.
        Assert.DoesNotContain("Exception", string.Join("\n", Engine.Log));
    }

    [Fact]
    public void Classic8x8_StartsWithoutAVideo_AndKeepsItsOwnHighScoreAndSave()
    {
        string prefs = TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "HISCORE", 500);
        var host = TestGame.Start(prefs, seed: 5);
        string screen = host.Play("click Classic8x8");
        Assert.Contains("board 8x8", screen);
        // HISCORE's 500 belongs to 10x10, so 8x8 starts from 0.
        Assert.Contains("HighScore \"0\"", screen);

        screen = host.Play("drag 1 0 0", "wait 1");
        int score = PlayerPrefs.GetInt("HISCORE8x8");
        Assert.True(score > 0);
        Assert.Contains("HighScore \"" + score + "\"", screen);
        Assert.Equal(500, PlayerPrefs.GetInt("HISCORE"));
        Assert.Contains("\"score\":" + score, PlayerPrefs.GetString("SavedMap8"));
        // Playing 8x8 writes only its own save key.
        Assert.False(PlayerPrefs.HasKey("SavedMap10"));
    }
}
