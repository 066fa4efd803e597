/*
 * Keeps a three-place leaderboard of best times. Each place is a podium that shows its time and
 * carries a ball character pinned on top. The outer component owns the bronze, silver and gold
 * PodiumController instances, starts them, links gold to silver and silver to bronze through
 * nextPodiumDown, and ticks each one from FixedUpdate. CheckNewScore shifts the shown times down
 * and tells each displaced podium to lower and throw its occupant to the podium below; bronze
 * throws its occupant off to the side. Each podium then idles until its ball leaves, lowers, and
 * pulls a nearby standing ball up onto itself.
 */
using UnityEngine;
using TMPro;
using System;

public class TimedPodiumController : MonoBehaviour
{
    /// <summary>
    /// Serializable so the three podiums are set up in the Inspector; its Start and Update are
    /// plain methods that the outer component calls, not Unity messages.
    /// </summary>
    [System.Serializable]
    public class PodiumController
    {
        /// <summary>
        /// Taken from mainTransform's height in Start, so the podium's placed height in the scene
        /// is its raised height.
        /// </summary>
        float upY;
        public float downY;

        public RugsElasticEaserFloat raiseEase;
        public BallPerson bp;
        public Transform mainTransform;
        public Transform pinTransform;
        public TextMeshPro textMesh;
        public TextMeshPro textMeshML;

        /// <summary>
        /// Linked by the outer Start; it stays null for bronze, which makes a throw drop the ball
        /// to the floor instead of passing it on.
        /// </summary>
        public PodiumController nextPodiumDown;

        /// <summary>
        /// Time shown on this podium in seconds; CheckNewScore treats a lower time as better.
        /// </summary>
        public float currentTime = 0;

        public string playerOnSound = "SKI_WIN_BRONZE";

        AudioSource audioSource;
        /// <summary>
        /// First ball ever placed here; the lowering search never pulls this ball back up.
        /// </summary>
        BallPerson firstBall;

        enum States
        {
            idle,
            loweringForThrow,
            throwing,
            lowering
        }

        States _state;
        float timeInState;
        Vector3 tv;
 
        /// <summary>
        /// Setting the state plays the matching sound and resets timeInState. Idle and throwing
        /// also put the ease target back to upY. Entering throwing launches the occupant: with a
        /// podium below, it jumps to that podium's pin and is added there by the chained call;
        /// otherwise it jumps 10 units left and drops to the floor. RemoveBall releases it from
        /// this podium at once, while the jump plays out later.
        /// </summary>
        States state
        {
            get { return _state; }
            set
            {
                _state = value;
                switch (_state)
                {
                    case States.lowering:
                        Rugs.SFXController.Play("SKI_PODIUM_LOWER", audioSource);
                        break;
                    case States.loweringForThrow:
                        Rugs.SFXController.Play("SKI_PODIUM_LOWER", audioSource);
                        break;
                    case States.idle:
                        Rugs.SFXController.Play("SKI_PODIUM_RAISE", audioSource);

                        raiseEase.target = upY;

                        break;
                    case States.throwing:
                        Rugs.SFXController.Play("SKI_PODIUM_RAISE", audioSource);

                        raiseEase.target = upY;

                        if (nextPodiumDown != null && bp != null)
                        {
                            bp.RemovePin();
                            bp.ballActions.JumpTo(bp, nextPodiumDown.pinTransform.position, 2, true, true).CallFunction(bp, nextPodiumDown.AddBall, 0);

                            RemoveBall();
                        }
                        else if (bp != null)
                        {
                            bp.RemovePin();
                            bp.ballActions.JumpTo(bp, mainTransform.position + Vector3.left * 10f, 2, false, false).DropToFloor(bp);

                            RemoveBall();
                        }
                        break;
                }

                timeInState = 0;
            }
        }

        public void Start()
        {
            audioSource = mainTransform.gameObject.GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = mainTransform.gameObject.AddComponent<AudioSource>();
            }
            // Claims the nearest ball within 6 units, ignoring height, as the first occupant;
            // AddBall returns early on null, so the podium may start empty.
            AddBall( BallPerson.GetClosestBallIgnoreY( mainTransform.position, 6 ) );

