/*
 * Two animator state behaviours run on the player's climb and descend animation states. On entry
 * and exit they switch the Rigidbody's gravity and the PlayerController's climbing or descending
 * flag, and they shift the body along world X by fixed amounts.
 */
using UnityEngine;
using UnityEngine.Animations;

public class EndClimb : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<Rigidbody>().useGravity = false;
        animator.GetComponent<PlayerController>().isClimbing = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The -0.5 shift on world X happens before gravity is switched back on, so the body starts
        // falling from the shifted position.
        animator.GetComponent<Rigidbody>().position += Vector3.right * -0.5f;
        animator.GetComponent<Rigidbody>().useGravity = true;
        animator.GetComponent<PlayerController>().isClimbing = false;
    }

}
public class EndDescend : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<Rigidbody>().useGravity = true;
        // Gravity comes back on as soon as the state is entered, and the 0.2 shift happens then
        // too. OnStateExit switches gravity on again and only clears the descending flag.
        animator.GetComponent<Rigidbody>().position += Vector3.right * 0.2f;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<PlayerController>().isDescending = false;
        animator.GetComponent<Rigidbody>().useGravity = true;
    }

}
