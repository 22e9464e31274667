/*
 * Plays the "Stamp" sound each time the animator enters this state.
 */
using UnityEngine;

public class StampAudio : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioManager.Instance.Play("Stamp");
    }
}
