/*
 * Bends the white ball's aim toward a target ball person, mixing the raw aim stick with a slower
 * "focused" aim that turns around a locked-on target. The constructor subscribes to level ball
 * events so that destroying the current aim target clears the lock. updateFocusedAim runs a
 * per-update state machine. A countdown runs down while the stick stays on one target, and when it
 * expires lock-on begins. While locked, the straightness ratio from GetStraightnessValueForShot
 * builds up a resistance force that can break the lock or switch it to another target. Last, the
 * aim is either rotated through the mouse input or eased toward aimStickPositionFocusEased.
 * ForceLockOn jumps straight into the locked state, and most of the shared state lives on the
 * WhiteBallController.
 */
using UnityEngine;
using Rugs;

public class AimManagerBase
{
    public WhiteBallController whiteBall;
    BallPerson ballPerson;

    /// <summary>
    /// A positive value means focus is pending, and zero or below means focus is active. It is
    /// decremented by Time.deltaTime times a strength value, and it is reset to the default
    /// whenever the target is lost or the lock is cancelled.
    /// </summary>
    float countDownToFocusedAim = 0;
    float defaultCountDownToFocusedAim = 0.5f;
    //The larger this value is, the more it will focus onto the target when close
    float focusedAimTargetMultiplier = 0.05125f;
    /// <summary>
    /// The far and close values are the two ends eased between by distanceToLockOn: a distance of 0
    /// gives the close value and 1 (100 units) gives the far one. They scale how much of the
    /// stick's rotation reaches the aim.
    /// </summary>
    float focusedAimTargetMultiplierFar = 0.015125f;
    float focusedAimTargetMultiplierClose = 0.25125f;

    /// <summary>
    /// Reset to 1 every update. A negative value marks that the aim was snapped to the target's
    /// edge instead of being rotated.
    /// </summary>
    float extraFocusMultiplier = 1;

    //Adjust this up to go deeper
    float radiusMultiplier = 0.96f;
    /// <summary>
    /// Shrinks the combined radius used when the aim is snapped so that the snapped line grazes
    /// slightly inside the target's edge.
    /// </summary>
    float radiusMultiplierFix = 0.98f;


    Vector3 tv;
	Vector3 aimStickPositionEasedAsVector3;
	Vector3 lockedOnPosition;

	/// <summary>
	/// Ranges from 0 to 1, derived from the countdown. It drives the line overlay and the easing
	/// factor, which runs from 0.25 to 0.75.
	/// </summary>
	float percentOfFocusAim = 1;
    /// <summary>
    /// The change in degrees of the bearing from the target to the ball since the last update, so
    /// the aim follows a moving target.
    /// </summary>
    float lockOnAngle = 0f;
    float distanceToLockOn = 0;
    /// <summary>
    /// Records which side of the aim line the target lies on. The sign of disAngle is compared with
    /// it to tell resisted rotation from free rotation.
    /// </summary>
    bool aimLineIsOnLeft = false;

    /// <summary>
    /// Set when the build-up breaks an automatic lock that has no other target to move to. The next
    /// update then resets the countdown.
    /// </summary>
    bool breakOutNextUpdate = false;

    internal bool disableMouseAdjustments = false;
    /// <summary>
    /// Grows while the player pushes the aim off the target. Above 0.1 it drives vibration, and
    /// above 1 it breaks or switches the lock.
    /// </summary>
    internal float forceAgainstBuildUp = 0;

    public AimManagerBase(WhiteBallController _whiteBallController)
    {
        ballPerson = _whiteBallController.ballPerson;
        whiteBall = _whiteBallController;
        countDownToFocusedAim = 0;
        // Guarded so that construction still works when no level controller exists.
        if (LevelController.instance != null)
            LevelController.instance.OnBallEvent += Instance_OnBallEvent;
    }

    void Instance_OnBallEvent(BallEventType eventType, BallPerson ball)
    {
        // Only the destruction of the ball currently aimed at clears the lock. Other ball events
        // are ignored.
        if (whiteBall.aimingAtThisBallPerson == ball && eventType == BallEventType.Destroy)
        {
            whiteBall.lockOn = false;
            whiteBall.lockOnObject = null;
            whiteBall.aimingAtThisBallPerson = null;
        }
    }
    void GetPercentageOfStraightness()
    {
        
    }

