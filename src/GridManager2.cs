/*
 * Runs a rhythm lane game on a grid of columns and rows. Start builds the cell array, loads note
 * timings from the scene's MIDIReader and puts the player on the bottom row. Each frame, Update
 * advances a clock and checks it against the current interaction window, then passes the result to
 * the input handler. It also spawns falling garbage and coins at the top row when their note times
 * arrive, and fires one-shot events: the turtle wave, two LaLa moves, and the ending scene chosen
 * from the score ratio. Spawns, fall targets and the player all use GetWorldPosition, so they
 * share one layout.
 */
using UnityEngine;

public class GridManager2 : MonoBehaviour
{
    /// <summary>
    /// MIDIReader turns notes into column indices 0 to 2, so gridWidth must stay at least 3 or
    /// spawns will index past the grid.
    /// </summary>
    public int gridWidth = 3;
    public int gridHeight = 8;
    /// <summary>
    /// These are fractions of the camera's visible width and height. With orthographicSize 5 on a
    /// 16:9 screen, the view is about 17.78 wide, so the grid is about 5.87 wide and each of 3
    /// cells about 1.96.
    /// </summary>
    public float horizontalAreaRatio = 0.33f;
    public float verticalAreaRatio = 0.9f;

    public GameObject garbagePrefab;
    public GameObject coinPrefab;
    public GameObject garbageBubblePrefab;
    public GameObject coinBubblePrefab;
    public Sprite coinInBubbleSprite;
    public Sprite garageInBubbleSprite;
    public RuntimeAnimatorController coinBubbleAnimationController;
    public RuntimeAnimatorController garbageBubbleAnimationController;

    /// <summary>
    /// Indexed [column, row]. Row 0 is the bottom player row, row 1 is where bubbles start, and
    /// gridHeight - 1 is the top row where falling items spawn.
    /// </summary>
    private Cell[,] grid;
    /// <summary>
    /// Starts in the middle column of the default 3-wide grid. HandlePlayerInput keeps it between 0
    /// and gridWidth - 1.
    /// </summary>
    private int playerColumn = 1;

    private MIDIReader midiReader;
    /// <summary>
    /// Seconds since play began, in the same units as the MIDI note times it is compared against.
    /// It only advances once the reader is found and has garbage notes.
    /// </summary>
    private float elapsedTime = 0f;
    /// <summary>
    /// Cursors into MIDIReader's parallel time and position lists. Each one moves forward by one
    /// per spawned item.
    /// </summary>
    private int garbageIndex = 0;
    private int coinIndex = 0;

    public Scenes sceneLoader;

    public GameObject playerCharacter; //Reference to the player character in the scene

    public GameObject turltle;
    private bool turltleWaveTriggered = false;

    private bool endGameTriggerd = false;

    public ToMoveLaLa[] toMoveLaLas; //Array of references to the LaLas to move

    private Animator boboAnimator; //Reference to the animator on the playerCharacter
    private Animator coinBubbleAnimator;
    private Animator garbageBubbleAnimator;

    private bool ToMoveLaLa1Triggerd = false;

    public ToMoveLaLa[] toMoveLaLas2; //Array of references to the LaLas to move

    private bool ToMoveLaLa2Triggerd = false;

    void Start() {
        grid = new Cell[gridWidth, gridHeight];
        for(int x = 0; x < gridWidth; x++) {
            for(int y = 0; y < gridHeight; y++) {
                grid[x, y] = new Cell();
            }
        }

        midiReader = FindObjectOfType<MIDIReader>();
        // Without a MIDIReader, the player is not placed and the animator is not fetched. Update
        // then returns early every frame.
        if (midiReader == null) return;
        midiReader.LoadMIDI();

        // Set the player's initial position to the new column position
        Vector3 initialPosition = GetWorldPosition(playerColumn, 0); // Set the initial position of the player character

        // Row 0 is the bottom row, so the player stands below both rows that items and bubbles
        // use.
        playerCharacter.gameObject.transform.position = initialPosition;

        // Get the Animator component from the playerCharacter
        boboAnimator = playerCharacter.GetComponent<Animator>();
        if (boboAnimator == null) {
            Debug.LogError("Animator component not found on playerCharacter!");
        }
    }

