using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Behaviour for a ball person that operates a bumper car.
/// </summary>
public class BallBehaviourBumperCarOperator : BallBehaviour, ICarControllerController
{
	public BumperCarOperatorState State; //the current state of the ball person behaviour
	public float StateDuration = 10.0f; //the duration of the ride on state
	private float t; //timer

	BumperCarController[] allBumperCars; //array containing all bumpercars in the scene
	BumperCarController currentBumperCar; //the bumper car currently being used

	const float WalkDistance = 60.0f; //the distance to walk towards the bumper car
	const float JumpDistance = 20.0f; //the distance to jump onto the bumper car
	const float SteerAmount = 0.5f; //the magnitude of the steering inputs that the ball person will use to control the bumper car
	const float SteerOffsetCheckFactor = 0.5f; //the distance from the ball person on which to check whether to right or left

	CarDropOffArea dropOffArea; //the area on the map in which the ball person will exit the car
	float distanceToTarget; //the distance between the car and the drop off area

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

		State = BumperCarOperatorState.Idle;
		dropOffArea = GameObject.FindObjectOfType<CarDropOffArea>();
    }

    public override void Start()
    {
		allBumperCars = GameObject.FindObjectsOfType<BumperCarController>();
		runUpdateDuringFreeze = true;
    }

    public override bool Update()
	{
		t += Time.deltaTime;
		
		if (State == BumperCarOperatorState.Riding) //if the ball person is riding on a bumper car
		{
			//check the distance to the target and then either stop when the car reaches the exit, or when the duration ends
			if (distanceToTarget < dropOffArea.Radius)
			{
				currentBumperCar.RemoveDriver(currentBumperCar.Body.velocity.magnitude * (currentBumperCar.transform.forward + Vector3.up) * currentBumperCar.EjectBallForceMultiplier);
				currentBumperCar.StopCar();
				StopRiding();
			}
			else if (t > StateDuration)
				StopRiding();
		}
		else if (State == BumperCarOperatorState.Idle)
		{
			float minDist = float.MaxValue;
			BumperCarController closestCar = null;

			//loop through every bumper car in the scene to determine the one closes to the ball person
			for (int i = 0; i < allBumperCars.Length; i++)
			{
				var bc = allBumperCars[i];
				float dist = Vector3.Distance(bc.transform.position, ballPerson.GetPosition());
				if (bc != currentBumperCar && (dist < WalkDistance || bc.Driver == null))
				{
					float distToDropArea = (bc.transform.position - dropOffArea.transform.position).magnitude;

					if (distToDropArea > dropOffArea.Radius * 2 && dist < minDist)
					{
						minDist = dist;
						closestCar = bc;
					}
				}
			}

			if (closestCar != null)
			{
				if (minDist < JumpDistance) //if the ball person is close to the car, jump on and start riding
				{
					State = BumperCarOperatorState.Riding;
					t = 0;
					ballPerson.currentWalkSpeed = 0;
					Debug.Log("jump to car");
					ballPerson.ballActions.MoveToLayer(ballPerson, KEY.LAYER_FLOOR_ONLY)
						.JumpTo(ballPerson, closestCar.RideOnPin.position, 0.3f, true, true)
						.PinTo(ballPerson, closestCar.RideOnPin, Vector3.zero, false);
					currentBumperCar = closestCar;
					closestCar.SetController(this);
				}
				else //otherwise walk towards the car
				{
					ballPerson.SetWalkTowards(closestCar.transform, 18);
				}
			}
			else ballPerson.currentWalkSpeed = 0;
		}

        return false;
    }

	/// <summary>
	/// Stop riding the current car
	/// </summary>
	private void StopRiding()
	{
		Debug.Log("stop riding");
		State = BumperCarOperatorState.Idle;
		ballPerson.RemovePin();
		ballPerson.MoveToLayer(KEY.LAYER_DEFAULT);
		t = 0;
		currentBumperCar.ClearController(this);
	}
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

	//get steering input for ICarControllerController implementation
    public void GetInput(out float steer, out bool drift)
    {
		Vector3 directionToTarget = dropOffArea.transform.position - currentBumperCar.transform.position; //vector from the car to the target
		distanceToTarget = directionToTarget.magnitude;
		Vector3 directionOffsetRight = currentBumperCar.transform.forward + currentBumperCar.transform.right * SteerOffsetCheckFactor;
		Vector3 directionOffsetLeft = currentBumperCar.transform.forward - currentBumperCar.transform.right * SteerOffsetCheckFactor;
		float dotRight = Vector3.Dot(directionToTarget, directionOffsetRight);
		float dotLeft = Vector3.Dot(directionToTarget, directionOffsetLeft);
		if (dotRight < dotLeft)
			steer = -SteerAmount;
		else steer = SteerAmount;
		drift = false;
    }
}
