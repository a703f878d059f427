/*
 * Runs a column-and-row game driven by event times from MIDIReader: Update advances elapsedTime
 * and, in a fixed order each frame, checks the current interaction window, reads player keys,
 * steps the board on a TapTempo time, and spawns at most one garbage and one coin. Garbage and
 * coins appear in the top row and fall, while bubbles the player fires appear in row 1, above the
 * player's row 0, and rise. The grid array holds each cell's object references; MoveEntities plans
 * every target position in temporary arrays before moving anything, then pairs bubbles with items
 * aimed at the same point and hands each pair to a coroutine. GetWorldPosition maps cells to world
 * points from the camera size, and Start must load MIDIReader before Update can read its lists.
 */
using System.Collections;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    public GameObject garbagePrefab;
    public GameObject coinPrefab;
    public GameObject garbageBubblePrefab; // 垃圾泡泡
    public GameObject coinBubblePrefab; // 金幣泡泡

    /// <summary>
    /// Must carry an Animator for the InvalidMove, BubbleGarbage and BubbleCoin triggers; Start
    /// snaps it to row 0 of playerColumn.
    /// </summary>
    public GameObject playerCharacter;

    public Sprite coinInBubbleSprite; // 泡泡內的金幣圖片
    public Sprite garageInBubbleSprite; // 泡泡內的垃圾圖片
    public RuntimeAnimatorController coinBubbleAnimationController; // 金幣泡泡的動畫控制器
    public RuntimeAnimatorController garbageBubbleAnimationController; // 垃圾泡泡的動畫控制器
    /// <summary>
    /// Read in Start to allocate grid and the flag arrays, and read again by every loop and by
    /// GetWorldPosition; with the default 3 columns, the start column 1 is the middle one.
    /// </summary>
    public int gridWidth = 3;
    public int gridHeight = 8;
    /// <summary>
    /// Fractions of the camera's width and height given to the board; GetWorldPosition divides
    /// these areas evenly among the cells.
    /// </summary>
    public float horizontalAreaRatio = 0.33f; // 螢幕橫向縮放比例（0~1）
    public float verticalAreaRatio = 0.9f;    // 螢幕縱向縮放比例（0~1）
    /// <summary>
    /// Indexed [column, row] with row 0 at the bottom. Each cell may hold a garbage, a coin, a
    /// garbage bubble and a coin bubble at once, but only one isNew flag, which all four share.
    /// </summary>
    private Cell[,] grid;
    private MIDIReader midiReader; // 用于讀取 MIDI 事件時間
    /// <summary>
    /// Seconds since Update first found events loaded; every MIDIReader time is compared against
    /// this clock.
    /// </summary>
    private float elapsedTime = 0f; // 記錄自從切換音訊後經過的時間
    /// <summary>
    /// These cursors walk their lists in order and each advances at most once per frame, so events
    /// with equal times fire on consecutive frames.
    /// </summary>
    private int garbageIndex = 0; // 追蹤當前應該處理的垃圾事件索引
    private int coinIndex = 0; // 追蹤當前應該處理的金幣事件索引
    private int tapTempoIndex = 0; // 追蹤當前應該處理的 TapTempo 事件索引
    /// <summary>
    /// Kept within 0 to gridWidth - 1 by HandlePlayerInput; it is also the column where fired
    /// bubbles appear.
    /// </summary>
    private int playerColumn = 1; // 玩家當前所在的列
    /// <summary>
    /// Cleared for every cell on each TapTempo step before MoveEntities runs.
    /// </summary>
    private bool[,] garbageBubbleMoved; // 記錄泡泡是否已經移動過
    private bool[,] garbageMoved; // 記錄垃圾是否已經移動過
    /// <summary>
    /// Set by any accepted action and cleared only when the current window ends, which limits the
    /// player to one action per interaction window.
    /// </summary>
    private bool hasInteracted = false; // 記錄是否已經操作過
    private int interactionIndex = 0; // 當前操作的索引
    private int playerScore = 0; // 玩家分數
    private Animator boboAnimator; // 玩家角色的動畫控制器
    /// <summary>
    /// Each holds the Animator added to the most recently spawned bubble of its kind and is
    /// overwritten by the next spawn.
    /// </summary>
    private Animator coinBubbleAnimator; // 金幣泡泡的動畫控制器
    private Animator garbageBubbleAnimator; // 垃圾泡泡的動畫控制器

    /// <summary>
    /// Allocates the grid and flag arrays, then finds the MIDIReader and loads it. With no
    /// MIDIReader present it returns before placing the player or fetching boboAnimator, and Update
    /// then returns every frame.
    /// </summary>
    private void Start()
    {
        garbageBubbleMoved = new bool[gridWidth, gridHeight];
        garbageMoved = new bool[gridWidth, gridHeight];
        grid = new Cell[gridWidth, gridHeight];
        for (int x = 0; x < gridWidth; x++)
        {
            for (int y = 0; y < gridHeight; y++)
            {
                // Every cell gets a Cell object up front, so grid[x, y] itself is never null and
                // callers only test its fields.
                grid[x, y] = new Cell();
            }
        }
        // 獲取場景中唯一的 MIDIReader 實例
        midiReader = FindObjectOfType<MIDIReader>();
        if (midiReader == null)
        {
            return;
        }
        // LoadMIDI fills the time and position lists that Update polls each frame.
        midiReader.LoadMIDI();

        // 初始化玩家角色的位置
        Vector3 bottomMiddlePosition = GetWorldPosition(playerColumn, 0);
        // Row 0 is the player's row; bubbles fired by the player appear one row higher.
        playerCharacter.gameObject.transform.position = bottomMiddlePosition;

        // 獲取玩家角色的動畫控制器
        boboAnimator = playerCharacter.GetComponent<Animator>();
        if (boboAnimator == null)
        {
            Debug.LogError("Animator component not found on playerCharacter!");
        }
    }

    /// <summary>
    /// Order matters within a frame: the window check sets allowHandle before input is read, and a
    /// tempo step moves existing objects before this frame's spawns are placed.
    /// </summary>
    private void Update()
    {
        // 確保 MIDIReader 已初始化完成
        if (midiReader == null || midiReader.GarbageTimes.Count == 0)
        {
            // Nothing advances, not even elapsedTime, until GarbageTimes has entries; coin, tempo
            // or interaction events alone do not start the clock.
            return;
        }


        // 更新自切換音訊後經過的時間
        elapsedTime += Time.deltaTime;

        // 檢查玩家是否可以操作
        bool allowHandle = false;
        // Only the window at interactionIndex is considered. Example: start 2.0 and duration 0.5
        // allow input for elapsedTime from 2.0 to 2.5 inclusive; before 2.0 input is refused, and
        // the first frame past 2.5 moves on to the next window and clears hasInteracted.
        if (interactionIndex < midiReader.InteractionTimes.Count)
        {
            float interactionStartTime = midiReader.InteractionTimes[interactionIndex];
            float interactionDuration = midiReader.InteractionDurations[interactionIndex];
            float interactionEndTime = interactionStartTime + interactionDuration;

            if (elapsedTime >= interactionStartTime && elapsedTime <= interactionEndTime)
            {
                // 在可操作時間內
                allowHandle = true;
            }
            else if (elapsedTime > interactionEndTime)
            {
                // 超過可操作時間，重置互動狀態並移動到下一個互動時間
                hasInteracted = false;
                // Input in this same frame is refused; the next window is first tested on the
                // following frame.
                interactionIndex++;
            }
        }

        // 接受玩家的鍵盤輸入
        HandlePlayerInput(allowHandle && !hasInteracted);

        // 檢查 TapTempo 事件
        if (tapTempoIndex < midiReader.TapTempoTimes.Count &&
            elapsedTime >= midiReader.TapTempoTimes[tapTempoIndex])
        {
            // 重置移動狀態
            for (int i = 0; i < gridWidth; i++)
            {
                for (int j = 0; j < gridHeight; j++)
                {
                    garbageBubbleMoved[i, j] = false;
                    garbageMoved[i, j] = false;
                }
            }
            // 檢查當前時間是否達到了下一個 TapTempo 事件的時間
            MoveEntities(); // 移動垃圾泡泡
            tapTempoIndex++; // 移動到下一個 TapTempo 事件
        }

        // 檢查垃圾事件
        if (garbageIndex < midiReader.GarbageTimes.Count &&
            elapsedTime >= midiReader.GarbageTimes[garbageIndex])
        {
            // GarbagePositions runs parallel to GarbageTimes and must hold a column from 0 to
            // gridWidth - 1, since SpawnGarbage indexes grid with it directly.
            int garbageColumn = midiReader.GarbagePositions[garbageIndex];
            SpawnGarbage(garbageColumn);
            garbageIndex++;
        }

        // 檢查金幣事件
        if (coinIndex < midiReader.CoinTimes.Count &&
            elapsedTime >= midiReader.CoinTimes[coinIndex])
        {
            // Same rule for CoinPositions, which pairs with CoinTimes.
            int coinColumn = midiReader.CoinPositions[coinIndex];
            SpawnCoin(coinColumn);
            coinIndex++;
        }
    }

    // 玩家輸入處理函數
    private void HandlePlayerInput(bool allowHandle)
    {
        // 向左移動
        if (Input.GetKeyDown(KeyCode.A) && playerColumn > 0)
        {
            // Keys are tested in the order A, D, J, K and each handled branch ends the method, so
            // only the first of several keys pressed in one frame counts. A or D pressed against
            // the board edge fails its range test and falls through to the next key without any
            // invalid feedback.
            if (!allowHandle)
            {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            // Column changes first because UpdatePlayerCharacterPosition reads playerColumn.
            playerColumn--;
            UpdatePlayerCharacterPosition();
            // Spends the current window; another key before the window ends gets the InvalidMove
            // response.
            hasInteracted = true;
            return;
        }
        // 向右移動
        if (Input.GetKeyDown(KeyCode.D) && playerColumn < gridWidth - 1)
        {
            if (!allowHandle)
            {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            playerColumn++;
            UpdatePlayerCharacterPosition();
            hasInteracted = true;
            return;
        }
        // 泡垃圾
        if (Input.GetKeyDown(KeyCode.J))
        {
            if (!allowHandle)
            {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            // Fires from the player's current column. If row 1 there already holds a garbage
            // bubble nothing spawns, yet hasInteracted is still set and the window is spent.
            SpawnGarbageBubble(playerColumn);
            hasInteracted = true;
            return;
        }
        //泡金幣
        if (Input.GetKeyDown(KeyCode.K))
        {
            if (!allowHandle)
            {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            // Same as the J key, for coin bubbles.
            SpawnCoinBubble(playerColumn);
            hasInteracted = true;
        }
    }


    // 更新玩家角色的世界位置
    private void UpdatePlayerCharacterPosition()
    {
        // Snaps straight to the row 0 cell center with no tween, and plays the Correct sound only
        // when a character is assigned.
        if (playerCharacter != null)
        {
            SoundManager.Instance.PlaySFX("Correct");
            Vector3 newPosition = GetWorldPosition(playerColumn, 0);
            playerCharacter.gameObject.transform.position = newPosition;
        }
    }

    // 下落垃圾
    public void SpawnGarbage(int x)
    {
        // New garbage enters at the top row. If that slot still holds garbage, for example when
        // two garbage events reach the same column before a TapTempo step moves the first one
        // down, the new one is dropped.
        if (grid[x, gridHeight - 1].Garbage != null) return; // 已有垃圾就跳過
        // The -30 degree z rotation only tilts the object; grid logic works from cell positions.
        GameObject garbage = Instantiate(garbagePrefab, GetWorldPosition(x, gridHeight - 1), Quaternion.Euler(0, 0, -30));
        grid[x, gridHeight - 1].Garbage = garbage;
        // isNew belongs to the whole cell; MoveEntities reads it only in the bubble branches.
        grid[x, gridHeight - 1].isNew = true;
    }

    // 下落金幣
    private void SpawnCoin(int column)
    {
        // Coins follow the same top-row entry and skip rule as garbage.
        if (grid[column, gridHeight - 1].Coin != null) return; // 已有金幣就跳過
        GameObject coin = Instantiate(coinPrefab, GetWorldPosition(column, gridHeight - 1), Quaternion.identity);
        grid[column, gridHeight - 1].Coin = coin;
        grid[column, gridHeight - 1].isNew = true;
    }

    // 下落垃圾泡泡
    public void SpawnGarbageBubble(int x)
    {
        // Bubbles appear at row 1, directly above the player's row; a second garbage bubble in the
        // same slot is ignored, along with its animation and sound.
        if (grid[x, 1].GarbageBubble != null) return; // 一格一物，有泡泡就跳過

        // 在垃圾泡泡生成時觸發 BubbleGarbage 動畫
        if (boboAnimator != null)
        {
            boboAnimator.SetTrigger("BubbleGarbage");
            SoundManager.Instance.PlaySFX("Correct");
        }
        GameObject garbageBubble = Instantiate(garbageBubblePrefab, GetWorldPosition(x, 1), Quaternion.identity);
        // 設置泡泡的動畫控制器
        garbageBubbleAnimator = garbageBubble.AddComponent<Animator>();
        garbageBubbleAnimator.runtimeAnimatorController = garbageBubbleAnimationController;
        grid[x, 1].GarbageBubble = garbageBubble;
        // isNew makes MoveEntities hold this bubble in place on its first step.
        grid[x, 1].isNew = true;
    }

    // 下落金幣泡泡
    public void SpawnCoinBubble(int x)
    {
        // Mirrors SpawnGarbageBubble for coin bubbles, with the BubbleCoin trigger and its own
        // controller.
        if (grid[x, 1].CoinBubble != null) return; // 一格一物，有泡泡就跳過

        // 在金幣泡泡生成時觸發 BubbleCoin 動畫
        if (boboAnimator != null)
        {
            boboAnimator.SetTrigger("BubbleCoin");
            SoundManager.Instance.PlaySFX("Correct");
        }
        GameObject coinBubble = Instantiate(coinBubblePrefab, GetWorldPosition(x, 1), Quaternion.identity);
        // 設置泡泡的動畫控制器
        coinBubbleAnimator = coinBubble.AddComponent<Animator>();
        coinBubbleAnimator.runtimeAnimatorController = coinBubbleAnimationController;
        grid[x, 1].CoinBubble = coinBubble;
        grid[x, 1].isNew = true;
    }


    // 移動垃圾泡泡
    public void MoveEntities()
    {
        // 記錄當前位置
        Vector3[,] garbageBubblePosition = new Vector3[gridWidth, gridHeight];
        // Works in five passes: record current positions, plan bubble targets top-down, plan item
        // targets bottom-up, move bubbles and pair them with items aimed at the same point, then
        // move items. Planning into these arrays before moving anything keeps each target based on
        // where things stood at the start of the step.
        Vector3[,] garbagePosition = new Vector3[gridWidth, gridHeight];
        Vector3[,] coinPosition = new Vector3[gridWidth, gridHeight];
        Vector3[,] coinBubblePosition = new Vector3[gridWidth, gridHeight];
        // 記錄目標位置預設為當前位置
        for (int y = 0; y < gridHeight; y++)
        {
            for (int x = 0; x < gridWidth; x++)
            {
                // Slots holding nothing keep the default Vector3.zero; later passes read these
                // arrays only where grid has an object.
                if (grid[x, y].GarbageBubble != null)
                {
                    garbageBubblePosition[x, y] = GetWorldPosition(x, y);
                }
                if (grid[x, y].Garbage != null)
                {
                    garbagePosition[x, y] = GetWorldPosition(x, y);
                }
                if (grid[x, y].CoinBubble != null)
                {
                    coinBubblePosition[x, y] = GetWorldPosition(x, y);
                }
                if (grid[x, y].Coin != null)
                {
                    coinPosition[x, y] = GetWorldPosition(x, y);
                }
            }
        }

        // 從上到下計算目標位置
        for (int y = gridHeight - 1; y >= 0; y--)
        {
            // Bubbles move up one row per step. Example with 8 rows: a coin bubble in row 3 under
            // a coin in row 4 targets the midpoint of rows 3 and 4, where that coin will also aim;
            // with row 4 empty it targets row 4; in the top row 7 it stays put.
            for (int x = 0; x < gridWidth; x++)
            {
                if (grid[x, y].CoinBubble != null)
                {
                    // 檢查是否是最近生成的泡泡
                    if (grid[x, y].isNew)
                    {
                        // 將 isNew 設置為 false，表示泡泡已經移動過一次
                        grid[x, y].isNew = false;
                        // continue also skips the garbage-bubble branch for this cell, so a
                        // garbage bubble sharing it keeps its place this step.
                        continue;
                    }
                    else if (y + 1 < gridHeight && grid[x, y + 1].Coin != null)
                    {
                        coinBubblePosition[x, y] = (GetWorldPosition(x, y) + GetWorldPosition(x, y + 1)) / 2;
                    }
                    else if (y + 1 < gridHeight)
                    {
                        coinBubblePosition[x, y] = GetWorldPosition(x, y + 1);
                    }
                    else if (y + 1 == gridHeight)
                    {
                        coinBubblePosition[x, y] = GetWorldPosition(x, y);
                    }
                }

                if (grid[x, y].GarbageBubble != null)
                {
                    // Here isNew is cleared without continue, and the bubble keeps its recorded
                    // position.
                    if (grid[x, y].isNew)
                    {
                        grid[x, y].isNew = false;
                    }
                    else if (y + 1 < gridHeight && grid[x, y + 1].Garbage != null)
                    {
                        // Aims at the same midpoint the garbage above will choose in the next
                        // pass, so the two meet.
                        garbageBubblePosition[x, y] = (GetWorldPosition(x, y) + GetWorldPosition(x, y + 1)) / 2;
                        continue;
                    }
                    else if (y + 1 < gridHeight)
                    {
                        garbageBubblePosition[x, y] = GetWorldPosition(x, y + 1);
                    }
                    else if (y + 1 == gridHeight)
                    {
                        garbageBubblePosition[x, y] = GetWorldPosition(x, y);
                    }
                }
            }
        }
        // 檢查金幣和垃圾的下方是否有泡泡，從下到上檢查
        for (int y = 0; y < gridHeight; y++)
        {
            // Items move down one row per step; one with a matching bubble directly below aims at
            // the midpoint to meet it, and a row 0 item keeps its recorded position.
            for (int x = 0; x < gridWidth; x++)
            {
                if (grid[x, y].Coin != null)
                {
                    if (y - 1 >= 0 && grid[x, y - 1].CoinBubble != null)
                    {
                        // 金幣被泡泡覆蓋，讓金幣和泡泡一起往下移動
                        coinPosition[x, y] = (GetWorldPosition(x, y) + GetWorldPosition(x, y - 1)) / 2;
                    }
                    else if (y - 1 >= 0)
                    {
                        // 沒有泡泡覆蓋，金幣正常下落
                        coinPosition[x, y] = GetWorldPosition(x, y - 1);
                    }
                }

                if (grid[x, y].Garbage != null)
                {
                    if (y - 1 >= 0 && grid[x, y - 1].GarbageBubble != null)
                    {
                        // 垃圾被泡泡覆蓋，讓垃圾和泡泡一起往下移動
                        garbagePosition[x, y] = (GetWorldPosition(x, y) + GetWorldPosition(x, y - 1)) / 2;
                    }
                    else if (y - 1 >= 0)
                    {
                        // 沒有泡泡覆蓋，垃圾正常下落
                        garbagePosition[x, y] = GetWorldPosition(x, y - 1);
                    }
                }
            }
        }

        // 檢查重疊並角色碰撞泡泡與物件
        bool[,] garbageBubbleMovedByThisFrame = new bool[gridWidth, gridHeight];
        // Top-down, each bubble whose target differs from its cell is moved, then every item aimed
        // at exactly that point is paired with it: same kind starts the combine coroutine, other
        // kind starts the burst coroutine. Example: a bubble in row 3 and a coin in row 5 with row
        // 4 empty both aim at row 4 and are paired.
        for (int y = gridHeight - 1; y >= 0; y--)
        {
            for (int x = 0; x < gridWidth; x++)
            {
                if (grid[x, y].CoinBubble != null)
                {
                    Vector3 targetPosition = coinBubblePosition[x, y];
                    // Unity's Vector3 == allows a tiny tolerance, and both sides come from the
                    // same GetWorldPosition arithmetic, so equal planned points compare equal;
                    // bubbles that stay put are skipped.
                    if (targetPosition != GetWorldPosition(x, y))
                    {
                        grid[x, y].CoinBubble.transform.position = targetPosition;
                        for (int itemY = 0; itemY < gridHeight; itemY++)
                        {
                            for (int itemX = 0; itemX < gridWidth; itemX++)
                            {
                                // The flag array is keyed by the item's cell, so an item pairs
                                // with at most one bubble per step, the first to reach it in this
                                // top-down scan.
                                if (grid[itemX, itemY].Coin != null && coinPosition[itemX, itemY] == targetPosition && !garbageBubbleMovedByThisFrame[itemX, itemY])
                                {
                                    StartCoroutine(HandleCoinCollision(grid[x, y].CoinBubble, grid[itemX, itemY].Coin));
                                    garbageBubbleMovedByThisFrame[itemX, itemY] = true; // 記錄金幣泡泡已移動
                                }
                                if (grid[itemX, itemY].Garbage != null && garbagePosition[itemX, itemY] == targetPosition && !garbageBubbleMovedByThisFrame[itemX, itemY])
                                {
                                    StartCoroutine(HandleCoinBubbleBreakCollision(grid[x, y].CoinBubble, grid[itemX, itemY].Garbage));
                                    garbageBubbleMovedByThisFrame[itemX, itemY] = true; // 記錄垃圾泡泡已移動
                                }
                            }
                        }
                        // The reference moves to row y + 1 unless the flag at the bubble's own
                        // cell is set; the flags above are set at the paired item's cell.
                        if (!garbageBubbleMovedByThisFrame[x, y])
                        {
                            grid[x, y + 1].CoinBubble = grid[x, y].CoinBubble; // 更新新位置
                            grid[x, y].CoinBubble = null; // 移除舊位置的引用
                        }
                    }
                }
                if (grid[x, y].GarbageBubble != null)
                {
                    Vector3 targetPosition = garbageBubblePosition[x, y];
                    if (targetPosition != GetWorldPosition(x, y))
                    {
                        grid[x, y].GarbageBubble.transform.position = targetPosition;
                        for (int itemY = 0; itemY < gridHeight; itemY++)
                        {
                            for (int itemX = 0; itemX < gridWidth; itemX++)
                            {
                                if (grid[itemX, itemY].Garbage != null && garbagePosition[itemX, itemY] == targetPosition && !garbageBubbleMovedByThisFrame[itemX, itemY])
                                {
                                    StartCoroutine(HandleGarbageCollision(grid[x, y].GarbageBubble, grid[itemX, itemY].Garbage));
                                    garbageBubbleMovedByThisFrame[itemX, itemY] = true; // 記錄垃圾泡泡已移動
                                }
                                if (grid[itemX, itemY].Coin != null && coinPosition[itemX, itemY] == targetPosition && !garbageBubbleMovedByThisFrame[itemX, itemY])
                                {
                                    StartCoroutine(HandleGarbageBubbleBreakCollision(grid[x, y].GarbageBubble, grid[itemX, itemY].Coin));
                                    garbageBubbleMovedByThisFrame[itemX, itemY] = true; // 記錄垃圾泡泡已移動
                                }
                            }
                        }

                        if (!garbageBubbleMovedByThisFrame[x, y])
                        {
                            grid[x, y + 1].GarbageBubble = grid[x, y].GarbageBubble; // 更新新位置
                            grid[x, y].GarbageBubble = null; // 移除舊位置的引用
                        }
                    }
                }
            }
        }

        // 更新物件移動
        for (int y = 0; y < gridHeight; y++)
        {
            // Bottom-up, so the row below has already been vacated or kept before an item lands on
            // it. Row 0 items keep their recorded target, so this branch never runs at y = 0 and y
            // - 1 stays in range.
            for (int x = 0; x < gridWidth; x++)
            {
                if (grid[x, y].Coin != null)
                {
                    Vector3 targetPosition = coinPosition[x, y];
                    if (targetPosition != GetWorldPosition(x, y))
                    {
                        grid[x, y].Coin.transform.position = targetPosition;
                        if (grid[x, y - 1].Coin != null) Destroy(grid[x, y - 1].Coin); // 到底不動的金幣由新到的金幣取代
                        // 更新新位置
                        grid[x, y - 1].Coin = grid[x, y].Coin;
                        // 移除舊位置的引用
                        grid[x, y].Coin = null;
                    }
                }
                if (grid[x, y].Garbage != null)
                {
                    Vector3 targetPosition = garbagePosition[x, y];
                    if (targetPosition != GetWorldPosition(x, y))
                    {
                        grid[x, y].Garbage.transform.position = targetPosition;
                        if (grid[x, y - 1].Garbage != null) Destroy(grid[x, y - 1].Garbage); // 到底不動的垃圾由新到的垃圾取代
                        // 更新新位置
                        grid[x, y - 1].Garbage = grid[x, y].Garbage;
                        // 移除舊位置的引用
                        grid[x, y].Garbage = null;
                    }
                }
            }
        }
    }

    // 添加新的協程處理金幣泡泡與其他物件的碰撞
    private IEnumerator HandleCoinCollision(GameObject coinBubble, GameObject coin)
    {
        // Plays BubbleCombine, destroys the coin at once, waits 0.5 s, then slides the bubble over
        // 1.5 s off the view's bottom-left corner and destroys it. The null checks rely on Unity
        // treating a destroyed object as equal to null, so the coroutine ends quietly if the
        // bubble is destroyed elsewhere meanwhile.
        if (coinBubble == null || coin == null)
            yield break;

        // 觸發泡泡的 "BubbleCombine" 動畫
        coinBubble.GetComponent<Animator>().SetTrigger("BubbleCombine");

        // 銷毀金幣
        Destroy(coin);

        // 等待動畫播放完畢
        yield return new WaitForSeconds(0.5f);

        // 在動畫播放後處理物件移動
        if (coinBubble != null)
        {
            // Viewport (0, 0) is the view's bottom-left corner; subtracting 1 on each axis puts
            // the target just outside it, and z keeps the bubble's own depth.
            Vector3 targetPosition = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
            targetPosition = new Vector3(targetPosition.x - 1f, targetPosition.y - 1f, coinBubble.transform.position.z);
            float duration = 1.5f;
            // This local elapsedTime hides the field of the same name, so the game clock is not
            // touched.
            float elapsedTime = 0f;
            Vector3 initialPosition = coinBubble.transform.position;

            while (elapsedTime < duration)
            {
                if (coinBubble == null)
                    yield break;

                // t is elapsedTime / duration; for example after 0.75 s the bubble is halfway
                // there.
                coinBubble.transform.position = Vector3.Lerp(initialPosition, targetPosition, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if (coinBubble != null)
            {
                // The loop ends with t just below 1, so this places the bubble exactly on the
                // target before destroying it.
                coinBubble.transform.position = targetPosition;
                Destroy(coinBubble);
            }
        }
    }

    // 添加新的協程處理垃圾泡泡與垃圾的碰撞
    private IEnumerator HandleGarbageCollision(GameObject garbageBubble, GameObject garbage)
    {
        // Same sequence as HandleCoinCollision for a garbage bubble and garbage: combine
        // animation, garbage destroyed at once, then a 0.5 s wait and a 1.5 s slide off the
        // bottom-left corner.
        if (garbageBubble == null || garbage == null)
            yield break;

        // 觸發泡泡的 "BubbleCombine" 動畫
        garbageBubble.GetComponent<Animator>().SetTrigger("BubbleCombine");

        // 銷毀垃圾
        Destroy(garbage);

        // 等待動畫播放完畢
        yield return new WaitForSeconds(0.5f);

        // 在動畫播放後處理物件移動
        if (garbageBubble != null)
        {
            Vector3 targetPosition = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
            targetPosition = new Vector3(targetPosition.x - 1f, targetPosition.y - 1f, garbageBubble.transform.position.z);
            float duration = 1.5f;
            float elapsedTime = 0f;
            Vector3 initialPosition = garbageBubble.transform.position;

            while (elapsedTime < duration)
            {
                if (garbageBubble == null)
                    yield break;

                garbageBubble.transform.position = Vector3.Lerp(initialPosition, targetPosition, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if (garbageBubble != null)
            {
                garbageBubble.transform.position = targetPosition;
                Destroy(garbageBubble);
            }
        }
    }

    // 處理泡不到另一個泡泡與物件的碰撞
    private IEnumerator HandleCoinBubbleBreakCollision(GameObject bubble, GameObject otherObject)
    {
        // 觸發泡泡和其他物件的破裂動畫
        if (bubble.GetComponent<Animator>() != null)
        {
            // Runs when a bubble meets an item of the other kind. Waits 0.3 s for BubbleBreak
            // before destroying the bubble; without an Animator the bubble is destroyed at once.
            bubble.GetComponent<Animator>().SetTrigger("BubbleBreak");
            float animationDuration = 0.3f; // 根據實際動畫長度設置
            yield return new WaitForSeconds(animationDuration);
        }
        // 銷毀泡泡和其他物件
        Destroy(bubble);
    }

    /// <summary>
    /// Same burst for a garbage bubble that meets a coin.
    /// </summary>
    private IEnumerator HandleGarbageBubbleBreakCollision(GameObject bubble, GameObject otherObject)
    {
        // 觸發泡泡和其他物件的破裂動畫
        if (bubble.GetComponent<Animator>() != null)
        {
            bubble.GetComponent<Animator>().SetTrigger("BubbleBreak");
            float animationDuration = 0.3f; // 根據實際動畫長度設置
            yield return new WaitForSeconds(animationDuration);
        }
        // 銷毀泡泡和其他物件
        Destroy(bubble);
    }

    // 將網格座標轉換為世界座標
    private Vector3 GetWorldPosition(int x, int y)
    {
        // 固定為攝影機的 FOV 和寬高比
        float cameraHeight = Camera.main.orthographicSize * 2;
        // Example: orthographicSize 5 on a 16:9 screen gives a 10 by 17.78 view, a 5.87 by 9 board
        // and cells of 1.956 by 1.125; cell (1, 0) maps to (0, -3.94) and cell (0, 7) to (-1.96,
        // 3.94). Results are centered on the world origin, not the camera's position, and use the
        // current screen size on every call.
        float cameraWidth = cameraHeight * Screen.width / Screen.height;
        // 定義遊戲有效區域的寬高
        float gameAreaWidth = cameraWidth * horizontalAreaRatio;
        float gameAreaHeight = cameraHeight * verticalAreaRatio;

        // 計算每個格子的大小
        float cellWidth = gameAreaWidth / gridWidth;
        float cellHeight = gameAreaHeight / gridHeight;

        // 設定偏移值（以左下角為起點）
        float offsetX = -gameAreaWidth / 2 + cellWidth / 2;
        // Half a cell is added so results are cell centers, not corners.
        float offsetY = -gameAreaHeight / 2 + cellHeight / 2;

        // 計算世界座標
        return new Vector3(x * cellWidth + offsetX, y * cellHeight + offsetY, 0);
    }
    // 檢查指定格子是否為空
    public bool IsCellEmpty(int x, int y)
    {
        // Coins and coin bubbles are not counted; only garbage and garbage bubbles make a cell
        // non-empty.
        return grid[x, y].Garbage == null && grid[x, y].GarbageBubble == null;
    }

    // 繪製遊戲格子與圓圈範圍
    private void OnDrawGizmos()
    {
        // Debug Start 畫出格子範圍
        if (Camera.main == null) return;

        // 固定為攝影機的 FOV 和寬高比
        float cameraHeight = Camera.main.orthographicSize * 2;
        float cameraWidth = cameraHeight * Screen.width / Screen.height;

        // 定義遊戲有效區域的寬高
        float gameAreaWidth = cameraWidth * horizontalAreaRatio;
        float gameAreaHeight = cameraHeight * verticalAreaRatio;
        // 計算每個格子的大小
        float cellWidth = gameAreaWidth / gridWidth;
        float cellHeight = gameAreaHeight / gridHeight;

        // 設定偏移值（以左下角為起點）
        float offsetX = -gameAreaWidth / 2;
        float offsetY = -gameAreaHeight / 2 + (cameraHeight - gameAreaHeight) / 2;

        // 繪製遊戲區域的格子
        Gizmos.color = Color.green;
        // Using <= draws gridHeight + 1 horizontal and gridWidth + 1 vertical lines, outer edges
        // included.
        for (int y = 0; y <= gridHeight; y++)
        {
            float worldY = offsetY + y * cellHeight;
            Gizmos.DrawLine(new Vector3(offsetX, worldY, 0), new Vector3(offsetX + gameAreaWidth, worldY, 0));
        }
        for (int x = 0; x <= gridWidth; x++)
        {
            float worldX = offsetX + x * cellWidth;
            Gizmos.DrawLine(new Vector3(worldX, offsetY, 0), new Vector3(worldX, offsetY + gameAreaHeight, 0));
        }
        // Debug End 畫出格子範圍

        // 獲取 MIDIReader
        if (midiReader == null || midiReader.InteractionTimes.Count == 0) return;

        // 設置 Gizmos 顏色
        Gizmos.color = Color.red;

        // 獲取當前的互動時間
        float currentTime = Application.isPlaying ? elapsedTime : 0f;

        // 繪製當前有效的可互動圓圈
        for (int i = 0; i < midiReader.InteractionTimes.Count; i++)
        {
            // Every window is scanned, not just interactionIndex, and drawing stops at the first
            // one containing currentTime. midiReader is set only in Start, so this part appears
            // only after Start has found one.
            float interactionStartTime = midiReader.InteractionTimes[i];
            float interactionDuration = midiReader.InteractionDurations[i];
            float interactionEndTime = interactionStartTime + interactionDuration;

            // 判斷當前時間是否落在互動範圍內
            if (currentTime >= interactionStartTime && currentTime <= interactionEndTime)
            {
                // 在互動範圍內繪製一個圓圈
                // 計算圓圈的世界座標 (在左下角處繪製圓圈)
                float circleY = -Camera.main.orthographicSize + cameraHeight * 0.1f; // 靠近下方
                // Both coordinates assume the camera sits at the origin: circleX is the view's
                // left edge plus 0.5 units and circleY is the bottom edge plus 10% of the view
                // height.
                float circleX = -Camera.main.orthographicSize * Camera.main.aspect + 0.5f; // 靠近左方

                Gizmos.DrawSphere(new Vector3(circleX, circleY, 0), 0.2f);
                break; // 只繪製一個圓圈
            }
        }
    }
}
