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
}
