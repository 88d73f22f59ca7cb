// The leaderboard, against the leaderboard stand-in started in-process (http_proxy points the
// game's requests at it), and the reply's parse rules with crafted replies.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
    static readonly FieldInfo s_submitting = typeof(LeaderboardManager).GetField("isWaitingSubmitScoreDone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>A player with this Facebook account and best 10x10 score: logs in and opens the leaderboard.</summary>
    static HostSession Open(string id, string name, int best)
    {
        string accounts = Path.Combine(Path.GetTempPath(), "test-" + id + ".accounts.json");
        File.WriteAllText(accounts, "[{\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"picture\":\"" + Path.Combine(AppContext.BaseDirectory, "Facebook", "player.png") + "\"}]");
        Environment.SetEnvironmentVariable("FB_ACCOUNTS", accounts);
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1, "KEY_DATA", "{\"playerInfo\":{\"score10x10\":" + best + "}}"));
        host.Play("click LoginFB");
        Assert.True(Net.Pump(host, () => FBHelper.MyFBProfileData.Name == name, 5), "no login");
        host.Play("click LeaderboardOpen");
        Assert.True(Net.Pump(host, () => string.Join("\n", Engine.Log).Contains("Received: "), 5), "no leaderboard reply");
        return host;
    }

    [Fact]
    public void SubmittedScoresComeBackSortedAroundMine_AndTooFewAreFilledWithGeneratedOnes()
    {
        int port = Net.FreePort();
        new LeaderboardServer(IPAddress.Loopback, port).Start();
        string oldProxy = Environment.GetEnvironmentVariable("http_proxy"), oldAccounts = Environment.GetEnvironmentVariable("FB_ACCOUNTS");
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        string ann = "7" + DateTime.Now.Ticks % 100000000000000, bob = "8" + DateTime.Now.Ticks % 100000000000000;
        try
        {
            var host = Open(ann, "Ann", 120);
            host.Play("click LeaderboardSubmit");
            Assert.True(Net.Pump(host, () => !(bool)s_submitting.GetValue(LeaderboardManager.Instance), 5));

            host = Open(bob, "Bob", 115);
            Assert.Matches(@"leaderboard: .*\d\. Ann 120 \|.*\. Bob 115 \(me\)", host.Screen());
            host.Play("click LeaderboardSubmit");
            Assert.True(Net.Pump(host, () => !(bool)s_submitting.GetValue(LeaderboardManager.Instance), 5));

            // Bob is the one real entry beside mine and below it: five generated ones fill up, above me.
            host = Open(ann, "Ann", 120);
            Assert.Contains("leaderboard: 1. Player 125 | 2. Player 124 | 3. Player 123 | 4. Player 122 | 5. Player 121 | 6. Ann 120 (me) | 7. Bob 115\n", host.Screen());
        }
        finally
        {
            Environment.SetEnvironmentVariable("http_proxy", oldProxy);
            Environment.SetEnvironmentVariable("FB_ACCOUNTS", oldAccounts);
        }
    }

    [Fact]
    public void WithoutTheServer_TheRequestErrorIsLogged_MyEntryShows_AndSubmittingStillSends()
    {
        using var host = new HostProcess(("http_proxy", "http://127.0.0.1:" + Net.FreePort()), ("PLAYERPREFS_FILE", TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1)));
        Assert.Contains("LeaderboardList: Avatar picture", host.Do("click LeaderboardOpen"));
        Assert.True(Net.Until(() => host.Output.Contains("Error While Sending: Connection refused"), 10));
        Assert.DoesNotContain("Received", host.Do("show"));

        // Submitting while no list has come sends the score all the same.
        host.Do("click LoginFB", "wait 1", "click LeaderboardSubmit");
        Assert.True(Net.Until(() => host.Output.Contains("request=update"), 10));
        Assert.DoesNotContain("Exception", host.Output);
    }

    [Fact]
    public void TheReply_SkipsMyOwnEntryBrokenOnesAndThoseFarFromMyScore_AndKeepsMyBetterScore()
    {
        var host = TestGame.Start(TestGame.NewPrefs("DoneTutorial", 1, "FirstPlay", 1));
        host.Play("click LoginFB", "wait 1");
        var board = LeaderboardManager.Instance;
        board.ShowLeaderboard(true);
        board.InitMyScore(100, FBHelper.MyFBProfileData.ID, FBHelper.MyFBProfileData.Name);
        board.RefreshLeaderboard(false, "3~^90~^8~^" + FBHelper.MyFBProfileData.ID + "!&Sam!&90@$a1!&Ann!&110@$b1!&Bob!&119@$c1!&Cat!&120@$g1!&Gus!&80@$d-1!&Dan!&100@$e1!&null!&100@$f1!&Fay");
        // Skipped entries bring generated ones (at most the free places): one just below me, the others just above.
        Assert.Matches(@"leaderboard: 1\. Bob 119 \| 2\. Ann 110 \| 3\. Player 10[1-4] \| 4\. Player 10[1-4] \| 5\. Player 10[1-4] \| 6\. Sam Player 100 \(me\) \| 7\. Player 99\n", host.Screen());
        Assert.Equal(3, board.MyLeaderboardEntry.Rank);

        // The server's score for me wins when it is better; with no entries, six generated ones.
        board.RefreshLeaderboard(false, "1~^150~^0~^");
        Assert.Matches(@"leaderboard: (\d\. Player 15[1-6] \| ){5}6\. Sam Player 150 \(me\) \| 7\. Player 149\n", host.Screen());
        Assert.Equal(1, board.MyLeaderboardEntry.Rank);

        // Generated entries draw their IDs afresh each time: many refreshes in one session never run out.
        for (int i = 0; i < 20; i++)
        {
            board.RefreshLeaderboard(false, "1~^150~^0~^");
        }
        Assert.DoesNotContain("Exception", string.Join("\n", Engine.Log));
    }
}