    /// <summary>
    /// value is expected in the range 0 to 1. For example, start 0.25, end 0.015 and value 0.25
    /// give value 0.5 after scaling and end -0.235, so the result is -0.235*0.5*0.125+0.25 ≈ 0.235.
    /// </summary>
    float easeInOutCubic(float start, float end, float value)
    {
        value /= 0.5f;
        end -= start;
        if (value < 1) return end * 0.5f * value * value * value + start;
        value -= 2;
        return end * 0.5f * (value * value * value + 2) + start;
    }

    /// <summary>
    /// After a shot, walk input must first be released once. After that, walking sets
    /// buttonBreakDown, and the OR keeps it set once it is true.
    /// </summary>
    internal void UpdateBreak()
    {
        if (whiteBall.walkReleasedSinceFire)
            whiteBall.buttonBreakDown = whiteBall.buttonBreakDown || whiteBall.player.Input.IsWalking();
        else if (!whiteBall.player.Input.IsWalking())
            whiteBall.walkReleasedSinceFire = true;

    }
    /// <summary>
    /// Enters the locked state at once. Setting the countdown to -1 makes the next updateFocusedAim
    /// take the active-focus branch. The method reads whiteBall.lockOnBallPerson and
    /// whiteBall.lockOnObject, so both must already be set.
    /// </summary>
    internal void ForceLockOn(BallPerson _target)
    {
        try
        {
            lockedOnPosition = whiteBall.aimingAtThisBallPerson.positionStore;
        }
        catch
        {
        }
        distanceToLockOn = 0.5f;

        forceAgainstBuildUp = 0;

        countDownToFocusedAim = -1;

        whiteBall.focusedAimMultiplier = 1;
        whiteBall.buttonLockOn = true;

        whiteBall.lockOn = true;

        lockedOnPosition = whiteBall.lockOnBallPerson.positionStore;
        if (whiteBall.player.Input.AllowFocusMultiplier())
        {

            // Eases 20% from 0.5 toward the distance divided by 100. For example, a distance of 40
            // gives 0.4, and Lerp(0.5, 0.4, 0.2) = 0.48.
            distanceToLockOn = Mathf.Lerp(distanceToLockOn, Mathf.Clamp01(Vector3.Distance(ballPerson.positionStore, whiteBall.lockOnBallPerson.positionStore) / 100), 0.2f);
            whiteBall.focusedAimMultiplier = focusedAimTargetMultiplierFar;
        }
        else
        {
            whiteBall.focusedAimMultiplier = 1;
        }
        percentOfFocusAim = 1;
        whiteBall.AimDisplay.SetLineOverlayPercent(percentOfFocusAim);

        extraFocusMultiplier = 1;
        RugsUtilities.V2ToV3XZ(whiteBall.aimStickPositionEased, ref aimStickPositionEasedAsVector3);

        aimLineIsOnLeft = RugsUtilities.IsOnLeft(whiteBall.ballPerson.GetPosition(), whiteBall.ballPerson.GetPosition() + aimStickPositionEasedAsVector3 * 1000, whiteBall.lockOnObject.position);

        float tAngle = PridedexUtils.getAngleXZ(ballPerson.rb.transform.position - whiteBall.lockOnObject.position);
        lockOnAngle = 0;
        // Storing the current bearing makes the next update's lockOnAngle start from a delta of
        // zero.
        whiteBall.lastLockOnAngle = tAngle;
    }

