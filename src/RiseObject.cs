using System.Collections;
using UnityEngine;

/// <summary>
/// Moves a bubble up at riseSpeed and destroys it on reaching the top of the view. Uses the same
/// "Garbage" and "Coin" strings that GridManager2 passes in.
/// </summary>
public class RiseObject : MonoBehaviour
{
    /*
     * Deals with rising bubbles [coin and garbage] which will check
     * collisions with falling objects that will destory the bubble
     * if mismatch and combine if matched [animation and score change]. 
     * 
     * View Test Procedures Document For Expected Behavior
     */

    private GridManager2 gridManager;
    private int startX;
    private int startY;
    private string type; // "Garbage" or "Coin"
    private Animator animator;

    private float riseSpeed = 2f; // Speed of rising

    void Start()
    {
        // The trigger callbacks below depend on this collider.
        if (GetComponent<Collider2D>() == null)
        {
            Debug.LogError("No collider attached to " + gameObject.name);
        }
    }

    public void Initialize(GridManager2 manager, int x, int y, string objectType, Animator animator)
    {
        gridManager = manager;
        startX = x;
        startY = y;
        type = objectType;
        this.animator = animator;
    }

    void Update()
    {

        // Move the object upwards
        Vector3 currentPos = transform.position;
        // orthographicSize is the top edge of the view only when the camera is centred at y = 0.
        if (currentPos.y < Camera.main.orthographicSize){
            transform.position = new Vector3(currentPos.x, currentPos.y + riseSpeed * Time.deltaTime, currentPos.z);
        } else {
            Destroy(gameObject);
        }
        
        
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Garbage") || other.CompareTag("Coin"))
        {
            FallObject fallObjectScript = other.gameObject.GetComponent<FallObject>();

            // Check if the object has a valid FallObject script attached
            if (fallObjectScript != null)
            {
                // A match is decided by the FallObject type string, not by the tag.
                if (type == fallObjectScript.type)
                {
                    StartCoroutine(CombineObjects(other.gameObject, gameObject));
                }
                else
                {
                    StartCoroutine(TriggerExplosion(gameObject));
                }
            }
        }
    }

    private IEnumerator CombineObjects(GameObject item, GameObject bubble)
    {
        Debug.Log("Combining objects...");
        // Trigger the combine animation
        animator.SetTrigger("BubbleCombine");

        // Destroy the falling item
        Destroy(item);
        // Each combine adds one point, which GridManager2 divides by the item total at the end.
        ScoreDisplay.Instance.score += 1;

        // Move the bubble past the bottom left corner
        if (bubble != null)
        {
            Collider2D bubbleCollider = bubble.GetComponent<Collider2D>();
            if (bubbleCollider != null)
            {
                // Disabling the collider keeps the bubble from combining or exploding a second
                // time while it leaves.
                bubbleCollider.enabled = false;
            }

            // Viewport (0, 0) is the bottom-left corner, and the target is one unit beyond it on
            // both axes.
            Vector3 bottomLeft = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
            Vector3 targetPosition = new Vector3(bottomLeft.x - 1f, bottomLeft.y - 1f, bubble.transform.position.z);

            float duration = 1.5f; // Duration of the movement
            float elapsedTime = 0f;

            Vector3 initialPosition = bubble.transform.position;

            // Animate the bubble moving to the target position
            while (elapsedTime < duration)
            {
                // Unity's == null is true once the object has been destroyed.
                if (bubble == null) // Check if bubble was destroyed during the animation
                {
                    yield break;
                }
                // This position replaces the rise applied in Update on each frame the coroutine
                // runs.
                bubble.transform.position = Vector3.Lerp(initialPosition, targetPosition, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Ensure the bubble is at the target position
            if (bubble != null)
            {
                bubble.transform.position = targetPosition;

                // Destroy the bubble
                Destroy(bubble);
            }
        }

    }

    // Trigger the explosion animation and destroy the bubble
    private IEnumerator TriggerExplosion(GameObject bubble)
    {
        Debug.Log("Bubble exploded!");
        // On a mismatch only the bubble goes. The falling item is left in place, and the break
        // animation gets 0.25 s before removal.
        animator.SetTrigger("BubbleBreak");
        yield return new WaitForSeconds(0.25f);
        Destroy(bubble);
    }
}
