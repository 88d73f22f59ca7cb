using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartOpensTheTutorialAndItsStepsPlayToANormalGame()
    {
        var host = TestGame.Start();
        string screen = host.Screen();
        Assert.Contains("Tutorial: Hint", screen);
        Assert.Contains("   7 891234*.", screen);

        screen = host.Play("drag 1 7 6", "wait 2", "drag 1 6 5", "wait 2", "drag 1 6 0", "wait 1");
        Assert.True(LocalPlayerProfile.Instance.DoneTutorial);
        Assert.DoesNotContain("Exception", screen);
        Assert.Matches(@"tray: 1: \d\d ", screen);
    }

    [Fact]
    public void ATutorialPieceGoesOnlyOnTheShownCell_AndTheLastStepLeavesItFree()
    {
        var host = TestGame.Start();
        string screen = host.Play("drag 1 0 0");
        Assert.Contains("   0 ........", screen);
        Assert.Contains("   7 891234*.", screen);
        Assert.Contains("tray: 1: 01(Clone) ##", screen);
        Assert.False(LocalPlayerProfile.Instance.DoneTutorial);

        screen = host.Play("drag 1 7 6", "wait 2", "drag 1 0 0", "wait 2");
        Assert.Contains("   0 ........", screen);
        Assert.Contains("tray: 1: 01(Clone) ###", screen);

        screen = host.Play("drag 1 6 5", "wait 2", "drag 1 0 0", "wait 1");
        Assert.Contains("   0 5.......", screen);
        Assert.Contains("   1 5.......", screen);
        Assert.True(LocalPlayerProfile.Instance.DoneTutorial);
    }
}
