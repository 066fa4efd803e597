/*
 * Adjusts a versus mode so that a potted white ball can only shorten the wait before the next
 * ball, while white-ball exits and other pots do nothing.
 */
using UnityEngine;

public class VSModeZombie : VSMode {
    public override void OnWhiteBallExit(WhiteBallController ball) {}

    public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket) {
        // Min only lowers the timer, so a wait of 5.0 drops to 2.2 while a wait of 1.0 stays 1.0.
        currentTimeBeforeNextBall = Mathf.Min(2.2f, currentTimeBeforeNextBall);
    }

    public override void OnBallPotted(BallPerson ball, TablePoly.TableHole pocket) {
    }
}
