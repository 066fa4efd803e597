/*
 * Runs a scripted garage scene as a state machine: the phone rings, the black ball walks a path to
 * answer it, talks while the player gets control back, and walks back out after a car is smashed.
 * Update ticks the current state and eases the door each frame, SetState runs one-time entry
 * actions, and path-walker arrival callbacks advance the states and swing the door.
 */
using Rugs;
using UnityEngine;

public class LevelGarageManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake and cleared in OnDestroy so other scripts reach the live instance.
    /// </summary>
    public static LevelGarageManager instance = null;

    public RugsPoly blackBallPath;
    public RugsPoly blackBallPathPhone;
    private enum GarageStates { Polishing,PhoneRinging, GoingToAnswer, ChattingOnPhone, ComingOutOfOffice };

    float timeInState = 0;
    public BallHat phoneHat;

    public RugsElasticEaserFloat elasticEaseDoor;
    public Transform doorTransform;
    Vector3 doorRotation;
    public int doorPolyIndex;

    public AudioSource audioSource;

    GarageStates garageState;


    private void Awake()
    {
        instance = this;
    }

    void Start () {
        garageState = GarageStates.Polishing;
        // Cache the door's starting angles so Update only overrides the y rotation and keeps x and
        // z.
        doorRotation = doorTransform.localEulerAngles;
        elasticEaseDoor.target = 0;
        WhiteBallController.P1.disablePlayerControl = true;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    void Update () {
		switch(garageState)
        {
            case GarageStates.Polishing:
                SetState(GarageStates.PhoneRinging);
                break;
            case GarageStates.PhoneRinging:
                // The phone rings for two seconds before the black ball sets off.
                if(timeInState > 2f)
                    SetState(GarageStates.GoingToAnswer);
                
                // Cheat1 hands control back to the player early.
                if (WhiteBallController.P1.player.Input.GetCheat1())
                    WhiteBallController.P1.disablePlayerControl = false;

                break;
            case GarageStates.GoingToAnswer:
                break;
            case GarageStates.ChattingOnPhone:
                break;
            case GarageStates.ComingOutOfOffice:
                break;
        }

        // The door angle follows the eased value every frame in every state;
        // NotifyArrivedAtPolyPoint only changes the target.
        elasticEaseDoor.Update();
        doorRotation.y = elasticEaseDoor.current;
        doorTransform.localEulerAngles = doorRotation;
        timeInState += Time.deltaTime;
    }

    void SetState(GarageStates _state)
    {
        // Re-entering the current state is ignored, so entry actions and the timer reset run only
        // on a real change.
        if (garageState == _state)
            return;

        timeInState = 0;

        garageState = _state;
        switch (garageState)
        {
            case GarageStates.Polishing:
                WhiteBallController.P1.disablePlayerControl = true;
                break;

            case GarageStates.PhoneRinging:
                SFXController.Play("GARAGE_PHONE_RINGING", audioSource);
                break;
            case GarageStates.GoingToAnswer:
                // make the blackball path towards the office
                BallPerson.BlackBall.AddBallToWalkPoly(blackBallPath, 12f, 1, false, false,2);
                // Both handlers are removed again in NotifyArrivedAtPolyEnd, which then moves on
                // to ChattingOnPhone.
                BallPerson.BlackBall.polyWalker.OnDelegateArrivedAtEnd += NotifyArrivedAtPolyEnd;
                BallPerson.BlackBall.polyWalker.OnDelegateArrivedAtPoint += NotifyArrivedAtPolyPoint;
                BallPerson.BlackBall.lookInTravelDirection = true;

                break;
            case GarageStates.ChattingOnPhone:
                audioSource.Stop();
                SFXController.Play("GARAGE_PICKUP_PHONE", audioSource);
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.Jump();

                if(BallPerson.BlackBall.hat != null)
                {
                    BallPerson.BlackBall.hat.RemoveHat();
                }
                phoneHat.PutHatOnBall(BallPerson.BlackBall);
                BallPerson.BlackBall.AddBallToWalkPoly(blackBallPathPhone,5,1,false,true,3);
                BallPerson.BlackBall.playFaceAnimation("Talking");
                LetterBoxController.RemoveLetterBox();
                break;
            case GarageStates.ComingOutOfOffice:
                // Increment the door point before the walk back: with doorPolyIndex set to 3, it
                // becomes 4, so arriving at point 4 opens the door, and arriving at point 3 closes
                // it and, as 3 + 1 == 4, moves the black ball onto KEY.LAYER_BALL.
                doorPolyIndex++;
                audioSource.Stop();
                SFXController.Play("GARAGE_PHONE_END_SHOCK", audioSource);
                BallPerson.BlackBall.playFaceAnimation("Scream");
                BallPerson.BlackBall.AddBallToWalkPoly(blackBallPath, 22f, -1, true, false,2);
                // Only the point handler is subscribed here, so reaching the path end does not
                // re-enter ChattingOnPhone.
                BallPerson.BlackBall.polyWalker.OnDelegateArrivedAtPoint += NotifyArrivedAtPolyPoint;
                LevelController.instance.ActivateBlackBall(true);


                break;
        }
    }
    public void NotifyArrivedAtPolyEnd(BallPerson _bp , int _index)
    {
        BallPerson.BlackBall.polyWalker.OnDelegateArrivedAtEnd -= NotifyArrivedAtPolyEnd;
        BallPerson.BlackBall.polyWalker.OnDelegateArrivedAtPoint -= NotifyArrivedAtPolyPoint;
        SetState(GarageStates.ChattingOnPhone);        
    }

    public void NotifyArrivedAtPolyPoint(BallPerson _bp, int _index)
    {
        if (_index == doorPolyIndex)
        {
            elasticEaseDoor.target = 160;
            SFXController.Play("GARAGE_DOOR_OPEN", audioSource);

        }
        else
        {
            elasticEaseDoor.target = 0;
            SFXController.Play("GARAGE_DOOR_CLOSE", audioSource);
            if(garageState == GarageStates.ComingOutOfOffice && _index + 1 == doorPolyIndex)
            {
                BallPerson.BlackBall.MoveToLayer(KEY.LAYER_BALL);
            }
        }
    }

    public void NotifyCarSmashed()
    {
        SetState(GarageStates.ComingOutOfOffice);
    }
}
