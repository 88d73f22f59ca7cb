/*
 * Checks the first-run tutorial. A fresh prefs file opens the hint step on a prepared board, and
 * drags onto the shown cells walk through the steps until DoneTutorial is set and an ordinary game
 * follows, which is saved as the 8x8 game. The second test drags onto a wrong cell at each step:
 * the piece goes only on the shown cell, except at the last step, which leaves it free.
 */
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartOpensTheTutorialAndItsStepsPlayToANormalGame()
    {
        string prefs = TestGame.NewPrefs();
        var host = TestGame.Start(prefs);
        string screen = host.Screen();
        Assert.Contains("Tutorial: Hint", screen);
        Assert.Contains("   7 891234*.", screen);

        // The waits let each step finish before the next drag. After the third step the tutorial
        // is done and the tray holds ordinary pieces.
        screen = host.Play("drag 1 7 6", "wait 2", "drag 1 6 5", "wait 2", "drag 1 6 0", "wait 1");
        Assert.True(LocalPlayerProfile.Instance.DoneTutorial);
        Assert.DoesNotContain("Exception", screen);
        Assert.Matches(@"tray: 1: \d\d ", screen);

        // That game is the 8x8 one and is saved as such: after a restart, 8x8 brings it back.
        screen = host.Play("wait 2");
        string restarted = TestGame.Start(prefs).Play("click Classic8x8");
        // The restart's 8x8 screen must show the same HUD and tray lines as before the restart, so
        // the game was saved and loaded back.
        Assert.Contains(Regex.Match(screen, "ClassicHUD: .*").Value, restarted);
        Assert.Contains(Regex.Match(screen, "tray: .*").Value, restarted);
    }

    [Fact]
    public void ATutorialPieceGoesOnlyOnTheShownCell_AndTheLastStepLeavesItFree()
    {
        var host = TestGame.Start();
        string screen = host.Play("drag 1 0 0");
        // Row 0 stays empty and the piece is still in the tray, so the drag to a cell that was not
        // shown was refused.
        Assert.Contains("   0 ........", screen);
        Assert.Contains("   7 891234*.", screen);
        Assert.Contains("tray: 1: 01(Clone) ##", screen);
        Assert.False(LocalPlayerProfile.Instance.DoneTutorial);

        screen = host.Play("drag 1 7 6", "wait 2", "drag 1 0 0", "wait 2");
        Assert.Contains("   0 ........", screen);
        Assert.Contains("tray: 1: 01(Clone) ###", screen);

        screen = host.Play("drag 1 6 5", "wait 2", "drag 1 0 0", "wait 1");
        // At the last step the same drag to (0,0) is accepted, and the piece fills column 0 of
        // rows 0 and 1.
        Assert.Contains("   0 5.......", screen);
        Assert.Contains("   1 5.......", screen);
        Assert.True(LocalPlayerProfile.Instance.DoneTutorial);
    }
}
