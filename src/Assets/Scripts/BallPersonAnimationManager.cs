/*
 * Forwards every animator state entry seen by this behaviour to an optional callback, passing only
 * the state info.
 */
using System;
using UnityEngine;

public class BallPersonAnimationManager : StateMachineBehaviour
{
    public Action<AnimatorStateInfo> reportStateEnterFunction;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (reportStateEnterFunction != null) reportStateEnterFunction(stateInfo);
    }
}