    void Update() {
        // An empty garbage list stops everything below, including the turtle, the LaLa moves and
        // the ending.
        if (midiReader == null || midiReader.GarbageTimes.Count == 0) return;

        elapsedTime += Time.deltaTime;

        // Check if the elapsed time is within the current interaction window
        bool allowHandle = false;
        // MIDIReader already moves each start back by half the note length, so the window is
        // centred on the note. For a note at 10 s lasting 0.4 s, the window is 9.8 to 10.2 s. Only
        // one passed window is skipped per frame.
        if (interactionIndex < midiReader.InteractionTimes.Count) {
            float windowStart = midiReader.InteractionTimes[interactionIndex];
            float interactionDuration = midiReader.InteractionDurations[interactionIndex];
            float windowEnd = windowStart + interactionDuration;

            if (elapsedTime >= windowStart && elapsedTime <= windowEnd) {
                allowHandle = true;
            } else if (elapsedTime > windowEnd) {
                interactionIndex++;
            }
        }

        HandlePlayerInput(allowHandle);

        // Spawn garbage based on MIDI and move it down
        if (garbageIndex < midiReader.GarbageTimes.Count && elapsedTime >= midiReader.GarbageTimes[garbageIndex]) {
            // At most one garbage item spawns per frame. Two notes at the same time spawn on
            // consecutive frames.
            int column = midiReader.GarbagePositions[garbageIndex];
            SpawnGarbage(column);
            garbageIndex++;
        }

        if (coinIndex < midiReader.CoinTimes.Count && elapsedTime >= midiReader.CoinTimes[coinIndex]) {
            int column = midiReader.CoinPositions[coinIndex];
            SpawnCoin(column);
            coinIndex++;
        }

        // A value of -1 means the tap tempo file had no such note, so the > 0 check skips the
        // event. The flag is only set when an Animator exists; without one, this check repeats
        // every frame.
        if (midiReader.TurtleStartFlagTime > 0f && elapsedTime >= midiReader.TurtleStartFlagTime && !turltleWaveTriggered) {
            // Get the Animator component from the turtle object
            Animator turtleAnimator = turltle.GetComponent<Animator>();

            if (turtleAnimator != null) {
                turtleAnimator.SetTrigger("WaveFlag");
                turltleWaveTriggered = true;
            }
        }

        if (midiReader.EndGameTime > 0f && elapsedTime >= midiReader.EndGameTime && !endGameTriggerd) {
            endGameTriggerd = true;
            // Load the next scene

            int totalScore = midiReader.CoinPositions.Count + midiReader.GarbagePositions.Count;
            // Every coin and garbage note counts toward the maximum. For example, with 30 notes, a
            // score of 19 gives 0.633, which loads EndingWin. A score of 18 gives exactly 0.6,
            // which is not greater, so EndingBad loads.
            float winRatio = (float)ScoreDisplay.Instance.score / totalScore;

            if (winRatio > 0.6) {
                sceneLoader.LoadSceneWithName("EndingWin");
            } else {
                sceneLoader.LoadSceneWithName("EndingBad");
            }
        }

        // Each LaLa group moves once, at the time taken from its own tap tempo note.
        if (midiReader.LaLaMoveTime1 > 0f && elapsedTime >= midiReader.LaLaMoveTime1 && !ToMoveLaLa1Triggerd) {
            ToMoveLaLa1Triggerd = true;

            foreach (ToMoveLaLa toMoveLaLa in toMoveLaLas) {
                toMoveLaLa.MoveToTarget();
            }
        }

        if (midiReader.LaLaMoveTime2 > 0f && elapsedTime >= midiReader.LaLaMoveTime2 && !ToMoveLaLa2Triggerd) {
            ToMoveLaLa2Triggerd = true;

            foreach (ToMoveLaLa toMoveLaLa in toMoveLaLas2) {
                toMoveLaLa.MoveToTarget();
            }
        }
    }

    /// <summary>
    /// Declared here, but Update reads and advances it.
    /// </summary>
    private int interactionIndex = 0; // To track our position in the interaction times list
    private int playerScore = 0;

