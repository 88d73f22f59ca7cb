// The services: ads, chat, reminder and tracking.
using UnityEngine;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void StartUp_InitialisesTheAdUnitsAnalyticsAndSignIn()
    {
        string screen = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1)).Screen();
        Assert.Contains("[IronSource] init app key blockpuzzle-app-key with units rewardedvideo, interstitial, offerwall, banner", screen);
        Assert.Contains("[IronSource] banner displayed (BANNER 320x50, BOTTOM)", screen);
        Assert.Contains("[IronSource] interstitial ready", screen);
        Assert.Contains("[GameAnalytics] initialised", screen);
        Assert.Contains("[Facebook] app event \"Start Game\"", screen);
    }

    [Fact]
    public void Interstitial_AClosedOneLoadsTheNext()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        host.Screen();
        // Real time is moved on by exactly GridMap's interstitial delay before the interstitial is
        // asked for.
        Engine.PassRealtime(GridMap.Instance.timerDelayShowInter);
        CoreManager.Instance.showInterstitial(false);
        host.Run(0.5f);
        // The pattern fixes the order: the shown ad closes before the next one loads and becomes
        // ready.
        Assert.Matches(@"interstitial ad shown[\s\S]*interstitial ad closed[\s\S]*interstitial loading[\s\S]*interstitial ready", host.Screen());
    }

    [Fact]
    public void WatchToPlay_AFailedVideoKeepsTheScreen_ClosingStartsNothing()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        string screen = null;
        // WithEnv sets ADS_REWARDED_FAIL only while these two clicks run, so just this Watch
        // fails, and the old value is restored afterwards.
        TestGame.WithEnv("ADS_REWARDED_FAIL", "1", () => screen = host.Play("click Classic", "click Watch"));
        Assert.Contains("rewarded video show failed", screen);
        Assert.Contains("showing: WatchAds, Menu", screen);

        // The print is appended to, so the asserts below see the failure screen and the screen
        // after closing.
        screen += host.Play("click WatchClose", "wait 1");
        Assert.Contains("showing: Menu\n", screen);
        // An empty blockOnMap and no Start design event show that closing began no game.
        Assert.Null(GridMap.Instance.blockOnMap);
        Assert.DoesNotContain("[GameAnalytics] design \"Start", screen);
    }

    [Fact]
    public void Tracking_SendsTheStartOfEachModeAndTheEndOfTheApp()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        // The 8x8 game is left through Pause and Home, and then Classic starts the 10x10 game.
        // Quit sends the app-end progression, so the log holds both starts and then the end.
        string log = host.Play("click Classic8x8", "click Pause", "click PauseHome", "click Classic", "click Watch", "quit");
        Assert.Matches("design \"Start OFFLINE_8x8\"[\\s\\S]*design \"Start OFFLINE_10x10\"[\\s\\S]*progression Complete \"Game End\"", log);
    }

    [Fact]
    public void Reminder_IsScheduledInTheBackgroundOnlyAfterTheTutorial_AndClearedOnReturn()
    {
        var host = TestGame.Start();
        // Start() without prefs makes a new file where the tutorial is not done, so going to the
        // background schedules nothing.
        Assert.DoesNotContain("Reminder", host.Play("background 30"));

        host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        Assert.Matches("Reminder notification scheduled[\\s\\S]*Reminder notification cleared", host.Play("background 30"));
    }

    [Fact]
    public void Chat_ConnectsUnderTheSavedNickName_OnEnter()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "NickName", "Alice"));
        Assert.Contains("ChatName \"Alice\"", host.Screen());
        // Typing Zed still connects as Alice, so the connection uses the saved NickName and not
        // the typed text.
        Assert.Contains("[GUIChat] connected as Alice", host.Play("type ChatName Zed"));
    }
}
