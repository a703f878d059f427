/*
 * Drives the assigned Animator from gameplay calls: an IsMoving bool stays on until
 * StopMoveAnimation clears it, while coin bubble, trash bubble and invalid move are one-shot
 * triggers.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
    /// <summary>
    /// Not null-checked, so it must be assigned before any method runs.
    /// </summary>
    public Animator boboAnimator;

    private void Start()
    {
    }

    public void TriggerMoveAnimation()
    {
        boboAnimator.SetBool("IsMoving", true);
    }

    public void StopMoveAnimation()
    {
        boboAnimator.SetBool("IsMoving", false);
    }

    public void TriggerBubbleCoinAnimation()
    {
        boboAnimator.SetTrigger("BubbleCoin");
    }

    public void TriggerBubbleTrashAnimation()
    {
        boboAnimator.SetTrigger("BubbleTrash");
    }

    public void TriggerInvalidMoveAnimation()
    {
        boboAnimator.SetTrigger("InvalidMove");
    }
}