    /// <summary>
    /// Called once per update. disAngle is the stick's rotation in degrees, as the later Deg2Rad
    /// conversion shows.
    /// </summary>
    internal void updateFocusedAim(float aimStickCurrentAngle, float aimStickPreviousAngle, float disAngle)
    {
        RugsUtilities.V2ToV3XZ(whiteBall.aimStickPositionEased, ref aimStickPositionEasedAsVector3);

        lockOnAngle = 0;
        // Cancelling, or releasing the button in manual mode, resets the countdown. A cancel press
        // triples it to 1.5 seconds, so refocusing takes longer.
        if (breakOutNextUpdate || ((whiteBall.lockOn && whiteBall.player.Input.GetLockOnCancel()) || (whiteBall.lockOn && whiteBall.player.manualLockOn && !whiteBall.player.Input.GetLockOn())))
        {
            breakOutNextUpdate = false;
            countDownToFocusedAim = defaultCountDownToFocusedAim;
            if (whiteBall.player.Input.GetLockOnCancel())
                countDownToFocusedAim *= 3;


        }

        if (whiteBall.lockOn)
        {
            // Drops the lock and restarts the focused vector from the raw stick, so no stale focus
            // rotation carries over.
            if ((!whiteBall.player.manualLockOn && whiteBall.player.Input.GetLockOnCancel()) || (whiteBall.player.manualLockOn && !whiteBall.player.Input.GetLockOn()))
            {
                whiteBall.lastLockOnAngle = aimStickCurrentAngle;
                whiteBall.aimStickPositionFocusEased = whiteBall.aimStickPosition;
                whiteBall.lockOn = false;
                breakOutNextUpdate = false;
                countDownToFocusedAim = defaultCountDownToFocusedAim;
            }
        }

        // The focus logic continues only while cancel is not held and either the same target was
        // kept since the last update or a lock is active.
        if (!whiteBall.player.Input.GetLockOnCancel() && (!whiteBall.changedAimTargetLastUpdate && whiteBall.aimingAtThisBallPerson != null || whiteBall.lockOn))
        {

            if (whiteBall.player.manualLockOn)
            {
                // In manual mode, pressing lock-on sets a tiny countdown so that the next
                // decrement expires it.
                if (whiteBall.player.Input.GetLockOn() && !whiteBall.lockOn)
                    countDownToFocusedAim = 0.00001f;
                else if (!whiteBall.player.Input.GetLockOn())
                {
                    countDownToFocusedAim = defaultCountDownToFocusedAim;
                }
            }




            if (countDownToFocusedAim > 0)
            { //Focused has just begun, but hasn't happened yet
                if (whiteBall.aimingAtThisBallPerson != null && !whiteBall.aimingAtThisBallPerson.ignoreWhenAiming)
                { //NEW AIM TARGET, BEGIN FOCUS AIM

                    lockedOnPosition = whiteBall.aimingAtThisBallPerson.positionStore;
                    distanceToLockOn = 0.5f;
                    // strength is 1 minus the ratio. A dead-centre aim (ratio 0) counts down at
                    // full speed, a grazing aim (ratio 1) stalls the countdown, and a miss makes
                    // the countdown grow. A ratio of 0.36 gives 0.64, so 0.5 seconds takes about
                    // 0.78 seconds.
                    float strength = 1 - Mathf.Abs(GetStraightnessValueForShot(ballPerson, whiteBall.aimStickPositionEased, whiteBall.aimingAtThisBallPerson, radiusMultiplier));

                    if (whiteBall.player.Input.GetLockOnCancel())
                        strength = 10;
                    else if (whiteBall.player.Input.GetLockOn())
                        countDownToFocusedAim = 0;
                    // A cancel press forces strength 10, and a lock-on press zeroes the countdown
                    // first, so lock-on fires at once.
                    countDownToFocusedAim -= Time.deltaTime * (strength);
                    whiteBall.focusedAimMultiplier = Mathf.Lerp(whiteBall.focusedAimMultiplier, 1, Time.deltaTime * 1f);
                    if (countDownToFocusedAim <= 0)
                    {
                        whiteBall.StartLockOn(whiteBall.aimingAtThisBallPerson);
                        whiteBall.buttonLockOn = true;
                    }
                }
                else
                { //Haven't got a new target, continue previous target count down timer
                    countDownToFocusedAim = defaultCountDownToFocusedAim;
                    whiteBall.focusedAimMultiplier = Mathf.Lerp(whiteBall.focusedAimMultiplier, 1, Time.deltaTime * 1f);
                }
            }
            else
            { //CountDownToFocusedAim < 0, focus aiming has happend

                // This branch runs for a countdown of 0 or below. The focus multiplier follows the
                // distance to the target on each update.
                whiteBall.buttonLockOn = true;
                whiteBall.lockOn = true;
                lockedOnPosition = whiteBall.lockOnBallPerson.positionStore;
                if (whiteBall.player.Input.AllowFocusMultiplier())
                {
                    distanceToLockOn = Mathf.Lerp(distanceToLockOn, Mathf.Clamp01(Vector3.Distance(ballPerson.positionStore, whiteBall.lockOnBallPerson.positionStore) / 100), 0.2f);
                    // focusSensitivity scales both ends, so the close/far ratio stays fixed.
                    whiteBall.focusedAimMultiplier = easeInOutCubic(focusedAimTargetMultiplierClose * PoolPanicPlayerManager.Instance.focusSensitivity, focusedAimTargetMultiplierFar * PoolPanicPlayerManager.Instance.focusSensitivity, distanceToLockOn);
                }
                else
                {
                    whiteBall.focusedAimMultiplier = 1;
                }

            }
        }
        else
        { //LOST TARGET, END FOCUS AIM
            countDownToFocusedAim = defaultCountDownToFocusedAim;
            whiteBall.focusedAimMultiplier = Mathf.Lerp(whiteBall.focusedAimMultiplier, 1, Time.deltaTime * 1f);

            lockedOnPosition = Vector3.zero;
        }
        // For example, a countdown of 0.25 gives 0.5, and any countdown of 0 or below gives 1.
        percentOfFocusAim = Mathf.Clamp01(1 - (countDownToFocusedAim / defaultCountDownToFocusedAim));
        whiteBall.AimDisplay.SetLineOverlayPercent(percentOfFocusAim);



        extraFocusMultiplier = 1;
        //[STUCK AIM FIX]
        if ((whiteBall.aimingAtThisBallPerson != null || (whiteBall.lockOn && whiteBall.lockOnObject != null)))
        {
            if (whiteBall.buttonLockOn) //Focus aim stuff...
            {
                if (!whiteBall.lockOn)
                { //Enabling focus aiming
                    if (whiteBall.aimingAtThisBallPerson != null && !whiteBall.aimingAtThisBallPerson.ignoreWhenAiming)
                    {
                        whiteBall.StartLockOn(whiteBall.aimingAtThisBallPerson);
                    }
                }
                else
                { //Actively Focus aiming

                    if (whiteBall.lockOnObject != null)
                    {
                        //Align the angles between the target and the ballperson so they are relative to the player's aim stick dir. Then choose the smallest angle based upon which way the aim stick is pointing
                        aimLineIsOnLeft = RugsUtilities.IsOnLeft(whiteBall.ballPerson.GetPosition(), whiteBall.ballPerson.GetPosition() + aimStickPositionEasedAsVector3 * 1000, whiteBall.lockOnObject.position);

                        // The parameter is reused to hold the bearing from the target to the ball.
                        // It is later stored again as lastLockOnAngle on the mouse path.
                        aimStickCurrentAngle = PridedexUtils.getAngleXZ(ballPerson.rb.transform.position - whiteBall.lockOnObject.position);

                        lockOnAngle = PridedexUtils.shortestDistanceBetweenAngles(aimStickCurrentAngle, whiteBall.lastLockOnAngle);

                        whiteBall.lastLockOnAngle = aimStickCurrentAngle;
                    }

                    // When the sign of disAngle matches the target's side, no resistance is
                    // computed and the multiplier stays at 1.
                    if (aimLineIsOnLeft && disAngle > 0 || !aimLineIsOnLeft && disAngle < 0)
                    {
                        extraFocusMultiplier = Mathf.Lerp(extraFocusMultiplier, 1, 0.2f);
                    }
                    else
                    {
                        // Here the raw ratio is used: above 1 the aim line misses the enlarged
                        // target circle.
                        float strength = GetStraightnessValueForShot(ballPerson, whiteBall.aimStickPositionEased, whiteBall.lockOnBallPerson, radiusMultiplier);
                        if (strength > 1)
                        {
                            // Each update that misses while the stick still turns adds
                            // (ratio-1)*1.2. For example, a ratio of 1.5 adds 0.6, so two such
                            // updates exceed 1. A still stick decays the force by 1.5% per update.
                            if (Mathf.Abs(disAngle) > 0.01f)
                                forceAgainstBuildUp += (strength - 1) * 1.2f;
                            else
                                forceAgainstBuildUp = Mathf.Lerp(forceAgainstBuildUp, 0, 0.015f);

                        }
                        else
                        {
                            // An aim well inside the target (ratio below 0.9) clears the build-up
                            // at once.
                            if (strength < 0.9f)
                                forceAgainstBuildUp = 0;
                            else
                                forceAgainstBuildUp = Mathf.Lerp(forceAgainstBuildUp, 0, 0.02f);
                        }

                        if (forceAgainstBuildUp > 0.1f)
                        {
                            whiteBall.player.Input.Vibrate(forceAgainstBuildUp * 0.25f, forceAgainstBuildUp * 0.125f, 0.05f, 0.8f);
                            if (forceAgainstBuildUp > 1f)
                            {
                                forceAgainstBuildUp = 0;

                                // Jumps to a different aim target if there is one. Otherwise an
                                // automatic lock breaks on the next update, and a manual lock is
                                // kept.
                                if (whiteBall.aimingAtThisBallPerson != null && whiteBall.aimingAtThisBallPerson != whiteBall.lockOnBallPerson && !whiteBall.aimingAtThisBallPerson.ignoreWhenAiming)
                                {
                                    whiteBall.StartLockOn(whiteBall.aimingAtThisBallPerson);

                                    whiteBall.buttonLockOn = true;
                                }
                                else if (!whiteBall.player.manualLockOn)
                                {
                                    breakOutNextUpdate = true;
                                }
                                whiteBall.player.Input.Vibrate(0.1f, 0.725f, 0f, 0.52f);
                            }
                        }

                        // Ratios below 0.75 give full rotation. From 0.75 to 1 the multiplier
                        // falls steeply near the edge: a ratio of 0.9 gives 1-0.6^10 ≈ 0.994, and
                        // 0.99 gives about 0.335. Above 1 the aim is snapped.
                        extraFocusMultiplier = 1 - strength;

                        if (extraFocusMultiplier > 0.25f)
                            extraFocusMultiplier = 1;
                        else if (extraFocusMultiplier >= -0f)
                        {
                            extraFocusMultiplier *= 4;
                            extraFocusMultiplier = 1 - Mathf.Pow(1 - extraFocusMultiplier, 10);
                        }
                        else
                        {
                            // Builds the grazing direction. It takes the unit vector from the
                            // target to the ball and rotates it by RotateVector according to
                            // aimLineIsOnLeft. It then scales that vector to the reduced contact
                            // distance, offsets it from the target, and re-expresses it as a
                            // normalised direction from the ball.
                            whiteBall.aimStickPositionEased.x = ballPerson.GetX() - whiteBall.lockOnObject.position.x;
                            whiteBall.aimStickPositionEased.y = ballPerson.GetZ() - whiteBall.lockOnObject.position.z;
                            whiteBall.aimStickPositionEased.Normalize();
                            RugsUtilities.RotateVector(ref whiteBall.aimStickPositionEased, !aimLineIsOnLeft);
                            whiteBall.aimStickPositionEased *= (ballPerson.ballRadius + whiteBall.lockOnBallPerson.ballRadius) * radiusMultiplierFix;
                            whiteBall.aimStickPositionEased.x += whiteBall.lockOnBallPerson.GetX();
                            whiteBall.aimStickPositionEased.y += whiteBall.lockOnBallPerson.GetZ();
                            whiteBall.aimStickPositionEased.x -= ballPerson.GetX();
                            whiteBall.aimStickPositionEased.y -= ballPerson.GetZ();
                            whiteBall.aimStickPositionEased.Normalize();
                            whiteBall.aimStickPositionFocusEased = whiteBall.aimStickPositionEased;
                            disAngle = 0;
                            lockOnAngle = 0;
                        }
                    }


                }
            }

        }
        else
        {
            if (whiteBall.lockOn)
            {
                whiteBall.lockOn = false;
                whiteBall.lockOnObject = null;
                whiteBall.lockOnBallPerson = null;
            }
        }

        // On the mouse path the input's own aim is rotated by lockOnAngle, or set to the snapped
        // vector. The eased aim is then re-read from the input, so the stick state follows the
        // mouse.
        if (!disableMouseAdjustments && (whiteBall.player.Input.GetControlType() == ControlTypes.KEYBOARDMOUSE && !PoolPanicPlayerManager.Instance.treatMouseAsStick))
        {
            PoolPanicInputMouse pi = (PoolPanicInputMouse)whiteBall.player.Input;
            if (pi != null)
            {
                pi.inFocusMode = whiteBall.lockOn;
                if (extraFocusMultiplier >= 0)
                    pi.RotateAim(lockOnAngle * Mathf.Deg2Rad);
                else
                    pi.SetAimFromNormalisedVectorApplyingMagnitude(whiteBall.aimStickPositionEased);

                disAngle = 0;
                lockOnAngle = 0;
                whiteBall.lastLockOnAngle = aimStickCurrentAngle;
                whiteBall.aimStickPositionEased = whiteBall.player.Input.GetAim();
            }
        }
        else
        {
            // On the stick path, the focus vector is rotated by disAngle scaled by both
            // multipliers plus the target's bearing change. The eased aim is then pulled 25% to
            // 75% of the way toward it, depending on focus progress.
            PridedexUtils.GetProjectedPoint2D(whiteBall.aimStickPositionFocusEased.x, whiteBall.aimStickPositionFocusEased.y, (disAngle) * whiteBall.focusedAimMultiplier * Mathf.Deg2Rad * extraFocusMultiplier + lockOnAngle * Mathf.Deg2Rad, ref whiteBall.aimStickPositionFocusEased);
            whiteBall.aimStickPositionEased = Vector2.Lerp(whiteBall.aimStickPositionEased, whiteBall.aimStickPositionFocusEased, 0.25f + percentOfFocusAim * 0.5f);
        }
    }

