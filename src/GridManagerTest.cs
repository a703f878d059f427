using UnityEngine;

public class GridManagerTest : MonoBehaviour
{
    public GridManager gridManager;
    private float spawnInterval = 1f; // Time interval between spawns
    private float moveInterval = 1f; // Time interval between movements
    private float spawnTimer = 0f;
    private float moveTimer = 0f;
    private int currentColumn = 0; // To track the column for spawning

    void Update()
    {
        // Handle spawning
        spawnTimer += Time.deltaTime;
        if (spawnTimer >= spawnInterval)
        {
            // Spawn garbage at the current column and move to the next column
            gridManager.SpawnGarbage(currentColumn);
            currentColumn = (currentColumn + 1) % gridManager.gridWidth; // Cycle through all columns
            spawnTimer = 0f; // Reset the timer
        }

        // Handle movement
        moveTimer += Time.deltaTime;
        if (moveTimer >= moveInterval)
        {
            gridManager.MoveEntities();
            moveTimer = 0f; // Reset the timer
        }
        
    }
}
