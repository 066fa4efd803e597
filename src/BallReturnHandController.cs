/*
 * Slides a hand along X to follow and then grab the first white ball. Trigger events from that
 * ball choose the mode: the hover collider makes the hand follow with looser easing, and the grab
 * collider removes player control and pulls the hand into place with tighter easing. FixedUpdate
 * applies the elastic easer to the hand's X every step and retargets it to the ball's X minus
 * grabOffsetX. HideWhiteBall hides the ball and loads the credits scene.
 */
using UnityEngine;
using Rugs;

public class BallReturnHandController : MonoBehaviour {

    public GameObject handObject;
    Animator anim;

    public Collider triggerHoverCollider;
    public Collider triggerGrabCollider;
    bool moveIntoGrabPosition;

    Vector3 tv;

    bool followWhiteBall = false;

    float timeMovingIntoPosition = 0;

    public float grabOffsetX = 10;

    public RugsElasticEaserFloat positionEaser;

    // Use this for initialization
    void Start () {

        anim = GetComponent<Animator>();
        BallPerson.WhiteBall1.OnDelegateTriggerEnter += WhiteBallTriggerEnter;
        BallPerson.WhiteBall1.OnDelegateTriggerExit += WhiteBallTriggerExit;

        moveIntoGrabPosition = false;
        followWhiteBall = false;
        timeMovingIntoPosition = 0;
    }

    void WhiteBallTriggerEnter(Collider col)
    {
        if (col == triggerHoverCollider)
        {
            anim.SetBool("Hover", true);
            followWhiteBall = true;
        }
        else if (col == triggerGrabCollider)
        {
            // Stops input and walking so the ball holds still while the hand moves in.
            BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;
            BallPerson.WhiteBall1.currentWalkSpeed = 0;

            BallPerson.WhiteBall1.playFaceAnimation("Happy");

            anim.SetBool("Hover", true);
            moveIntoGrabPosition = true;
        }
    }

    void WhiteBallTriggerExit(Collider col)
    {
        if (col == triggerHoverCollider)
        {
            anim.SetBool("Hover", false);
            followWhiteBall = false;
        }
    }

    void FixedUpdate()
    {
        positionEaser.Update();
        tv = handObject.transform.position;
        tv.x = positionEaser.current;
        handObject.transform.position = tv;

        // Grabbing takes priority over following once the grab collider has been reached.
        if (moveIntoGrabPosition)
        {
            tv = handObject.transform.position;
            tv.x = BallPerson.WhiteBall1.GetX() - grabOffsetX;
            positionEaser.target = tv.x;
            positionEaser.dampening = 0.84f;

            positionEaser.v1 = 0.05f;

            // The grab plays after more than 2 s, accumulated, within 1 unit of the grab point;
            // leaving that range pauses the timer but does not reset it.
            if (Mathf.Abs(handObject.transform.position.x - BallPerson.WhiteBall1.GetX() + grabOffsetX) < 1f)
            {
                timeMovingIntoPosition += Time.deltaTime;

                if (timeMovingIntoPosition > 2f)
                {
                    anim.Play("Grab");

                    moveIntoGrabPosition = false;
                    followWhiteBall = false;
                }
            }
        }
        else if (followWhiteBall)
        {
            positionEaser.dampening = 0.78f;
            positionEaser.v1 = 0.01f;

            tv = handObject.transform.position;
            tv.x = BallPerson.WhiteBall1.GetX() - grabOffsetX;
            positionEaser.target = tv.x;
        }
    }

    public void HideWhiteBall()
    {
        BallPerson.WhiteBall1.Hide(false, true);

        GameController.LoadScene("level_underground_credits", 2f);
    }
}
