/*
 * Lowers its object at fallSpeed world units per second each frame and destroys it once y is -20
 * or lower; Initialize only stores the values it receives.
 */
using UnityEngine;

public class FallObject : MonoBehaviour
{
    private GridManager2 gridManager;
    private int startX;
    private int startY;
    public string type;
    private Vector3 targetPosition;

    private float fallSpeed = 1f;

    public void Initialize(GridManager2 manager, int x, int y, string objectType, Vector3 targetPosition)
    {
        gridManager = manager;
        startX = x;
        startY = y;
        type = objectType;
        this.targetPosition = targetPosition;
    }

    private void Update()
    {
        Vector3 currentPosition = gameObject.transform.position;
        if (currentPosition.y > -20)
        {
            // At fallSpeed 1, an object starting at y 0 is destroyed after about 20 seconds,
            // whatever the frame rate.
            gameObject.transform.position = new Vector3(currentPosition.x, currentPosition.y - fallSpeed * Time.deltaTime, currentPosition.z);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
