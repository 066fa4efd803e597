/*
 * Drives a bonus level in which the player's white ball rolls down the table. Each frame it holds
 * the ball's roll and, unless SuspendRoll has paused the push, drives the ball toward negative z
 * and steers it sideways from the control input. FixedUpdate caps the ball's speed. The level runs
 * no timer and ends in a win when the white ball is potted.
 */
using Rugs;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EndlessMode
{
    public class PachinkoBonus : BonusLevel
    {
        public static PachinkoBonus instance;

        public float RollForce = 50;
        public float SteerForce = 40;
        public float MaxSpeed = 30;

        public float CurrentSpeed;

        bool ended;

        private float rollSuspend;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        protected override void Start()
        {
            base.Start();
            rollSuspend = 0;
        }

        public void SuspendRoll(float lightDuration)
        {
            // Replaces any remaining pause rather than adding to it; the countdown only runs while
            // the ball is on the table.
            rollSuspend = lightDuration;
        }

        void Update()
        {
            BallPerson ball = WhiteBallController.P1.ballPerson;

            ball.HoldRoll = true;

            if (ball.isOnTable())
            {
                if (rollSuspend <= 0)
                {
                    ball.rb.AddForce(RollForce * Vector3.back);
                    // Only the x part of the control vector is kept, so input steers left and
                    // right.
                    ball.rb.AddForce(SteerForce * Vector3.Scale(ball.whiteBallController.currentControlVector, Vector3.right));
                }
                else
                {
                    rollSuspend -= Time.deltaTime;
                }

                if (ball.isStanding())
                {
                    ball.KnockOver();
                }
            }
        }

        void FixedUpdate()
        {
            BallPerson ball = WhiteBallController.P1.ballPerson;

            CurrentSpeed = ball.rb.velocity.magnitude;
            if (CurrentSpeed > MaxSpeed)
            {
                // Example: with MaxSpeed 30 and a speed of 45, velocity is scaled by 30/45, giving
                // speed 30 with the direction unchanged.
                ball.rb.velocity *= MaxSpeed / CurrentSpeed;
            }
        }

        public override bool RunTimer()
        {
            return false;
        }

        public override Vector3 GetStartSpot()
        {
            Vector3 pos = WhiteBallController.P1.ballPerson.GetPosition();
            // Keeps the ball's current x and z but raises the spot to height 20.
            pos.y = 20;
            return pos;
        }

        public override bool OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
        {
            EndlessMode.EndlessInstance.EndLevel(true);
            ended = true;
            return true;
        }

        public override bool HasWon()
        {
            return ended;
        }
    }
}
