/*
 * Drives a miner ball through a timed cycle: wait, walk to a dig site, grow a hole in steps, then
 * either wait and dig again or stop for good. The site is the position of a MinerHoleToBe found in
 * Start, or a random table point when there is none. Update runs the Idle and Digging timers. The
 * MoveToPoint callback is what moves the miner from GoingToDig into Digging, creates the hole and
 * starts the particles. Every notification returns false except coming to rest, which returns
 * true.
 */
using System;
using UnityEngine;
using Rugs;

// ai behaviour for miner
public class BallBehaviourMiner : BallBehaviour
{
    // internal
    private const float DIG_INTERVAL = 10f, DIG_DURATION = 10f;
    private const float HOLE_SIZE = 6f, START_HOLE_SIZE=2f;
    private const int HOLE_STEPS = 4;
    public enum MinerState { Idle, GoingToDig, Digging, AllDone };

    /// <summary>
    /// Shared timer: in Idle it is the time until the next dig, and in Digging the time left to
    /// dig; it is reset on each of those state changes.
    /// </summary>
    private float t;
    private MinerState State;
    private Vector3 DigSite;
    private TablePoly.TableHole Hole;
    private int prevDigState;
    /// <summary>
    /// Null when the scene has no MinerHoleToBe; each dig then goes to a fresh random point and the
    /// cycle repeats forever.
    /// </summary>
    private MinerHoleToBe holeLocation;

    //overrides
    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        State = MinerState.Idle;
        t = DIG_INTERVAL;
    }

    public override void Start()
    {
        // find existing holelocation
        holeLocation = UnityEngine.Object.FindObjectOfType<MinerHoleToBe>();
    }



    public override bool Update()
    {
        switch (State) {
            case MinerState.Idle:
                t -= Time.deltaTime;
                if (t <= 0)
                {
                    State = MinerState.GoingToDig;

                    // see if there is an existing holelocation
                    if (holeLocation != null)
                        DigSite = holeLocation.transform.position;
                    else
                        DigSite = TableManager.instance.GetRandomPointOnTable();

                    // Update does nothing while GoingToDig; the state only advances when
                    // MoveToPoint invokes ArrivedAtDigSite.
                    ballPerson.MoveToPoint(DigSite, DIG_INTERVAL, 12, -1, false, ArrivedAtDigSite);
                }
                break;
            case MinerState.Digging:

                t -= Time.deltaTime;
                if (t <= 0)
                {
                    if (holeLocation == null)
                    {
                        // start dig again
                        t = DIG_INTERVAL;
                        State = MinerState.Idle;
                    }
                    else
                    {
                        // stop particles
                        holeLocation.HoleDiggingParticles.Stop();

                        // AllDone has no case in Update, so with a fixed hole location the miner
                        // digs only once.
                        State = MinerState.AllDone;
                    }
                }
                else
                {
                    // grow hole
                    int digState = Mathf.CeilToInt((1-(t/ DIG_DURATION)) * HOLE_STEPS);
                    // Acts only when the step changes, so the resize, cover hiding and dig sound
                    // happen once per step rather than every frame.
                    if (digState != prevDigState)
                    {
                        // Dividing and multiplying by HOLE_STEPS cancel, so target is digState
                        // plus 2, giving sizes 3, 4, 5 and 6.
                        float target = (((float)digState/HOLE_STEPS*HOLE_STEPS))+ START_HOLE_SIZE;
                        Hole.targetSize = target;
                        prevDigState = digState;

                        // hide cover
                        if (holeLocation != null)
                            holeLocation.HoleCover.enabled = false;
                        SFXController.Play("CITY_HOLE_DIGGING", ballPerson.audioSource);
                    }
                }
                break;
        }

        return false;
    }

    // callback
    private void ArrivedAtDigSite(string message)
    {
        // The guard keeps a callback that arrives in any other state from making a second hole or
        // resetting the timer.
        if (State == MinerState.GoingToDig)
        {
            State = MinerState.Digging;
            t = DIG_DURATION;
            // The hole is placed at ground height y=0 and starts at START_HOLE_SIZE before Update
            // grows it.
            Hole = TableManager.instance.MakeHoleHere(new Vector3(DigSite.x, 0, DigSite.z), START_HOLE_SIZE);

            // start particles
            if (holeLocation != null)
                holeLocation.HoleDiggingParticles.Play();

            // Reset so the first Digging frame counts step 1 as a change.
            prevDigState = 0;
        }
    }

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
       
                return true;

        
    }
    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {

        return false;
    }
}
