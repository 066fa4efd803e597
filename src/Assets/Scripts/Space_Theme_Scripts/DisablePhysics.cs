using UnityEngine;
using UnityEngine.Events;

// Maintains inanimate rigidbody in a scene
public class DisablePhysics : StateMachineBehaviour
{
    private Rigidbody target;

    // Reactivate physics for the rigidbody when the animation state exits
    override public void OnStateExit(Animator animator, AnimatorStateInfo state, int layerIndex)
    {
        target.isKinematic = false;
    }

    // Keep physics for the animated object's rigidbody inactive while this animation state plays
    override public void OnStateEnter(Animator animator, AnimatorStateInfo state, int layerIndex)
    {
        target = animator.gameObject.GetComponentInChildren<Rigidbody>();
        target.isKinematic = true;
    }

}
