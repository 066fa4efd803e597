/*
 * Scores ski gates as the white ball runs down the slope toward lower z. Each gate registers in a
 * static list used for counting failures, resetting and finding the next gate. Start takes the
 * gate's x span from its first two children, and Update marks success or fail when the ball
 * crosses the gate's z. After every result, the failed count is pushed to the ski race controller.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class SkiGate : MonoBehaviour
{
    bool whiteBallPassed = false;

    Animator anim;

    float leftX;
    float rightX;

    Transform child1;
    Transform child2;

    enum GateStates
    {
        idle,
        success,
        fail
    }

    GateStates gateState = GateStates.idle;

    void Awake()
    {
        // The first gate creates the list, and the list is dropped when the last gate is
        // destroyed.
        if(gates == null)
        {
            gates = new List<SkiGate>();
        }
        gates.Add(this);

        anim = GetComponent<Animator>();
    }
    void OnDestroy()
    {
        gates.Remove(this);
        if(gates.Count == 0)
        {
            gates = null;
        }
    }

    static List<SkiGate> gates = null;

    internal static int UpdateFailedGateCount()
    {
        int errorCount = 0;
        if (gates != null)
        {
            for (int i = 0; i < gates.Count; ++i)
            {
                if (gates[i].gateState == GateStates.fail)
                {
                    errorCount++;
                }
            }
        }

        // The count is written into the race controller as well as returned.
        LevelSkiRaceController.Instance.errorCount = errorCount;
        return errorCount;
    }

    public static void ResetAllGates()
    {
        if (gates != null)
        {
            for (int i = 0; i < gates.Count; ++i)
            {
                gates[i].Reset();
            }

        }
    }


    void Start()
    {

        whiteBallPassed = false;

        child1 = this.transform.GetChild(0);
        child2 = this.transform.GetChild(1);

        leftX = Mathf.Min(child1.position.x, child2.position.x);
        rightX = Mathf.Max(child1.position.x, child2.position.x);
    }

    void GateFail()
    {
        SFXController.Play("SKI_GATE_MISS", BallPerson.WhiteBall1.audioSource);
        // Animator state 0 is idle, 1 is success and 2 is fail, matching GateStates.
        anim.SetInteger("state", 2);
        gateState = GateStates.fail;

        UpdateFailedGateCount();
    }
    void GateSuccess()
    {
        SFXController.Play("SKI_GATE_SUCCESS", BallPerson.WhiteBall1.audioSource);
        anim.SetInteger("state", 1);
        gateState = GateStates.success;

        UpdateFailedGateCount();
    }
    void Reset()
    {
        gateState = GateStates.idle;
        anim.SetInteger("state", 0);
        whiteBallPassed = false;
    }

    public static SkiGate GetNextGateByZ(float z)
    {
        SkiGate selectedGate = null;

        float dis = 1000;

        // Picks the closest gate strictly below z and less than 1000 units away, or returns null
        // when none qualifies.
        for (int i = 0; i < gates.Count; ++i)
        {
            var g = gates[i];
            var tDis = (z - g.transform.position.z);
            if(tDis > 0 && tDis < dis)
            {
                dis = tDis;
                selectedGate = g;
            }
        } 

        return selectedGate;
    }

    void Update()
    {
        // Nothing is scored while the ball is frozen or following a poly.
        if (BallPerson.WhiteBall1.freeze || BallPerson.WhiteBall1.polyFollower.active)
        {
            return;
        }

        if (whiteBallPassed)//has past
        {

            if (gateState != GateStates.success)
            {

                // Crossing back above the gate from inside upgrades it to success. Either way the
                // gate is rearmed, so a failed gate is judged again on the next downward crossing.
                if (BallPerson.WhiteBall1.GetZ() > transform.position.z)
                {
                    //check if they kept the passage
                    if (IsWhiteBallInsideGate())
                    {
                        GateSuccess();
                    }

                    whiteBallPassed = false;
                }
            }
        }
        else//hasn't past
        {

            if (gateState != GateStates.success)
            {

                // The downward crossing decides: inside the span succeeds and outside fails. A
                // successful gate is not judged again until it is reset.
                if (BallPerson.WhiteBall1.GetZ() < transform.position.z)
                {
                    whiteBallPassed = true;

                    //check if they kept the passage
                    if (IsWhiteBallInsideGate())
                    {
                        GateSuccess();
                    }
                    else
                    {
                        GateFail();
                    }
                }
            }
        }
    }

    bool IsWhiteBallInsideGate()
    {
        var tx = BallPerson.WhiteBall1.GetX();
        // Both edges count as inside.
        return (tx >= leftX && tx <= rightX);
    }
}