    /// <summary>
    /// Keys are checked in the order A, D, J, K, and only the first one pressed acts each frame. A
    /// press outside a window plays the invalid animation and sound. A at column 0 or D at the last
    /// column is ignored without any feedback.
    /// </summary>
    void HandlePlayerInput(bool allowHandle){

        if (Input.GetKeyDown(KeyCode.A) && playerColumn > 0) {
            if (!allowHandle) {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            playerColumn--;
            UpdatePlayerCharacterPosition();
            return;
        }
        if (Input.GetKeyDown(KeyCode.D) && playerColumn < gridWidth - 1) {
            if (!allowHandle) {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            playerColumn++;
            UpdatePlayerCharacterPosition();
            return;
        }
        if (Input.GetKeyDown(KeyCode.J)) {
            if (!allowHandle) {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            SpawnGarbageBubble(playerColumn); // Send the garbage bubble to the top
            return;
        }
        if (Input.GetKeyDown(KeyCode.K)) {
            if (!allowHandle) {
                boboAnimator.SetTrigger("InvalidMove");
                SoundManager.Instance.PlaySFX("Invalid");
                return;
            }
            SpawnCoinBubble(playerColumn); // Send the coin bubble to the top
        }
    }

    /// <summary>
    /// Only the column changes. The player stays on row 0, with the same x as items falling in that
    /// column.
    /// </summary>
    void UpdatePlayerCharacterPosition(){
        if (playerCharacter != null) {
            SoundManager.Instance.PlaySFX("Correct");
            // Update the player character's position based on the current column
            Vector3 newPosition = GetWorldPosition(playerColumn, 0); // Keep Y as 0, update X based on current column
            playerCharacter.gameObject.transform.position = newPosition;
        }
    }

    /// <summary>
    /// Public, so a test harness can spawn items directly. The item starts in the top row, tilted
    /// -30 degrees about z. Its FallObject gets the row 0 position of the same column as its
    /// target, plus the type string that RiseObject compares against its own.
    /// </summary>
    public void SpawnGarbage(int x) {
        GameObject newGarbage = Instantiate(garbagePrefab, GetWorldPosition(x, gridHeight - 1), Quaternion.Euler(0, 0, -30));
        grid[x, gridHeight - 1].Garbage = newGarbage;
        grid[x, gridHeight - 1].isNew = true;

        FallObject fallObject = newGarbage.AddComponent<FallObject>();
        fallObject.Initialize(this, x, gridHeight - 1, "Garbage", GetWorldPosition(x, 0));
    }

    /// <summary>
    /// Same steps as SpawnGarbage, but without the tilt and tagged as "Coin".
    /// </summary>
    private void SpawnCoin(int column) {
        GameObject newCoin = Instantiate(coinPrefab, GetWorldPosition(column, gridHeight - 1), Quaternion.identity);
        grid[column, gridHeight - 1].Coin = newCoin;
        grid[column, gridHeight - 1].isNew = true;

        FallObject fallObject = newCoin.AddComponent<FallObject>();
        fallObject.Initialize(this, column, gridHeight - 1, "Coin", GetWorldPosition(column, 0));
    }

    /// <summary>
    /// The bubble starts at row 1, just above the player. An Animator is added at runtime and
    /// handed to RiseObject, which triggers BubbleCombine or BubbleBreak on it. This field is
    /// overwritten on each spawn, while each RiseObject keeps its own reference.
    /// </summary>
    public void SpawnGarbageBubble(int x) {
        if (boboAnimator != null) {
            boboAnimator.SetTrigger("BubbleGarbage"); // Trigger the animation
            SoundManager.Instance.PlaySFX("Correct");
        }
        GameObject newBubble = Instantiate(garbageBubblePrefab, GetWorldPosition(x, 1), Quaternion.identity);
        garbageBubbleAnimator = newBubble.AddComponent<Animator>();
        garbageBubbleAnimator.runtimeAnimatorController = garbageBubbleAnimationController;
        grid[x, 1].GarbageBubble = newBubble;
        grid[x, 1].isNew = true;

        RiseObject riseObject = newBubble.AddComponent<RiseObject>();
        riseObject.Initialize(this, x, 1, "Garbage", garbageBubbleAnimator);
    }

    /// <summary>
    /// Mirrors SpawnGarbageBubble but with the coin prefab, animator controller and type.
    /// </summary>
    public void SpawnCoinBubble(int x) {
        if (boboAnimator != null) {
            boboAnimator.SetTrigger("BubbleCoin"); // Trigger the animation
            SoundManager.Instance.PlaySFX("Correct");
        }
        GameObject newBubble = Instantiate(coinBubblePrefab, GetWorldPosition(x, 1), Quaternion.identity);
        coinBubbleAnimator = newBubble.AddComponent<Animator>();
        coinBubbleAnimator.runtimeAnimatorController = coinBubbleAnimationController;
        grid[x, 1].CoinBubble = newBubble;
        grid[x, 1].isNew = true;

        RiseObject riseObject = newBubble.AddComponent<RiseObject>();
        riseObject.Initialize(this, x, 1, "Coin", coinBubbleAnimator);
    }

    /// <summary>
    /// Returns the centre of a cell, with the grid centred on world x 0 and y 0. With
    /// orthographicSize 5 and 8 rows, the grid is 9 high and each row 1.125, so row 0 sits at y
    /// -3.9375 and row 7 at 3.9375.
    /// </summary>
    public Vector3 GetWorldPosition(int x, int y) {
        float screenWidth = Camera.main.orthographicSize * 2 * Screen.width / Screen.height;
        float screenHeight = Camera.main.orthographicSize * 2;

        float gridWorldWidth = screenWidth * horizontalAreaRatio;
        float gridWorldHeight = screenHeight * verticalAreaRatio;

        float cellSize = gridWorldWidth / gridWidth;
        float gridWorldOriginX = -gridWorldWidth / 2f + cellSize / 2f;
        float gridWorldOriginY = -gridWorldHeight / 2f + (gridWorldHeight / gridHeight) / 2f;

        return new Vector3(x * cellSize + gridWorldOriginX, y * (gridWorldHeight / gridHeight) + gridWorldOriginY, 0);
    }

    /// <summary>
    /// Draws the grid outline in the editor, starting from the grid's edge rather than cell
    /// centres. The vertical origin is lifted by half of the view height that the grid does not
    /// use.
    /// </summary>
    void OnDrawGizmos() {
        if (Camera.main == null) return;

        float screenWidth = Camera.main.orthographicSize * 2 * Screen.width / Screen.height;
        float screenHeight = Camera.main.orthographicSize * 2;

        // Calculate the total width and height of the grid area within the Orthographic Camera
        float gridWorldWidth = screenWidth * horizontalAreaRatio;
        float gridWorldHeight = screenHeight * verticalAreaRatio;

        float cellSize = gridWorldWidth / gridWidth; // Calculate the width and height of each grid cell
        float cellHeight = gridWorldHeight / gridHeight;

        float gridWorldOriginX = -gridWorldWidth / 2f; // The starting position of the grid on the X-axis
        float gridWorldOriginY = -gridWorldHeight / 2f + (screenHeight - gridWorldHeight) / 2; // The starting position of the grid on the Y-axis

        Gizmos.color = Color.green;

        // Draw horizontal lines to form the grid
        for (int y = 0; y <= gridHeight; y++) {
            float posY = gridWorldOriginY + y * cellHeight;
            Gizmos.DrawLine(new Vector3(gridWorldOriginX, posY, 0), new Vector3(gridWorldOriginX + gridWorldWidth, posY, 0));
        }

        // Draw vertical lines to form the grid
        for (int x = 0; x <= gridWidth; x++) {
            float posX = gridWorldOriginX + x * cellSize;
            Gizmos.DrawLine(new Vector3(posX, gridWorldOriginY, 0), new Vector3(posX, gridWorldOriginY + gridWorldHeight, 0));
        }

        // Draw the red ball when interactionTime matches the current time
        if (midiReader == null || midiReader.InteractionTimes.Count == 0) return;

        Gizmos.color = Color.red;

        // Outside play mode the clock reads 0, so only a window that includes time 0 would show
        // the marker.
        float currentTime = Application.isPlaying ? elapsedTime : 0f;

        // Loop through the interaction times to find the current one
        for (int i = 0; i < midiReader.InteractionTimes.Count; i++) {

            float interactionTime = midiReader.InteractionTimes[i];
            float interactionDuration = midiReader.InteractionDurations[i];
            float interactionEndTime = interactionTime + interactionDuration;

            // Check if current time is within the interaction window
            if (currentTime >= interactionTime && currentTime <= interactionEndTime) {
               
                // Places the marker near the bottom-left of the camera view: 0.5 units in from the
                // left edge and a tenth of the view height up from the bottom.
                float mapTop = (-Camera.main.orthographicSize + screenHeight * 0.1f);
                float mapLeft = (-Camera.main.orthographicSize * Camera.main.aspect + 0.5f);

                // Draw a red sphere at the calculated position to indicate the interaction
                Gizmos.DrawSphere(new Vector3(mapLeft, mapTop, 0), 0.2f);
                break;
            }
        }
    }
}
