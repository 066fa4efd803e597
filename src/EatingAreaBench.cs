/*
 * Manages a bench whose seats are the tracker transforms, with a parallel passengers array
 * recording who sits in each seat. AddBenchPasseneger reserves a seat at once and queues a walk,
 * jump, sit and pin sequence. Balls leave through RemoveBenchPassengerCalmly, which hops them
 * outward, or through RemoveBenchPassenger, which a fast collision from a sphere that is not
 * standing triggers to fling one off. BallAdded and BallRemoved report seating and departure.
 */
using System.Collections.Generic;
using UnityEngine;

public class EatingAreaBench : MonoBehaviour
{
    Rigidbody rb;
    BallPerson[] passengers;

    public Transform[] trackers;
    public event System.Action<BallPerson> BallRemoved;
    public event System.Action<BallPerson> BallAdded;

    void Awake() {
        passengers = new BallPerson[trackers.Length];
    }

    void Start() {
        rb = GetComponent<Rigidbody>();
        for(int i=0;i<passengers.Length;i++) {
            BallPerson p = passengers[i];
            if(p != null) {
                p.freeze = true;
                p.rb.gameObject.layer = LayerMask.NameToLayer("BallIgnoreSpecialItem");
                p.playAnimation("Sitting");
            }
        }
    }
    public Transform GetFreeSeat() {
        int temp;
        return GetFreeSeat(out temp);
    }

    public Transform GetFreeSeat(out int i) {
        int index = 0;
        // A List built from a zero-filled array already has passengers.Length entries, which lets
        // the indexer assign to them.
        List<int> die = new List<int>(new int[passengers.Length]);
        for(index = 0; index < passengers.Length; index++) {
            die[index] = index;
        }
        int[] rolledDice = new int[passengers.Length];
        index = 0;
        // Draws indices without replacement to build a random order. With three seats, drawing 1,
        // then 2, then 0 gives rolledDice [1,2,0]. The scan below returns the first empty seat in
        // that order, so each free seat is equally likely.
        while(die.Count > 0) {
            int j = Random.Range(0, die.Count);
            rolledDice[index++] = die[j];
            die.RemoveAt(j);
        }

        for(index=0;index<rolledDice.Length;index++) {
            int seatIndex = rolledDice[index];
            if(passengers[seatIndex] == null) {
                i = seatIndex;
                return trackers[seatIndex];
            }
        }
        // Reached when every seat is taken or there are no trackers.
        i = -1;
        return null;
    }

    public bool AddBenchPasseneger(BallPerson ball, Transform seat, int q = -1) {
        if(seat == null) {
            // Only a null seat triggers the lookup. A caller that passes a seat must also pass its
            // index q, because the movement below targets trackers[q].
            seat = GetFreeSeat(out q);
        }
        if(q == -1 || seat == null) {
            return false;
        }
        // The seat is claimed before the walk starts, so a later GetFreeSeat skips it while the
        // ball is still travelling; BallAdded fires only after the pin step.
        passengers[q] = ball;
        ball.lookAtThis = transform;
        ball.ballActions

            .WalkTo(ball, trackers[q].transform.position, 12, 6)
            .JumpTo(ball, trackers[q].transform.position, 0.7f)
            .PlayAnimation(KEY.Sitting)
            .PinTo(ball, trackers[q].transform)
            .CallFunction(ball, (bp) => {

            if(BallAdded != null) {
                BallAdded(ball);
            }
        }, 0);
        return true;
    }

    public bool RemoveBenchPassengerCalmly(BallPerson ball) {
        for(int i=0;i<passengers.Length;i++) {
            BallPerson p = passengers[i];
            if(p != null) {
                if(p == ball) {
                    p.RemovePin();
                    p.freeze = false;
                    p.rb.isKinematic = false;
                    // Direction from the bench centre, flattened to the ground plane. A ball at
                    // offset (3, y, 4) gets (0.6, 0, 0.8), and its target lies 8 units further
                    // out, moved by (4.8, 0, 6.4).
                    Vector3 dist =  p.GetPosition() - transform.position;
                    dist.y = 0;
                    dist.Normalize();

                    Vector3 moveTo = p.GetPosition() + dist * 8;
                    p.ballActions
                        .PlayAnimation(KEY.Standing)
                        .JumpTo(p, moveTo, 0.4f, false)
                        .CallFunction(p, (bp) => {
                            if(BallRemoved != null) {
                                BallRemoved(bp);
                            }
                        }, 0);
                    p.lookAtThis = null;
                    // The seat frees immediately, while BallRemoved waits for the jump to finish.
                    passengers[i] = null;
                    return true;
                }
            }
        }
        return false;
    }

    public void RemoveBenchPassenger() {
        BallPerson ball = null;
        // Ejects the lowest-index occupied seat, not a chosen ball.
        for(int i=0;i<passengers.Length;i++) {
            if(passengers[i] != null) {
                ball = passengers[i];
                passengers[i] = null;
                break;
            }
        }

        if(ball != null) {
            ball.freeze = false;
            ball.rb.gameObject.layer = LayerMask.NameToLayer("Ball");
            ball.rb.AddForce(Random.Range(-1000f, 1000f), 1000, 4000);
            ball.lookAtThis = null;
            ball.attemptKnockOver(1);

            for(int i=0;i<passengers.Length;i++) {
                BallPerson p = passengers[i];
                if(p != null) {
                    p.playFaceAnimation("Scared");
                }
            }
            if(BallRemoved != null) {
                BallRemoved(ball);
            }
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if(collision.gameObject.CompareTag("Sphere")) {
            BallPerson p = collision.transform.gameObject.GetComponent<BallPersonSphere>().ballPerson;
            if(!p.isStanding() && p.speed > 10) {
                RemoveBenchPassenger();
            }
        }
    }
}