            upY = mainTransform.position.y;
            // Starts the podium 80% of the way up so it eases into place; with downY 0 and upY 10
            // it starts at 8.
            raiseEase.current = downY + (upY - downY) * 0.8f;

            // Set again here because AddBall above entered idle, and so set the target, before upY
            // had been read.
            raiseEase.target = upY;

            UpdateTime(currentTime);
        }

        /// <summary>
        /// Runs once per FixedUpdate of the outer component, so timeInState advances by the fixed
        /// step.
        /// </summary>
        public void Update()
        {
            switch (state)
            {
                case States.loweringForThrow:

                    // Closes 2.5% of the gap to downY each tick, so the target nears it
                    // geometrically; once within 0.1 the throw fires.
                    raiseEase.target = Mathf.Lerp(raiseEase.target, downY, 0.025f);
                    if (Rugs.RugsUtilities.FastApproximately(raiseEase.target, downY, 0.1f))
                    {
                        state = States.throwing;
                    }

                    break;
                // Throwing lasts one tick: the setter already launched the ball, so the podium
                // goes straight back to idle and rises.
                case States.throwing:
                    state = States.idle;
                    break;
                case States.lowering:

                    raiseEase.target = Mathf.Lerp(raiseEase.target, downY, 0.025f);

                    // Waits one second in the lowering state before searching for a new ball.
                    if (timeInState > 1)
                    {
                        BallPerson ball = BallPerson.GetClosestBallIgnoreY(mainTransform.position, 12);
                        if (ball != null &&
                            ball != firstBall &&
                            ball.isStanding() &&
                            ball.isOnTable() &&
                            !ball.freeze &&
                            !ball.ballActions.active)
                        {
                            // Pushes the next search back about 9 seconds while the jump plays;
                            // AddBall at the end of the jump switches the podium to idle anyway.
                            timeInState = -8;
                            ball.ballActions.JumpTo(ball, pinTransform.position + Vector3.up * 4, 0.8f, true, true).CallFunction(ball, AddBall);
                        }
                    }
                    break;
                case States.idle:
                    // After 2.5 seconds idle, an empty podium starts lowering. A player ball whose
                    // stick input passes magnitude 0.6 (0.36 squared) gets a one-second wait and
                    // is released.
                    if (timeInState > 2.5f)
                    {
                        if (bp == null)
                        {
                            state = States.lowering;
                        }
                        else if (bp.playerControlled && bp.whiteBallController.currentControlVector.sqrMagnitude > 0.36f)
                        {
                            bp.ballActions.Wait(1f);

                            RemoveBall();
                        }
                    }
                    break;
            }

            // The eased height is applied to y only, on every tick whatever the state.
            raiseEase.Update();

            tv = mainTransform.position;
            tv.y = raiseEase.current;
            mainTransform.position = tv;

            timeInState += Time.deltaTime;
        }

        /// <summary>
        /// Ignores null and the current occupant, and releases any other occupant first. For a
        /// player ball it forces on-table status, allows rolling aim and hooks the cue event. For
        /// every ball it hooks collisions, enters idle and pins the ball to pinTransform.
        /// </summary>
        public void AddBall(BallPerson _bp)
        {
            if (_bp == bp || _bp == null)
            {
                return;
            }

            if (bp != null)
            {
                RemoveBall();
            }

            bp = _bp;

            if (firstBall == null)
            {
                firstBall = bp;
            }

            if (bp.playerControlled)
            {
                bp.forceIsOnTableTrue = true;
                bp.whiteBallController.canAimRolling = true;
                bp.whiteBallController.OnDelegateWhiteBallCueued += BPOnWhiteBallFire;

                bp.PlaySound(playerOnSound, true);
            }

            bp.lookAtThis = textMesh.transform;
            bp.OnDelegateCollisionEnter += BPOnCollisionEnter;

            state = States.idle;

            bp.SetPinToTransform(pinTransform, Vector3.zero);
        }

        /// <summary>
        /// Undoes each hook AddBall made, so a ball must pass through here before another podium
        /// adds it.
        /// </summary>
        public void RemoveBall()
        {
            if (bp == null)
            {
                return;
            }

            if (bp.playerControlled)
            {
                bp.forceIsOnTableTrue = false;
                bp.whiteBallController.canAimRolling = false;
                bp.whiteBallController.OnDelegateWhiteBallCueued -= BPOnWhiteBallFire;
            }

            bp.RemovePin();

            bp.OnDelegateCollisionEnter -= BPOnCollisionEnter;
            bp.lookAtThis = null;
            bp = null;
        }

