using System.Collections;
using UnityEngine;

public class ToMoveLaLa : MonoBehaviour
{
    public Vector3 targetPosition; // Where the LaLa moves to
    public float moveDuration = 1f; // Duration of the movement

    public void MoveToTarget()
    {
        StartCoroutine(MoveToTargetCoroutine());
    }

    private IEnumerator MoveToTargetCoroutine()
    {
        Vector3 initialPosition = transform.position;
        float elapsedTime = 0f;

        // Animate the LaLa moving to the target position
        while (elapsedTime < moveDuration)
        {
            transform.position = Vector3.Lerp(initialPosition, targetPosition, elapsedTime / moveDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop's last t falls short of 1, so this puts the LaLa exactly on target. A
        // moveDuration of 0 or less jumps straight here.
        transform.position = targetPosition;
    }
}
