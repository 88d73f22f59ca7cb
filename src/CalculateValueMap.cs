/*
 * Drives the computer opponent's turn in a block-placing game on a square grid. Setup builds
 * valueMap, a hidden grid of marker objects whose active state means "cell occupied".
 * CalculatePointAI copies the live board into that grid and row/column counts, then scores every
 * AI tile. Scoring places each tile virtually, measures the result and removes it again. After a
 * random delay, DoTurnAI moves the winning tile, spawns its blocks on GridMap.Instance.blockOnMap
 * and hands a serialized board string to GridMap through MakeTurn. Setup must run before any
 * scoring, because every scoring method reads valueMap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CalculateValueMap : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; other scripts reach this component through it.
    /// </summary>
    public static CalculateValueMap Instance;

    public GameObject unitMap;
    /// <summary>
    /// Occupancy mirror of the board, indexed [row, column]; a cell counts as filled when its
    /// object is active, and scoring toggles these objects temporarily.
    /// </summary>
    private GameObject[,] valueMap;
    /// <summary>
    /// Filled-cell counts per row and per column of valueMap, rebuilt in CalculatePointAI and kept
    /// in step by VirtualTileOnMap; a value equal to GridMap.BoardSize means a full line.
    /// </summary>
    private int[] countRow;
    private int[] countCol;
    /// <summary>
    /// Serialized board built by MakeTurn and passed to GridMap.DrawMapWhenBeginTurn.
    /// </summary>
    private string transferData;
    /// <summary>
    /// Scan lengths for the easy killer heuristic: 4 steps along the row index, 3 along the column
    /// index.
    /// </summary>
    int checkRow = 4, checkCol = 3;
    /// <summary>
    /// Win-count threshold: while countWinByPlayer is below it, the killer AI uses the easy
    /// heuristic, otherwise the hard one.
    /// </summary>
    public int countWinToSetAI;
    /// <summary>
    /// Player win count, loaded from PlayerPrefs key "CountWin" in Setup.
    /// </summary>
    public static int countWinByPlayer;
    public int totalScore = 10;
    [System.NonSerialized]
    public int countGetScorePlayer = 20;
    [System.NonSerialized]
    public int countGetScoreAI = 20;

    private List<Vector3> lsPosPlayerGetScore = new List<Vector3>();
    /// <summary>
    /// One entry per AI tile, in the same order as the tile list: x and y are the chosen anchor
    /// cell and z its score. DoTurnAI relies on this index alignment.
    /// </summary>
    private List<Vector3> lsValueOfTile = new List<Vector3>();

    /// <summary>
    /// Pending delayed call to DoTurnAI; it is stopped before a new one starts, so only one AI move
    /// is ever queued.
    /// </summary>
    Coroutine coroutineDelayTime;
    /// <summary>
    /// Highest z in lsValueOfTile for the current turn; DoTurnAI moves the first tile whose score
    /// equals it.
    /// </summary>
    float maxValueOfTile;

    // Key move will avoid on this
    Vector2[] topLeft = { new Vector2(0, 1), new Vector2(0, 2), new Vector2(-1, 1), new Vector2(-1, 2) }; // Top Left
    /// <summary>
    /// Each of these eight arrays holds four (dx, dy) offsets that CountNullBlock adds to a cell's
    /// (row, column) index, forming an L-shaped neighbourhood on one side of the cell.
    /// </summary>
    Vector2[] topRight = { new Vector2(0, 1), new Vector2(0, 2), new Vector2(1, 1), new Vector2(1, 2) }; // Top Right
    Vector2[] botLeft = { new Vector2(0, -1), new Vector2(0, -2), new Vector2(-1, -1), new Vector2(-1, -2) }; // Bot Left
    Vector2[] botRight = { new Vector2(0, -1), new Vector2(0, -2), new Vector2(1, -1), new Vector2(1, -2) }; // Bot Right

    Vector2[] leftTop = { new Vector2(-1, 0), new Vector2(-2, 0), new Vector2(-1, 1), new Vector2(-2, 1) }; // Left Top
    Vector2[] leftBot = { new Vector2(-1, 0), new Vector2(-2, 0), new Vector2(-1, -1), new Vector2(-2, -1) }; // Left Bot
    Vector2[] rightTop = { new Vector2(1, 0), new Vector2(2, 0), new Vector2(1, 1), new Vector2(2, 1) }; // Right Top
    Vector2[] rightBot = { new Vector2(1, 0), new Vector2(2, 0), new Vector2(1, -1), new Vector2(2, -1) }; // Right Bot

    /// <summary>
    /// References to the tile lists from the latest CalculatePointAI call; DoTurnAI and
    /// CalculateValuePlayer use them after the delay.
    /// </summary>
    List<GameObject> firstThreeTileAICalculte = new List<GameObject>();
    List<GameObject> firstThreeTilePlayerCalculte = new List<GameObject>();

    // UI variable
    GameObject[] cubeOpponentMoveAnim = new GameObject[9];

    /// <summary>
    /// Registers the singleton before any Start or Setup call can use Instance.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
    }

    /// <summary>
    /// Create Map for AI to calculate next move
    /// </summary>
    public void Setup()
    {
        // Each marker is created under this transform at the world position of its cell, with its
        // canvas disabled and its sprite colour fully transparent. It stays invisible, and only
        // its active flag is used as occupancy.
        valueMap = new GameObject[GridMap.BoardSize, GridMap.BoardSize];
        // AI map
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                if (valueMap[i, j] == null)
                {
                    valueMap[i, j] = Instantiate(unitMap, this.transform);
                    valueMap[i, j].transform.position = GridMap.Instance.GetWorldPositionFromGridPosition(i, j);
                    valueMap[i, j].GetComponent<Canvas>().enabled = false;
                    valueMap[i, j].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
                }
            }
        }

        // Defaults to 0 when no win count has been saved yet.
        countWinByPlayer = PlayerPrefs.GetInt("CountWin", 0);
        // player get ready for the first match
        if (NetworkPhoton.playerTurnWhenStartMatch > 0)
        {
            // Builds an all-empty board string of BoardSize squared zeros and draws it as turn 0;
            // this local shadows the transferData field.
            string transferData = string.Empty;
            for (int i = 0; i < GridMap.BoardSize * GridMap.BoardSize; i++)
            {
                transferData += "0";
            }
            GridMap.Instance.DrawMapWhenBeginTurn(transferData, 0);
        }

        // Hides the canvas of every enemy tile and restores its colour before play starts.
        for (int i = 0; i < GridMap.Instance.enemyTileList.Count; i++)
        {
            GridMap.Instance.enemyTileList[i].transform.GetComponent<Canvas>().enabled = false;
            GridMap.Instance.enemyTileList[i].GetComponent<PickTile>().ResetColor();
        }

        // Setup UI Anim
        for (int i = 0; i < 9; i++)
        {
            // Pre-spawns nine highlight cubes from pool index 31 and keeps them inactive.
            // ShowOpponentMoveAnimAI uses one per block, so an AI tile may hold at most nine
            // blocks.
            cubeOpponentMoveAnim[i] = PoolManager.Instance.lstPool[31].SpawnPoolObject();
            cubeOpponentMoveAnim[i].SetActive(false);
        }
    }

    /// <summary>
    /// Deactivates all nine move-highlight cubes; Setup must have filled the array first.
    /// </summary>
    public void HideAnimCubeAI()
    {
        for (int i = 0; i < 9; i++)
        {
            cubeOpponentMoveAnim[i].SetActive(false);
        }
    }

    /// <summary>
    /// Calculate which value is the highest.
    /// </summary>
    /// <param name="firstThreeTileAI"></param>
    /// <param name="firstThreeTilePlayer"></param>
    public void CalculatePointAI(GameObject[,] data, List<GameObject> firstThreeTileAI, List<GameObject> firstThreeTilePlayer)
    {
        // Number of occupied cells; it lengthens the AI's thinking delay below.
        float countTilesMapAI = 0;
        countRow = new int[GridMap.BoardSize];
        countCol = new int[GridMap.BoardSize];

        // Create virtual information on valueMap base on data map
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                // Syncs the virtual board with the live board: a non-null entry in data becomes an
                // active marker and adds one to its row and column counts.
                if (data[i, j] != null)
                {
                    valueMap[i, j].SetActive(true);
                    countCol[j]++;
                    countRow[i]++;
                    countTilesMapAI++;
                }
                else
                {
                    valueMap[i, j].SetActive(false);
                }
            }
        }

        // Logic make perfect AI 
        if (GridMap.turnBase % 2 == NetworkPhoton.playerTurnWhenStartMatch)
        {
            lsValueOfTile.Clear();
            lsPosPlayerGetScore.Clear();
            maxValueOfTile = 0;
            // The lists are stored by reference, so DoTurnAI later acts on the same tile objects
            // the scores were computed for.
            firstThreeTileAICalculte = firstThreeTileAI;
            firstThreeTilePlayerCalculte = firstThreeTilePlayer;

            // warning khi slide
            int childMostAI = 0;
            // Finds the largest child (block) count among active AI tiles.
            for (int i = 0; i < firstThreeTileAI.Count; i++)
            {
                if (childMostAI < firstThreeTileAI[i].transform.childCount && firstThreeTileAI[i].activeSelf)
                    childMostAI = firstThreeTileAI[i].transform.childCount;
            }

            for (int i = 0; i < firstThreeTileAI.Count; i++)
            {
                // Default for tiles that are not scored: z of -1 never beats maxValueOfTile, which
                // starts at 0.
                Vector3 tileData = new Vector3(0, 0, -1);

                // In killer mode, a scored tile with the most blocks gets 1000 added when that
                // maximum is at least four blocks and its score is positive. This pushes the AI
                // toward using its biggest piece. Example: a score of 12 becomes 1012.
                if (GridMap.Instance.lastPlayMode == ePlayMode.AI_KILL)
                {
                    // Init value in tile
                    if (firstThreeTileAI[i].activeSelf)
                    {
                        tileData = PlaceTileOnMapAIKiller(firstThreeTileAI[i].transform, firstThreeTilePlayer);
                    }
                    // warning khi slide
                    if (childMostAI >= 4)
                    {
                        if (childMostAI == firstThreeTileAI[i].transform.childCount)
                        {
                            if (tileData.z > 0) tileData.z += 1000;
                        }
                    }
                }

                if (GridMap.Instance.lastPlayMode == ePlayMode.AI_SCORE)
                {
                    // Init value in tile
                    if (firstThreeTileAI[i].activeSelf)
                    {
                        // For turns up to 5, random anchors in 0..9 (Random.Range excludes 10) are
                        // retried until RandomPlaceTileOnMapAIGetScore returns a fitting placement
                        // with a non-zero score. Later turns use the exhaustive search.
                        if (GridMap.turnBase <= 5)
                        {
                            bool isCorrect = false;
                            while (!isCorrect)
                            {
                                int randomX = Random.Range(0, 10);
                                int randomY = Random.Range(0, 10);
                                tileData = RandomPlaceTileOnMapAIGetScore(firstThreeTileAI[i].transform, randomX, randomY);

                                if (tileData != Vector3.zero)
                                {
                                    if (tileData.z != 0)
                                        isCorrect = true;
                                }
                            }
                        }
                        else
                        {
                            tileData = PlaceTileOnMapAIGetScore(firstThreeTileAI[i].transform);
                        }
                    }
                }

                // Every tile gets an entry, even an inactive one, so positions in lsValueOfTile
                // stay aligned with firstThreeTileAI.
                if (tileData.z > maxValueOfTile)
                    maxValueOfTile = tileData.z;

                lsValueOfTile.Add(tileData);
            }

            // Check tile can place on valueMap
            Vector3 posTilePlayer = Vector3.zero;
            // Collects positions from lsPosPlayerGetScore where an AI tile fits. The result is not
            // used further in this method.
            if (lsPosPlayerGetScore.Count > 0)
            {
                float temp = 0;
                foreach (Vector3 pos in lsPosPlayerGetScore)
                {
                    for (int i = 0; i < firstThreeTileAI.Count; i++)
                    {
                        if (CanPlaceTileOnMap(firstThreeTileAI[i].transform, new Vector2(pos.x, pos.y)))
                        {
                            if (pos.z > temp)
                            {
                                posTilePlayer.x = pos.x;
                                posTilePlayer.y = pos.y;
                                posTilePlayer.z = i;
                            }
                        }
                    }
                }
            }

            // the more cube on map the longer delay should be
            if (coroutineDelayTime != null) StopCoroutine(coroutineDelayTime);

            // delay for animation
            float totalDelayTimeAI = Random.Range(1, 3) + countTilesMapAI * 0.1f;

            // Rất cao
            if(maxValueOfTile > 1000)
                totalDelayTimeAI /= 2;

            // DoTurnAI runs only after the delay, and reads the lists and scores stored above.
            coroutineDelayTime = StartCoroutine(RandomDelayTimeAI(totalDelayTimeAI, () =>
            {
                DoTurnAI();
            }));
        }
    }

    /// <summary>
    /// Coroutine that waits timerDelay seconds of scaled time, then invokes callback if one was
    /// given.
    /// </summary>
    public IEnumerator RandomDelayTimeAI(float timerDelay, System.Action callback)
    {
        yield return new WaitForSeconds(timerDelay);
        if (callback != null) callback();
    }

    /// <summary>
    /// Expects at least three entries in lsValueOfTile and firstThreeTileAICalculte. It acts on the
    /// first index whose score equals maxValueOfTile.
    /// </summary>
    private void DoTurnAI()
    {
        for (int i = 0; i < 3; i++)
        {
            if (lsValueOfTile[i].z == maxValueOfTile)
            {
                Vector2 prevGridPos = new Vector2((int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y);
                // The tween callback captures the loop variable i; the break right after this call
                // stops the loop, so i still points at the chosen tile when the callback runs.
                LeanTween.move(firstThreeTileAICalculte[i], GridMap.Instance.GetWorldPositionFromGridPosition((int)prevGridPos.x, (int)prevGridPos.y), 0.3f).setOnComplete(() =>
                {
                    SoundManager.Instance.PlayEffect(SoundManager.Effect.PUT);

                    ShowOpponentMoveAnimAI(firstThreeTileAICalculte[i].transform, prevGridPos);

                    // The last pool in PoolManager supplies the placed board blocks.
                    int index = PoolManager.Instance.lstPool.Count - 1;
                    int count = firstThreeTileAICalculte[i].transform.childCount;
                    Transform prefab = firstThreeTileAICalculte[i].transform.GetChild(0);
                    Vector2 curGridPos = prevGridPos;

                    // The anchor block is spawned with id row * BoardSize + column, which is
                    // row-major order (row 2, column 5 on a 10-wide board gives 25). It is placed
                    // at the marker's world position.
                    GridMap.Instance.blockOnMap[(int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y] = PoolManager.Instance.lstPool[index].SpawnPoolObject((int)lsValueOfTile[i].x * GridMap.BoardSize + (int)lsValueOfTile[i].y);
                    GridMap.Instance.blockOnMap[(int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y].transform.position = valueMap[(int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y].transform.position;
                    GridMap.Instance.blockOnMap[(int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y].transform.localScale = new Vector3(GridMap.SCALE_FACTOR, GridMap.SCALE_FACTOR, 1);
                    // Sprite names are parsed as 1-based integers into spriteCubes, so a sprite
                    // named "3" selects spriteCubes[2]. Every block of the tile takes the sprite
                    // of its first child.
                    GridMap.Instance.blockOnMap[(int)lsValueOfTile[i].x, (int)lsValueOfTile[i].y].GetComponent<SpriteRenderer>().sprite = GridMap.Instance.spriteCubes[int.Parse(firstThreeTileAICalculte[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name) - 1];

                    // Child 0 is the anchor already spawned above, so the loop starts at 1.
                    for (int j = 1; j < count; j++)
                    {
                        var targetTile = firstThreeTileAICalculte[i].transform.GetChild(j);

                        Vector2 posLeftAround = Vector2.zero;

                        // Converts a child's local offset from the anchor into whole cells. Local
                        // x maps to the column, and downward local y maps to increasing rows.
                        // Example: a child one cube right and one cube down lands at (row + 1,
                        // column + 1).
                        int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
                        int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

                        posLeftAround.x = curGridPos.x + gridY;
                        posLeftAround.y = curGridPos.y + gridX;

                        GridMap.Instance.blockOnMap[(int)posLeftAround.x, (int)posLeftAround.y] = PoolManager.Instance.lstPool[index].SpawnPoolObject((int)posLeftAround.x * GridMap.BoardSize + (int)posLeftAround.y);
                        GridMap.Instance.blockOnMap[(int)posLeftAround.x, (int)posLeftAround.y].transform.position = valueMap[(int)posLeftAround.x, (int)posLeftAround.y].transform.position;
                        GridMap.Instance.blockOnMap[(int)posLeftAround.x, (int)posLeftAround.y].GetComponent<SpriteRenderer>().sprite = GridMap.Instance.spriteCubes[int.Parse(firstThreeTileAICalculte[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name) - 1];
                        GridMap.Instance.blockOnMap[(int)posLeftAround.x, (int)posLeftAround.y].transform.localScale = new Vector3(GridMap.SCALE_FACTOR, GridMap.SCALE_FACTOR, 1);
                    }

                    // Re-enables the tile's canvas and deactivates the tile itself, which removes
                    // it from the AI's hand.
                    firstThreeTileAICalculte[i].GetComponent<Canvas>().enabled = true;
                    firstThreeTileAICalculte[i].SetActive(false);
                    GridMap.Instance.countPlaceTileAI = 0;

                    // Lets GridMap handle post-placement work, then serializes and redraws the
                    // board through MakeTurn.
                    GridMap.Instance.PlaceTileOnMapAI();
                    MakeTurn(curGridPos, GridMap.turnBase++);
                });
                break;
            }
        }
    }

    /// <summary>
    /// Activates one highlight cube per block, at the marker position of the cell that block lands
    /// on. The offsets are computed the same way as in DoTurnAI.
    /// </summary>
    private void ShowOpponentMoveAnimAI(Transform tile, Vector2 move)
    {
        int count = tile.childCount;
        var prefab = tile.transform.GetChild(0);
        for (int j = 0; j < count; j++)
        {
            var targetTile = tile.transform.GetChild(j);

            int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
            int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

            cubeOpponentMoveAnim[j].SetActive(true);
            cubeOpponentMoveAnim[j].transform.position = valueMap[(int)move.x + gridY, (int)move.y + gridX].transform.position;
            cubeOpponentMoveAnim[j].transform.localScale = new Vector3(GridMap.SCALE_FACTOR, GridMap.SCALE_FACTOR, 1);
        }
    }

    /// <summary>
    /// Virtual tile to map
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="prevGridPos"></param>
    private void VirtualTileOnMap(Transform tile, Vector2 prevGridPos, int valueCell, bool isActive)
    {
        // Adds or removes a tile on the virtual board. With valueCell +1 and isActive true it
        // marks the tile's cells occupied and raises their row and column counts; with -1 and
        // false it reverses this. Calls must be paired with the same tile and position, or the
        // counts drift from the markers.
        int count = tile.childCount;
        var prefab = tile.transform.GetChild(0);

        // The anchor (child 0) is applied here, so the loop below starts at child 1.
        valueMap[(int)prevGridPos.x, (int)prevGridPos.y].SetActive(isActive);
        countCol[(int)prevGridPos.y] += valueCell;
        countRow[(int)prevGridPos.x] += valueCell;

        for (int j = 1; j < count; j++)
        {
            var targetTile = tile.transform.GetChild(j);

            Vector2 posLeftAround = Vector2.zero;

            int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
            int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

            posLeftAround.x = prevGridPos.x + gridY;
            posLeftAround.y = prevGridPos.y + gridX;

            valueMap[(int)posLeftAround.x, (int)posLeftAround.y].SetActive(isActive);
            countCol[(int)posLeftAround.y] += valueCell;
            countRow[(int)posLeftAround.x] += valueCell;
        }
    }

    /// <summary>
    /// Can place tile on this Grid position
    /// </summary>
    /// <param name="cellPos">Cell position.</param>
    /// <returns>TRUE if can, FALSE if not.</returns>
    public bool CanPlaceTileOnMap(Transform tile, Vector2 cellPos)
    {
        // Tests only the non-anchor blocks: each must land inside rows and columns 0..9 and on an
        // inactive marker. Callers check the anchor cell themselves before calling.
        int count = tile.childCount;
        var prefab = tile.transform.GetChild(0);
        for (int j = 1; j < count; j++)
        {
            var targetTile = tile.transform.GetChild(j);

            Vector2 posLeftAround = Vector2.zero;

            int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
            int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

            posLeftAround.x = cellPos.x + gridY;
            posLeftAround.y = cellPos.y + gridX;

            if (posLeftAround.x < 0 || posLeftAround.x > 9 || posLeftAround.y < 0 || posLeftAround.y > 9)
                return false;

            if (valueMap[(int)posLeftAround.x, (int)posLeftAround.y].activeInHierarchy)
                return false;

        }

        return true;
    }

    /// <summary>
    /// AI continute play
    /// </summary>
    /// <param name="posFirstBlock"></param>
    /// <param name="turn"></param>
    public void MakeTurn(Vector2 posFirstBlock, int turn)
    {
        transferData = string.Empty;
        GridMap.turnBase = turn;

        // Insert map
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                if (GridMap.Instance.blockOnMap[i, j] != null)
                {
                    transferData += GridMap.Instance.blockOnMap[i, j].GetComponent<SpriteRenderer>().sprite.name;
                }
                else
                {
                    transferData += "0";
                }
            }
        }

        // Insert 3 first tile
        for (int i = 0; i < GridMap.Instance.firstThreeTile.Count; i++)
        {
            if (GridMap.Instance.firstThreeTile[i].activeInHierarchy)
            {
                transferData += GridMap.Instance.firstThreeTile[i].name;
            }
            else
            {
                transferData += "00";
            }
        }

        // Insert 3 next tile of player on map after animation end
        if (GridMap.Instance.enemyTileList.Count > 0)
        {
            for (int i = 0; i < GridMap.Instance.enemyTileList.Count; i++)
            {
                if (GridMap.Instance.enemyTileList[i].activeInHierarchy)
                {
                    transferData += GridMap.Instance.enemyTileList[i].name;
                }
                else
                {
                    transferData += "00";
                }
            }
        }
        else
        {
            transferData += "000000";
        }

        transferData += posFirstBlock.x.ToString() + posFirstBlock.y.ToString();

        NetworkPhoton.remainingTimeInTurn = NetworkPhoton.Instance.timeTurnDuration;

        GridMap.Instance.DrawMapWhenBeginTurn(transferData, GridMap.turnBase);
    }

    // Logic make perfect AI
    // Easy logic
    /// <summary>
    /// Check game over (AI or Player).
    /// </summary>
    /// <returns><c>true</c>, if game over bool, <c>false</c> otherwise.</returns>
    bool CheckGameOverPlayer(List<GameObject> playerTileList)
    {
        // Returns true when no active, non-empty tile in the list fits at any free anchor cell,
        // meaning that player could not move. The break only leaves the column loop, so countCheck
        // can exceed the number of tiles; only whether it is zero matters.
        int countCheck = 0;
        int count = playerTileList.Count;
        for (int a = 0; a < count; a++)
        {
            if (playerTileList[a].activeInHierarchy)
            {
                GameObject data = playerTileList[a];

                if (data == null || data.transform.childCount == 0)
                    continue;

                // Loop all cell on valueMap
                for (int i = 0; i < GridMap.BoardSize; i++)
                {
                    for (int j = 0; j < GridMap.BoardSize; j++)
                    {
                        if (!valueMap[i, j].activeSelf)
                        {
                            bool isTrue = CanPlaceTileOnMap(data.transform, new Vector2(i, j));
                            if (isTrue)
                            {
                                countCheck++;
                                break;
                            }
                        }
                    }
                }
            }
        }

        if (countCheck == 0)
            return true;
        return false;
    }

    /// <summary>
    /// Calculate get score.
    /// </summary>
    /// <returns>The tile on map AI get score.</returns>
    /// <param name="tile">Tile.</param>
    public Vector3 PlaceTileOnMapAIGetScore(Transform tile)
    {
        // Exhaustive search. Every free anchor where the tile fits is placed virtually, scored
        // with CalculateValueTileAIGetScore and removed again. The first position with the
        // strictly highest score wins, and (0,0,0) is returned when no position scores above 0.
        Vector3 posPlaced = Vector3.zero;
        int mostPlayerPoint = 0;
        // Loop all cell on valueMap
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                // Nếu cục hiện tại chưa tồn tại thì mới cho tính
                if (!valueMap[i, j].activeInHierarchy)
                {
                    // Kiểm tra xem có bối được không
                    bool isTrue = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));

                    // Tính tổng điểm AI và Player
                    if (isTrue)
                    {
                        // Đặt tile vào ô hiện tại
                        VirtualTileOnMap(tile.transform, new Vector2(i, j), 1, true);

                        // Only the x component (the weighted score) is compared; the full-line
                        // count in y is ignored here.
                        Vector2 countScore = CalculateValueTileAIGetScore();
                        int AIScore = (int)countScore.x; // AI

                        if (AIScore > mostPlayerPoint)
                        {
                            mostPlayerPoint = AIScore;
                            posPlaced.x = i;
                            posPlaced.y = j;
                            posPlaced.z = mostPlayerPoint;
                        }

                        // Xóa lại tile hiện tại trên map
                        VirtualTileOnMap(tile.transform, new Vector2(i, j), -1, false);
                    }
                }
            }
        }

        return posPlaced;
    }

    /// <summary>
    /// Place tile on map (AI first move use this)
    /// </summary>
    /// <param name="tile"></param>
    public Vector3 RandomPlaceTileOnMapAIGetScore(Transform tile, int x, int y)
    {
        // Scores a single anchor. It returns (0,0,0) when the anchor is occupied or the tile does
        // not fit. Otherwise it returns the position, with z set to the AI score only when
        // CalculateValuePlayer finds no player reply scoring above 1000, and 0 otherwise.
        Vector3 posPlaced = Vector3.zero;
        int point = 0;

        // Nếu cục hiện tại chưa tồn tại thì mới cho tính
        if (!valueMap[x, y].activeInHierarchy)
        {
            // Kiểm tra xem có bối được không
            bool isTrue = CanPlaceTileOnMap(tile.transform, new Vector2(x, y));

            // Tính tổng điểm AI và Player
            if (isTrue)
            {
                // Đặt tile vào ô hiện tại
                VirtualTileOnMap(tile.transform, new Vector2(x, y), 1, true);

                Vector2 countScore = CalculateValueTileAIGetScore();
                int AIScore = (int)countScore.x; // AI

                posPlaced.x = x;
                posPlaced.y = y;

                // Runs while the AI tile is still virtually placed, so the player's replies are
                // judged against the board after this move.
                point = CalculateValuePlayer();

                if (point == 0)
                {
                    posPlaced.z = AIScore;
                }
                else
                {
                    posPlaced.z = 0;
                }

                // Xóa lại tile hiện tại trên map
                VirtualTileOnMap(tile.transform, new Vector2(x, y), -1, false);
            }
        }

        return posPlaced;
    }

    /// <summary>
    /// For each stored player tile, whether active or not, this counts every free anchor where that
    /// tile fits and would push CalculateValueTileAIGetScore above 1000. Each candidate is placed
    /// and removed virtually, leaving the board unchanged.
    /// </summary>
    private int CalculateValuePlayer()
    {
        // check xẻm
        int point = 0;

        for (int k = 0; k < firstThreeTilePlayerCalculte.Count; k++)
        {
            for (int i = 0; i < GridMap.BoardSize; i++)
            {
                for (int j = 0; j < GridMap.BoardSize; j++)
                {
                    if (!valueMap[i, j].activeInHierarchy)
                    {
                        // Kiểm tra xem có bối được không
                        bool isTrue = CanPlaceTileOnMap(firstThreeTilePlayerCalculte[k].transform, new Vector2(i, j));

                        // Tính tổng điểm AI và Player
                        if (isTrue)
                        {
                            // Đặt tile vào ô hiện tại
                            VirtualTileOnMap(firstThreeTilePlayerCalculte[k].transform, new Vector2(i, j), 1, true);

                            Vector2 countScore = CalculateValueTileAIGetScore();
                            int AIScore = (int)countScore.x; // AI

                            if (AIScore > 1000)
                            {
                                point += 1;
                            }

                            // Xóa lại tile hiện tại trên map
                            VirtualTileOnMap(firstThreeTilePlayerCalculte[k].transform, new Vector2(i, j), -1, false);
                        }
                    }
                }
            }
        }

        return point;
    }

    /// <summary>
    /// Calculate the most point get for AI tile.
    /// </summary>
    /// <returns>Return the most point AI.</returns>
    private Vector2 CalculateValueTileAIGetScore()
    {
        // Score = sum of squared row counts + sum of squared column counts + 1000 per full row or
        // column. The y component counts the full lines. Example: a row with 3 cells adds 9, and a
        // full row adds BoardSize squared plus 1000.
        int countPointAI = 0;

        // Tính toán kéo ăn
        int countScore = 0;

        // Tính toán xem AI kiếm được bao nhiêu điểm theo hàng ngang
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            countPointAI += countCol[i] * countCol[i];

            // Tính theo hàng ngang
            countPointAI += countRow[i] * countRow[i];

            // Nếu theo hàng dọc
            if (countCol[i] == GridMap.BoardSize)
            {
                countPointAI += 1000;
                countScore++;
            }

            // Nếu theo hàng ngang
            if (countRow[i] == GridMap.BoardSize)
            {
                countPointAI += 1000;
                countScore++;
            }
        }

        return new Vector2(countPointAI, countScore);
    }

    /// <summary>
    /// Place tile on map (AI play in there)
    /// </summary>
    /// <param name="tile"></param>
    public Vector3 PlaceTileOnMapAIKiller(Transform tile, List<GameObject> firstThreeTilePlayer)
    {
        // Returns the best anchor, with z at -1 when the tile fits nowhere, or 10000 as soon as a
        // placement leaves the player without any move.
        Vector3 posPlaced = new Vector3(0, 0, -1);
        int mostPointTile = -1;

        // Loop all cell on valueMap
        for (int i = 0; i < GridMap.BoardSize; i++)
        {
            for (int j = 0; j < GridMap.BoardSize; j++)
            {
                // Nếu cục hiện tại chưa tồn tại thì mới cho tính
                if (!valueMap[i, j].activeInHierarchy)
                {
                    // Kiểm tra xem có bối được không
                    bool isTrue = CanPlaceTileOnMap(tile.transform, new Vector2(i, j));

                    // Tính tổng điểm AI và Player
                    if (isTrue)
                    {
                        Vector2 prevGridPos = new Vector2(i, j);

                        // Đặt tile vào ô hiện tại
                        VirtualTileOnMap(tile.transform, prevGridPos, 1, true);

                        // Simulates line clears by deactivating the markers of every full row and
                        // column. The counts are left untouched, so the same full lines can be
                        // found again to restore them.
                        for (int k = 0; k < GridMap.BoardSize; k++)
                        {
                            if (countCol[k] == GridMap.BoardSize)
                            {
                                for (int l = 0; l < GridMap.BoardSize; l++)
                                {
                                    valueMap[l, k].SetActive(false);
                                }
                            }

                            // Nếu theo hàng ngang
                            if (countRow[k] == GridMap.BoardSize)
                            {
                                for (int m = 0; m < GridMap.BoardSize; m++)
                                {
                                    valueMap[k, m].SetActive(false);
                                }
                            }
                        }

                        // Kiểm tra xem nếu đặt xong thì thằng người có bối được không
                        if (CheckGameOverPlayer(firstThreeTilePlayer))
                        {
                            posPlaced.x = i;
                            posPlaced.y = j;
                            posPlaced.z = 10000;

                            // Cleared lines must be reactivated before the tile is removed: after
                            // VirtualTileOnMap -1 the counts drop below BoardSize, and these lines
                            // could no longer be found to restore.
                            for (int k = 0; k < GridMap.BoardSize; k++)
                            {
                                if (countCol[k] == GridMap.BoardSize)
                                {
                                    for (int l = 0; l < GridMap.BoardSize; l++)
                                    {
                                        valueMap[l, k].SetActive(true);
                                    }
                                }

                                // Nếu theo hàng ngang
                                if (countRow[k] == GridMap.BoardSize)
                                {
                                    for (int m = 0; m < GridMap.BoardSize; m++)
                                    {
                                        valueMap[k, m].SetActive(true);
                                    }
                                }
                            }

                            // Xóa lại tile hiện tại trên map
                            VirtualTileOnMap(tile.transform, prevGridPos, -1, false);

                            return posPlaced;
                        }

                        int countVal = 0;
                        // Difficulty switch: players with fewer wins than countWinToSetAI face the
                        // easy heuristic.
                        if (countWinByPlayer < countWinToSetAI)
                        {
                            countVal = CalculateValueTileAIKillerEasy(tile, prevGridPos);
                        }
                        else
                        {
                            countVal = CalculateValueTileAIKillerHard(tile, prevGridPos);
                        }

                        // A strict comparison keeps the first position found with the best score,
                        // scanning rows, then columns.
                        if (countVal > mostPointTile)
                        {
                            mostPointTile = countVal;
                            posPlaced.x = i;
                            posPlaced.y = j;
                            posPlaced.z = mostPointTile;
                        }

                        // Same restore as above: reactivate the full lines while the counts still
                        // show them, then undo the tile.
                        for (int k = 0; k < GridMap.BoardSize; k++)
                        {
                            if (countCol[k] == GridMap.BoardSize)
                            {
                                for (int l = 0; l < GridMap.BoardSize; l++)
                                {
                                    valueMap[l, k].SetActive(true);
                                }
                            }

                            // Nếu theo hàng ngang
                            if (countRow[k] == GridMap.BoardSize)
                            {
                                for (int m = 0; m < GridMap.BoardSize; m++)
                                {
                                    valueMap[k, m].SetActive(true);
                                }
                            }
                        }

                        // Xóa lại tile hiện tại trên map
                        VirtualTileOnMap(tile.transform, prevGridPos, -1, false);
                    }
                }
            }
        }

        return posPlaced;
    }

    /// <summary>
    /// Calculate the most point player can get.
    /// </summary>
    /// <returns>Return the most point AI.</returns>
    /// <param name="tile">Tile.</param>
    /// <param name="prevGridPos">Grid position of the tile</param>
    int CalculateValueTileAIKillerEasy(Transform tile, Vector2 prevGridPos)
    {
        // Tính toán cản chuột
        int countSafeScore = 0;

        // For every block of the tile, including the anchor, this counts free in-range cells up to
        // checkRow steps each way along the row index and checkCol steps along the column index,
        // and sums them.
        var prefab = tile.transform.GetChild(0);
        for (int i = 0; i < tile.childCount; i++)
        {
            var targetTile = tile.transform.GetChild(i);

            Vector2 posTileAround = Vector2.zero;

            int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
            int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

            posTileAround.x = prevGridPos.x + gridY;
            posTileAround.y = prevGridPos.y + gridX;

            // Check trái phải
            int left = 0;
            int right = 0;

            for (int j = 1; j <= checkRow; j++)
            {
                // Vector2.left.x is -1 and Vector2.right.x is 1, so step j checks rows x - j and x
                // + j; indices outside 0..9 are skipped and add nothing.
                var valLeft = j * (int)Vector2.left.x + (int)posTileAround.x;
                var valRight = j * (int)Vector2.right.x + (int)posTileAround.x;

                if (valLeft >= 0 && valLeft <= 9)
                {
                    if (!valueMap[valLeft, (int)posTileAround.y].activeSelf)
                    {
                        left++;
                    }
                }

                if (valRight >= 0 && valRight <= 9)
                {
                    if (!valueMap[valRight, (int)posTileAround.y].activeSelf)
                    {
                        right++;
                    }
                }
            }

            // A direction that is free for every step scores 0, so only partly blocked directions
            // add to the sum. Example: 4 free cells to the left gives 0, 2 free gives 2. Near an
            // edge the maximum cannot be reached; at row 1 the left count is at most 1.
            if (left == checkRow)
                left = 0;

            if (right == checkRow)
                right = 0;

            // Check trên dưới
            int top = 0;
            int bot = 0;
            for (int j = 1; j <= checkCol; j++)
            {
                // Vector2.up.y is 1 and Vector2.down.y is -1, so step j checks columns y + j and y
                // - j.
                var valTop = j * (int)Vector2.up.y + (int)posTileAround.y;
                var valBot = j * (int)Vector2.down.y + (int)posTileAround.y;
                if (valTop >= 0 && valTop <= 9)
                {
                    if (!valueMap[(int)posTileAround.x, valTop].activeSelf)
                    {
                        top++;
                    }
                }

                if (valBot >= 0 && valBot <= 9)
                {
                    if (!valueMap[(int)posTileAround.x, valBot].activeSelf)
                    {
                        bot++;
                    }
                }
            }

            if (top == checkCol)
                top = 0;

            if (bot == checkCol)
                bot = 0;
            countSafeScore += bot + top + right + left;
        }

        return countSafeScore;
    }

    /// <summary>
    /// Calculate the most point player can get.
    /// </summary>
    /// <returns>Return the most point AI.</returns>
    /// <param name="tile">Tile.</param>
    /// <param name="prevGridPos">Grid position of the tile</param>
    int CalculateValueTileAIKillerHard(Transform tile, Vector2 prevGridPos)
    {
        // Tính toán cản chuột
        int countSafeScore = 0;

        // For each block of the tile at its placed cell, this sums CountNullBlock over all eight
        // L-shaped offset patterns.
        var prefab = tile.transform.GetChild(0);
        for (int i = 0; i < tile.childCount; i++)
        {
            var targetTile = tile.transform.GetChild(i);

            Vector2 posTileAround = Vector2.zero;

            int gridX = (int)System.Math.Round((targetTile.localPosition.x - prefab.localPosition.x) / GridMap.valueCubeSize);
            int gridY = (int)System.Math.Round((prefab.localPosition.y - targetTile.localPosition.y) / GridMap.valueCubeSize);

            posTileAround.x = prevGridPos.x + gridY;
            posTileAround.y = prevGridPos.y + gridX;

            countSafeScore += CountNullBlock(posTileAround, topLeft);
            countSafeScore += CountNullBlock(posTileAround, topRight);
            countSafeScore += CountNullBlock(posTileAround, botLeft);
            countSafeScore += CountNullBlock(posTileAround, botRight);
            countSafeScore += CountNullBlock(posTileAround, leftTop);
            countSafeScore += CountNullBlock(posTileAround, leftBot);
            countSafeScore += CountNullBlock(posTileAround, rightTop);
            countSafeScore += CountNullBlock(posTileAround, rightBot);
        }

        return countSafeScore;
    }

    /// <summary>
    /// Counts in-range free cells among the pattern's four offsets from posBlock. Offsets leaving
    /// 0..9 count as nothing.
    /// </summary>
    int CountNullBlock(Vector2 posBlock, Vector2[] checker)
    {
        int countSafeScore = 0;

        for (int i = 0; i < checker.Length; i++)
        {
            var valX = (int)posBlock.x + (int)checker[i].x;
            var valY = (int)posBlock.y + (int)checker[i].y;

            if (valX >= 0 && valX <= 9 && valY >= 0 && valY <= 9)
            {
                if (!valueMap[valX, valY].activeSelf)
                {
                    countSafeScore++;
                }
            }
        }

        // Three or four free cells reset the result to 0, so only 1 or 2 free cells add to the
        // score. Example: 2 free gives 2, 4 free gives 0.
        if (countSafeScore >= 3)
        {
            countSafeScore = 0;
        }

        return countSafeScore;
    }
}
