/*
 * Runs the block-placing board for offline single-player games, games against a local AI opponent
 * and online Photon matches. It holds the grid of placed blocks, the three-tile tray for each side
 * and the score. While a tile is dragged, ShowShadownOnMap previews its cells with pooled shadow
 * blocks; PlaceTileOnGridMap then turns those shadow positions into board blocks, clears full rows
 * and columns, and either checks for game over offline or hands the move to the AI or the network.
 * In AI and online play, DrawMapWhenBeginTurn rebuilds the board from a digit string at each turn
 * and decides wins, losses and passed turns. ResetGridMap must run before play to set the board
 * geometry, clear pools and counters, and start a fresh game, restore a saved offline board or
 * begin the tutorial.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// Scene-wide board controller reached through Instance; the Photon turn-manager callbacks it
/// implements have empty bodies here.
/// </summary>
public class GridMap : Photon.PunBehaviour, IPunTurnManagerCallbacks
{
    /// <summary>
    /// Cached by the Instance getter after the first lookup.
    /// </summary>
    private static GridMap s_instance;

    /// <summary>
    /// Side length of the square board in cells, used by every row and column loop; ResetGridMap
    /// derives the layout from it, and the tutorial forces it to 8.
    /// </summary>
    public static int BoardSize = 8;

    /// <summary>
    /// World width of one cell; with MINX_OFFSET (x of column 0) and MAXY_OFFSET (y of row 0) it
    /// maps between cells and world positions. ResetGridMap rewrites all three for the current
    /// board size and mode.
    /// </summary>
    public static float CUBE_SIZE = 0.58f;
    public static float MINX_OFFSET = -2.62f;
    public static float MAXY_OFFSET = 3.28f;

    /// <summary>
    /// MAXY_OFFSET_DEFAULT is row 0's height on 10x10; AI modes add MAXY_OFFSET_DEVIATION, so row 0
    /// sits at 3.28 - 0.68 = 2.60 and the grid background moves down by the same amount.
    /// </summary>
    private static float MAXY_OFFSET_DEFAULT = 3.28f;
    private static float MAXY_OFFSET_DEVIATION = -0.68f;


    /// <summary>
    /// Horizontal spacing between tray slots: 1.9 for AI and online trays, 2 for the offline tray.
    /// </summary>
    private static float TILE_OFFSET_DISTANCE = 1.9f;
    private static float TILE_OFFSET_DISTANCE_OFFLINE = 2f;

    /// <summary>
    /// Local scale given to board, shadow and highlight blocks; it is 1.2 on 8x8 so the cubes fill
    /// the larger cells.
    /// </summary>
    public static float SCALE_FACTOR = 1;

    /// <summary>
    /// Fixed spacing between the child blocks inside a tile, used to turn child offsets into
    /// whole-cell steps; unlike CUBE_SIZE, ResetGridMap never changes it.
    /// </summary>
    public static float valueCubeSize = 0.58f;

    /// <summary>
    /// enemyTileList is the opponent's tray (AI or remote player) and firstThreeTile is the local
    /// player's tray; a tray tile counts as used once it is inactive.
    /// </summary>
    [NonSerialized]
    public List<GameObject> enemyTileList = new List<GameObject>();
    [NonSerialized]
    public List<GameObject> firstThreeTile = new List<GameObject>();
    /// <summary>
    /// Placed blocks indexed [row, col], with null meaning empty; every block comes from the last
    /// pool in PoolManager.
    /// </summary>
    public GameObject[,] blockOnMap;

    /// <summary>
    /// One overlay object per cell, built by SetupSupportMap; offline placements switch on the cell
    /// under each new block, and the hint animation reads positions from it.
    /// </summary>
    public GameObject[,] valueMap;

    /// <summary>
    /// Nine preview blocks reused for every tile preview, so the code expects tiles to have at most
    /// nine blocks.
    /// </summary>
    GameObject[] shadowBlockPool = new GameObject[9];

    /// <summary>
    /// Nine highlight cubes shared by the opponent-move animation and the offline placement hint.
    /// </summary>
    GameObject[] cubeOpponentMoveAnim = new GameObject[9];

    /// <summary>
    /// Occupied cells per row and per column; a value equal to BoardSize marks a line to clear. The
    /// offline placement path and the turn-drawing path rebuild them from the board, and the
    /// clearing passes zero a line once it is cleared.
    /// </summary>
    int[] countRow;
    int[] countCol;

    Vector2 prevGridPosOfCurrentTile = new Vector2();

    List<int> largeTileIndex = new List<int>();
    List<int> mediumTileIndex = new List<int>();

    private enum TILE_APPEAR_PERCENT
    {
        LARGE_TILE = 30,
        MEDIUM_TILE = 60,
        SMALL_TILE = 10
    }

    [Header("---------------------------Tiles---------------------------")]
    [SerializeField]
    GameObject[] largeTiles;
    [SerializeField]
    GameObject[] mediumTiles;
    [SerializeField]
    GameObject[] smallTiles;

    [SerializeField]
    GameObject shadowBlock;
    /// <summary>
    /// countPlaceTile counts the player's used tray tiles, and a new tray is generated once it
    /// reaches three; countPlaceTileAI plays the same role for the opponent's tray.
    /// </summary>
    [NonSerialized]
    int countPlaceTile;
    [NonSerialized]
    public int countPlaceTileAI;
    public GameObject explosionFx;

    [Header("---------------------------Tile Position---------------------------")]
    [SerializeField]
    Transform anchorTileBotPosition;
    [SerializeField]
    Transform anchorTileTopPosition;
    [SerializeField]
    private Transform tileMap, lsTile;

    [Header("---------------------------Score---------------------------")]

    [SerializeField]
    ScoreCounter scoreText;
    [SerializeField]
    ScoreCounter hiScoreText;

    [SerializeField]
    TextMeshProUGUI scoreAIText, scorePlayerText;

    [SerializeField]
    TextMeshProUGUI scorePlayerTextGetScore, scoreAITextGetScore;

    /// <summary>
    /// score is this game's points and highScore the stored best for the current board size;
    /// countPlacedBlock is the occupied-cell count used to estimate free space when choosing tile
    /// sizes.
    /// </summary>
    int score, highScore;
    int countPlacedBlock;

    [Header("---------------------------BG---------------------------")]
    [SerializeField]
    List<GameObject> m_listMapBG, m_listGridBG, m_listGridBG_8x8;

    [Header("---------------------------Callback---------------------------")]
    [SerializeField]
    BackKeyHandler m_backKeyHandler;

    [Header("---------------------------Tutorial---------------------------")]
    [SerializeField]
    int m_tutorialStep;
    [SerializeField]
    Button m_buttonPause;
    [SerializeField]
    List<Tutorial> m_tutorialList;

    [Header("---------------------------Sprite cube---------------------------")]
    public List<Sprite> spriteCubes;

    [Header("---------------------------UI---------------------------")]
    public GameObject victoryBar;
    public GameObject resultPanel;
    public GameObject emoAI;
    [SerializeField]
    GameObject noTouchGameplay;
    [SerializeField]
    GameObject ReviveView;
    /// <summary>
    /// When true, the next offline game over ends the game; when false, the revive view is shown
    /// instead.
    /// </summary>
    public bool isRevive;

    [Header("---------------------------Time---------------------------")]
    float timeInterrupted;
    public static float timeShowInter;
    /// <summary>
    /// Turn counter shared with other classes; its parity compared with
    /// NetworkPhoton.playerTurnWhenStartMatch decides which tray may act.
    /// </summary>
    public static int turnBase;
    /// <summary>
    /// Set true in Start, when a match ends and after a long absence; DrawMapWhenBeginTurn ignores
    /// incoming board data while it is true.
    /// </summary>
    public bool isEndGame;
    /// <summary>
    /// Lines cleared by the last online turn, read later by the opponent-move tween callback.
    /// </summary>
    int countGetScore;

    /// <summary>
    /// Offline save state, stored as JSON in PlayerPrefs under m_stringToSave, which holds one of
    /// the two keys below depending on board size.
    /// </summary>
    SavedMap m_savedMap;
    string m_stringToSave;
    private const string SAVED_MAP_10 = "SavedMap10";
    private const string SAVED_MAP_8 = "SavedMap8";

    /// <summary>
    /// Mode of the current game; CheckIsLevelUp resets it to NONE when a game ends.
    /// </summary>
    public ePlayMode lastPlayMode;
    /// <summary>
    /// Medal config for the mode when the game started, compared at the end to detect a level
    /// change.
    /// </summary>
    ConfigMedalData preCfmedal;

    public float timerDelayShowInter = 180f;
    /// <summary>
    /// Cumulative bonus table filled in Start: entry n is entry n-1 plus 10*(n-1), giving 0, 0, 10,
    /// 30, 60, 100 for n = 0 to 5.
    /// </summary>
    int[] m_bonusScores = new int[10];

    /// <summary>
    /// Lazily finds the scene instance on first use and caches it.
    /// </summary>
    public static GridMap Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<GridMap>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// True only for the two offline board sizes; AI and online modes count as not offline.
    /// </summary>
    public bool IsOffline
    {
        get
        {
            return lastPlayMode == ePlayMode.OFFLINE_10x10 || lastPlayMode == ePlayMode.OFFLINE_8x8;
        }
    }

    void Awake()
    {
        // Back key: opens the pause menu in offline games once the tutorial is over, and confirms
        // the result panel when no game is running.
        m_backKeyHandler.SetDelegate(()=> {
            if (m_tutorialStep < 0 && IsOffline)
            {
                PauseMenu.Instance.Show();
            }

            if (lastPlayMode == ePlayMode.NONE && resultPanel.activeSelf)
            {
                ResultPanel.Instance.OnOKResult();
            }
        });
    }

    void Start()
    {
        // Starts the interstitial timer and the interruption clock at launch; isEndGame stays true
        // until a game begins.
        timeShowInter = Time.realtimeSinceStartup;
        isEndGame = true;
        timeInterrupted = Time.realtimeSinceStartup;

        // Half the canvas height at 100 pixels per world unit; a 1280-pixel canvas height, for
        // example, gives an orthographic size of 6.4.
        Camera.main.orthographicSize = (GameDefines.CANVAS_HEIGHT / 2f) / 100f;

        m_bonusScores[0] = 0;
        // With ten entries the table ends at m_bonusScores[9] = 360; CheckGetScore reads entry
        // cleared+1, so one line scores 10 and two lines score 30.
        for (int index = 1; index < m_bonusScores.Length; index++)
        {
            m_bonusScores[index] = m_bonusScores[index - 1] + 10 * (index - 1);
        }

        // Shadows are created once and only toggled afterwards; the pool size fixes how many
        // blocks a preview can show.
        for (int i = 0; i < 9; i++)
        {
            shadowBlockPool[i] = Instantiate(shadowBlock);
            shadowBlockPool[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < 9; i++)
        {
            // Highlight cubes are taken from a PoolManager pool once and kept hidden until an
            // animation uses them.
            cubeOpponentMoveAnim[i] = PoolManager.Instance.lstPool[31].SpawnPoolObject();
            cubeOpponentMoveAnim[i].SetActive(false);
        }
        InitScore();
        turnBase = 1;
    }

    void Update()
    {
    }

    /// <summary>
    /// Loads the best score for the current board size (10x10 and other sizes use separate
    /// PlayerPrefs keys) and resets the visible score to zero.
    /// </summary>
    void InitScore()
    {
        if (BoardSize == 10)
            highScore = PlayerPrefs.GetInt("HISCORE", 0);
        else
            highScore = PlayerPrefs.GetInt("HISCORE8x8", 0);
        score = 0;
        scoreText.InitScore(score);
        hiScoreText.InitScore(highScore);
    }

    /// <summary>
    /// Snaps a world position to the nearest cell and returns (row, col) in x and y. On 10x10,
    /// world (-0.88, 2.12) gives col round(1.74/0.58) = 3 and row round(1.16/0.58) = 2, so (2, 3).
    /// Results outside the board are not clamped.
    /// </summary>
    public Vector2 GetGridCellMapPosition(Vector3 worldPosition)
    {
        int x = (int)Math.Round((worldPosition.x - MINX_OFFSET) / CUBE_SIZE);
        int y = (int)Math.Round((MAXY_OFFSET - worldPosition.y) / CUBE_SIZE);

        return new Vector2(y, x);
    }

    /// <summary>
    /// Inverse of GetGridCellMapPosition: row 2, col 3 on 10x10 gives (-0.88, 2.12, 1); z is always
    /// 1.
    /// </summary>
    public Vector3 GetWorldPositionFromGridPosition(int row, int col)
    {
        float x = col * CUBE_SIZE + MINX_OFFSET;
        float y = MAXY_OFFSET - row * CUBE_SIZE;

        return new Vector3(x, y, 1);
    }

    /// <summary>
    /// Clears every full row and column using countRow and countCol, which must already match the
    /// board. It starts staggered destroy effects, lowers countPlacedBlock, plays a sound for rows,
    /// columns or both, and offline adds the line bonus and stores a new high score.
    /// </summary>
    private void CheckGetScore(int turn)
    {
        int destroyRow = 0;

        bool isDestroyRow = false;
        bool isDestroyCol = false;

        // Online and AI games start the destroy effect 0.3 s late; offline it begins at once.
        float time = 0;
        if (!IsOffline)
        {
            time = 0.3f;
        }

        // Lines are detected from counts taken before any clearing, so a full row and a full
        // column that cross are both cleared; the shared block is destroyed by the row pass and
        // skipped by the column pass because its cell is already null.
        for (int i = 0; i < BoardSize; i++)
        {
            float delayBlockDestroyed = 0.05f;
            int indexDestroyRow = 0;

            if (countRow[i] == BoardSize)
            {
                isDestroyRow = true;
                destroyRow++;

                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[i, j] != null)
                    {
                        // Blocks in a line are staggered by 0.05 s each; on 10x10 online the tenth
                        // block starts at 0.3 + 9 * 0.05 = 0.75 s.
                        blockOnMap[i, j].GetComponent<Block>().DestroyBlock(time + delayBlockDestroyed * indexDestroyRow);
                        blockOnMap[i, j] = null;
                        indexDestroyRow++;
                        countPlacedBlock--;
                    }
                }

                countRow[i] = 0;
            }

            int indexDestroyCol = 0;
            if (countCol[i] == BoardSize)
            {
                isDestroyCol = true;
                // destroyRow also counts columns, so it holds the total number of lines cleared.
                destroyRow++;

                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[j, i] != null)
                    {
                        blockOnMap[j, i].GetComponent<Block>().DestroyBlock(time + delayBlockDestroyed * indexDestroyCol);
                        blockOnMap[j, i] = null;
                        indexDestroyCol++;
                        countPlacedBlock--;
                    }
                }
                countCol[i] = 0;
            }
        }
        if (destroyRow > 0)
        {
            // In AI games the AI's highlight is hidden; in AI_SCORE the emotion coroutine is
            // started by name so StopCoroutine(string) can cancel the previous run.
            if (NetworkPhoton.Instance.AI.activeSelf)
            {
                CalculateValueMap.Instance.HideAnimCubeAI();
                if (lastPlayMode == ePlayMode.AI_SCORE)
                {
                    StopCoroutine("DelayShowEmotion");
                    StartCoroutine("DelayShowEmotion", destroyRow);
                }
            }


            if (IsOffline)
            {
                // The bonus uses entry cleared+1: one line adds m_bonusScores[2] = 10, and a row
                // plus a column adds m_bonusScores[3] = 30.
                scoreText.AddScore(m_bonusScores[destroyRow + 1]);
                score += m_bonusScores[destroyRow + 1];
            }
        }

        if (isDestroyRow && isDestroyCol)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_BOTH);
        }
        else
        {
            if (isDestroyRow)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_HORIZONTAL);
            }
            else if (isDestroyCol)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_VERTICAL);
            }
        }

        // The displayed best and the stored best both rise by the difference; the PlayerPrefs key
        // here depends on BoardSize.
        if (score > highScore)
        {
            hiScoreText.AddScore(score - highScore);
            highScore = score;

            if (BoardSize == 10)
                PlayerPrefs.SetInt("HISCORE", score);
            else
                PlayerPrefs.SetInt("HISCORE8x8", score);
        }
    }

    /// <summary>
    /// Ends the mode's session: it sends a tracking event, hands the mode to CongratPopup, sets
    /// lastPlayMode to NONE and compares the medal now with the one captured in ResetGridMap. A
    /// change counts as a level up when there was no earlier medal or the new id is higher; any
    /// other change, including the medal becoming null, counts as a level down. No change clears
    /// both flags.
    /// </summary>
    public void CheckIsLevelUp()
    {
        CoreManager.Instance.sendTracking("Lose " + lastPlayMode.ToString());
        CongratPopup.Instance.currentPlayMode = lastPlayMode;
        lastPlayMode = ePlayMode.NONE;
        ConfigMedalData configNewMedal = ConfigManager.configMedal.GetConfigByMode(CongratPopup.Instance.currentPlayMode);
        if (configNewMedal != preCfmedal)
        {
            if (preCfmedal == null || (configNewMedal != null && configNewMedal.id > preCfmedal.id))
            {
                MainMenu.Instance.isLevelUp = true;
            }
            else
            {
                MainMenu.Instance.isLevelDown = true;
            }
        }
        else
        {
            MainMenu.Instance.isLevelUp = false;
            MainMenu.Instance.isLevelDown = false;
        }
    }

    /// <summary>
    /// Commits the dragged tile. Cells come from the shadow blocks, so ShowShadownOnMap must have
    /// placed them for this tile at its current position; the first block's snapped cell is kept as
    /// the move reported to the AI or the network. After placing, the tray is refilled if all three
    /// tiles are used, offline games then clear lines and test for game over, and a placement hint
    /// or tutorial step may follow.
    /// </summary>
    public void PlaceTileOnGridMap(Transform tile, Action callback)
    {
        // Ends any running hint loop, because ShowSupportMoveAnim exits when this flag is false.
        isShowSupportMap = false;
        SoundManager.Instance.PlayEffect(SoundManager.Effect.PUT);
        if (SoundManager.Instance.m_audioSourceTimer.isPlaying)
        {
            SoundManager.Instance.m_audioSourceTimer.Stop();
        }

        int length = tile.childCount;
        Transform firstBlock = tile.transform.GetChild(0);

        Vector2 firstBlockCellPos = GetGridCellMapPosition(firstBlock.transform.position);

        // The last PoolManager pool supplies board blocks; the spawn argument row*BoardSize+col is
        // the cell's flat index, so row 2, col 3 on 8x8 gives 19.
        int poolIndex = PoolManager.Instance.lstPool.Count - 1;
        for (int i = 0; i < length; i++)
        {
            shadowBlockPool[i].SetActive(false);

            Vector2 blockCellPos = GetGridCellMapPosition(shadowBlockPool[i].transform.position);
            int row = (int)blockCellPos.x;
            int col = (int)blockCellPos.y;

            blockOnMap[row, col] = PoolManager.Instance.lstPool[poolIndex].SpawnPoolObject(row * BoardSize + col);
            blockOnMap[row, col].transform.position = shadowBlockPool[i].transform.position;
            blockOnMap[row, col].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);

            // The tile's colour comes from its first child's sprite name, parsed as a 1-based
            // index into spriteCubes: a sprite named "3" picks spriteCubes[2].
            blockOnMap[row, col].GetComponent<SpriteRenderer>().sprite = spriteCubes[int.Parse(tile.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name) - 1];
            blockOnMap[row, col].GetComponent<Block>().UpdateSprite();

            if (IsOffline)
            {
                // Offline, the overlay cell under each block is switched on, so valueMap must
                // already exist from SetupSupportMap.
                valueMap[row, col].SetActive(true);
            }
        }

        tile.gameObject.SetActive(false);
        // The used tile is hidden and its scale reset to 0.8.
        tile.localScale = new Vector3(0.8f, 0.8f, 1);

        if (IsOffline)
        {
            // Offline, each placed block is worth one point before any line bonus.
            score += length;
            scoreText.AddScore(length);
            if (score > highScore)
            {
                hiScoreText.AddScore(score - highScore);
                highScore = score;
                // Here the key follows lastPlayMode rather than BoardSize.
                if (lastPlayMode == ePlayMode.OFFLINE_10x10)
                {
                    PlayerPrefs.SetInt("HISCORE", score);
                }
                else
                {
                    PlayerPrefs.SetInt("HISCORE8x8", score);
                }
            }
        }

        // countPlaceTile is recounted from the tray: each inactive tray tile counts as used.
        countPlaceTile = 0;
        for (int i = 0; i < firstThreeTile.Count; i++)
        {
            if (!firstThreeTile[i].activeSelf)
            {
                countPlaceTile++;
            }
        }

        countPlacedBlock += length;
        // The tray is refilled before the game-over check below, so that check sees the three new
        // tiles rather than an empty tray.
        if (countPlaceTile >= 3)
        {
            GenerateNewTiles(anchorTileBotPosition, false, false);
        }

        if (!IsOffline)
        {
            // Against the AI, the move is scored locally and passed to CalculateValueMap with the
            // turn timer reset; otherwise the first block's cell is sent through NetworkPhoton.
            if (NetworkPhoton.Instance.AI.activeSelf)
            {
                CalculateValueMap.Instance.HideAnimCubeAI();

                CheckGetScore(turnBase);
                UpdateScore();
                NetworkPhoton.remainingTimeInTurn = NetworkPhoton.Instance.timeTurnDuration;
                CalculateValueMap.Instance.MakeTurn(firstBlockCellPos, turnBase);
            }
            else
            {
                NetworkPhoton.Instance.MakeTurn(firstBlockCellPos, null);
            }
        }
        else
        {
            // update num block in row and col
            countRow = new int[BoardSize];
            // Offline counts are recomputed from the whole board so CheckGetScore sees the new
            // blocks.
            countCol = new int[BoardSize];

            for (int i = 0; i < BoardSize; i++)
            {
                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[i, j] != null)
                    {
                        countCol[j]++;
                        countRow[i]++;
                    }
                }
            }

            CheckGetScore(turnBase);
            // On game over, while FirstPlay is still false, the best score is saved, FirstPlay is
            // set and the tutorial game-over runs; after that, isRevive decides between ending the
            // game and offering a revive.
            if (CheckGameOver())
            {
                if (!LocalPlayerProfile.Instance.FirstPlay)
                {
                    if (Instance.lastPlayMode == ePlayMode.OFFLINE_10x10)
                    {
                        DataManager.instance.SaveScore10x10(highScore);
                    }
                    else
                    {
                        DataManager.instance.SaveScore8x8(highScore);
                    }
                    LocalPlayerProfile.Instance.FirstPlay = true;
                    ResetSavedMap();
                    StartCoroutine(OnGameoverTutorial());
                }
                else
                {
                    if (isRevive)
                    {
                        if (Instance.lastPlayMode == ePlayMode.OFFLINE_10x10)
                        {
                            DataManager.instance.SaveScore10x10(highScore);
                        }
                        else
                        {
                            DataManager.instance.SaveScore8x8(highScore);
                        }
                        CheckIsLevelUp();
                        ResetSavedMap();
                        Debug.Log("Game OVer!!");
                        m_buttonPause.gameObject.SetActive(false);
                        StartCoroutine(OnGameover());
                    }
                    else
                    {
                        ReviveView.SetActive(true);
                    }
                }
            }
        }

        // Counts tray tiles that are active and not greyed by CheckGameOver; with exactly one left
        // in an offline game, a hint is shown if some active tile has a single legal placement.
        int numTileHightLight = 0;
        for (int i = 0; i < 3; i++)
        {
            if (firstThreeTile[i].activeSelf && !firstThreeTile[i].GetComponent<PickTile>().isGrayScale)
            {
                numTileHightLight++;
            }
        }

        if (numTileHightLight == 1 && IsOffline)
        {
            Vector3 supportPos = Vector3.zero;
            {
                for (int k = 0; k < firstThreeTile.Count; k++)
                {
                    if (firstThreeTile[k].activeSelf)
                    {
                        Transform trayTile = firstThreeTile[k].transform;
                        supportPos = SupportPlaceTileOffline(trayTile);
                        // SupportPlaceTileOffline returns zero when there are no placements or
                        // several; a unique placement always has z = 1, so even cell (0, 0) is not
                        // mistaken for zero.
                        if (supportPos != Vector3.zero)
                        {
                            isShowSupportMap = true;
                            StartCoroutine(ShowSupportMoveAnim(trayTile, new Vector2(supportPos.x, supportPos.y)));
                        }
                    }
                }
            }
        }

        //-------------------------------------tut---------------------------------------
        if (m_tutorialStep >= 0)
        {
            // In the tutorial, every placement completes the current step.
            CompleteTutorial(m_tutorialStep);
        }
    }

    /// <summary>
    /// Hides all nine preview blocks, whatever the tile's size.
    /// </summary>
    public void RemoveAllShadow()
    {
        for (int i = 0; i < 9; i++)
        {
            shadowBlockPool[i].SetActive(false);
        }
    }

    /// <summary>
    /// Tests whether the tile fits at its current world position. The first child is snapped to a
    /// cell, and each later child is placed relative to the previous child by rounding the world
    /// offset to whole valueCubeSize steps. It returns false at the first block that is off the
    /// board or on an occupied cell, and true for a tile with no children.
    /// </summary>
    public bool CanPlaceTileOnMap(Transform tile)
    {
        int length = tile.childCount;

        Vector2 prevGridCellPos = Vector2.zero;

        for (int j = 0; j < length; j++)
        {
            Transform block = tile.transform.GetChild(j);

            Vector2 gridCellPos = Vector2.zero;
            if (j == 0)
            {
                gridCellPos = GetGridCellMapPosition(block.transform.position);
            }
            else
            {
                Transform prevChild = tile.transform.GetChild(j - 1);
                // Offsets are measured in world space; x becomes a column step and the inverted y
                // a row step, so a child 0.58 right of and 0.58 below the previous one lands one
                // row down and one column right.
                int x = (int)Math.Round((block.position.x - prevChild.position.x) / valueCubeSize);
                int y = (int)Math.Round((prevChild.position.y - block.position.y) / valueCubeSize);

                gridCellPos.x = prevGridCellPos.x + y;
                gridCellPos.y = prevGridCellPos.y + x;
            }

            prevGridCellPos = gridCellPos;

            if (gridCellPos.x < 0 || gridCellPos.x > BoardSize - 1 || gridCellPos.y < 0 || gridCellPos.y > BoardSize - 1)
            {
                return false;
            }

            if (blockOnMap[(int)gridCellPos.x, (int)gridCellPos.y] != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Tests whether the tile fits with its first child at cellPos (row, col). Local positions are
    /// used, so the tile's own position and scale do not matter. Every child is offset from the
    /// first child, not from the previous one, because prevBlock and prevGridCellPos never change
    /// inside the loop.
    /// </summary>
    public bool CanPlaceTileOnMap(Transform tile, Vector2 cellPos)
    {
        int length = tile.childCount;
        Transform prevBlock = tile.transform.GetChild(0);

        Vector2 prevGridCellPos = cellPos;

        for (int j = 0; j < length; j++)
        {
            Transform block = tile.transform.GetChild(j);

            Vector2 gridCellPos = Vector2.zero;
            {
                // A child 0.58 right of and 1.16 below the first child, checked at cellPos (4, 2),
                // lands on row 6, column 3.
                int x = (int)Math.Round((block.localPosition.x - prevBlock.localPosition.x) / valueCubeSize);
                int y = (int)Math.Round((prevBlock.localPosition.y - block.localPosition.y) / valueCubeSize);

                gridCellPos.x = prevGridCellPos.x + y;
                gridCellPos.y = prevGridCellPos.y + x;
            }

            if (gridCellPos.x < 0 || gridCellPos.x > BoardSize - 1 || gridCellPos.y < 0 || gridCellPos.y > BoardSize - 1)
            {
                return false;
            }

            if (blockOnMap[(int)gridCellPos.x, (int)gridCellPos.y] != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Previews where the tile would land. It first restores every block's normal colour. Only if
    /// the whole tile fits does it move one shadow per child onto the snapped cells, using the same
    /// walk as CanPlaceTileOnMap, and highlight the lines the tile would complete. If the tile does
    /// not fit, the shadows for its child count are hidden.
    /// </summary>
    public void ShowShadownOnMap(Transform tile)
    {
        int length = tile.childCount;
        ResetColorVisibility();

        if (CanPlaceTileOnMap(tile))
        {
            Vector2 prevGridCellPos = Vector2.zero;

            for (int i = 0; i < length; i++)
            {
                Transform block = tile.transform.GetChild(i);

                Vector2 gridCellPos = Vector2.zero;
                if (i == 0)
                {
                    gridCellPos = GetGridCellMapPosition(block.transform.position);
                }
                else
                {
                    Transform prevChild = tile.transform.GetChild(i - 1);

                    int x = (int)Math.Round((block.position.x - prevChild.position.x) / valueCubeSize);
                    int y = (int)Math.Round((prevChild.position.y - block.position.y) / valueCubeSize);

                    gridCellPos.x = prevGridCellPos.x + y;
                    gridCellPos.y = prevGridCellPos.y + x;
                }

                prevGridCellPos = gridCellPos;

                shadowBlockPool[i].SetActive(true);
                shadowBlockPool[i].transform.position = GetWorldPositionFromGridPosition((int)gridCellPos.x, (int)gridCellPos.y);
                shadowBlockPool[i].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);
            }

            CheckColorVisibility(tile);
        }
        else
        {
            for (int i = 0; i < length; i++)
            {
                shadowBlockPool[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Highlights the lines the previewed tile would complete. It counts active blocks per row and
    /// column, adds one per shadow cell, and recolours every block in a line that reaches BoardSize
    /// with the tile's first sprite. If a shadow is inactive or two shadows share a cell, the
    /// method returns before recolouring anything.
    /// </summary>
    void CheckColorVisibility(Transform tile)
    {
        int[] boardRowAfter = new int[BoardSize];
        int[] boardColAfter = new int[BoardSize];

        int lengthTile = tile.childCount;

        List<Vector2> duplicatedCell = new List<Vector2>();
        // calculate for block on map
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null && blockOnMap[i, j].activeSelf)
                {
                    boardColAfter[j]++;
                    boardRowAfter[i]++;
                }
            }
        }

        // calculate for block on tile and put eventually on map
        for (int i = 0; i < lengthTile; i++)
        {
            if (!shadowBlockPool[i].activeSelf)
            {
                return;
            }
            Vector2 shadowPos = shadowBlockPool[i].transform.position;
            Vector2 gridPos = GetGridCellMapPosition(shadowPos);

            int row = (int)gridPos.x;
            int col = (int)gridPos.y;

            if (duplicatedCell.Contains(gridPos))
            {
                return;
            }

            duplicatedCell.Add(gridPos);

            boardColAfter[col]++;
            boardRowAfter[row]++;
        }

        // active color on map
        Sprite blockSprite = tile.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        for (int i = 0; i < BoardSize; i++)
        {
            if (boardColAfter[i] == BoardSize)
            {
                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[j, i] != null && blockOnMap[j, i].activeSelf)
                    {
                        blockOnMap[j, i].GetComponent<Block>().ChangeColorSprite(blockSprite);
                    }
                }
            }

            if (boardRowAfter[i] == BoardSize)
            {
                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[i, j] != null && blockOnMap[i, j].activeSelf)
                    {
                        blockOnMap[i, j].GetComponent<Block>().ChangeColorSprite(blockSprite);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Undoes CheckColorVisibility by resetting the colour of every active block.
    /// </summary>
    void ResetColorVisibility()
    {
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null && blockOnMap[i, j].activeSelf)
                {
                    blockOnMap[i, j].GetComponent<Block>().ResetColor();
                }
            }
        }
    }
    /// <summary>
    /// Generate the last 3 tiles at the botton
    /// </summary>
    void GenerateNewTiles(Transform posTile, bool isFirstInit, bool checkAIGenerate)
    {
        // Refills a tray with three tiles. With checkAIGenerate, the opponent's tray at posTile is
        // rebuilt into enemyTileList; otherwise the player's tray is destroyed and rebuilt into
        // firstThreeTile. In both cases one random slot skips the fit check, so a tray can hold a
        // tile that fits nowhere. Free space is estimated from countPlacedBlock.
        int emptySpaceBlockCount = BoardSize * BoardSize - countPlacedBlock;
        mediumTileIndex.Clear();
        largeTileIndex.Clear();

        if (checkAIGenerate)
        {
            if (enemyTileList.Count > 0)
            {
                for (int i = 0; i < enemyTileList.Count; i++)
                {
                    if (enemyTileList[i] != null)
                    {
                        enemyTileList[i].transform.GetComponent<Canvas>().enabled = true;
                        enemyTileList[i].SetActive(false);
                    }
                }
            }
            enemyTileList.Clear();
            countPlaceTileAI = 0;

            int indexDelete = UnityEngine.Random.Range(0, 3);
            for (int i = 0; i < 3; i++)
            {

                // Opponent slots are 1.9 apart, starting at the anchor.
                Vector3 pos = new Vector3(posTile.position.x + i * TILE_OFFSET_DISTANCE, posTile.transform.position.y, 1);
                GameObject go;
                if (i != indexDelete)
                {
                    go = GetNewRandomTile(emptySpaceBlockCount, true);
                }
                else
                {
                    go = GetNewRandomTile(emptySpaceBlockCount, false);
                }

                // Every new tray tile is drawn at 0.6 scale, made draggable and pickable, and
                // tweens to its slot in 0.2 s.
                go.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                go.transform.GetComponent<Canvas>().enabled = true;

                go.GetComponent<Draggable>().InitPos = pos;
                go.GetComponent<PickTile>().InitPos = pos;

                go.GetComponent<PickTile>().canPickTiles = true;
                go.transform.GetComponent<Draggable>().canDragable = true;
                go.GetComponent<PickTile>().ResetColor();
                LeanTween.move(go, pos, .2f);
                enemyTileList.Add(go);
            }

        }
        else
        {
            DestroyAllTiles();
            countPlaceTile = 0;

            int indexDelete = UnityEngine.Random.Range(0, 3);
            for (int i = 0; i < 3; i++)
            {
                Vector3 pos = Vector3.zero;
                if (!IsOffline)
                {
                    pos = new Vector3(posTile.position.x + i * TILE_OFFSET_DISTANCE, posTile.position.y, 1f);
                }
                else
                {
                    // Offline slots are 2 apart and shifted half a slot left, at x offsets -1, 1
                    // and 3 from the anchor; online slots sit at 0, 1.9 and 3.8.
                    pos = new Vector3(posTile.position.x + (i - 0.5f) * TILE_OFFSET_DISTANCE_OFFLINE, posTile.position.y, 1f);
                }

                GameObject go;
                if (i != indexDelete)
                {
                    go = GetNewRandomTile(emptySpaceBlockCount, true);
                }
                else
                {
                    go = GetNewRandomTile(emptySpaceBlockCount, false);
                }
                go.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                go.GetComponent<PickTile>().canPickTiles = true;
                go.transform.GetComponent<Draggable>().canDragable = true;
                go.transform.GetComponent<Canvas>().enabled = true;
                go.GetComponent<Draggable>().InitPos = pos;
                go.GetComponent<PickTile>().InitPos = pos;
                go.GetComponent<PickTile>().ResetColor();

                LeanTween.move(go, pos, .2f);

                firstThreeTile.Add(go);
            }
        }
    }

    /// <summary>
    /// Chooses a tile pool from a 0–99 roll and the free space. Rolls under 10 give pool 1; rolls
    /// of 10–29 give pools 25–29 when more than 16 cells are free; otherwise pools 2–23 (2–7 in
    /// AI_KILL) are used when more than 8 cells are free, else pool 1. When isCheckCanCreateTile is
    /// set and the tile fits nowhere, it is replaced half the time by pool 1 and otherwise by
    /// another draw from pools 2–23 or 2–7, which is used without a second check.
    /// </summary>
    GameObject GetNewRandomTile(int emptySpaceBlockCount, bool isCheckCanCreateTile)
    {
        int randValue = UnityEngine.Random.Range(0, 100);

        GameObject tileObj = null;

        // spawn block 1x1
        if (randValue < 10)
        {
            tileObj = PoolManager.Instance.lstPool[1].SpawnPoolObject();
        }
        // Spawn 4x4
        else if (randValue < 30 && emptySpaceBlockCount > 16)
        {
            int indexTile = UnityEngine.Random.Range(25, 30);
            tileObj = PoolManager.Instance.lstPool[indexTile].SpawnPoolObject();
        }
        else if (emptySpaceBlockCount > 8)
        {
            // With a roll of 20 and 50 of 64 cells filled, the 14 free cells are not above 16, so
            // this branch runs and draws from pools 2–23.
            int indexTile = UnityEngine.Random.Range(2, 24);
            if (lastPlayMode == ePlayMode.AI_KILL)
                indexTile = UnityEngine.Random.Range(2, 8);
            tileObj = PoolManager.Instance.lstPool[indexTile].SpawnPoolObject();
        }
        else
        {
            tileObj = PoolManager.Instance.lstPool[1].SpawnPoolObject();
        }

        if (!CheckCanCreateTile(tileObj) && isCheckCanCreateTile)
        {
            if (UnityEngine.Random.Range(0, 100) < 50)
                tileObj = PoolManager.Instance.lstPool[1].SpawnPoolObject();
            else
            {
                int indexTile = 0;
                if (lastPlayMode == ePlayMode.AI_KILL)
                    indexTile = UnityEngine.Random.Range(2, 8);
                else
                    indexTile = UnityEngine.Random.Range(2, 24);
                tileObj = PoolManager.Instance.lstPool[indexTile].SpawnPoolObject();
            }
        }
        return tileObj;
    }

    /// <summary>
    /// Returns true as soon as any empty cell accepts the tile with its first child placed there,
    /// scanning row by row.
    /// </summary>
    private bool CheckCanCreateTile(GameObject tile)
    {
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] == null)
                {
                    bool canPlaceTile = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));
                    if (canPlaceTile)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Greys each block after its own random 0–1.5 s delay, so the blocks change one by one.
    /// </summary>
    void GrayScaleAllMap()
    {
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    StartCoroutine(GrayScaleBlock(blockOnMap[i, j]));
                }
            }
        }
    }
    /// <summary>
    /// Plays every block's destroy effect at once; blockOnMap keeps its references.
    /// </summary>
    void DestroyAllBlock()
    {
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    blockOnMap[i, j].GetComponent<Block>().DestroyBlock(0f);
                }
            }
        }
    }

    IEnumerator GrayScaleBlock(GameObject obj)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1.5f));
        obj.GetComponent<Block>().GrayScaleBlock();
    }
    /// <summary>
    /// Drops the board references after a delay; ClearAllMap nulls cells without despawning or
    /// animating the blocks.
    /// </summary>
    IEnumerator WaitAndClearAllMap(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        ClearAllMap();
    }

    void ClearAllMap()
    {
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    blockOnMap[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns every child of tileMap to the board-block pool without effects; blockOnMap is not
    /// touched, so callers must null it themselves.
    /// </summary>
    public void ClearAllMapNoEffect()
    {
        int cubePoolId = PoolManager.Instance.lstPool.Count - 1;
        for (int i = 0; i < tileMap.childCount; i++)
        {
            if (tileMap.GetChild(i).gameObject != null)
            {
                PoolManager.Instance.lstPool[cubePoolId].DespawnPoolObject(tileMap.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Re-enables each tray tile's canvas, hides the tile and empties firstThreeTile; the objects
    /// themselves are not destroyed.
    /// </summary>
    void DestroyAllTiles()
    {
        int count = firstThreeTile.Count;
        for (int i = 0; i < count; i++)
        {
            firstThreeTile[i].transform.GetComponent<Canvas>().enabled = true;
            firstThreeTile[i].SetActive(false);
        }

        firstThreeTile.Clear();
    }

    /// <summary>
    /// Prepares a new game for lastPlayMode and BoardSize, which must be set first. It applies the
    /// grid layout, captures the starting medal, despawns every pool object, empties the tray and
    /// board, resets counters and score, then starts the tutorial, a fresh game or a saved offline
    /// board.
    /// </summary>
    public void ResetGridMap()
    {
        m_listGridBG[0].transform.parent.gameObject.SetActive(BoardSize == 10);
        m_listGridBG_8x8[0].transform.parent.gameObject.SetActive(BoardSize == 8);

        // 8x8 uses a larger cell (0.696), a scale of 1.2 and a left edge of -2.45; 10x10 keeps
        // 0.58, 1 and -2.62.
        MINX_OFFSET = BoardSize == 10 ? -2.62f : -2.45f;
        SCALE_FACTOR = BoardSize == 10 ? 1 : 1.2f;
        CUBE_SIZE = BoardSize == 10 ? 0.58f : 0.696f;

        // AI modes move row 0 down to 2.60 and shift the grid background by the same -0.68; other
        // modes use 3.28 on 10x10 and 3.12 on 8x8.
        if (Instance.lastPlayMode == ePlayMode.AI_KILL || Instance.lastPlayMode == ePlayMode.AI_SCORE)
        {
            MAXY_OFFSET = MAXY_OFFSET_DEFAULT + MAXY_OFFSET_DEVIATION;
            m_listGridBG[0].transform.parent.position = new Vector3(0, MAXY_OFFSET_DEVIATION, 0);
        }
        else
        {
            MAXY_OFFSET = BoardSize == 10 ? MAXY_OFFSET_DEFAULT : 3.12f;
            m_listGridBG[0].transform.parent.position = Vector3.zero;
        }

        preCfmedal = ConfigManager.configMedal.GetConfigByMode(lastPlayMode);
        // The back key handler is switched off while the AI opponent object is active.
        m_backKeyHandler.gameObject.SetActive(!NetworkPhoton.Instance.AI.activeSelf);

        // Every pool is emptied, tray tiles and board blocks included, before the lists are
        // cleared.
        for (int i = 0; i < PoolManager.Instance.lstPool.Count; i++)
        {
            PoolManager.Instance.lstPool[i].DespawnAllPoolObject();
        }

        countPlaceTile = 0;

        // destroy current three tiles in temp place
        DestroyAllTiles();

        firstThreeTile.Clear();

        // destroy current tiles on map
        ClearAllMapNoEffect();

        // Board cells are nulled here because despawning the objects does not touch blockOnMap.
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    blockOnMap[i, j] = null;
                }
            }
        }

        for (int i = 0; i < firstThreeTile.Count; i++)
        {
            firstThreeTile[i].GetComponent<PickTile>().ResetColor();
            firstThreeTile[i].transform.GetComponent<Canvas>().enabled = true;
            enemyTileList[i].GetComponent<PickTile>().ResetColor();
            enemyTileList[i].transform.GetComponent<Canvas>().enabled = true;
        }
        countPlacedBlock = 0;

        // update num block in row and col
        countRow = new int[BoardSize];
        // The counters are reallocated at the current BoardSize; DrawSavedMap relies on them
        // starting at zero.
        countCol = new int[BoardSize];

        // reset score
        InitScore();
        UpdateBG();
        noTouchGameplay.SetActive(false);
        if (IsOffline)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.GAME_START);
        }
        m_buttonPause.gameObject.SetActive(true);

        // The tutorial runs until LocalPlayerProfile.DoneTutorial is set; it hides the pause
        // button and replaces the normal start.
        m_tutorialStep = LocalPlayerProfile.Instance.DoneTutorial ? -1 : 0;
        if (m_tutorialStep >= 0)
        {
            m_buttonPause.gameObject.SetActive(false);
            InitTutorialTiles(m_tutorialStep);
        }
        else
        {
            if (lastPlayMode == ePlayMode.AI_SCORE || lastPlayMode == ePlayMode.AI_KILL)
            {
                StartCoroutine(WaitingGenerateFirstTiles(0));
                CoreManager.Instance.sendTracking("Start " + lastPlayMode.ToString());
            }
            else
            {
                // Only the offline modes choose a save key; the AI modes above start fresh tiles
                // without loading anything.
                if (lastPlayMode == ePlayMode.OFFLINE_10x10)
                {
                    m_stringToSave = SAVED_MAP_10;
                }
                else
                {
                    if (lastPlayMode == ePlayMode.OFFLINE_8x8)
                    {
                        m_stringToSave = SAVED_MAP_8;
                    }
                }

                // A null result starts a new game with a new SavedMap; any other result restores
                // the stored board, tray and score.
                m_savedMap = JsonConvert.DeserializeObject<SavedMap>(PlayerPrefs.GetString(m_stringToSave));
                if (m_savedMap == null)
                {
                    m_savedMap = new SavedMap();
                    StartCoroutine(WaitingGenerateFirstTiles(0));
                    CoreManager.Instance.sendTracking("Start " + lastPlayMode.ToString());
                }
                else
                {
                    DrawSavedMap();
                }
            }
     
        }
    }

    /// <summary>
    /// GenerateNewTiles runs before the first yield, so the tray is filled synchronously inside
    /// StartCoroutine; the wait afterwards does not affect it.
    /// </summary>
    private IEnumerator WaitingGenerateFirstTiles(float seconds)
    {
        GenerateNewTiles(anchorTileBotPosition, true, false);
        yield return new WaitForSeconds(seconds);
    }

    /// <summary>
    /// Shows only the background entries whose index equals the chosen map; both grid lists must be
    /// at least as long as m_listMapBG.
    /// </summary>
    public void UpdateBG()
    {
        for (int i = 0; i < m_listMapBG.Count; i++)
        {
            m_listMapBG[i].SetActive(i == LocalPlayerProfile.Instance.CurrentMap);
            m_listGridBG[i].SetActive(i == LocalPlayerProfile.Instance.CurrentMap);
            m_listGridBG_8x8[i].SetActive(i == LocalPlayerProfile.Instance.CurrentMap);
        }
    }

    /// <summary>
    /// Display game menu
    /// </summary>
    /// <param name="waitTime"></param>
    public IEnumerator ShowMainMenu(float waitTime)
    {
        // Waits, clears the tray and opens the main menu.
        yield return new WaitForSeconds(waitTime);
        DestroyAllTiles();
        MainMenu.Instance.Show();
    }

    /// <summary>
    /// On losing focus, calls MainMenu.OnCancel if the network loading view is visible, records the
    /// time and stops the turn-timer sound. On regaining focus after more than 20 seconds, a
    /// running non-offline game is ended: isEndGame is set, the disconnected view is shown and
    /// Time.timeScale is set to 0, which stops scaled time.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            if (NetworkPhoton.Instance.loadingView.activeSelf)
            {
                MainMenu.Instance.OnCancel();
            }

            timeInterrupted = Time.realtimeSinceStartup;
            if (SoundManager.Instance.m_audioSourceTimer.isPlaying)
            {
                SoundManager.Instance.m_audioSourceTimer.Stop();
            }
        }
        else
        {
            if (Time.realtimeSinceStartup - timeInterrupted > 20)
            {
                if (!IsOffline)
                {
                    if (lastPlayMode != ePlayMode.NONE && !isEndGame)
                    {
                        isEndGame = true;
                        MainMenu.Instance.DisconnectedView.SetActive(true);
                        Time.timeScale = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check gameover condition when have no more place et.
    /// </summary>
    /// <returns></returns>
    public bool CheckGameOver(bool checkWhenDrawMap = false)
    {
        // Offline game-over test that also refreshes the tray. Each active tray tile is tried at
        // every empty cell; tiles that fit nowhere are greyed and flagged isGrayScale, and tiles
        // that fit are restored. Returns true when no active tile fits; otherwise offline games
        // save the board unless checkWhenDrawMap is set. Always returns false during the tutorial.
        if (m_tutorialStep >= 0)
        {
            return false;
        }

        int getScoreCount = 0;
        int firstThreeTileCount = firstThreeTile.Count;
        bool canPlaceTile = false;

        for (int k = 0; k < firstThreeTileCount; k++)
        {
            canPlaceTile = false;
            if (firstThreeTile[k].activeInHierarchy)
            {
                GameObject tile = firstThreeTile[k];
                if (tile == null || tile.transform.childCount == 0)
                {
                    continue;
                }

                for (int i = 0; i < BoardSize; i++)
                {
                    for (int j = 0; j < BoardSize; j++)
                    {
                        if (blockOnMap[i, j] == null)
                        {
                            bool checkCanPlaceTile = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));
                            if (checkCanPlaceTile)
                            {
                                getScoreCount++;
                                canPlaceTile = true;
                                break;
                            }
                        }
                    }

                    if (canPlaceTile)
                    {
                        break;
                    }
                }

                if (!canPlaceTile)
                {
                    // Canvas visibility follows turn parity: when turnBase parity differs from
                    // playerTurnWhenStartMatch, fitting tiles are shown and the others hidden; on
                    // the other parity, fitting tiles are hidden.
                    if (turnBase % 2 != NetworkPhoton.playerTurnWhenStartMatch)
                        tile.transform.GetComponent<Canvas>().enabled = false;

                    tile.GetComponent<PickTile>().GrayScaleTile();
                    tile.GetComponent<PickTile>().isGrayScale = true;
                }
                else
                {
                    if (turnBase % 2 != NetworkPhoton.playerTurnWhenStartMatch)
                        tile.transform.GetComponent<Canvas>().enabled = true;
                    else
                    {
                        tile.transform.GetComponent<Canvas>().enabled = false;
                    }
                    tile.GetComponent<PickTile>().ResetColor();
                    tile.GetComponent<PickTile>().isGrayScale = false;
                }
            }
        }

        if (getScoreCount == 0)
        {
            return true;
        }
        else
        {
            // DrawSavedMap passes checkWhenDrawMap so that restoring a board does not immediately
            // overwrite the save.
            if (!checkWhenDrawMap)
            {
                if (IsOffline)
                {
                    SaveMap();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Offline game-over sequence. Input is blocked, then the screen is read into a texture for the
    /// game-over view; ReadPixels needs a fully rendered frame, hence WaitForEndOfFrame. Blocks are
    /// greyed and, if any exist, given 2 s before being destroyed, and the game-over view appears a
    /// second later.
    /// </summary>
    public IEnumerator OnGameover()
    {
        LocalPlayerProfile.Instance.PlayCount++;

        noTouchGameplay.SetActive(true);
        yield return new WaitForEndOfFrame();
        Texture2D tex = new Texture2D(Screen.width, Screen.height);
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();
        yield return new WaitForSeconds(0.5f);
        SoundManager.Instance.PlayEffect(SoundManager.Effect.GAMEOVER);

        GrayScaleAllMap();

        int countBlockOnMap = 0;
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    countBlockOnMap++;
                }
            }
        }
        if (countBlockOnMap > 0)
        {
            yield return new WaitForSeconds(2f);
            SoundManager.Instance.PlayEffect(SoundManager.Effect.BRICK_FREEZE);
        }
        DestroyAllBlock();
        yield return ShowGameover(tex, score, 1f);
        for (int i = 0; i < firstThreeTile.Count; i++)
        {
            firstThreeTile[i].GetComponent<PickTile>().ResetColor();
            firstThreeTile[i].transform.GetComponent<Canvas>().enabled = true;
        }
    }
    /// <summary>
    /// Game-over sequence for the FirstPlay game: the same board effects, but no screenshot or
    /// game-over view; it runs the medal check and shows the congratulation popup on a level up.
    /// </summary>
    public IEnumerator OnGameoverTutorial()
    {
        LocalPlayerProfile.Instance.PlayCount++;
        noTouchGameplay.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        SoundManager.Instance.PlayEffect(SoundManager.Effect.GAMEOVER);

        GrayScaleAllMap();

        int countBlockOnMap = 0;
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    countBlockOnMap++;
                }
            }
        }
        if (countBlockOnMap > 0)
        {
            yield return new WaitForSeconds(2f);
            SoundManager.Instance.PlayEffect(SoundManager.Effect.BRICK_FREEZE);
        }
        DestroyAllBlock();
        yield return new WaitForSeconds(0.5f);
        CheckIsLevelUp();
        if (MainMenu.Instance.isLevelUp == true)
        {
            CongratPopup.Instance.Show(true);
        }
        for (int i = 0; i < firstThreeTile.Count; i++)
        {
            firstThreeTile[i].GetComponent<PickTile>().ResetColor();
            firstThreeTile[i].transform.GetComponent<Canvas>().enabled = true;
        }
    }
    /// <summary>
    /// Shows the game-over view with the screenshot and score, clears the tray and requests an
    /// interstitial.
    /// </summary>
    public IEnumerator ShowGameover(Texture2D texture, int score, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        GameoverView.Instance.Show(texture, score);
        DestroyAllTiles();
        CoreManager.Instance.showInterstitial(false);
    }

    public void OnPause_Clicked()
    {
        PauseMenu.Instance.Show();
    }

    public void OnUndo_Clicked()
    {
    }

    public void DisableBackKey()
    {
        m_backKeyHandler.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds one overlay per cell from CalculateValueMap.unitMap, parented to this object at the
    /// cell's world position, with its canvas off and its first child's sprite fully transparent.
    /// Positions come from GetWorldPositionFromGridPosition, so call it only after the layout
    /// offsets are set for the board.
    /// </summary>
    public void SetupSupportMap()
    {
        valueMap = new GameObject[BoardSize, BoardSize];
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (valueMap[i, j] == null)
                {
                    valueMap[i, j] = Instantiate(CalculateValueMap.Instance.unitMap, transform);
                    valueMap[i, j].transform.position = Instance.GetWorldPositionFromGridPosition(i, j);
                    valueMap[i, j].transform.GetComponent<Canvas>().enabled = false;
                    valueMap[i, j].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new UnityEngine.Color(0, 0, 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// Returns (row, col, 1) only when the tile has exactly one legal placement, else Vector3.zero;
    /// with two or more placements the last one found is discarded.
    /// </summary>
    Vector3 SupportPlaceTileOffline(Transform tile)
    {
        int occurances = 0;
        Vector2 pos = Vector2.zero;
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] == null && CanPlaceTileOnMap(tile, new Vector2(i, j)))
                {
                    occurances++;
                    pos = new Vector2(i, j);
                }
            }
        }

        if (occurances == 1)
        {
            return new Vector3(pos.x, pos.y, 1);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Keeps ShowSupportMoveAnim looping; cleared at the start of each placement.
    /// </summary>
    bool isShowSupportMap = false;
    /// <summary>
    /// Flashes the hint repeatedly. Each pass places one highlight cube per child at the valueMap
    /// cell given by move plus the child's offset from the first child, keeps them for 1 s, then
    /// hides all nine. The flag is checked only between passes, so the current pass finishes after
    /// the flag is cleared.
    /// </summary>
    IEnumerator ShowSupportMoveAnim(Transform tile, Vector2 move)
    {
        while (isShowSupportMap)
        {
            yield return new WaitForEndOfFrame();

            int length = tile.childCount;
            Transform firstBlock = tile.transform.GetChild(0);

            for (int i = 0; i < length; i++)
            {
                Transform block = tile.transform.GetChild(i);

                int gridX = (int)Math.Round((block.localPosition.x - firstBlock.localPosition.x) / valueCubeSize);
                int gridY = (int)Math.Round((firstBlock.localPosition.y - block.localPosition.y) / valueCubeSize);

                cubeOpponentMoveAnim[i].SetActive(true);
                cubeOpponentMoveAnim[i].transform.position = valueMap[(int)move.x + gridY, (int)move.y + gridX].transform.position;
                cubeOpponentMoveAnim[i].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);
            }

            yield return new WaitForSeconds(1f);

            for (int i = 0; i < cubeOpponentMoveAnim.Length; i++)
            {
                cubeOpponentMoveAnim[i].SetActive(false);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Gives the player a new tray after a revive: three fresh tiles in the offline slots, each
    /// chosen with the fit check, leaving the board unchanged.
    /// </summary>
    public void Revive()
    {
        int emptySpaceBlockCount = BoardSize * BoardSize - countPlacedBlock;

        DestroyAllTiles();
        countPlaceTile = 0;

        for (int i = 0; i < 3; i++)
        {
            Vector3 pos = new Vector3(anchorTileBotPosition.position.x + (i - 0.5f) * TILE_OFFSET_DISTANCE_OFFLINE, anchorTileBotPosition.position.y, 1f);

            GameObject go = GetNewRandomTile(emptySpaceBlockCount, true);
            go.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
            go.GetComponent<PickTile>().canPickTiles = true;
            go.transform.GetComponent<Draggable>().canDragable = true;
            go.transform.GetComponent<Canvas>().enabled = true;
            go.GetComponent<Draggable>().InitPos = pos;
            go.GetComponent<PickTile>().InitPos = pos;
            go.GetComponent<PickTile>().ResetColor();

            LeanTween.move(go, pos, .2f);

            firstThreeTile.Add(go);
        }
    }

    /// <summary>
    /// Declines a revive: saves the best score for the mode, runs the medal check, deletes the
    /// saved board and starts the offline game-over sequence.
    /// </summary>
    public void OnCloseRevieveView()
    {
        ReviveView.SetActive(false);

        if (Instance.lastPlayMode == ePlayMode.OFFLINE_10x10)
        {
            DataManager.instance.SaveScore10x10(highScore);
        }
        else
        {
            DataManager.instance.SaveScore8x8(highScore);
        }
        CheckIsLevelUp();
        ResetSavedMap();
        Debug.Log("Game OVer!!");
        m_buttonPause.gameObject.SetActive(false);
        StartCoroutine(OnGameover());
    }

    /// <summary>
    /// Shows currentLife life icons for both sides and hides the rest; lsLifePlayer is indexed with
    /// lsLifeAI's count, so it must be at least as long.
    /// </summary>
    public void SetupLife()
    {
        for (int i = 0; i < NetworkPhoton.Instance.lsLifeAI.Count; i++)
        {
            if (i < NetworkPhoton.Instance.currentLife)
            {
                NetworkPhoton.Instance.lsLifeAI[i].SetActive(true);
                NetworkPhoton.Instance.lsLifeAI[i].GetComponent<Image>().sprite = NetworkPhoton.Instance.spriteLifeOn;
                NetworkPhoton.Instance.lsLifePlayer[i].SetActive(true);
                NetworkPhoton.Instance.lsLifePlayer[i].GetComponent<Image>().sprite = NetworkPhoton.Instance.spriteLifeOn;
            }
            else
            {
                NetworkPhoton.Instance.lsLifeAI[i].SetActive(false);
                NetworkPhoton.Instance.lsLifePlayer[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Dis the map when begin turn.
    /// </summary>
    /// <param name="transferData">Transfer data.</param>
    public void DrawMapWhenBeginTurn(object transferData, int turn)
    {
        // Applies the board that starts a turn in AI and online games. data begins with BoardSize²
        // digits, where 0 is empty and n picks spriteCubes[n-1]; online it continues with two
        // groups of three 2-digit tile pool indices and a final row and column digit for the last
        // move. Invalid data becomes an empty string, which leaves the board as it is. turnBase
        // becomes turn + 1. AI games then settle results and passed turns; online games defer to
        // SkipTurnOrGameOverOnline.
        string data = transferData.ToString();
        if (data != string.Empty && !IsValidTurnData(data, !NetworkPhoton.Instance.AI.activeSelf))
        {
            data = string.Empty;
        }
        int getScoreCount = 0;
        turnBase = turn;
        turnBase++;
        // update num block in row and col
        countRow = new int[BoardSize];
        // The counts are zeroed even when no data is drawn, so the line check that follows then
        // clears nothing.
        countCol = new int[BoardSize];

        // update the map
        int poolIndex = PoolManager.Instance.lstPool.Count - 1;

        if (data != string.Empty && !isEndGame)
        {

            if (!NetworkPhoton.Instance.AI.activeSelf)
            {
                // Cell i maps to row i / BoardSize and col i mod BoardSize; on 8x8, i = 19 is row
                // 2, col 3.
                for (int i = 0; i < BoardSize * BoardSize; i++)
                {
                    int row = i / (BoardSize);
                    int col = i - row * BoardSize;

                    if (data[i].ToString() != "0")
                    {
                        blockOnMap[row, col] = PoolManager.Instance.lstPool[poolIndex].SpawnPoolObject(i);
                        blockOnMap[row, col].transform.position = GetWorldPositionFromGridPosition(row, col);
                        blockOnMap[row, col].GetComponent<SpriteRenderer>().sprite = spriteCubes[int.Parse(data[i].ToString()) - 1];
                        countCol[col]++;
                        countRow[row]++;
                        getScoreCount++;
                    }
                    else
                    {
                        if (blockOnMap[row, col] != null)
                        {
                            // Cells that are now empty return their old block to the pool.
                            PoolManager.Instance.lstPool[poolIndex].DespawnPoolObject(blockOnMap[row, col]);
                        }
                        blockOnMap[row, col] = null;
                    }
                }

                // From turn 2 on, the opponent's played tile is animated onto the board before the
                // tray is replaced; at turns 0 and 1 only the tray is loaded. The master reads the
                // second group of six digits and the other client the first, each followed by the
                // last two characters, the move cell.
                if (turn >= 2)
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        EnemyMove(data.Substring((BoardSize * BoardSize) + 6, 6) + data.Substring(data.Length - 2));
                    }
                    else
                    {
                        EnemyMove(data.Substring(BoardSize * BoardSize, 6) + data.Substring(data.Length - 2));
                    }
                }
                else
                {
                    if (PhotonNetwork.isMasterClient)
                    {

                        LoadEnemyTileList(data.Substring((BoardSize * BoardSize) + 6, 6) + data.Substring(data.Length - 2));

                    }
                    else
                    {
                        LoadEnemyTileList(data.Substring(BoardSize * BoardSize, 6) + data.Substring(data.Length - 2));

                    }
                }
                // Lines are cleared after the board is drawn; the count is kept for the enemy-move
                // tween callback, which runs after this method returns.
                countGetScore = CheckGetScoreOnline(turn);
            }

            else
            {
                // hide tileAI on player turn and viceversa
                for (int i = 0; i < enemyTileList.Count; i++)
                {
                    // In AI games the opponent's tray is hidden and its colours reset at every
                    // turn.
                    enemyTileList[i].transform.GetComponent<Canvas>().enabled = false;
                    enemyTileList[i].GetComponent<PickTile>().ResetColor();
                }

                // The player's tray is locked when turnBase parity equals playerTurnWhenStartMatch
                // and unlocked otherwise.
                if (turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch)
                {
                    InActiveTileAndReturnPos(false);
                }
                else
                {
                    InActiveTileAndReturnPos(true);
                    NetworkPhoton.Instance.isOnSoundTimeEnd = false;
                }
                for (int i = 0; i < BoardSize * BoardSize; i++)
                {
                    int row = i / (BoardSize);
                    int col = i - row * BoardSize;

                    if (data[i].ToString() != "0")
                    {
                        blockOnMap[row, col] = PoolManager.Instance.lstPool[poolIndex].SpawnPoolObject(i);
                        blockOnMap[row, col].transform.position = GetWorldPositionFromGridPosition(row, col);
                        blockOnMap[row, col].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);
                        blockOnMap[row, col].GetComponent<SpriteRenderer>().sprite = spriteCubes[int.Parse(data[i].ToString()) - 1];
                        blockOnMap[row, col].GetComponent<Block>().UpdateSprite();
                        countCol[col]++;
                        countRow[row]++;
                        getScoreCount++;
                    }
                    else
                    {
                        if (blockOnMap[row, col] != null)
                        {
                            PoolManager.Instance.lstPool[poolIndex].DespawnPoolObject(blockOnMap[row, col]);
                        }

                        blockOnMap[row, col] = null;
                    }
                }
            }
        }

        if (NetworkPhoton.Instance.AI.activeSelf)
        {
            CheckGetScore(turn);
            UpdateScore();
            if (lastPlayMode == ePlayMode.AI_SCORE)
            {
                // AI_SCORE: each side's counter falls as it clears lines. The player wins on
                // reaching 0, or when neither side can move and the player's counter is not
                // higher; the AI wins by the mirror rule. A tie goes to the player because that
                // branch is tested first, so with both sides stuck, player 3 against AI 5 is a
                // player win.
                if (CalculateValueMap.Instance.countGetScorePlayer <= 0 ||
                    (CheckGameOverPlayer() && CheckGameOverAI() && CalculateValueMap.Instance.countGetScorePlayer <= CalculateValueMap.Instance.countGetScoreAI))
                {
                    DataManager.instance.AddWinAIGetScore();

                    Debug.Log("Game OVer!!");
                    isEndGame = true;
                    StartCoroutine(OnGameOverAI(true));
                }
                else if (CalculateValueMap.Instance.countGetScoreAI <= 0 ||
                    (CheckGameOverPlayer() && CheckGameOverAI() && CalculateValueMap.Instance.countGetScorePlayer >= CalculateValueMap.Instance.countGetScoreAI))
                {
                    DataManager.instance.AddLoseAIGetScore();

                    Debug.Log("Game OVer!!");
                    isEndGame = true;
                    StartCoroutine(OnGameOverAI(false));
                }

                // reset lai luot neu player ko co nuoc di va danh dau la da qua luot de ve map AI
                if (!isEndGame && CheckGameOverPlayer() && turnBase % 2 != NetworkPhoton.playerTurnWhenStartMatch)
                {
                    // If the player's tray is unlocked but nothing fits, the turn timer is reset
                    // and the method re-enters with no data, which advances turnBase again and
                    // passes the turn.
                    NetworkPhoton.remainingTimeInTurn = NetworkPhoton.Instance.timeTurnDuration;
                    DrawMapWhenBeginTurn("", turnBase);
                }

                // doi luot
                if (!isEndGame && CheckGameOverAI() && turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch)
                {
                    // If the AI cannot move on its parity, CalculateValueMap.MakeTurn is called
                    // with a zero cell to pass.
                    CalculateValueMap.Instance.MakeTurn(Vector2.zero, turnBase);
                }
            }
            else
            {
                // AI_KILL: the AI running out of moves on its parity is a win that raises the
                // stored win streak; the player running out on theirs is a loss that resets it to
                // 0.
                if (CheckGameOverAI() && turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch)
                {
                    DataManager.instance.AddWinAIKiller();
                    CalculateValueMap.countWinByPlayer++;
                    PlayerPrefs.SetInt("CountWin", CalculateValueMap.countWinByPlayer);
                    isEndGame = true;
                    StartCoroutine(OnGameOverAI(true));
                }
                if (CheckGameOverPlayer() && turnBase % 2 != NetworkPhoton.playerTurnWhenStartMatch)
                {
                    DataManager.instance.AddLoseAIKiller();
                    PlayerPrefs.SetInt("CountWin", 0);
                    isEndGame = true;
                    StartCoroutine(OnGameOverAI(false));
                }
            }

            // The AI acts when turnBase parity equals playerTurnWhenStartMatch, unless the game
            // has ended or the result panel is open.
            if (turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch && !isEndGame && !resultPanel.activeSelf)
            {
                DoTurnAI();
            }
        }
        else
        {
            // Each client passes its own score first and the other score second, with hostTurn 1
            // on the master and 0 on the other client.
            if (PhotonNetwork.isMasterClient)
            {
                SkipTurnOrGameOverOnline(NetworkPhoton.Instance.scoreHost, NetworkPhoton.Instance.scoreGuest, 1);
            }
            else
            {
                SkipTurnOrGameOverOnline(NetworkPhoton.Instance.scoreGuest, NetworkPhoton.Instance.scoreHost, 0);
            }
        }
    }

    /// <summary>
    /// Checks the layout of turn data: map cells, tile list and move position.
    /// </summary>
    private bool IsValidTurnData(string data, bool withTiles)
    {
        // Checks the layout DrawMapWhenBeginTurn expects: at least BoardSize² characters (plus 14
        // with tiles); every map character a digit no greater than spriteCubes.Count; six 2-digit
        // tile indices below the pool count; and two final digits below BoardSize. On 8x8 with
        // tiles the minimum length is 64 + 14 = 78.
        int mapLength = BoardSize * BoardSize;
        if (data.Length < mapLength + (withTiles ? 14 : 0))
        {
            return false;
        }

        for (int i = 0; i < mapLength; i++)
        {
            // Digit 0 marks an empty cell; digit n requires spriteCubes[n - 1] to exist.
            if (data[i] < '0' || data[i] > '9' || data[i] - '0' > spriteCubes.Count)
            {
                return false;
            }
        }

        if (withTiles)
        {
            for (int i = mapLength; i < mapLength + 12; i += 2)
            {
                if (data[i] < '0' || data[i] > '9' || data[i + 1] < '0' || data[i + 1] > '9')
                {
                    return false;
                }
                // The pair '1','2' reads as tile index 12 and is accepted only if there are more
                // than 12 pools.
                if ((data[i] - '0') * 10 + (data[i + 1] - '0') >= PoolManager.Instance.lstPool.Count)
                {
                    return false;
                }
            }

            // The last two characters are the move's row and column, each a single digit below
            // BoardSize.
            for (int i = data.Length - 2; i < data.Length; i++)
            {
                if (data[i] < '0' || data[i] > '9' || data[i] - '0' >= BoardSize)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Bounds test used before indexing blockOnMap with a computed cell.
    /// </summary>
    private bool IsInsideBoard(int row, int col)
    {
        return row >= 0 && row < BoardSize && col >= 0 && col < BoardSize;
    }

    /// <summary>
    /// Animates the opponent's last move, then replaces the enemy tray. move holds three 2-digit
    /// pool indices followed by the move's row and column digits. A slot whose current tile name
    /// (its pool index) is not 0 and differs from the new index is taken as the played tile: a
    /// fresh copy is spawned at its spot, the board blocks it will cover are hidden, and it tweens
    /// toward the move cell over 0.3 s, after which those blocks reappear.
    /// </summary>
    void EnemyMove(string move)
    {

        for (int i = 0; i < enemyTileList.Count; i++)
        {
            int value = int.Parse(move[i * 2].ToString() + move[(i * 2) + 1].ToString());
            int enemyTileIndex = int.Parse(enemyTileList[i].transform.name);
            if (enemyTileIndex != 0 && value != enemyTileIndex)
            {
                Vector3 destination = new Vector3();
                // The destination is the cell's world position minus the parent's and first
                // child's local offsets; its z stays 0.
                destination.x = -enemyTileList[i].transform.parent.transform.localPosition.x - enemyTileList[i].transform.GetChild(0).transform.localPosition.x + GetWorldPositionFromGridPosition(int.Parse(move[move.Length - 2].ToString()), int.Parse(move[move.Length - 1].ToString())).x;
                destination.y = -enemyTileList[i].transform.parent.transform.localPosition.y - enemyTileList[i].transform.GetChild(0).transform.localPosition.y + GetWorldPositionFromGridPosition(int.Parse(move[move.Length - 2].ToString()), int.Parse(move[move.Length - 1].ToString())).y;

                int indexOfEnemyTile = int.Parse(enemyTileList[i].name);

                GameObject goEnemyTile = PoolManager.Instance.lstPool[indexOfEnemyTile].SpawnPoolObject();
                goEnemyTile.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

                goEnemyTile.transform.position = enemyTileList[i].transform.position;
                Vector2 getEnemyTileAnimMove = new Vector2(int.Parse(move[move.Length - 2].ToString()), int.Parse(move[move.Length - 1].ToString()));
                HideBlockWhenEnemyMove(goEnemyTile.transform, getEnemyTileAnimMove);
                if (!isEndGame)
                {
                    LeanTween.move(goEnemyTile, destination, .3f).setOnComplete(() =>
                    {
                        ShowBlockWhenEnemyMove(goEnemyTile.transform, getEnemyTileAnimMove);
                        goEnemyTile.SetActive(false);
                        // countGetScore is set by CheckGetScoreOnline after EnemyMove returns but
                        // before this callback fires, so it reflects this turn: with no lines
                        // cleared the moved cells are highlighted, otherwise the highlight is
                        // hidden.
                        if (countGetScore == 0)
                        {
                            ShowOpponentMoveAnim(goEnemyTile.transform, getEnemyTileAnimMove);
                        }
                        else
                        {
                            HideOpponentMoveAnim();
                        }
                    });
                }
            }
        }
        LoadEnemyTileList(move);
    }

    /// <summary>
    /// Replaces the enemy tray from pairs of digits, ignoring the final two characters. Old tiles
    /// are reset to local zero and hidden; each pair spawns a tile from that pool, 1.9 apart along
    /// the top anchor at 0.6 scale. A "00" pair stays inactive as an empty slot; the others are
    /// active with their canvas off.
    /// </summary>
    public void LoadEnemyTileList(string data)
    {
        if (enemyTileList != null)
        {
            foreach (GameObject go in enemyTileList)
            {
                go.transform.localPosition = Vector3.zero;
                go.SetActive(false);
            }
        }
        enemyTileList.Clear();

        for (int i = 0; i < data.Length - 2; i += 2)
        {
            string value = data[i].ToString() + data[i + 1].ToString();
            int tileIndex = int.Parse(value);
            Vector3 pos = new Vector3(anchorTileTopPosition.position.x + (i / 2) * TILE_OFFSET_DISTANCE, anchorTileTopPosition.position.y, 1);

            GameObject itemClone = PoolManager.Instance.lstPool[tileIndex].SpawnPoolObject();
            itemClone.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
            enemyTileList.Add(itemClone);

            enemyTileList[i / 2].transform.position = pos;

            if (value != "00")
            {
                enemyTileList[i / 2].SetActive(true);
                enemyTileList[i / 2].transform.GetComponent<Canvas>().enabled = false;
            }
            else
            {
                enemyTileList[i / 2].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Gives control to the side whose turn it is: on even turns the master's tray is unlocked and
    /// the other client's locked, and the reverse on odd turns. The acting side sets
    /// isOnSoundTimeEnd false and skips its turn at once if no tray tile fits (on even turns only
    /// in AI_SCORE). Afterwards both trays are re-checked to refresh their greying.
    /// </summary>
    public void ActiveListTile(int turn)
    {
        if (turn % 2 == 0)
        {
            if (PhotonNetwork.isMasterClient)
            {
                NetworkPhoton.Instance.isOnSoundTimeEnd = false;
                InActiveTileAndReturnPos(true);
                if (CheckGameOverPlayer() && lastPlayMode == ePlayMode.AI_SCORE)
                {
                    NetworkPhoton.Instance.SkipTurn(null);
                }
            }
            else
            {
                NetworkPhoton.Instance.isOnSoundTimeEnd = true;
                InActiveTileAndReturnPos(false);
            }
        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
            {
                NetworkPhoton.Instance.isOnSoundTimeEnd = false;
                InActiveTileAndReturnPos(true);
                if (CheckGameOverPlayer())
                {
                    NetworkPhoton.Instance.SkipTurn(null);
                }
            }
            else
            {
                NetworkPhoton.Instance.isOnSoundTimeEnd = true;
                InActiveTileAndReturnPos(false);
            }
        }

        if (lastPlayMode != ePlayMode.NONE)
        {
            // set state gameover when player can't play
            CheckGameOverPlayer();
            CheckGameOverAI();
        }
    }

    /// <summary>
    /// Locks or unlocks the player's tray: for each active tile it sets dragging, cancels any drag
    /// in progress, hides every preview shadow and shows or hides the canvas.
    /// </summary>
    public void InActiveTileAndReturnPos(bool isActive)
    {
        for (int i = 0; i < firstThreeTile.Count; i++)
        {
            if (firstThreeTile[i].activeSelf)
            {
                firstThreeTile[i].transform.GetComponent<Draggable>().canDragable = isActive;
                firstThreeTile[i].transform.GetComponent<PickTile>().CancelDrag();

                for (int j = 0; j < 9; j++)
                {
                    shadowBlockPool[j].gameObject.SetActive(false);
                }

                firstThreeTile[i].transform.GetComponent<Canvas>().enabled = isActive;
            }
        }
    }

    /// <summary>
    /// AI_SCORE labels and bars show totalScore minus each remaining counter; totalScore 20 with
    /// the player's counter at 14 shows 6 and a 0.3 fill. AI_KILL blanks the score labels.
    /// </summary>
    void UpdateScore()
    {
        if (lastPlayMode == ePlayMode.AI_SCORE)
        {
            scoreAITextGetScore.text = (NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScoreAI).ToString();

            scorePlayerTextGetScore.text = (NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScorePlayer).ToString();

            scoreAIText.text = "SCORE: " + (NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScoreAI).ToString();

            scorePlayerText.text = "SCORE: " + (NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScorePlayer).ToString();

            if (victoryBar != null)
            {
                NetworkPhoton.Instance.aiVictoryBar.GetComponent<Slider>().value = (float)(NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScoreAI) / NetworkPhoton.Instance.totalScore;
                NetworkPhoton.Instance.playerVictoryBar.GetComponent<Slider>().value = (float)(NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScorePlayer) / NetworkPhoton.Instance.totalScore;


                NetworkPhoton.Instance.processPlayer.fillAmount = (float)(NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScorePlayer) / NetworkPhoton.Instance.totalScore;
                NetworkPhoton.Instance.processAI.fillAmount = (float)(NetworkPhoton.Instance.totalScore - CalculateValueMap.Instance.countGetScoreAI) / NetworkPhoton.Instance.totalScore;
            }
        }
        if (lastPlayMode == ePlayMode.AI_KILL)
        {
            if (scoreAIText != null)
            {
                scoreAIText.text = string.Empty;
            }

            if (scorePlayerText != null)
            {
                scorePlayerText.text = string.Empty;
            }
        }

    }

    /// <summary>
    /// Charges the cleared lines to a counter chosen by turn parity: the AI's counter, with a happy
    /// AI emote, when turnBase parity differs from playerTurnWhenStartMatch, otherwise the player's
    /// counter with a sad emote. The emote plays a second later on a 1-in-7 roll when none is
    /// showing, and always when two or more lines were cleared.
    /// </summary>
    public IEnumerator DelayShowEmotion(int countDestroy)
    {
        if (turnBase % 2 != NetworkPhoton.playerTurnWhenStartMatch)
        {
            CalculateValueMap.Instance.countGetScoreAI -= countDestroy;
            int rand = UnityEngine.Random.Range(0, 7);
            if ((rand == 0 && !emoAI.activeSelf) || countDestroy >= 2)
            {
                yield return new WaitForSeconds(1f);
                NetworkPhoton.Instance.PlayEmoAI(EmoticonManager.Instance.RandomEmoHappy());
            }
        }
        else
        {
            CalculateValueMap.Instance.countGetScorePlayer -= countDestroy;
            int rand = UnityEngine.Random.Range(0, 7);
            if ((rand == 0 && !emoAI.activeSelf) || countDestroy >= 2)
            {
                yield return new WaitForSeconds(1f);
                NetworkPhoton.Instance.PlayEmoAI(EmoticonManager.Instance.RandomEmoSad());
            }
        }
    }

    /// <summary>
    /// Hands the board and both trays to CalculateValueMap.CalculatePointAI in either AI mode.
    /// </summary>
    void DoTurnAI()
    {

        if (lastPlayMode == ePlayMode.AI_KILL || lastPlayMode == ePlayMode.AI_SCORE)
        {
            CalculateValueMap.Instance.CalculatePointAI(blockOnMap, enemyTileList, firstThreeTile);
        }
    }

    /// <summary>
    /// Adds the number of inactive enemy tiles to countPlaceTileAI, which only GenerateNewTiles
    /// zeroes; once it reaches 3, the AI tray is regenerated at the top anchor.
    /// </summary>
    public void PlaceTileOnMapAI()
    {
        if (enemyTileList.Count > 0)
        {
            for (int i = 0; i < enemyTileList.Count; i++)
            {
                if (!enemyTileList[i].activeSelf)
                {
                    countPlaceTileAI++;
                }
            }
        }
        if (countPlaceTileAI >= 3)
        {
            GenerateNewTiles(anchorTileTopPosition, false, true);
        }
    }

    /// <summary>
    /// Online form of CheckGetScore: the same counting and staggered clearing with a fixed 0.3 s
    /// start. The line count is then charged to the host on even turns and to the guest on odd
    /// ones, and the labels are refreshed with the local client's score at the bottom. Returns the
    /// number of lines cleared.
    /// </summary>
    private int CheckGetScoreOnline(int turn)
    {
        int destroyRow = 0;

        bool isDestroyRow = false;
        bool isDestroyCol = false;

        for (int i = 0; i < BoardSize; i++)
        {
            float time = 0.3f;
            float delayBlockDestroyed = 0.05f;
            int indexDestroyRow = 0;

            if (countRow[i] == BoardSize)
            {
                isDestroyRow = true;
                destroyRow++;

                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[i, j] != null)
                    {
                        blockOnMap[i, j].GetComponent<Block>().DestroyBlock(time + delayBlockDestroyed * indexDestroyRow);
                        blockOnMap[i, j] = null;
                        indexDestroyRow++;
                        countPlacedBlock--;
                    }
                }

                countRow[i] = 0;
            }

            int indexDestroyCol = 0;
            if (countCol[i] == BoardSize)
            {
                isDestroyCol = true;
                destroyRow++;

                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[j, i] != null)
                    {
                        blockOnMap[j, i].GetComponent<Block>().DestroyBlock(time + delayBlockDestroyed * indexDestroyCol);
                        blockOnMap[j, i] = null;
                        indexDestroyCol++;
                        countPlacedBlock--;
                    }
                }
                countCol[i] = 0;
            }
        }

        if (destroyRow > 0)
        {
            if (PhotonNetwork.isMasterClient)
            {
                if (turn % 2 == 0)
                {
                    NetworkPhoton.Instance.scoreHost -= destroyRow;
                    UpdateScoreOnline(NetworkPhoton.Instance.scoreGuest, NetworkPhoton.Instance.scoreHost);
                }
                else
                {
                    NetworkPhoton.Instance.scoreGuest -= destroyRow;
                    UpdateScoreOnline(NetworkPhoton.Instance.scoreGuest, NetworkPhoton.Instance.scoreHost);
                }
            }

            if (!PhotonNetwork.isMasterClient)
            {
                if (turn % 2 == 0)
                {
                    NetworkPhoton.Instance.scoreHost -= destroyRow;
                    UpdateScoreOnline(NetworkPhoton.Instance.scoreHost, NetworkPhoton.Instance.scoreGuest);
                }
                else
                {
                    NetworkPhoton.Instance.scoreGuest -= destroyRow;
                    UpdateScoreOnline(NetworkPhoton.Instance.scoreHost, NetworkPhoton.Instance.scoreGuest);
                }
            }
        }

        if (isDestroyRow && isDestroyCol)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_BOTH);
        }
        else
        {
            if (isDestroyRow)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_HORIZONTAL);
            }
            else if (isDestroyCol)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE_VERTICAL);
            }
        }
        return destroyRow;
    }

    /// <summary>
    /// scoreTop fills the AI-side labels and scoreBot the player's, each shown as totalScore minus
    /// the value; totalScore 20 and scoreTop 15 show 5 with a 0.25 bar.
    /// </summary>
    public void UpdateScoreOnline(int scoreTop, int scoreBot)
    {
        if (lastPlayMode == ePlayMode.AI_SCORE)
        {
            int scoreAI = NetworkPhoton.Instance.totalScore - scoreTop;
            if (scoreAIText != null)
            {
                scoreAIText.text = "SCORE: " + scoreAI.ToString();
            }

            if (scoreAITextGetScore != null)
            {
                scoreAITextGetScore.text = scoreAI.ToString();
            }

            int scorePlayer = NetworkPhoton.Instance.totalScore - scoreBot;
            if (scorePlayerText != null)
            {
                scorePlayerText.text = "SCORE: " + scorePlayer.ToString();
            }

            if (scorePlayerTextGetScore != null)
            {
                scorePlayerTextGetScore.text = scorePlayer.ToString();
            }

            if (victoryBar != null)
            {
                NetworkPhoton.Instance.aiVictoryBar.GetComponent<Slider>().value = (float)scoreAI / NetworkPhoton.Instance.totalScore;
                if (NetworkPhoton.Instance.processAI != null)
                {
                    NetworkPhoton.Instance.processAI.fillAmount = (float)scoreAI / NetworkPhoton.Instance.totalScore;
                }

                NetworkPhoton.Instance.playerVictoryBar.GetComponent<Slider>().value = (float)scorePlayer / NetworkPhoton.Instance.totalScore;
                if (NetworkPhoton.Instance.processPlayer != null)
                {
                    NetworkPhoton.Instance.processPlayer.fillAmount = (float)scorePlayer / NetworkPhoton.Instance.totalScore;
                }
            }
        }
        if (Instance.lastPlayMode == ePlayMode.AI_KILL)
        {
            if (scoreAIText != null)
            {
                scoreAIText.text = string.Empty;
            }

            if (scorePlayerText != null)
            {
                scorePlayerText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Kiểm tra xem ai đã hết nước đi.
    /// </summary>
    /// <returns></returns>
    public bool CheckGameOverAI()
    {
        // True when no active enemy tile fits at any empty cell, including when the enemy tray is
        // empty or fully used; tiles that fit get their colours reset and the others are greyed.
        int getScoreCount = 0;

        for (int k = 0; k < enemyTileList.Count; k++)
        {
            if (enemyTileList[k].activeSelf)
            {
                GameObject tile = enemyTileList[k];

                bool canPlaceTile = false;
                if (tile == null || tile.transform.childCount == 0)
                {
                    continue;
                }

                for (int i = 0; i < BoardSize; i++)
                {
                    if (canPlaceTile)
                    {
                        break;
                    }
                    for (int j = 0; j < BoardSize; j++)
                    {
                        if (blockOnMap[i, j] == null)
                        {
                            bool checkCanPlaceTile = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));

                            if (checkCanPlaceTile)
                            {
                                getScoreCount++;
                                canPlaceTile = true;
                                break;
                            }
                        }
                    }
                }

                if (!canPlaceTile)
                {
                    tile.GetComponent<PickTile>().GrayScaleTile();
                }
                else
                {
                    tile.GetComponent<PickTile>().ResetColor();
                }
            }
        }

        if (getScoreCount == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Kiểm tra xem player đã hết nước đi.
    /// </summary>
    /// <returns></returns>
    public bool CheckGameOverPlayer()
    {
        // Same test for the player's tray, except that tiles which fit nowhere also have their
        // canvas hidden.
        int getScoreCount = 0;

        for (int k = 0; k < firstThreeTile.Count; k++)
        {
            if (firstThreeTile[k].activeSelf)
            {
                GameObject tile = firstThreeTile[k];

                bool canPlaceTile = false;

                if (tile == null || tile.transform.childCount == 0)
                {
                    continue;
                }

                for (int i = 0; i < BoardSize; i++)
                {
                    if (canPlaceTile)
                    {
                        break;
                    }
                    for (int j = 0; j < BoardSize; j++)
                    {
                        if (blockOnMap[i, j] == null)
                        {
                            bool checkCanPlaceTile = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));

                            if (checkCanPlaceTile)
                            {
                                getScoreCount++;
                                canPlaceTile = true;
                                break;
                            }
                        }
                    }
                }

                if (!canPlaceTile)
                {
                    tile.GetComponent<PickTile>().GrayScaleTile();
                    tile.transform.GetComponent<Canvas>().enabled = false;
                }
                else
                {
                    tile.GetComponent<PickTile>().ResetColor();
                }
            }
        }

        if (getScoreCount == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Online result check. AI_SCORE follows the AI-game rule with scoreBot as this player's
    /// remaining score and scoreTop as the opponent's. In the other mode, the opponent's tray being
    /// stuck on hostTurn parity is a win and this player's being stuck on the other parity is a
    /// loss, with the same streak handling as against the AI.
    /// </summary>
    public void SkipTurnOrGameOverOnline(int scoreBot, int scoreTop, int hostTurn)
    {
        if (lastPlayMode == ePlayMode.AI_SCORE)
        {
            if (scoreBot <= 0 || (CheckGameOverPlayer() && CheckGameOverAI() && scoreBot <= scoreTop))
            {
                Debug.Log("Game OVer!!");
                DataManager.instance.AddWinAIGetScore();
                StartCoroutine(OnGameOverOnline(true));
            }
            else if (scoreTop <= 0 || (CheckGameOverPlayer() && CheckGameOverAI() && scoreBot >= scoreTop))
            {
                Debug.Log("Game OVer!!");
                DataManager.instance.AddLoseAIGetScore();
                StartCoroutine(OnGameOverOnline(false));
            }
        }
        else
        {
            if (CheckGameOverAI() && turnBase % 2 == hostTurn)
            {
                CalculateValueMap.countWinByPlayer++;
                DataManager.instance.AddWinAIKiller();
                PlayerPrefs.SetInt("CountWin", CalculateValueMap.countWinByPlayer);
                StartCoroutine(OnGameOverOnline(true));
            }

            if (CheckGameOverPlayer() && turnBase % 2 != hostTurn)
            {
                DataManager.instance.AddLoseAIKiller();
                PlayerPrefs.SetInt("CountWin", 0);
                StartCoroutine(OnGameOverOnline(false));
            }
        }
    }


    /// <summary>
    /// Ends an AI game: marks it ended, counts the play, plays the win or loss sound, runs the
    /// medal check and switches the AI object off. It then greys and destroys the board as in
    /// OnGameover, opens the result panel and restores both life counts to lifeGetScore.
    /// </summary>
    public IEnumerator OnGameOverAI(bool isPlayerWin)
    {
        isEndGame = true;
        LocalPlayerProfile.Instance.PlayCount++;

        if (isPlayerWin)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.WIN_ONLINE);
        }
        else
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.GAMEOVER);
        }

        CheckIsLevelUp();

        NetworkPhoton.Instance.AI.SetActive(false);
        noTouchGameplay.SetActive(true);

        GrayScaleAllMap();

        int countBlockOnMap = 0;
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    countBlockOnMap++;
                }
            }
        }
        if (countBlockOnMap > 0)
        {
            yield return new WaitForSeconds(2f);
            SoundManager.Instance.PlayEffect(SoundManager.Effect.BRICK_FREEZE);
        }
        DestroyAllBlock();
        resultPanel.SetActive(true);
        ResultPanel.Instance.isPlayerWin = isPlayerWin;
        ResultPanel.Instance.ShowResult(false);
        NetworkPhoton.Instance.currentLife = NetworkPhoton.Instance.lifeGetScore;
        NetworkPhoton.Instance.currentOpponentLife = NetworkPhoton.Instance.lifeGetScore;
    }

    /// <summary>
    /// Online form of OnGameOverAI: it leaves the AI object alone, passes isSurrender to the result
    /// panel and finally leaves the Photon room through NetworkPhoton.
    /// </summary>
    public IEnumerator OnGameOverOnline(bool isPlayerWin,bool isSurrender = false)
    {
        isEndGame = true;
        LocalPlayerProfile.Instance.PlayCount++;

        if (isPlayerWin)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.WIN_ONLINE);
        }
        else
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effect.GAMEOVER);
        }

        CheckIsLevelUp();

        noTouchGameplay.SetActive(true);

        GrayScaleAllMap();

        int countBlockOnMap = 0;
        for (int i = 0; i < BoardSize; i++)
        {
            for (int j = 0; j < BoardSize; j++)
            {
                if (blockOnMap[i, j] != null)
                {
                    countBlockOnMap++;
                }
            }
        }
        if (countBlockOnMap > 0)
        {
            yield return new WaitForSeconds(2f);
            SoundManager.Instance.PlayEffect(SoundManager.Effect.BRICK_FREEZE);
        }
        DestroyAllBlock();
        resultPanel.SetActive(true);
        ResultPanel.Instance.isPlayerWin = isPlayerWin;
        ResultPanel.Instance.ShowResult(isSurrender);
        NetworkPhoton.Instance.currentLife = NetworkPhoton.Instance.lifeGetScore;
        NetworkPhoton.Instance.currentOpponentLife = NetworkPhoton.Instance.lifeGetScore;

        NetworkPhoton.Instance.OnLeftRoom();
    }

    /// <summary>
    /// Highlights the cells covered by a move: each child's offset from the first child, in
    /// valueCubeSize steps, is added to move (row, col), and the matching cube is placed on the
    /// block found there.
    /// </summary>
    void ShowOpponentMoveAnim(Transform tile, Vector2 move)
    {
        int length = tile.childCount;
        Transform firstBlock = tile.transform.GetChild(0);

        for (int i = 0; i < length; i++)
        {
            Transform block = tile.transform.GetChild(i);

            int gridX = (int)Math.Round((block.localPosition.x - firstBlock.localPosition.x) / valueCubeSize);
            int gridY = (int)Math.Round((firstBlock.localPosition.y - block.localPosition.y) / valueCubeSize);

            cubeOpponentMoveAnim[i].SetActive(true);
            if (IsInsideBoard((int)move.x + gridY, (int)move.y + gridX) && blockOnMap[(int)move.x + gridY, (int)move.y + gridX] != null)
            {
                cubeOpponentMoveAnim[i].transform.position = blockOnMap[(int)move.x + gridY, (int)move.y + gridX].transform.position;
            }
            cubeOpponentMoveAnim[i].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);
        }
    }

    /// <summary>
    /// Hides the board blocks under an incoming enemy tile until its tween arrives;
    /// ShowBlockWhenEnemyMove below reverses this with the same cell walk.
    /// </summary>
    void HideBlockWhenEnemyMove(Transform tile, Vector2 move)
    {
        int length = tile.childCount;
        Transform firstBlock = tile.transform.GetChild(0);

        for (int i = 0; i < length; i++)
        {
            Transform block = tile.transform.GetChild(i);

            int gridX = (int)Math.Round((block.localPosition.x - firstBlock.localPosition.x) / valueCubeSize);
            int gridY = (int)Math.Round((firstBlock.localPosition.y - block.localPosition.y) / valueCubeSize);

            if (IsInsideBoard((int)move.x + gridY, (int)move.y + gridX) && blockOnMap[(int)move.x + gridY, (int)move.y + gridX] != null)
            {
                blockOnMap[(int)move.x + gridY, (int)move.y + gridX].SetActive(false);
            }
        }
    }

    void ShowBlockWhenEnemyMove(Transform tile, Vector2 move)
    {
        int length = tile.childCount;
        Transform firstBlock = tile.transform.GetChild(0);

        for (int i = 0; i < length; i++)
        {
            Transform block = tile.transform.GetChild(i);

            int gridX = (int)Math.Round((block.localPosition.x - firstBlock.localPosition.x) / valueCubeSize);
            int gridY = (int)Math.Round((firstBlock.localPosition.y - block.localPosition.y) / valueCubeSize);

            if (IsInsideBoard((int)move.x + gridY, (int)move.y + gridX) && blockOnMap[(int)move.x + gridY, (int)move.y + gridX] != null)
            {
                blockOnMap[(int)move.x + gridY, (int)move.y + gridX].SetActive(true);
            }
        }
    }

    public void HideOpponentMoveAnim()
    {
        for (int i = 0; i < cubeOpponentMoveAnim.Length; i++)
        {
            cubeOpponentMoveAnim[i].SetActive(false);
        }
    }

    /// <summary>
    /// Builds a tutorial step on an 8x8 board in OFFLINE_8x8 mode. The step's TileGrid holds groups
    /// of blocks whose local x and y are read directly as row and column; each block is spawned
    /// from the board pool with its sprite chosen by name, and each group counts as one placed
    /// tile. The tray is then filled from the step's TilePlace.
    /// </summary>
    void InitTutorialTiles(int step)
    {
        // The layout values match ResetGridMap's 8x8 case, since the tutorial always uses that
        // board.
        BoardSize = 8;
        MINX_OFFSET = BoardSize == 10 ? -2.62f : -2.45f;
        SCALE_FACTOR = BoardSize == 10 ? 1 : 1.2f;
        CUBE_SIZE = BoardSize == 10 ? 0.58f : 0.696f;

        m_tutorialList[step].gameObject.SetActive(true);
        m_listGridBG[0].transform.parent.gameObject.SetActive(false);
        m_listGridBG_8x8[0].transform.parent.gameObject.SetActive(true);
        lastPlayMode = ePlayMode.OFFLINE_8x8;
        UpdateBG();

        MAXY_OFFSET = BoardSize == 10 ? MAXY_OFFSET_DEFAULT : 3.12f;
        m_listGridBG[0].transform.parent.position = Vector3.zero;

        int poolIndex = PoolManager.Instance.lstPool.Count - 1;

        Transform tileGrid = m_tutorialList[step].TileGrid;
        for (int i = 0; i < tileGrid.childCount; i++)
        {
            Transform child = tileGrid.GetChild(i);
            int childCount = child.childCount;
            for (int j = 0; j < childCount; j++)
            {
                Transform block = child.GetChild(j);

                Vector2 blockCellPos = new Vector2(block.localPosition.x, block.localPosition.y);
                int row = (int)blockCellPos.x;
                int col = (int)blockCellPos.y;

                blockOnMap[row, col] = PoolManager.Instance.lstPool[poolIndex].SpawnPoolObject(row * BoardSize + col);
                blockOnMap[row, col].transform.position = GetWorldPositionFromGridPosition(row, col);
                blockOnMap[row, col].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);

                // Sprite names are parsed as 1-based indices into spriteCubes, as in
                // PlaceTileOnGridMap.
                blockOnMap[row, col].GetComponent<SpriteRenderer>().sprite = spriteCubes[int.Parse(block.GetComponent<SpriteRenderer>().sprite.name) - 1];
                blockOnMap[row, col].GetComponent<Block>().UpdateSprite();
            }
            countPlaceTile++;
            countPlacedBlock += childCount;
        }

        tileGrid.gameObject.SetActive(false);

        StartCoroutine(WaitingGenerateTutorialTiles(step, 0));
    }

    private IEnumerator WaitingGenerateTutorialTiles(int step, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        GenerateTutorialTiles(step);
    }

    /// <summary>
    /// CompleteTutorial uses this to leave 1.2 s before the next step.
    /// </summary>
    IEnumerator WaitingInitTutorial(int step, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        InitTutorialTiles(step);
    }

    /// <summary>
    /// Advances after a tutorial placement: hides the step and clears the tray, then either builds
    /// the next step after 1.2 s or finishes by marking the tutorial done, saving the 8x8 best,
    /// starting the normal tray and enabling pause. The fresh 8x8 save is written after
    /// StartCoroutine has already filled the tray synchronously, so it records the new tiles.
    /// </summary>
    void CompleteTutorial(int step)
    {
        m_tutorialList[step].gameObject.SetActive(false);
        m_tutorialStep = step + 1;
        DestroyAllTiles();
        if (m_tutorialStep < m_tutorialList.Count)
        {
            StartCoroutine(WaitingInitTutorial(m_tutorialStep, 1.2f));
        }
        else
        {
            LocalPlayerProfile.Instance.DoneTutorial = true;
            m_tutorialStep = -1;
            DataManager.instance.SaveScore8x8(highScore);
            StartCoroutine(WaitingGenerateFirstTiles(0));
            m_buttonPause.gameObject.SetActive(true);

            m_stringToSave = SAVED_MAP_8;
            m_savedMap = new SavedMap();
            SaveMap();
        }
    }

    /// <summary>
    /// Clones each tile in the step's TilePlace into the offline tray slots; these copies are
    /// instantiated, not taken from a pool.
    /// </summary>
    void GenerateTutorialTiles(int step)
    {
        Transform tilePlace = m_tutorialList[step].TilePlace;
        for (int i = 0; i < tilePlace.childCount; i++)
        {
            Transform tile = Instantiate(tilePlace.GetChild(i));
            Vector3 pos = new Vector3(anchorTileBotPosition.position.x + (i - 0.5f) * TILE_OFFSET_DISTANCE_OFFLINE, anchorTileBotPosition.position.y, 1f);
            tile.position = pos;
            tile.GetComponent<PickTile>().InitPos = pos;
            tile.GetComponent<Draggable>().InitPos = pos;

            firstThreeTile.Add(tile.gameObject);
        }

        tilePlace.gameObject.SetActive(false);
    }

    /// <summary>
    /// Before the last tutorial step, a tile may only be dropped with its first block on the step's
    /// RowCanPlace and ColCanPlace; at the last step and outside the tutorial, any position passes.
    /// </summary>
    public bool CanPlaceInTutorial(Transform tile)
    {
        if (m_tutorialStep != -1 && m_tutorialStep < m_tutorialList.Count - 1)
        {
            Transform block = tile.transform.GetChild(0);

            Vector2 gridCellPos = GetGridCellMapPosition(block.position);
            int row = (int)gridCellPos.x;
            int col = (int)gridCellPos.y;

            Tutorial tutorial = m_tutorialList[m_tutorialStep];
            if (row == tutorial.RowCanPlace && col == tutorial.ColCanPlace)
            {
                return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shows or hides the step's hand pointer only while a tutorial step is running.
    /// </summary>
    public void ShowHandPointTutorial(bool show)
    {
        if (m_tutorialStep >= 0 && m_tutorialStep < m_tutorialList.Count)
        {
            m_tutorialList[m_tutorialStep].ShowHandPoint(show);
        }
    }

    public void OnTurnBegins(int turn)
    {
    }

    /// <summary>
    /// Deletes the save under the key most recently chosen for an offline mode.
    /// </summary>
    public void ResetSavedMap()
    {
        PlayerPrefs.DeleteKey(m_stringToSave);
    }

    /// <summary>
    /// Offline only: writes one character per cell (the block sprite's name, or 0 when empty), the
    /// names of active tray tiles with 00 for used ones, and the score, then stores the JSON. Block
    /// sprite names must be single characters because DrawSavedMap reads one character per cell.
    /// </summary>
    private void SaveMap()
    {
        if (IsOffline)
        {
            m_savedMap.map = string.Empty;
            for (int i = 0; i < BoardSize; i++)
            {
                for (int j = 0; j < BoardSize; j++)
                {
                    if (blockOnMap[i, j] != null)
                    {
                        m_savedMap.map += blockOnMap[i, j].GetComponent<SpriteRenderer>().sprite.name;
                    }
                    else
                    {
                        m_savedMap.map += "0";
                    }
                }
            }

            for (int i = 0; i < firstThreeTile.Count; i++)
            {
                if (firstThreeTile[i].activeInHierarchy)
                {
                    m_savedMap.firstThreeTile[i] = firstThreeTile[i].name;
                }
                else
                {
                    m_savedMap.firstThreeTile[i] = "00";
                }
            }
            m_savedMap.score = score;

            PlayerPrefs.SetString(m_stringToSave, JsonConvert.SerializeObject(m_savedMap));
        }
    }

    /// <summary>
    /// Restores an offline save onto a board already cleared by ResetGridMap. It spawns blocks and
    /// rebuilds the counts, then recreates each tray slot from the pool whose object name equals
    /// the saved name. A slot whose search stops at index 0 is treated as used: an inactive pool-1
    /// object fills it and countPlaceTile rises, so the tray refills once the other tiles are
    /// placed. Finally the score is restored and game over is checked.
    /// </summary>
    private void DrawSavedMap()
    {
        int poolIndex = PoolManager.Instance.lstPool.Count - 1;
        countPlaceTile = 0;
        countPlacedBlock = 0;

        for (int i = 0; i < BoardSize * BoardSize; i++)
        {
            int row = i / (BoardSize);
            int col = i - row * BoardSize;

            if (m_savedMap.map[i].ToString() != "0")
            {
                blockOnMap[row, col] = PoolManager.Instance.lstPool[poolIndex].SpawnPoolObject(i);
                blockOnMap[row, col].transform.position = GetWorldPositionFromGridPosition(row, col);
                blockOnMap[row, col].transform.localScale = new Vector3(SCALE_FACTOR, SCALE_FACTOR, 1);
                blockOnMap[row, col].GetComponent<SpriteRenderer>().sprite = spriteCubes[int.Parse(m_savedMap.map[i].ToString()) - 1];
                blockOnMap[row, col].GetComponent<Block>().UpdateSprite();
                countCol[col]++;
                countRow[row]++;
                countPlacedBlock++;
            }
            else
            {
                if (blockOnMap[row, col] != null)
                {
                    PoolManager.Instance.lstPool[poolIndex].DespawnPoolObject(blockOnMap[row, col]);
                }

                blockOnMap[row, col] = null;
            }
        }

        firstThreeTile.Clear();
        for (int i = 0; i < 3; i++)
        {
            int tileIndex;
            for (tileIndex = 0; tileIndex < PoolManager.Instance.lstPool.Count; tileIndex++)
            {
                if (PoolManager.Instance.lstPool[tileIndex].gameObject.name == m_savedMap.firstThreeTile[i])
                {
                    break;
                }
            }
            GameObject go;
            if (tileIndex != 0)
            {
                go = PoolManager.Instance.lstPool[tileIndex].SpawnPoolObject();
                Vector3 pos = new Vector3(anchorTileBotPosition.position.x + (i - 0.5f) * TILE_OFFSET_DISTANCE_OFFLINE, anchorTileBotPosition.position.y, 1f);

                go.GetComponent<PickTile>().canPickTiles = true;
                go.transform.GetComponent<Canvas>().enabled = true;
                go.GetComponent<Draggable>().InitPos = pos;
                go.GetComponent<PickTile>().InitPos = pos;
                go.GetComponent<PickTile>().ResetColor();
                LeanTween.move(go, pos, .2f);
            }
            else
            {
                go = PoolManager.Instance.lstPool[1].SpawnPoolObject();
                countPlaceTile++;
                go.SetActive(false);
            }
            firstThreeTile.Add(go);
        }

        score = m_savedMap.score;
        scoreText.InitScore(score);
        // The check passes checkWhenDrawMap so the loaded save is not rewritten; a game over then
        // ends the game or offers a revive, as after a placement.
        if (CheckGameOver(true) && IsOffline)
        {
            if (isRevive)
            {
                if (BoardSize == 10)
                {
                    DataManager.instance.SaveScore10x10(highScore);
                }
                else
                {
                    DataManager.instance.SaveScore8x8(highScore);
                }

                StartCoroutine(OnGameover());
                ResetSavedMap();
                m_buttonPause.gameObject.SetActive(false);
            }
            else
            {
                ReviveView.SetActive(true);
            }
        }
    }

    public void OnTurnCompleted(int turn)
    {
    }

    public void OnPlayerMove(PhotonPlayer player, int turn, object move)
    {
    }

    public void OnPlayerFinished(PhotonPlayer player, int turn, object move)
    {
    }

    public void OnTurnTimeEnds(int turn)
    {
    }
}
