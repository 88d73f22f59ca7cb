// The menu and its panels: pause, theme shop, avatar, sign-in, medals, rating, back key.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Reports whether the object at this path under the scene root is itself active. Find returns
    /// null for a missing path, so a wrong path throws here instead of reading false.
    /// </summary>
    static bool Active(HostSession host, string path) => host.Scene.Root.transform.Find(path).gameObject.activeSelf;

    [Fact]
    public void Pause_ResumesMutesOpensTheShopReplaysFreshAndGoesHome()
    {
        // A saved 10x10 game at score 9, with three 01 pieces and only the first cell filled,
        // gives the pause menu a game to act on.
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "SavedMap10",
            TestGame.SavedMap(9, new[] { "01", "01", "01" }, "2" + new string('.', 99))));
        string screen = host.Play("click Classic", "click Watch", "click Pause");
        Assert.Contains("showing: Pause", screen);
        Assert.DoesNotContain("Pause", host.Play("click Resume", "wait 0.5"));

        // Sound off swaps the icon to sound_off, and the drop made after resuming plays no effect
        // sound. The placed block shows at row 5, column 5.
        screen = host.Play("click Pause", "click Sound");
        Assert.Contains("SoundIcon image sound_off", screen);
        Assert.Contains("   5 .....2....", host.Play("click Resume", "wait 0.5", "drag 1 5 5"));
        Assert.False(SoundManager.Instance.m_audioSourceEffect.isPlaying);
        // Sound goes back on, then the theme button opens the shop over the still-open pause
        // panel.
        screen = host.Play("click Pause", "click Sound", "click PauseTheme");
        Assert.Contains("SoundIcon image sound_on", screen);
        Assert.Contains("showing: Pause, Shop", screen);

        // Replay from pause starts over: score 0, an empty board (the cells in rows 0 and 5 are
        // gone) and the saved game removed.
        screen = host.Play("click ShopClose", "click PauseReplay", "wait 0.5");
        Assert.Contains("showing: \n", screen);
        Assert.Contains("Score \"0\"", screen);
        Assert.Contains("   0 ..........", screen);
        Assert.Contains("   5 ..........", screen);
        Assert.False(PlayerPrefs.HasKey("SavedMap10"));

        Assert.Contains("showing: Menu", host.Play("click Pause", "click PauseHome", "wait 0.5"));
    }

    [Fact]
    public void ThemeShop_RepaintsMenuBoardAndGameOver_AndIsKeptOnRestart()
    {
        // The same prefs string is reused for a second Start, which must show the theme chosen in
        // the first run.
        string prefs = TestGame.NewPrefs("DoneTutorial", 1);
        var host = TestGame.Start(prefs);
        string screen = host.Play("click Shop");
        Assert.Contains("showing: Shop", screen);
        screen = host.Play("click Theme2", "click ShopClose");
        Assert.Contains("Menu image background2", screen);
        // The game-over panel is repainted too; it is checked through its Image sprite because it
        // is not showing.
        Assert.Equal("background2", host.Scene.Root.transform.Find("GameOver").GetComponent<UnityEngine.UI.Image>().sprite.name);

        host = TestGame.Start(prefs);
        Assert.Contains("Menu image background2", host.Screen());
        // In an 8x8 game only theme 2's map background and 8x8 grid background are active, and
        // theme 0's are not.
        host.Play("click Classic8x8");
        Assert.True(Active(host, "Game/Backgrounds/MapBG2") && Active(host, "Game/Grid8/GridBG8_2"));
        Assert.False(Active(host, "Game/Backgrounds/MapBG0") || Active(host, "Game/Grid8/GridBG8_0"));
    }

    [Fact]
    public void ChosenAvatar_IsKeptAfterOK_AndAcrossARestart_OnMenuAndInGame()
    {
        string prefs = TestGame.NewPrefs("DoneTutorial", 1);
        var host = TestGame.Start(prefs);
        Assert.Contains("showing: Avatars", host.Play("click Avatar"));
        // OK keeps the picked avatar on the menu. After a restart it shows both on the menu and as
        // the in-game player avatar.
        string screen = host.Play("click avatar_3", "click AvatarOK");
        Assert.Contains("showing: Menu", screen);
        Assert.Contains("Avatar picture avatar_3", screen);

        host = TestGame.Start(prefs);
        Assert.Contains("Avatar picture avatar_3", host.Screen());
        Assert.Contains("PlayerAvatar picture avatar_3", host.Play("click Classic8x8"));
    }

    /// <summary>
    /// Writes a one-account JSON file under a fresh GUID name so runs never share it. The picture
    /// path gets forward slashes because a backslash would start an escape inside the JSON string.
    /// </summary>
    static string Accounts(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N") + ".json");
        string picture = Path.Combine(AppContext.BaseDirectory, "Facebook", "player.png").Replace("\\", "/");
        File.WriteAllText(path, "[{\"id\":\"100000000000077\",\"name\":\"" + name + "\",\"picture\":\"" + picture + "\"}]");
        return path;
    }

    [Fact]
    public void FacebookLogin_MakesThePictureTheAvatar_AndFillsTheNameCutTo12()
    {
        string prefs = TestGame.NewPrefs("DoneTutorial", 1);
        var host = TestGame.Start(prefs);
        string screen = null;
        // Login runs until the name field is filled. The 21-character name is cut to its first 12,
        // "Alexandria M", and the 128x128 picture replaces the avatar, which a restart keeps.
        TestGame.WithEnv("FB_ACCOUNTS", Accounts("Alexandria Montgomery"), () =>
        {
            host.Play("click LoginFB");
            host.RunUntil(() => RpsDemoConnect.Instance.InputField.text != "");
        });
        screen = host.Screen();
        Assert.Contains("NameInput \"Alexandria M\"", screen);
        Assert.Contains("Avatar picture  128x128", screen);
        Assert.DoesNotContain("[LoginFB]", screen);
        Assert.DoesNotContain("[Avatar]", screen);

        host = TestGame.Start(prefs);
        Assert.Contains("Avatar picture  128x128", host.Screen());
    }

    [Fact]
    public void FacebookLogin_CancelledOrWithoutNetworkOrAGraphError_LeavesTheMenuAsItWas()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        string screen = null;
        // A missing accounts file counts as a cancelled login: the login button stays and the
        // avatar is still avatar_1.
        TestGame.WithEnv("FB_ACCOUNTS", "/nonexistent/accounts.json", () => screen = host.Play("click LoginFB", "wait 1"));
        Assert.Contains("login cancelled", screen);
        Assert.Contains("User cancelled login", screen);
        Assert.Contains("[LoginFB]", screen);
        Assert.Contains("Avatar picture avatar_1", screen);

        // With no internet, the NoInternet panel shows over the menu and no login happens.
        TestGame.WithEnv("INTERNET_REACHABILITY", "NotReachable", () => screen = host.Play("click LoginFB"));
        Assert.Contains("showing: Menu, NoInternet", screen);
        Assert.DoesNotContain("[Facebook] logged in", screen);
        host.Play("click NoInternetOK");

        // The account is gone by the time the profile is asked for: the graph answers an error.
        TestGame.WithEnv("FB_ACCOUNTS", Accounts("Gone"), () =>
        {
            // Login starts with the account present for one step, then the file is missing for the
            // next second. The profile request therefore gets the graph's error, and the menu
            // keeps avatar_1 and no name field, with no exception.
            CoreManager.Instance.loginFacebook();
            Engine.Step(HostSession.FrameTime);
        });
        TestGame.WithEnv("FB_ACCOUNTS", "/nonexistent/accounts.json", () => host.Run(1));
        screen = host.Screen();
        Assert.Contains("Error: Object with ID", screen);
        Assert.Contains("Avatar picture avatar_1", screen);
        Assert.DoesNotContain("NameInput", screen);
        Assert.DoesNotContain("Exception", screen);
    }

    [Fact]
    public void HoldingAMedal_ShowsItsModesThresholdsAndProgress_MedalsFollowTheSavedProgress()
    {
        // The saved progress is 260 in 8x8, 12 AI wins score and nothing in 10x10.
        var data = new PlayerData();
        data.playerInfo.score8x8 = 260;
        data.playerInfo.winAIGetScore = 12;
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "KEY_DATA", JsonUtility.ToJson(data)));
        string screen = host.Screen();
        Assert.DoesNotContain("MedalOFFLINE_10x10 image", screen);
        // 260 passes 8x8's third threshold (250, below 500), giving medal_3. 12 passes the AI
        // score's second threshold (9, below 30), giving medal_2. 10x10 at 0 shows no medal image.
        Assert.Contains("MedalOFFLINE_8x8 image medal_3 | MedalAI_SCORE image medal_2", screen);

        // Pressing a medal shows its mode's five thresholds and the player's points for as long as
        // it is held; releasing hides them.
        screen = host.Play("press MedalOFFLINE_8x8");
        Assert.Contains("MedalThresholds: Threshold1 \"10\" | Threshold2 \"80\" | Threshold3 \"250\" | Threshold4 \"500\" | Threshold5 \"800\" | Progress \"Your points: 260\"", screen);
        Assert.DoesNotContain("MedalThresholds", host.Play("release MedalOFFLINE_8x8"));
        screen = host.Play("press MedalAI_SCORE");
        Assert.Contains("Threshold2 \"9\" | Threshold3 \"30\" | Threshold4 \"60\" | Threshold5 \"120\" | Progress \"Your points: 12\"", screen);
    }

    [Fact]
    public void Rating_ShowsAfterEnoughGames_CloseWaitsFiveMore_RateNeverAgain_DebugResetShowsItAtOnce()
    {
        // Starting from a play count of 3, one game followed by going home brings up the rating
        // panel.
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "PlayCount", 3));
        string[] home = { "click Classic8x8", "click Pause", "click PauseHome", "wait 0.5" };
        Assert.Contains("showing: Rating", host.Play(home));
        // Closing sets the next prompt five games away and resets the count to 0. In these steps
        // only the screen's first line is checked for Rating, and the next game home shows no
        // panel.
        string screen = host.Play("click RatingClose");
        Assert.DoesNotContain("Rating", screen.Split('\n')[0]);
        Assert.Equal(5, LocalPlayerProfile.Instance.NextRate);
        Assert.Equal(0, LocalPlayerProfile.Instance.PlayCount);
        Assert.DoesNotContain("Rating", host.Play(home).Split('\n')[0]);

        // ResetRating brings the panel back after the very next game. Rate opens the store page,
        // after which even 100 plays never show it again.
        Assert.Contains("showing: Rating", host.Play(new[] { "click ResetRating" }.Concat(home).ToArray()));
        screen = host.Play("click RatingRate");
        Assert.Contains("[Application] OpenURL market://details?id=blockpuzzle", screen);
        LocalPlayerProfile.Instance.PlayCount = 100;
        Assert.DoesNotContain("Rating", host.Play(home).Split('\n')[0]);
    }

    [Fact]
    public void BackKey_PausesAClassicGame_ClosesThePause_AndIsOKOnTheResultPanel()
    {
        // Before the tutorial is done, escape does not pause.
        var host = TestGame.Start();
        Assert.DoesNotContain("Pause", host.Play("key escape"));

        // On the menu escape does nothing; in a classic 8x8 game it opens the pause panel, and a
        // second press closes it.
        host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1));
        Assert.DoesNotContain("Pause", host.Play("key escape"));
        Assert.Contains("showing: Pause", host.Play("click Classic8x8", "key escape"));
        Assert.Contains("showing: \n", host.Play("key escape", "wait 0.5"));

        // A named player starts a match through Score and Watch, then surrenders; escape on the
        // Result panel then returns to the menu.
        string screen = host.Play("click Pause", "click PauseHome", "type NameInput Bob", "click Score", "click Watch", "wait 1",
            "click SurrenderButton", "click SurrenderYes");
        Assert.Contains("showing: Result", screen);
        Assert.Contains("showing: Menu", host.Play("key escape", "wait 0.5"));
    }
}
