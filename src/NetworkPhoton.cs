/*
 * The network side of the vs modes. While the "looking for an opponent" view shows, it joins a random
 * room of the chosen mode on the game server or creates one; when nobody comes within timeWaitOpponent,
 * or the server can't be reached, it sets up a computer opponent instead. Online, each side puts its
 * avatar in the room and sends its tray before the first move, the master client begins the turns,
 * and every finished move (board, master tray, guest tray, cell) is drawn by GridMap on both sides.
 * In both kinds of match it runs the turn timer: a turn that runs out costs the mover a life and
 * passes the turn; the last life lost loses the match.
 */
using System.Collections.Generic;
using System.Text;
using ExitGames.Client.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each frame, Update runs two polling loops: UpdateFindOpponent follows the loading view's
/// visibility to drive matchmaking, and UpdateTurnTimer counts down only while the local player is
/// to move. The search state (isLoadingHandled, isWaitingOpponent, timeWaiting) is shared with the
/// PUN callbacks, which act only while isWaitingOpponent is true, so late replies after the search
/// ends are ignored or the room is left. PlayOnline and PlayWithComputer both end the search and
/// clear that flag first. Online, isOnlineMatch and isMyOnlineTurn gate the timer and incoming
/// moves, and only the master calls BeginTurn, so both sides follow one turn counter. EndMatch
/// records each result reached here and sets isEndGame, which stops the timer and later callbacks.
/// </summary>
public class NetworkPhoton : Photon.PunBehaviour, IPunTurnManagerCallbacks
{
    public static NetworkPhoton Instance;
    public static int playerTurnWhenStartMatch;
    public static float remainingTimeInTurn;
    public static int countFindRoom;

    public GameObject AI;
    public GameObject loadingView;
    public GameObject uiAITurn, uiOffline;
    public List<GameObject> lsLifeAI, lsLifePlayer;
    public Sprite spriteLifeOn;
    public GameObject aiVictoryBar, playerVictoryBar;
    public Image processPlayer, processAI;
    public TextMeshProUGUI textOpponentName;
    public int lifeGetScore = 3, lifeKiller = 3;
    public float timeTurnDuration = 15f;
    public float timeWaitOpponent = 10f;
    /// <summary>
    /// Lives start from values set outside this class; UpdateTurnTimer and OnPlayerFinished count
    /// them down and hide one icon per lost life.
    /// </summary>
    public int currentLife, currentOpponentLife, scoreHost, scoreGuest, randomAIProfile;
    public bool isOnSoundTimeEnd;
    public int totalScore { get { return CalculateValueMap.Instance.totalScore; } }

    private const string MODE_PROP = "mode";
    private const string MASTER_AVATAR_PROP = "MasterAvt";
    private const string CLIENT_AVATAR_PROP = "ClientAvt";
    // Sent as the move of a turn skipped because its time ran out: the mover lost a life.
    private const string MOVE_TIME_OUT = "T";
    private const float TIME_PLAY_SOUND_TIME_END = 5f;

    private PunTurnManager turnManager;
    /// <summary>
    /// isLoadingHandled makes the search setup run once per showing of the loading view;
    /// isWaitingOpponent is true from that setup until a match starts or the view closes.
    /// </summary>
    private bool isLoadingHandled, isWaitingOpponent, isOnlineMatch, isMyOnlineTurn;
    private float timeWaiting;

    void Awake()
    {
        Instance = this;
        // The turn manager is added at run time and given this object as listener, so the
        // IPunTurnManagerCallbacks methods at the end of the class receive its events.
        turnManager = gameObject.AddComponent<PunTurnManager>();
        turnManager.TurnManagerListener = this;
    }

    void Update()
    {
        UpdateFindOpponent();
        UpdateTurnTimer();
    }

    bool IsVsMode
    {
        get
        {
            return GridMap.Instance.lastPlayMode == ePlayMode.AI_SCORE || GridMap.Instance.lastPlayMode == ePlayMode.AI_KILL;
        }
    }

    void UpdateFindOpponent()
    {
        // A hidden view ends any search, so the next showing starts fresh; a room created or
        // joined but never filled is left so no one joins it later.
        if (!loadingView.activeSelf)
        {
            isLoadingHandled = false;
            if (isWaitingOpponent)
            {
                isWaitingOpponent = false;
                PhotonNetwork.LeaveRoom();
            }
            return;
        }

        // Outside the vs modes isWaitingOpponent stays false and the method returns below, so the
        // loading view runs no search.
        if (!isLoadingHandled && IsVsMode)
        {
            isLoadingHandled = true;
            isWaitingOpponent = true;
            timeWaiting = 0;
            countFindRoom = 0;
        }

        if (!isWaitingOpponent)
        {
            return;
        }

        timeWaiting += Time.deltaTime;
        // timeWaiting grows only while the view is shown; with timeWaitOpponent at 10, a computer
        // match starts after ten seconds without an opponent.
        if (timeWaiting >= timeWaitOpponent)
        {
            PlayWithComputer();
        }
        else if (PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToMaster)
        {
            countFindRoom++;
            PhotonNetwork.JoinRandomRoom(new Hashtable { { MODE_PROP, (int)GridMap.Instance.lastPlayMode } }, 2);
        }
    }

