/*
 * Drives a ball through a small state machine: it finds the nearest farm field, walks to it
 * (through an unsmashed gate when one qualifies), hides inside it, and later rolls out to search
 * again. setState runs each state's entry actions once. Update polls the current state every frame
 * to pick the next transition. AddToFarmField and RemoveFromFarmField move the ball into and out
 * of the hidden, frozen InField state. targetFarmField and targetGate are shared between setState
 * and Update, so the gate search in setState needs targetFarmField set first.
 */
using UnityEngine;
using Steamworks;
using Rugs;

public class BallBehaviourFieldBeast : BallBehaviour
{
    enum States { InField, LeavingField, LookingForField, WalkingToField, DoingOtherStuff }

    /// <summary>
    /// Defaults to InField, the first enum value, so the LookingForField request in Awake is a real
    /// change and gets past setState's same-state check.
    /// </summary>
    States beastState;
    float timeInState;

    public FarmField myFarmField;

    FarmField targetFarmField;
    FarmGate targetGate;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        setState(States.LookingForField);
    }

    void setState(States _state)
    {
        // Asking for the current state again does nothing: entry actions such as the gate search
        // do not rerun, and timeInState is not reset.
        if (_state == beastState) { return; }
        beastState = _state;
        timeInState = 0;
        switch (_state)
        {
            case States.InField:
                targetGate = null;
                ballPerson.playAnimation("Hide");
                // LeavingField undoes the freeze and the layer change together.
                ballPerson.freeze = true;
                ballPerson.MoveToLayer(KEY.LAYER_IGNORE_BALL);
                break;
            case States.LeavingField:
                ballPerson.playAnimation("Roll");
                ballPerson.freeze = false;
                ballPerson.MoveToLayer(KEY.LAYER_BALL);
                break;
            case States.WalkingToField:
                if (FarmGate.farmGates != null)
                {
                    for (int i = 0; i < FarmGate.farmGates.Count; i++)
                    {
                        FarmGate t = FarmGate.farmGates[i];
                        // Each unsmashed gate that passes the IsACloserThanB test against the
                        // field's closest point is assigned in turn, so the last qualifying gate
                        // in list order is kept. Update sets targetFarmField just before entering
                        // this state.
                        if (!t.smashed && Rugs.RugsUtilities.IsACloserThanB(t.transform.position, targetFarmField.GetClosestPoint(ballPerson.GetPosition()), ballPerson.GetPosition()))
                        {
                            targetGate = t;
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    public override void Start()
    {
        BallBehaviourCritter bc = ballPerson.GetBehaviourByType<BallBehaviourCritter>();
        bc.Enabled = false;
    }





    public override bool Update()
    {
        switch (beastState)
        {
            case States.InField:
                break;
            case States.LeavingField:
                // The ball only starts a new search once it has settled into standing after the
                // roll out.
                if (ballPerson.isStanding())
                {
                    setState(States.LookingForField);
                }
                break;
            case States.LookingForField:
                if (FarmField.farmFields.Count > 0)
                {
                    targetFarmField = GetClosestField();
                    setState(States.WalkingToField);
                }
                break;
            case States.WalkingToField:
                // If the field disappears or completes while the ball is approaching it, the ball
                // goes back to searching for another field.
                if (targetFarmField == null || targetFarmField.completed == true)
                {
                    setState(States.LookingForField);
                }
                else
                {
                    if (ballPerson.isStanding())
                    {
                        if (targetGate != null)
                        {
                            // The walk order is reissued on every standing frame. Once the gate
                            // reports smashed it is dropped, and from the next frame the ball
                            // heads straight for the field.
                            ballPerson.SetWalkTowards(targetGate.transform.position, 30f, .5f);
                            if (targetGate.smashed)
                            {
                                targetGate = null;
                            }
                        }
                        else
                        {
                            Vector3 ft = targetFarmField.GetClosestPoint(ballPerson.GetPosition());
                            ballPerson.SetWalkTowards(ft, 30f, 0.5f);
                        }
                    }

                }
                break;
            case States.DoingOtherStuff:
                break;
        }
        return false;
    }


    FarmField GetClosestField()
    {
        FarmField target = null;
        // This is the starting value for the squared XZ distance. A field whose closest point is
        // 1000 units or more away (1,000,000 squared) is never picked, and if every field is that
        // far the result is null.
        float c = 1000000.0f;
        for (int i = 0; i < FarmField.farmFields.Count; i++)
        {
            FarmField ff = FarmField.farmFields[i];
            Vector3 ft = ff.GetClosestPoint(ballPerson.GetPosition());
            float d = RugsUtilities.Vector3XZSqrDistance(ft, ballPerson.GetPosition());
            if (d < c)
            {
                c = d;
                target = ff;
            }
        }
        return target;
    }

    public void AddToFarmField(FarmField ff)
    {
        myFarmField = ff;
        setState(States.InField);
    }

    public void RemoveFromFarmField()
    {
        myFarmField = null;
        setState(States.LeavingField);
    }

    // --------------------------------- GANE NOTIFICATIONS


    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {

        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_aimingAt == ballPerson && ballPerson.isStanding())
        {

        }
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
