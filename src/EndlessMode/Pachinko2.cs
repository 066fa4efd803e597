/*
 * Runs a bonus round in which the white ball's aim swings on its own until the player fires, and
 * then a constant force pushes the ball along the table until it drops into a pocket. Start places
 * the bonus markers at random on distinct pockets and hooks the fire event. FixedUpdate runs both
 * the aiming phase and the rolling phase, switching between them on the fired flag. Potting into a
 * marked pocket plays the win sequence and adds that marker's time bonus before ending the level,
 * while any other pocket ends it at once; HasWon reports the shared ended flag.
 */
using UnityEngine;
using System.Collections.Generic;

using EndlessMode;
namespace EndlessMode {
    public class Pachinko2 : BonusLevel
    {
        public float RollForce = 50f;
        public float MaxSpeed = 30f;
        public float CurrentSpeed;

        private bool ended = false;

        /// <summary>
        /// Set in Awake; OnDestroy clears it only if it still points at this object, so a newer
        /// instance is not wiped.
        /// </summary>
        public static Pachinko2 instance;
        /// <summary>
        /// Seconds left during which the rolling force is paused; SuspendRoll sets it and
        /// FixedUpdate counts it down only while the ball is on the table.
        /// </summary>
        private float rollSuspend = 0f;

        private float timeSinceFired = 0f;
        private bool fired = false;
        private bool stoodOnTable;
        void Awake()
        {
            stoodOnTable = false;
            instance = this;
            fired = false;
            aimController = new WhiteBallControlAdjusterForceAim();
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Handed to the white ball controller in Start; FixedUpdate writes its aim each physics
        /// step until the ball is fired.
        /// </summary>
        private WhiteBallControlAdjusterForceAim aimController;

        // Use this for initialization
        protected override void Start()
        {
            rollSuspend = 0;
            WhiteBallController.P1.controlAdjuster = aimController;

            WhiteBallController.P1.OnDelegateFire += NotifyWhiteBallFired;
            base.Start();
            WhiteBallController.P1.aimManager.disableMouseAdjustments = true;

            // Pool of pocket indexes still free; each bonus takes one at random and removes it, so
            // no two bonuses share a pocket. The loop needs at least as many pockets as bonuses.
            List<int> freePocketIndexes = new List<int>(TableManager.GetPocketCount());

            for (var i = 0; i < TableManager.GetPocketCount(); i++)
            {
                freePocketIndexes.Add(i);
            }

            for (var i = 0; i < pocketBonus.Length; i++)
            {
                var p = pocketBonus[i];
                var randomIndex = UnityEngine.Random.Range(0, freePocketIndexes.Count);
                var pi =  freePocketIndexes[randomIndex]
                    
                    ;
                freePocketIndexes.RemoveAt(randomIndex);

                var pocket = TableManager.instance.GetPocket(pi);
                p.myPocket = pocket;
                // The marker is both linked to the pocket and moved onto its world position, so
                // OnWhiteBallPotted can match it by pocket reference.
                p.transform.position = pocket.GetGlobalPosition();
            }

            var wickets = FindObjectsOfType<StickyWicket>();
            for (var i = 0; i < wickets.Length; i++)
            {

                // Each wicket gets its own collision sound component, and soundName is set here
                // before that component's Start runs.
                var psf = wickets[i].gameObject.AddComponent<PlaySFXOnCollision>();
                psf.soundName = "DINER_TABLE_BUMP";
            }

        }

        void NotifyWhiteBallFired(BallPerson bp, float angle, float speed, bool backSpin = false)
        {
            // Switches FixedUpdate from the aiming phase to the rolling phase; only Awake clears
            // it again.
            fired = true;
            bp.PlaySound("FIRE_CATAPULT");
        }

        public void SuspendRoll(float lightDuration)
        {
            rollSuspend = lightDuration;
        }

        void FixedUpdate()
        {
            if (fired == false)
            {
                // The aim sweeps with level time: x = sin(t)·p and y = −(1−p) − |cos(t)·p|. With p
                // = 0.3, t = 0 gives (0, −1.0) and t = π/2 gives (0.3, −0.7), so x stays within ±p
                // and y never rises above −(1−p).
                aimController.aim.x = Mathf.Sin(Time.timeSinceLevelLoad) * percentageOf90Turn;

                aimController.aim.y = -(1 - percentageOf90Turn) - Mathf.Abs((Mathf.Cos(Time.timeSinceLevelLoad) * percentageOf90Turn));
                // Left or middle mouse button or Space fires; the return keeps the rolling code
                // below from running until the fire callback sets fired.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(2) || Input.GetKey(KeyCode.Space))
                {
                    WhiteBallController.P1.fireBall();
                }
                return;
            }

            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this timer and
            // rollSuspend count physics time.
            timeSinceFired += Time.deltaTime;

            //roll on table
            var ballPerson = WhiteBallController.P1.ballPerson;
            ballPerson.HoldRoll = true;
            if (ballPerson.isOnTable())
            {
                if (rollSuspend <= 0)
                {
                    // Applied every physics step while the ball is on the table and not suspended,
                    // so the ball keeps accelerating along −z.
                    ballPerson.rb.AddForce(RollForce * Vector3.back);
                }
                else
                {
                    rollSuspend -= Time.deltaTime;
                }
            }


            // Once more than 20 seconds have passed since firing, the ball is moved to the
            // floor-only layer.
            if (timeSinceFired > 20)
            {
                ballPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
            }
        }

        public override bool RunTimer()
        {
            return false;
        }

        public override Vector3 GetStartSpot()
        {
            // The white ball's current x and z, with the height fixed at 20.
            Vector3 start = WhiteBallController.P1.ballPerson.GetPosition();
            start.y = 20;
            return start;
        }

        public override bool OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
        {
            // The ball is frozen, made kinematic and hidden before the outcome is decided, so it
            // stays out of physics during the win delay.
            ball.ballPerson.freeze = true;
            ball.ballPerson.rb.isKinematic = true;
            ball.ballPerson.Hide();


            // Pockets are compared by reference against those assigned in Start; the first
            // matching marker wins.
            for (var i = 0; i < pocketBonus.Length; i++)
            {
                var p = pocketBonus[i];
                if (p.myPocket == pocket)
                {
                    currentBonus = p;
                    LevelController.PlaySound("AIR_HOCKEY_PUCK_WINNER");
                    StartCoroutine(WinCooroutine());
                    return true;
                }
            }

            // No marker sits on this pocket, so the level ends at once; both branches return true.
            EndlessMode.EndlessInstance.EndLevel(true);

            ended = true;
            return true;
        }

        /// <summary>
        /// Sets ended first so HasWon is true during the 2-second wait, then plays the marker, adds
        /// its time bonus and ends the level.
        /// </summary>
        System.Collections.IEnumerator WinCooroutine()
        {
            ended = true;
            currentBonus.Play();
            EndlessMode.EndlessInstance.ExtendTime(currentBonus.timeBonus);
            yield return new WaitForSeconds(2.0f);

            EndlessMode.EndlessInstance.EndLevel(true);
        }

        public override bool HasWon()
        {
            return ended;
        }

        public EndlessBonusRoundPocket[] pocketBonus;
        private EndlessBonusRoundPocket currentBonus;
        public float percentageOf90Turn = 0.3f;


    }
}