    void PlayWithComputer()
    {
        isWaitingOpponent = false;
        // Leaving the room that may have been created while waiting keeps an online player from
        // entering it; OnLeftRoom then sees the search over and hides the loading view.
        PhotonNetwork.LeaveRoom();

        List<ConfigNameData> records = ConfigManager.configName.records;
        // int Random.Range excludes the upper bound, so any record can be picked; the name list
        // must not be empty.
        ConfigNameData profile = records[Random.Range(0, records.Count)];
        randomAIProfile = profile.id;
        textOpponentName.text = profile.name;

        // Only the two vs modes start a search, so any mode other than AI_SCORE here is AI_KILL.
        if (GridMap.Instance.lastPlayMode == ePlayMode.AI_SCORE)
        {
            MainMenu.Instance.SetupAIGetScore();
        }
        else
        {
            MainMenu.Instance.SetupAIKiller();
        }
        isOnSoundTimeEnd = false;
        MainMenu.Instance.OnPlay_Clicked();
        CalculateValueMap.Instance.Setup();
    }

    void PlayOnline()
    {
        isWaitingOpponent = false;
        isOnlineMatch = true;
        isMyOnlineTurn = false;
        AI.SetActive(false);
        // As against the computer: turnBase % 2 == playerTurnWhenStartMatch is the opponent's turn.
        playerTurnWhenStartMatch = PhotonNetwork.isMasterClient ? 1 : 0;
        // Rooms hold at most two players, so the only other player is the opponent.
        textOpponentName.text = PhotonNetwork.otherPlayers[0].name;

        MainMenu.Instance.OnPlay_Clicked();
        GridMap.Instance.InActiveTileAndReturnPos(false);
        GridMap.Instance.UpdateScoreOnline(scoreHost, scoreGuest); // the targets the menu has just reset
        remainingTimeInTurn = timeTurnDuration;

        // Each side writes its own key, so the two avatars never overwrite each other; the other
        // side picks it up in OnPhotonCustomRoomPropertiesChanged.
        string avatarProp = PhotonNetwork.isMasterClient ? MASTER_AVATAR_PROP : CLIENT_AVATAR_PROP;
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { avatarProp, MyAvatar() } });
        AvatarManager.Instance.LoadAvatarOpponent();

        // The tray goes out before the first move; the master begins the turns once it has the other's.
        turnManager.SendMove(TurnData(Vector2.zero), false);
    }

    string MyAvatar()
    {
        // The stored Facebook URL is used only when the current avatar differs from the local
        // key's texture; otherwise the local key, "avatar_1" by default, is sent.
        string localKey = PlayerPrefs.GetString("AvatarLocal", "avatar_1");
        string urlFB = PlayerPrefs.GetString("Url_FB");
        Texture2D localTexture;
        AvatarManager.Instance.m_dicTexture.TryGetValue(localKey, out localTexture);
        if (!string.IsNullOrEmpty(urlFB) && AvatarManager.Instance.CurrentAvatar != localTexture)
        {
            return urlFB;
        }
        return localKey;
    }

    /// <summary>
    /// The layout GridMap.DrawMapWhenBeginTurn reads: the board's cells, the master's three tiles,
    /// the guest's three tiles ("00" for a used one) and the row and column of the move.
    /// </summary>
    string TurnData(Vector2 posFirstBlock)
    {
        GridMap grid = GridMap.Instance;
        StringBuilder data = new StringBuilder();
        // Cells go row by row, each as its sprite name or "0" when empty.
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                data.Append(grid.blockOnMap[i, j] != null ? grid.blockOnMap[i, j].GetComponent<SpriteRenderer>().sprite.name : "0");
            }
        }
        // firstThreeTile and enemyTileList swap by role so the master's tray always comes first,
        // whichever side builds the string.
        AppendTiles(data, PhotonNetwork.isMasterClient ? grid.firstThreeTile : grid.enemyTileList);
        AppendTiles(data, PhotonNetwork.isMasterClient ? grid.enemyTileList : grid.firstThreeTile);
        // Row and column are truncated and written with no separator, so (3, 7) gives "37"; the
        // tray message before the first move ends in "00".
        data.Append((int)posFirstBlock.x).Append((int)posFirstBlock.y);
        return data.ToString();
    }

    void AppendTiles(StringBuilder data, List<GameObject> tiles)
    {
        for (int i = 0; i < 3; i++)
        {
            // A missing or hidden slot writes "00", so each tray always takes three entries.
            data.Append(i < tiles.Count && tiles[i].activeInHierarchy ? tiles[i].name : "00");
        }
    }

    /// <summary>Sends the move just placed on the board (the second argument is not used).</summary>
    public void MakeTurn(Vector2 posFirstBlock, object extra)
    {
        if (!isOnlineMatch)
        {
            return;
        }
        // Cleared before sending so the timer stops counting this side's turn at once.
        isMyOnlineTurn = false;
        turnManager.SendMove(TurnData(posFirstBlock), true);
    }

    /// <summary>Passes the turn without a move; move is what the opponent gets (null: nothing).</summary>
    public void SkipTurn(object move)
    {
        remainingTimeInTurn = timeTurnDuration;
        // Against the computer the turn goes straight to CalculateValueMap with the current
        // turnBase; the move argument is not used there.
        if (AI.activeSelf)
        {
            CalculateValueMap.Instance.MakeTurn(Vector2.zero, GridMap.turnBase);
        }
        else if (isOnlineMatch)
        {
            isMyOnlineTurn = false;
            // A null move goes out as an empty string, which OnPlayerFinished also hands to
            // GridMap as the move.
            turnManager.SendMove(move ?? string.Empty, true);
        }
    }

    public void PlayEmoAI(eEmoticon emoticon)
    {
        GridMap.Instance.emoAI.GetComponent<EmoticonPlay>().Play(emoticon);
    }

    void UpdateTurnTimer()
    {
        if (GridMap.Instance.isEndGame || !IsVsMode || loadingView.activeSelf)
        {
            return;
        }
        // Against the computer the player moves when turnBase's parity differs from
        // playerTurnWhenStartMatch; online, isMyOnlineTurn decides.
        bool isPlayerTurn = AI.activeSelf ? GridMap.turnBase % 2 != playerTurnWhenStartMatch : isOnlineMatch && isMyOnlineTurn;
        if (!isPlayerTurn)
        {
            return;
        }

        remainingTimeInTurn -= Time.deltaTime;
        // The warning plays once until isOnSoundTimeEnd is cleared; in this class only
        // PlayWithComputer clears it.
        if (remainingTimeInTurn <= TIME_PLAY_SOUND_TIME_END && !isOnSoundTimeEnd)
        {
            isOnSoundTimeEnd = true;
            SoundManager.Instance.PlayTimeEnd();
        }
        if (remainingTimeInTurn > 0)
        {
            return;
        }

        // Icons are hidden from the last to the first: with 3 lives, the first timeout leaves 2
        // and hides lsLifePlayer[2]; the bounds check covers a life count beyond the icon list or
        // below zero.
        remainingTimeInTurn = timeTurnDuration;
        currentLife--;
        if (currentLife >= 0 && currentLife < lsLifePlayer.Count)
        {
            lsLifePlayer[currentLife].SetActive(false);
        }
        // Online, even the last lost life still sends the timeout move, so the opponent counts it
        // too; against the computer, losing the last life only ends the match.
        if (currentLife > 0 || !AI.activeSelf)
        {
            SkipTurn(MOVE_TIME_OUT);
        }
        if (currentLife <= 0)
        {
            EndMatch(false);
        }
    }

    void EndMatch(bool isPlayerWin)
    {
        // AI_SCORE keeps plain win and loss counts; the other mode also keeps a win streak in the
        // "CountWin" preference, which a loss sets to 0.
        if (GridMap.Instance.lastPlayMode == ePlayMode.AI_SCORE)
        {
            if (isPlayerWin)
            {
                DataManager.instance.AddWinAIGetScore();
            }
            else
            {
                DataManager.instance.AddLoseAIGetScore();
            }
        }
        else if (isPlayerWin)
        {
            CalculateValueMap.countWinByPlayer++;
            DataManager.instance.AddWinAIKiller();
            PlayerPrefs.SetInt("CountWin", CalculateValueMap.countWinByPlayer);
        }
        else
        {
            DataManager.instance.AddLoseAIKiller();
            PlayerPrefs.SetInt("CountWin", 0);
        }

        // Set before the game-over coroutine starts, so the timer and the turn callbacks stop at
        // once.
        GridMap.Instance.isEndGame = true;
        if (AI.activeSelf)
        {
            GridMap.Instance.StartCoroutine(GridMap.Instance.OnGameOverAI(isPlayerWin));
        }
        else
        {
            GridMap.Instance.StartCoroutine(GridMap.Instance.OnGameOverOnline(isPlayerWin));
        }
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // A lost or failed connection turns into a computer match only while the search is still
        // running.
        if (isWaitingOpponent)
        {
            PlayWithComputer();
        }
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        if (isWaitingOpponent)
        {
            PlayWithComputer();
        }
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (!isWaitingOpponent)
        {
            return;
        }
        // No open room matched, so one is created with the mode property that other players'
        // JoinRandomRoom filter looks for; a null name lets the server choose one.
        RoomOptions options = new RoomOptions();
        options.MaxPlayers = 2;
        options.CustomRoomProperties = new Hashtable { { MODE_PROP, (int)GridMap.Instance.lastPlayMode } };
        PhotonNetwork.CreateRoom(null, options, TypedLobby.Default);
    }

    public override void OnJoinedRoom()
    {
        // A join that completes after the search ended is undone at once.
        if (!isWaitingOpponent)
        {
            PhotonNetwork.LeaveRoom();
        }
        else if (PhotonNetwork.room.playerCount == 2)
        {
            PlayOnline();
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (isWaitingOpponent && PhotonNetwork.room.playerCount == 2)
        {
            PlayOnline();
        }
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // The opponent left a running match (surrendered, or went away): this side wins.
        if (isOnlineMatch && !GridMap.Instance.isEndGame)
        {
            EndMatch(true);
        }
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        // Only a change to the opponent's avatar key reloads its picture; this side's own write is
        // ignored.
        string opponentProp = PhotonNetwork.isMasterClient ? CLIENT_AVATAR_PROP : MASTER_AVATAR_PROP;
        if (isOnlineMatch && propertiesThatChanged.ContainsKey(opponentProp))
        {
            AvatarManager.Instance.LoadAvatarOpponent();
        }
    }

    public override void OnLeftRoom()
    {
        // After PlayWithComputer the search flag is already false, so this hides the loading view
        // and the computer match takes over.
        isOnlineMatch = false;
        isMyOnlineTurn = false;
        PhotonNetwork.LeaveRoom();
        if (!isWaitingOpponent)
        {
            loadingView.SetActive(false);
        }
        if (GridMap.Instance.isEndGame)
        {
            AI.SetActive(false);
        }
    }

    public void OnTurnBegins(int turn)
    {
        if (!isOnlineMatch || GridMap.Instance.isEndGame)
        {
            return;
        }
        remainingTimeInTurn = timeTurnDuration;
        // The master owns even turns and the guest odd ones; turn 3, for example, is the guest's.
        isMyOnlineTurn = (turn % 2 == 0) == PhotonNetwork.isMasterClient;
        GridMap.Instance.ActiveListTile(turn);
    }

    public void OnPlayerMove(PhotonPlayer player, int turn, object move)
    {
        // The opponent's tray, sent before the first move.
        if (!isOnlineMatch || player == null || player.isLocal || GridMap.Instance.isEndGame)
        {
            return;
        }
        // On the opponent's tray arriving, GridMap draws it; the master starts the first turn only
        // while the counter is still 0, so the tray message starts turns once.
        GridMap.Instance.DrawMapWhenBeginTurn(move, turn);
        if (PhotonNetwork.isMasterClient && turnManager.Turn == 0)
        {
            turnManager.BeginTurn();
        }
    }

    public void OnPlayerFinished(PhotonPlayer player, int turn, object move)
    {
        if (!isOnlineMatch || GridMap.Instance.isEndGame)
        {
            return;
        }
        // Only the opponent's timeout costs it a life here; this side's own timeout was already
        // counted in UpdateTurnTimer.
        if (player != null && !player.isLocal && MOVE_TIME_OUT.Equals(move))
        {
            currentOpponentLife--;
            if (currentOpponentLife >= 0 && currentOpponentLife < lsLifeAI.Count)
            {
                lsLifeAI[currentOpponentLife].SetActive(false);
            }
            if (currentOpponentLife <= 0)
            {
                EndMatch(true);
                return;
            }
        }

        GridMap.Instance.DrawMapWhenBeginTurn(move ?? string.Empty, turn);
        // Only the master advances turns, so both clients share one turn number.
        if (PhotonNetwork.isMasterClient && !GridMap.Instance.isEndGame)
        {
            turnManager.BeginTurn();
        }
    }

    /// <summary>
    /// Left empty, as IPunTurnManagerCallbacks requires it; turn ends are handled in
    /// OnPlayerFinished.
    /// </summary>
    public void OnTurnCompleted(int turn)
    {
    }

    /// <summary>
    /// Left empty: turn time is counted locally in UpdateTurnTimer, not by the turn manager.
    /// </summary>
    public void OnTurnTimeEnds(int turn)
    {
    }
}
