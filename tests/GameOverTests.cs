// The classic game over and what it rests on: no-move detection, revive by video, the paced
// interstitial, the medal popup, the eye button and replaying the mode that ended.
using UnityEngine;
using Xunit;

public class GameOverTests
{
    /// <summary>
    /// Prefs for a player past the tutorial and first play, with a saved game under the given key.
    /// The save holds its score, its tray piece names and a ClassicTests.Holed board, 8 wide for
    /// SavedMap8 and 10 otherwise.
    /// </summary>
    static string Prefs(string key, int score, params string[] tray) => TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1,
        key, TestGame.SavedMap(score, tray, ClassicTests.Holed(key == "SavedMap8" ? 8 : 10)));

    [Fact]
    public void NoPieceFits_OffersRevive_ClosingShowsGameOverWithScoreAdAndMedal_EyeShowsTheScreenshot()
    {
        var host = TestGame.Start(Prefs("SavedMap10", 120, "01", "06", "00"));
        // The restored game opens without the revive offer.
        string screen = host.Play("click Classic", "click Watch", "background 200");
        Assert.DoesNotContain("Revive", screen);

        // Dropping the 1x1 piece adds one point (120 to 121) and leaves a tray where nothing fits,
        // so Revive appears with piece 2 greyed.
        screen = host.Play("drag 1 9 7");
        Assert.Contains("showing: Revive", screen);
        Assert.Contains("2: 06 ##/## (grey)", screen);

        // Closing the offer ends the game. Because 121 passes 100 points, a medal popup joins the
        // game-over panel. An interstitial is shown, the 10x10 best becomes 121, the play count
        // becomes 1 and the saved game is deleted.
        screen = host.Play("click ReviveClose", "wait 4");
        Assert.Contains("showing: GameOver, Congratulation", screen);
        Assert.Contains("GameOverScore \"121\"", screen);
        Assert.Contains("CongratText \"You have reached 100 points, a new medal has been unlocked\"", screen);
        Assert.Contains("[IronSource] interstitial ad shown", screen);
        Assert.Contains("[GameAnalytics] design \"Lose OFFLINE_10x10\"", screen);
        Assert.Equal(121, DataManager.instance.P_PlayerData.playerInfo.score10x10);
        Assert.Equal(1, LocalPlayerProfile.Instance.PlayCount);
        Assert.False(PlayerPrefs.HasKey("SavedMap10"));

        // The Eye button shows the screenshot only while it is held.
        Assert.Contains("showing: GameOver, FullScreenshot", host.Play("click Claim", "press Eye"));
        Assert.DoesNotContain("FullScreenshot", host.Play("release Eye"));

        // Back on the menu, the 10x10 medal shows its second image.
        screen = host.Play("click GameOverHome", "wait 2");
        Assert.Contains("showing: Menu", screen);
        Assert.Contains("MedalOFFLINE_10x10 image medal_2", screen);
    }

    [Fact]
    public void ARestoredBoardWithNoMove_OffersRevive_AFailedVideoKeepsTheOffer_ARewardDealsAFreshTray()
    {
        // With score 7, a 06 piece and two empty slots, the restored board has no move, so the
        // offer appears as soon as the game opens.
        var host = TestGame.Start(Prefs("SavedMap10", 7, "06", "00", "00"));
        string screen = host.Play("click Classic", "click Watch");
        Assert.Contains("showing: Revive", screen);
        Assert.Contains("tray: 1: 06 ##/## (grey)", screen);

        // With ADS_REWARDED_FAIL set, the video fails and the offer and greyed tray stay as they
        // were.
        TestGame.WithEnv("ADS_REWARDED_FAIL", "1", () => screen = host.Play("click ReviveWatch"));
        Assert.Contains("rewarded video show failed", screen);
        Assert.Contains("showing: Revive", screen);
        Assert.Contains("tray: 1: 06 ##/## (grey)", screen);

        // A granted reward closes the offer, deals three new pieces and marks the grid as revived.
        screen = host.Play("click ReviveWatch");
        Assert.Contains("rewarded video reward granted", screen);
        Assert.DoesNotContain("Revive", screen);
        Assert.Matches(@"tray: 1: \d\d \S+   2: \d\d \S+   3: \d\d \S+", screen);
        Assert.True(GridMap.Instance.isRevive);
    }

    [Fact]
    public void ReplayFromGameOver_StartsTheModeThatEnded()
    {
        var host = TestGame.Start(Prefs("SavedMap8", 0, "06", "00", "00"));
        // The 8x8 game ends at score 0 with no interstitial. Its replay starts an empty 8x8 board
        // with no panel showing.
        string screen = host.Play("click Classic8x8", "click ReviveClose", "wait 4");
        Assert.Contains("showing: GameOver", screen);
        Assert.DoesNotContain("interstitial ad shown", screen);
        screen = host.Play("click GameOverReplay");
        Assert.Contains("showing: \n", screen);
        Assert.Contains("board 8x8", screen);
        Assert.Contains("   0 ........", screen);

        // Replaying from 10x10 goes through the WatchAds panel first; Watch then opens an empty
        // 10x10 board.
        host = TestGame.Start(Prefs("SavedMap10", 0, "06", "00", "00"));
        screen = host.Play("click Classic", "click Watch", "click ReviveClose", "wait 4", "click GameOverReplay");
        Assert.Contains("showing: WatchAds", screen);
        screen = host.Play("click Watch");
        Assert.Contains("board 10x10", screen);
        Assert.Contains("   0 ..........", screen);

        // Closing the video screen instead brings the menu back.
        host = TestGame.Start(Prefs("SavedMap10", 0, "06", "00", "00"));
        screen = host.Play("click Classic", "click Watch", "click ReviveClose", "wait 4", "click GameOverReplay", "click WatchClose", "wait 1");
        Assert.Contains("showing: Menu\n", screen);
    }
}