    /// <summary>
    /// Returns the squared distance from the target's centre to the aim line, extended 1000 units,
    /// divided by the squared reduced combined radius. For example, radii of 0.5 and a multiplier
    /// of 0.96 give 0.9216, and a distance of 0.48 gives 0.25. A ratio of 0 is dead centre and 1 is
    /// grazing.
    /// </summary>
    float GetStraightnessValueForShot( BallPerson origin, Vector2 aimDirection, BallPerson target, float radiusMultiplier = 0.98f)
    {
        aimDirection *= 1000;

        float pointX = 0, pointZ = 0;
        float disSq = PridedexUtils.getDistanceSquaredBetweenLineAndPoint(origin.GetX(), origin.GetZ(), origin.GetX() +aimDirection.x, origin.GetZ() +aimDirection.y, target.GetX(), target.GetZ(), ref pointX, ref pointZ);

        float totalR = (origin.ballRadius + target.ballRadius) * radiusMultiplier;
        float toReturn = (disSq / (totalR*totalR));

        return toReturn;
    }

    /// <summary>
    /// Backs the closest point up along the aim to the point where the balls would touch, then
    /// returns the dot product of the aim direction with the unit vector from the target to that
    /// point. When the line misses the target, the closest point itself is used.
    /// </summary>
    float GetStraightnessValueForShot2(BallPerson origin, Vector2 aimDirection, BallPerson target)
    {
        aimDirection *= 1000;

        float pointX = 0, pointY = 0;
        float disSq = PridedexUtils.getDistanceSquaredBetweenLineAndPoint(origin.GetX(), origin.GetZ(), origin.GetX() + aimDirection.x, origin.GetZ() + aimDirection.y, target.GetX(), target.GetZ(), ref pointX, ref pointY);

        float totalR = origin.ballRadius + target.ballRadius;

        aimDirection.Normalize();
        if (disSq < totalR * totalR)
        {
            float newDistance = Mathf.Sqrt(totalR * totalR - disSq);

            pointX -= aimDirection.x * newDistance;
            pointY -= aimDirection.y * newDistance;
        }


        Vector2 v2 = Vector2.zero;
        v2.x = pointX - target.GetX();
        v2.y = pointY - target.GetZ();

        Vector3 v3 = Vector3.zero;
        v3.x = v2.x;
        v3.z = v2.y;
        
        v2.Normalize();

        float strength = RugsUtilities.DotXZ(v2, aimDirection);

        Debug.DrawLine(target.GetPosition(), target.GetPosition() +v3, Color.magenta);
        return strength;
    }
}
