/*
 * Runs a singleton leaderboard built from reused rows: the player's own entry plus six others,
 * created once in InitLeaderboard and kept across scene loads. GetLeaderBoardScore asks a score
 * server for the ranks around the player and passes the text reply to RefreshLeaderboard.
 * RefreshLeaderboard parses it, fills the other rows with nearby real players and pads the rest
 * with generated players through InitFakeLeaderboardData. SortLeaderboardData then orders
 * LeaderboardData by score and moves the row transforms to match. SubmitScore updates the local
 * score, sends it to the server, and re-fetches the board when the player tied or passed the top
 * row.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance whose InitLeaderboard runs. Any later instance skips all
    /// setup.
    /// </summary>
    private static LeaderboardManager _instance = null;

    [Header("Leaderboard")]
    public Transform leaderboardContainer;
    public LeaderboardEntry leaderboardEntryPrefab;
    public Transform leaderboardScrollView;
    public LeaderboardEntry MyLeaderboardEntry;
    public List<LeaderboardEntry> OtherLeaderboardEntry;

    /// <summary>
    /// The rows currently shown, in display order after sorting. Every refresh reuses the same row
    /// objects, so clearing this list destroys nothing.
    /// </summary>
    List<LeaderboardEntry> m_leaderboardData;
    private const int LEADERBOARD_DAILY_TYPE = 0;
    private const int LEADERBOARD_WEEKLY_TYPE = 1;
    private const int LEADERBOARD_MONTHLY_TYPE = 2;
    private const int LEADERBOARD_ALL_TYPE = 3;
    private const string LEADERBOARD_PACKAGE_NAME = "fallhit";
    /// <summary>
    /// MAX and MIN entry both count seven rows, the player's included. MIN_FAKE is how many
    /// rejected server entries trigger padding with generated rows.
    /// </summary>
    private const int LEADERBOARD_MAX_ENTRY = 7;
    private const int LEADERBOARD_MIN_ENTRY = 7;
    private const int LEADERBOARD_MIN_FAKE = 4;

    /// <summary>
    /// Ids for generated rows. InitFakeLeaderboardData copies the list on each call and removes
    /// each pick, so ids never repeat within one call. Their avatars load through
    /// GetFBProfiePicWithID like real ones.
    /// </summary>
    readonly List<string> LEADERBOARD_DEFAULT_FBID = new List<string>()
    {
        "100000000000000",
        "100000000000001",
        "100000000000002",
        "100000000000003",
        "100000000000004",
        "100000000000005",
        "100000000000006",
        "100000000000007",
        "100000000000008",
        "100000000000009",
        "100000000000010",
        "100000000000011",
        "100000000000012",
        "100000000000013",
        "100000000000014",
        "100000000000015",
        "100000000000016",
        "100000000000017",
        "100000000000018",
        "100000000000019",
        "100000000000020",
        "100000000000021",
        "100000000000022",
        "100000000000023",
        "100000000000024",
        "100000000000025",
        "100000000000026",
        "100000000000027",
        "100000000000028",
        "100000000000029",
        "100000000000030",
        "100000000000031",
        "100000000000032",
        "100000000000033",
        "100000000000034",
        "100000000000035",
        "100000000000036",
        "100000000000037",
        "100000000000038",
        "100000000000039",
        "100000000000040",
        "100000000000041",
        "100000000000042",
        "100000000000043",
        "100000000000044",
        "100000000000045",
        "100000000000046",
        "100000000000047",
        "100000000000048",
        "100000000000049",
        "100000000000050",
        "100000000000051",
        "100000000000052",
        "100000000000053",
        "100000000000054",
        "100000000000055",
        "100000000000056",
        "100000000000057",
        "100000000000058",
        "100000000000059",
        "100000000000060",
        "100000000000061",
        "100000000000062",
        "100000000000063",
        "100000000000064",
        "100000000000065",
        "100000000000066",
        "100000000000067",
        "100000000000068",
        "100000000000069",
        "100000000000070",
        "100000000000071",
        "100000000000072",
        "100000000000073",
        "100000000000074",
        "100000000000075",
        "100000000000076",
        "100000000000077",
        "100000000000078",
        "100000000000079",
        "100000000000080",
        "100000000000081",
        "100000000000082",
        "100000000000083",
        "100000000000084",
        "100000000000085",
        "100000000000086",
        "100000000000087",
        "100000000000088",
        "100000000000089",
        "100000000000090",
        "100000000000091",
        "100000000000092",
        "100000000000093",
        "100000000000094",
        "100000000000095",
        "100000000000096",
        "100000000000097",
        "100000000000098",
        "100000000000099",
    };
    /// <summary>
    /// Resources paths, one of which InitMyScore picks at random as the player's avatar.
    /// </summary>
    readonly string[] LEADERBOARD_DEFAULT_ICON = new string[]
    {
        "Avatar/apple",
        "Avatar/coconut",
        "Avatar/durian",
        "Avatar/hamburger",
        "Avatar/kiwi",
        "Avatar/mushroom",
        "Avatar/orange",
        "Avatar/pineApple",
        "Avatar/watermelon",
    };

    /// <summary>
    /// Called with the raw server text after each full (non-lazy) refresh. It gets an empty string
    /// when the board was built from generated rows only.
    /// </summary>
    public Action<string> onGetScoreLeaderBoard;

    public static LeaderboardManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Runs setup once. It creates the player's enlarged row plus LEADERBOARD_MAX_ENTRY - 1 (6)
    /// blank rows appended to OtherLeaderboardEntry, which must already be a list, and then hides
    /// the scroll view.
    /// </summary>
    public void InitLeaderboard()
    {
        if (_instance == null)
        {
            _instance = this;
            m_leaderboardData = new List<LeaderboardEntry>();

            MyLeaderboardEntry = Instantiate(leaderboardEntryPrefab, leaderboardContainer);
            MyLeaderboardEntry.SetIsMyEntry(true);
            // Each row and the manager itself are marked DontDestroyOnLoad, so they outlive scene
            // changes along with the singleton.
            DontDestroyOnLoad(MyLeaderboardEntry.gameObject);

            for (int i = 0; i < LEADERBOARD_MAX_ENTRY - 1; i++)
            {
                FBProfileData thisData = new FBProfileData();
                thisData.ID = string.Empty;
                thisData.Name = string.Empty;
                LeaderboardEntry newEntry = Instantiate(leaderboardEntryPrefab, leaderboardContainer);
                newEntry.Init(thisData, 0, 0, false);
                OtherLeaderboardEntry.Add(newEntry);
                DontDestroyOnLoad(newEntry.gameObject);
            }
            leaderboardScrollView.gameObject.SetActive(false);

            DontDestroyOnLoad(gameObject);

        }

    }

    void Awake()
    {
        InitLeaderboard();
    }

    public List<LeaderboardEntry> LeaderboardData
    {
        get { return m_leaderboardData; }
        set { m_leaderboardData = value; }
    }

    public void ShowLeaderboard(bool isShow)
    {
        leaderboardScrollView.gameObject.SetActive(isShow);
    }

    public void InitMyScore(long userScore, string userID = "", string userName = "")
    {
        FBProfileData thisData = new FBProfileData();
        thisData.ID = userID;
        thisData.Name = userName;
        // Random.Range with int bounds excludes the upper bound, so the index runs 0 to 8 over the
        // nine icons.
        thisData.ProfileTexture = Resources.Load<Texture>(LEADERBOARD_DEFAULT_ICON[UnityEngine.Random.Range(0, LEADERBOARD_DEFAULT_ICON.Length)]);
        MyLeaderboardEntry.Init(thisData, userScore, 0, false);

    }
    public void GetLeaderBoardScore(string userID)
    {
        // A null or empty id falls back to "1", so a request is still sent.
        if (userID == null || userID.Length == 0)
        {
            userID = "1";
        }
        string url = "http://game-server.example:30001/leaderboard?";

        StartCoroutine(getRequest(url, userID));

    }

    IEnumerator getRequest(string uri, string userID)
    {
        // Asks for the range rank on the all-time board type (3). The plain query is then encoded
        // by Base64URL and appended to the URL.
        string query = "request=getrangerank" +
            "&package_game_name=" + LEADERBOARD_PACKAGE_NAME +
            "&user_id=" + userID +
            "&type=" + LEADERBOARD_ALL_TYPE;
        uri += Base64URL(query);
        using (UnityEngine.Networking.UnityWebRequest uwr = UnityEngine.Networking.UnityWebRequest.Get(uri))
        {
            yield return uwr.SendWebRequest();

            // On failure nothing is refreshed and onGetScoreLeaderBoard is not called, so the rows
            // keep their previous content.
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("Error While Sending: " + uwr.error);
            }
            else
            {
                Debug.Log("URL: " + uri);
                Debug.Log("Received: " + uwr.downloadHandler.text);
                RefreshLeaderboard(false,uwr.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Fills numEntry rows of OtherLeaderboardEntry, starting at startIdx, with generated players
    /// and appends them to LeaderboardData. If no row before startIdx scores below the player, the
    /// first generated row gets the player's score minus 1. The others get the player's score plus
    /// a distinct value from 1 to numEntry. Example: player 50, numEntry 3, no lower row gives 49,
    /// then two different scores from 51 to 53. startIdx + numEntry must not exceed the row count.
    /// </summary>
    public void InitFakeLeaderboardData(int numEntry, int startIdx)
    {

        // Check Is Theres Entry Below MyEntry

        bool haveAnyMyBelow = false;

        // Only rows already filled in this refresh, those below startIdx, are checked.
        for (int i = 0; i < startIdx; i++)
        {
            if (OtherLeaderboardEntry[i].Score < MyLeaderboardEntry.Score)
            {
                haveAnyMyBelow = true;
                break;
            }
        }

        List<string> fbIDs = new List<string>(LEADERBOARD_DEFAULT_FBID);
        List<int> randomPool = new List<int>();

        for (int i = 1; i <= numEntry; i++)
            randomPool.Add(i);

        for (int i = 0; i < numEntry; i++)
        {

            int randomFBID = UnityEngine.Random.Range(0, fbIDs.Count);
            string randomID = fbIDs[randomFBID];
            fbIDs.RemoveAt(randomFBID);

            long score = MyLeaderboardEntry.Score;
            if (!haveAnyMyBelow)
            {
                score -= 1;
                haveAnyMyBelow = true;
            }
            else
            {
                int randomScoreIdx = UnityEngine.Random.Range(0, randomPool.Count);
                int randomScore = randomPool[randomScoreIdx];
                randomPool.RemoveAt(randomScoreIdx);
                score += randomScore;
            }

            string randomName = "Player";

            // The row's own profile object is overwritten in place, so the image callback below
            // updates the object the row already holds.
            FBProfileData fbProfile = OtherLeaderboardEntry[startIdx].fbProfieData;

            fbProfile.ID = randomID;
            fbProfile.Name = randomName;

            LeaderboardEntry fakeEntry = OtherLeaderboardEntry[startIdx];

            fakeEntry.Init(fbProfile, score, 0, false);

            // fbProfile and fakeEntry are declared inside the loop, so each callback updates its
            // own row.
            FBHelper.GetFBProfiePicWithID(fbProfile.ID, (Texture thisTexture) =>
            {
                fbProfile.ProfileTexture = thisTexture;
                fakeEntry.UpdateMyImage();
            });

            startIdx++;
            LeaderboardData.Add(fakeEntry);
        }
    }

    public void SortLeaderboardData()
    {
        // Highest score comes first. On a tie, IsUser (1 for the player) puts the player's row
        // ahead. ToList makes a new list, which replaces the old one.
        LeaderboardData = LeaderboardData.OrderByDescending(o => o.Score).ThenByDescending(o => o.IsUser).ToList();
        int siblingIndex = 0;
        foreach (LeaderboardEntry le in LeaderboardData)
        {
            // Sibling order sets the layout order inside the container, so the screen order
            // matches the sorted list.
            le.transform.SetSiblingIndex(siblingIndex++);
        }
    }


    /// <summary>
    /// With lazyRefresh true, the method only re-sorts the current rows and skips the callback.
    /// With false, it rebuilds LeaderboardData: from generated rows when data is empty, or from the
    /// server reply otherwise.
    /// </summary>
    public void RefreshLeaderboard(bool lazyRefresh, string data = "")
    {
        leaderboardContainer.gameObject.SetActive(true);
        if (!lazyRefresh)
        {
            if (data == string.Empty)
            {
                LeaderboardData.Clear();
                LeaderboardData.Add(MyLeaderboardEntry);
                InitFakeLeaderboardData(LEADERBOARD_MAX_ENTRY - 1, 0);
            }
            else
            {
                int emptyEntry = 0;
                // The reply is split on "~^" into rank, the player's server score, an entry count
                // and an entry list. The list is split on "@$", and each entry on "!&" into id,
                // name and score.
                string[] container = data.Split(new[] { "~^" }, StringSplitOptions.None);
                int rank = int.Parse(container[0]);
                int thisScore = int.Parse(container[1]);
                lastScoreRank = rank;
                // Keeps the larger of the local and server scores, so a local score not yet
                // submitted is not lowered. Example: local 120 and server 100 show 120. The row
                // also switches to FBHelper.MyFBProfileData.
                if (thisScore < MyLeaderboardEntry.Score)
                {
                    MyLeaderboardEntry.Init(FBHelper.MyFBProfileData, MyLeaderboardEntry.Score, rank, true);
                }
                else
                {
                    MyLeaderboardEntry.Init(FBHelper.MyFBProfileData, thisScore, rank, true);
                }
                LeaderboardData.Clear();
                LeaderboardData.Add(MyLeaderboardEntry);

                // A missing count or list field gives zero entries, which later leads to full
                // padding with generated rows.
                int numEntry = container.Length > 2 ? int.Parse(container[2]) : 0;
                string[] listEntries = container.Length > 3
                    ? container[3].Split(new[] { "@$" }, StringSplitOptions.None)
                    : new string[0];
                int entryIdx = 0;
                for (int i = 0; i < numEntry && i < listEntries.Length; i++)
                {
                    string[] entry = listEntries[i].Split(new[] { "!&" }, StringSplitOptions.None);
                    if (entry.Length < 3)
                    {
                        emptyEntry++;
                        continue;
                    }
                    string entryID = entry[0];
                    string entryName = entry[1];
                    int entryScore = int.Parse(entry[2]);
                    // The player's own id is skipped without counting as empty, since the player
                    // already has a row.
                    if (entryID != MyLeaderboardEntry.fbProfieData.ID)
                    {
                        // Stops once all the other rows are filled. Any remaining entries are
                        // ignored.
                        if (entryIdx >= OtherLeaderboardEntry.Count)
                        {
                            break;
                        }
                        // Accepts only ids without '-', names other than the text "null", and
                        // scores strictly within 20 of the player's: for a player at 100, that
                        // means 81 to 119. Rejected entries count toward emptyEntry.
                        if (!entryID.Contains("-") && entryName != "null"
                            && entryScore < MyLeaderboardEntry.Score + 20
                            && entryScore > MyLeaderboardEntry.Score - 20)
                        {
                            FBProfileData fbProfile = OtherLeaderboardEntry[entryIdx].fbProfieData;

                            fbProfile.ID = entryID;
                            fbProfile.Name = entryName;

                            LeaderboardEntry thisEntry = OtherLeaderboardEntry[entryIdx];

                            thisEntry.Init(fbProfile, entryScore, 0, false);

                            FBHelper.GetFBProfiePicWithID(fbProfile.ID, (Texture thisTexture) =>
                            {
                                fbProfile.ProfileTexture = thisTexture;
                                thisEntry.UpdateMyImage();
                            });

                            entryIdx++;
                            LeaderboardData.Add(thisEntry);

                        }
                        else
                        {
                            emptyEntry++;
                        }
                    }
                }



                // When at least LEADERBOARD_MIN_FAKE (4) entries were rejected or malformed, that
                // many generated rows are added, capped at the rows still free.
                if (emptyEntry >= LEADERBOARD_MIN_FAKE)
                {
                    emptyEntry = Math.Min(emptyEntry, OtherLeaderboardEntry.Count - entryIdx);
                    InitFakeLeaderboardData(emptyEntry, entryIdx);
                    entryIdx += emptyEntry;
                }

                // Then tops the board up to LEADERBOARD_MIN_ENTRY - 1 (6) other rows. Example: 2
                // accepted and 3 rejected gives no first padding (3 < 4), then 4 generated rows
                // for 6 in total.
                if (entryIdx < LEADERBOARD_MIN_ENTRY - 1)
                {
                    InitFakeLeaderboardData(LEADERBOARD_MIN_ENTRY - entryIdx - 1, entryIdx);
                }
            }
        }
        SortLeaderboardData();
        if (!lazyRefresh)
        {
            if (onGetScoreLeaderBoard != null)
                onGetScoreLeaderBoard(data);
        }

    }

    /// <summary>
    /// Blocks another submit while one request is in flight. It is cleared when the response
    /// arrives, error or not.
    /// </summary>
    bool isWaitingSubmitScoreDone = false;

    /// <summary>
    /// Rank taken from the latest server reply in RefreshLeaderboard.
    /// </summary>
    int lastScoreRank = 0;

    /// <summary>
    /// The local row shows the new score at once, even when the id is empty or a submit is pending
    /// and nothing is sent.
    /// </summary>
    public void SubmitScore(string userID, long score, string userName)
    {
        Debug.Log("KAI - SUBMIT SCORE " + score);
        MyLeaderboardEntry.SetScore(score);
        if (userID == null || userID.Length == 0 || isWaitingSubmitScoreDone) return;

        bool isForceRefresh = false;

        // If the player now ties or beats the top row, or the board is empty, the board is fetched
        // again after the submit. Otherwise it is re-sorted locally right away.
        if (LeaderboardData.Count == 0 || MyLeaderboardEntry.Score >= LeaderboardData.First().Score)
        {
            isForceRefresh = true;
        }
        else
        {
            RefreshLeaderboard(true);
        }

        string url = "http://game-server.example:30001/leaderboard?";
        isWaitingSubmitScoreDone = true;
        StartCoroutine(postRequest(url, userID, score, userName, isForceRefresh));
    }

    IEnumerator postRequest(string url, string userID, long score, string userName, bool bForceRefresh = false)
    {

        // Uses the same encoded-query scheme as getRequest, with score_overwrite=1 and the
        // all-time type.
        string[] param = new string[]
        {
            "request=update",
            "package_game_name=" + LEADERBOARD_PACKAGE_NAME,
            "user_id=" + userID,
            "user_score=" + score.ToString(),
            "type=" + LEADERBOARD_ALL_TYPE,
            "user_name=" + userName,
            "score_overwrite=1"
        };
        string query = string.Join("&", param);

        Debug.Log("KAI - SUBMIT SCORE " + query);
        url += Base64URL(query);
        using (UnityEngine.Networking.UnityWebRequest uwr = UnityEngine.Networking.UnityWebRequest.Get(url))
        {
            yield return uwr.SendWebRequest();

            isWaitingSubmitScoreDone = false;

            // Only network errors are logged. The forced refresh still runs after any outcome.
            if (uwr.isNetworkError)
            {
                Debug.Log("Error While Sending: " + uwr.error);
            }

            if (bForceRefresh)
            {
                GetLeaderBoardScore(userID);
            }
        }
    }

    /// <summary>
    /// Converts the query to UTF-8, base64-encodes it and puts the fixed marker "!&amp;;" in front.
    /// </summary>
    string Base64URL(string url)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(url);
        string definiteUrl = "!&;" + Convert.ToBase64String(bytes);
        return definiteUrl;
    }




}
