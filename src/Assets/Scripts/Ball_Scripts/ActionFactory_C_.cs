using UnityEngine;

// Builds scripted action sequences for balls
internal class ActionFactory
{
    public ActionFactory() { }

    // Ball A talks to ball B, who then looks at ball C and gets scared
    public static void SHOUT_WARNING_ABOUT_BALLC(BallPerson ballA, BallPerson ballB, BallPerson ballC)
    {
        ballA.ballActions.Clear(false);
        ballA.ballActions
            .Wait(0.1f)
            .LookAt(ballB, 2.0f, false)
            .Wait(0.1f)
            .PlayFaceAnimation(KEY.Talk, 0)
            .Wait(.5f)
            .PlayFaceAnimation(KEY.Talk, 0)
            .LookAt(ballB, ballA.rb.transform, 1.0f, false)
            .Wait(.4f)
            .PlayFaceAnimation(ballB, KEY.Talk, 1f)
            .LookAt(ballB, ballC.rb.transform, 2f, false)
            .PlayAnimation(ballB, KEY.Scared, 0f);
    }
}