        /// <summary>
        /// Only hits from another ball character count; the occupant is held in a local because
        /// RemoveBall clears bp.
        /// </summary>
        public void BPOnCollisionEnter(Collision col)
        {
            BallPerson otherBP = BallPersonHelpers.GetBallPersonFromCollision(col);

            if (otherBP != null)
            {
                BallPerson fallingBP = bp;

                RemoveBall();

                fallingBP.KnockOver();
            }
        }

        /// <summary>
        /// Cueing the player ball while on the podium releases it and knocks it over.
        /// </summary>
        public void BPOnWhiteBallFire(BallPerson whiteBall, BallPerson target, Vector3 firePower)
        {
            RemoveBall();

            whiteBall.KnockOver();
            whiteBall.ballActions.Wait(1);
        }

        /// <summary>
        /// For example, 75.25 seconds shows "01:15" and "250"; ts.Minutes is only the minutes part,
        /// so whole hours are not shown.
        /// </summary>
        public void UpdateTime(float newTime)
        {
            currentTime = newTime;
            TimeSpan ts = TimeSpan.FromSeconds( currentTime );
            textMesh.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
            textMeshML.text = ts.Milliseconds.ToString( "000" );
        }

        public void ThrowBallToNextPodium()
        {
            state = States.loweringForThrow;
        }
    }

    public PodiumController bronzePodium;
    public PodiumController silverPodium;
    public PodiumController goldPodium;

    /// <summary>
    /// Returns true when the new time is strictly lower than any podium's. With gold 30, silver 45,
    /// bronze 60 and a new time of 40: bronze gets 45, silver gets 40, silver and bronze throw, and
    /// gold is unchanged.
    /// </summary>
    public bool CheckNewScore(float newTime)
    {
        if (newTime < goldPodium.currentTime)
        {
            bronzePodium.UpdateTime(silverPodium.currentTime);
            silverPodium.UpdateTime(goldPodium.currentTime);
            goldPodium.UpdateTime(newTime);

            // Each call only starts the lowering; a podium's ball is thrown when that podium
            // reaches downY.
            goldPodium.ThrowBallToNextPodium();
            silverPodium.ThrowBallToNextPodium();
            bronzePodium.ThrowBallToNextPodium();

            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.SKI_SUNDAY);
            LevelController.PlaySound("SKI_WIN_GOLD");
            return true;
        }
        else if (newTime < silverPodium.currentTime)
        {
            bronzePodium.UpdateTime(silverPodium.currentTime);
            silverPodium.UpdateTime(newTime);

            silverPodium.ThrowBallToNextPodium();
            bronzePodium.ThrowBallToNextPodium();
            LevelController.PlaySound("SKI_WIN_SILVER");
            return true;
        }
        else if (newTime < bronzePodium.currentTime)
        {
            // Bronze has no podium below, so its current ball is thrown off to the side.
            bronzePodium.ThrowBallToNextPodium();
            bronzePodium.UpdateTime(newTime);

            LevelController.PlaySound("SKI_WIN_BRONZE");
            return true;
        }
        return false;
    }

    void Start()
    {
        bronzePodium.Start();
        silverPodium.Start();
        goldPodium.Start();


        silverPodium.nextPodiumDown = bronzePodium;
        goldPodium.nextPodiumDown = silverPodium;

        // The cheats submit fixed times of 48 and 29 through the same scoring path.
        LevelController.instance.AddCheat("Cheat Silver", CheatSilver);
        LevelController.instance.AddCheat("Cheat Gold", CheatGold);
    }

    void CheatGold()
    {
        CheckNewScore(29);
    }

    void CheatSilver()
    {
        CheckNewScore(48);
    }

    void FixedUpdate()
    {
        bronzePodium.Update();
        silverPodium.Update();
        goldPodium.Update();

        // Submits a time of 47 on each FixedUpdate in which the cheat input reads true.
        if (WhiteBallController.P1.player.Input.GetCheat1())
        {
            CheckNewScore(47);
        }
    }
}
