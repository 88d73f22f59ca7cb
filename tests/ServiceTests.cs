// The services: ads (20), chat (19), reminder (23), tracking (24) and the saved profile.
using System.Linq;
using GameAnalyticsSDK;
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
    public void Interstitial_ShowsOnlyEvery180Seconds_AndAClosedOneLoadsTheNext()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        host.Screen();
        CoreManager.Instance.showInterstitial(true);
        Engine.PassRealtime(170);
        CoreManager.Instance.showInterstitial(false);
        Assert.DoesNotContain("interstitial ad shown", host.Screen());

        Engine.PassRealtime(15);
        CoreManager.Instance.showInterstitial(false);
        host.Run(0.5f);
        string log = host.Screen();
        Assert.Contains("interstitial ad shown", log);
        Assert.Matches(@"interstitial ad closed[\s\S]*interstitial loading[\s\S]*interstitial ready", log);

        Engine.PassRealtime(100);
        CoreManager.Instance.showInterstitial(false);
        Assert.DoesNotContain("interstitial ad shown", host.Screen());
    }

    [Fact]
    public void WatchToPlay_AFailedVideoKeepsTheScreen_ClosingStartsNothing()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        string screen = null;
        TestGame.WithEnv("ADS_REWARDED_FAIL", "1", () => screen = host.Play("click Classic", "click Watch"));
        Assert.Contains("rewarded video show failed", screen);
        Assert.Contains("showing: WatchAds, Menu", screen);

        screen = host.Play("click WatchClose", "wait 1");
        Assert.Contains("showing: Menu\n", screen);
        Assert.Null(GridMap.Instance.blockOnMap);
        Assert.DoesNotContain(GameAnalytics.Events, e => e.Name.StartsWith("Start"));
    }

    [Fact]
    public void Tracking_SendsTheStartOfEachModeAndTheEndOfTheApp()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        host.Play("click Classic8x8", "click Pause", "click PauseHome", "click Classic", "click Watch", "quit");
        Assert.Equal(new[] { "design \"Start OFFLINE_8x8\"", "design \"Start OFFLINE_10x10\"", "progression Complete \"Game End\"" },
            GameAnalytics.Events.Select(e => e.ToString()));
    }

    [Fact]
    public void Reminder_IsScheduledInTheBackgroundOnlyAfterTheTutorial_AndClearedOnReturn()
    {
        var host = TestGame.Start();
        Assert.DoesNotContain("Reminder", host.Play("background 30"));

        host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        Assert.Matches("Reminder notification scheduled[\\s\\S]*Reminder notification cleared", host.Play("background 30"));
    }

    [Fact]
    public void Chat_ConnectsUnderTheSavedNickName_OnEnter_AndRefusesWithoutOne()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "NickName", "Alice"));
        Assert.Contains("ChatName \"Alice\"", host.Screen());
        Assert.Contains("[GUIChat] connected as Alice", host.Play("type ChatName Zed"));

        host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        Assert.Contains("[GUIChat] connect refused: no user name", host.Play("click ChatConnect"));
    }

    [Fact]
    public void Profile_IsKeptAcrossAReload_WinsAddThree_ASurrenderTakesThreeButNotBelowZero()
    {
        string prefs = TestGame.NewPrefs();
        TestGame.Start(prefs);
        Assert.False(PlayerPrefs.HasKey("KEY_DATA"));
        string name = DataManager.instance.P_PlayerData.playerInfo.name;
        Assert.True(System.Guid.TryParse(name, out _));
        DataManager.instance.AddWinAIGetScore();
        DataManager.instance.AddWinAIGetScore();
        DataManager.instance.SubPointSurrenderGetScore();
        DataManager.instance.AddWinAIKiller();
        DataManager.instance.SubPointSurrenderKiller();
        DataManager.instance.SubPointSurrenderKiller();
        DataManager.instance.AddLoseAIKiller();
        DataManager.instance.SaveScore10x10(40);
        DataManager.instance.SaveScore10x10(25);

        TestGame.Start(prefs);
        var info = DataManager.instance.P_PlayerData.playerInfo;
        Assert.Equal((name, 3, 0, 1, 25), (info.name, info.winAIGetScore, info.winAIKiller, info.loseAIKiller, info.score10x10));
    }
}
