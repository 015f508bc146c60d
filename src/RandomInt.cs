/*
 * On state entry RandomIndex gets 0 to length-1; the integer Range excludes length.
 */
using UnityEngine;

public class RandomInt : StateMachineBehaviour
{
    public int length;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

        animator.SetInteger("RandomIndex", Random.Range(0, length));
    }
}
