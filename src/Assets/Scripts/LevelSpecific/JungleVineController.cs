using UnityEngine;

public class JungleVineController : MonoBehaviour
{


    //Gameobjects attached to the vine that determine vine length
    public GameObject startObj;
    public GameObject kneeObj;
    public GameObject endObj;

    //Object at the end of the vine which swinging balls catch hold of
    public GameObject knotObj;

    //Where to align the visual vines.
    public Transform startOfDisplayVine;

    //What is considered 'up' for the visual vines.
    public Vector3 worldUp;

    //Visual representation of the vine
    private LineRenderer lineRenderer;

    //How many sections to divide the vines into.  Increasing this gives a smoother appearance but gets more expensive.
    public int sectionCount;

    //Physics joints created when a ball attempts to swing on the vine.  Needed because the ball must never move the start obj.
    private FixedJoint hingeJoint;
    private HingeJoint hingeJointEnd;
    private HingeJoint hingeJointKnee;

    //How long a vine has been swung on or since the last swing.
    private float timeInBind;
    private float timeSinceBind;


    //Extra height to the start point of the visual vine.
    public float additionalVineHeight;
    private float additionalVineRegular;


    //Due to the vagaries of the physics the objects are joined to aren't always at the resting point calculated from regular vine length.  We store how much is missing and add it on, to produce consistent behaviour and remove any problems with the vine being too small to go under objects, leaving swingers stranded.
    private float additionalVine;
    public float additionalVineLength = 7;

    //When a swinging ball is attached the length of the vine changes to accomodate it's weight, this holds the new length.
    public float additionalVineLengthWithBall = 1.5f;

    //Lerping value for vine adjustment to the ball swinging on it
    private float additionalVineTarget;
    private float additionalVineCurrent;


    //Power of additional muscle the player adds when swinging.
    public float swingAdjustment = 300;
    private bool fireHardValue;

    //Sphere collider at the end of the vine that swinging balls are allowed to hit if they're flying in the air.
    private SphereCollider sphereCollider;
    private float sphereColliderStartSize;

    //Prefix for the sound events played when grabbing and releasing the vine.
	public string SoundEventName;

    //Swinging ball.
    private BallPerson grabbedBall;

    //Sprite for the knot.
    private SpriteRenderer knotSprite;

    //Rigid bodies attached to the objects at the end of vine and between knee and start.
    private Rigidbody rbEnd;
    private Rigidbody rbKnee;

    //Did the end of the vines enter inside an obstacle at any point.
    private bool inside;

    //The scale of the knot at the end of the vine, when it's present.
    private Vector3 knotScale;

    //Temporary storage for vine positions.  No new Vector3s created every frame.
    private Vector3 tve;
    private Vector3 tvk;
    private Vector3 tvs;

    //Temporary storage for calculations in update.
    private float kneeToStartLength;
    private float endToKneeLength;
    private Vector3 deadKnotScale;

    void Start()
    {
        //Setup usual stuff.
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.SetVertexCount(sectionCount);

        timeInBind = 0f;
        // Starting at the threshold means grabs are allowed once the first Update has added any
        // time, because OnTriggerEnter needs more than 2.
        timeSinceBind = 2f;

        sphereCollider = GetComponent<SphereCollider>();
        sphereColliderStartSize = sphereCollider.radius;

        //Initialise the additional vine values.
        additionalVineTarget = additionalVineCurrent = additionalVineRegular = additionalVine = additionalVineLength;

        rbEnd = endObj.GetComponent<Rigidbody>();
        rbKnee = kneeObj.GetComponent<Rigidbody>();


        //Treat the vine end as inside an obstacle until it leaves one.
        inside = true;

        //The knot is optional
        if (knotObj != null)
        {
            knotSprite = knotObj.GetComponent<SpriteRenderer>();
            knotSprite.enabled = false;
            knotScale = knotObj.transform.localScale;
            deadKnotScale = knotScale;
            // A zero x scale hides the knot, and release tweens back to this.
            deadKnotScale.x = 0;
            knotSprite.transform.localScale = deadKnotScale;

        }


        kneeToStartLength = kneeObj.transform.localPosition.y;
        endToKneeLength = endObj.transform.localPosition.y - kneeToStartLength;

    }


    void FixedUpdate()
    {
        //Handle ball swing mechanics.
        if (grabbedBall != null && grabbedBall.playerControlled)
        {
            //Apply forces based on controller movements.
            if (grabbedBall.whiteBallController.player.Input.GetWalk().sqrMagnitude > 0.04f)
            {
                grabbedBall.rb.AddForce(grabbedBall.whiteBallController.player.Input.GetWalkX() * swingAdjustment, 0, grabbedBall.whiteBallController.player.Input.GetWalkY() * swingAdjustment);
            }


            //Detect requested release.
            if (grabbedBall.whiteBallController.player.Input.GetJump() || (grabbedBall.whiteBallController.player.Input.GetFireHard() && !fireHardValue))
            {
                Release(1, true);
            }
            else
            {
                fireHardValue = grabbedBall.whiteBallController.player.Input.GetFireHard();
            }

        }
    }

    void Update()
    {

        //Lerp vine length.
        additionalVineCurrent = Mathf.Lerp(additionalVineCurrent, additionalVineTarget, Time.deltaTime * 5);

        //Put down the vine visual representation.
        float k = 0;
        // sectionCount must be at least 1.
        float s = 1f / sectionCount;
        int i = 0;

        //Start and knee points of the curve.
        tvs = startObj.transform.position + Vector3.up * additionalVineHeight;
        tvk = kneeObj.transform.position;

        //For the end vine we increase the vine length using additionalVinesCurrent.
        tve = endObj.transform.position - tvk;
        float tveMag = tve.magnitude;
        // Lengthens the knee-to-end segment by additionalVineCurrent along its own direction, e.g.
        // a 3 unit segment with 7 extra becomes 10 units long.
        tve *= (tveMag + additionalVineCurrent) / tveMag;

        tve += kneeObj.transform.position;

        //Place the points along a curve through start, knee and end.
        while (k < 0.99f)
        {
            // Nested lerps give a quadratic curve with the knee as control point; at k = 0.5 the
            // point is a quarter of start, half of knee and a quarter of end.
            lineRenderer.SetPosition(i, Vector3.Lerp(Vector3.Lerp(tvs, tvk, k), Vector3.Lerp(tvk, tve, k), k));
            ++i;
            k += s;
        }

        //Ensure the last point sits at the lengthened end of the vine.
        lineRenderer.SetPosition(sectionCount - 1, tve);

        //Keep the knot at the end of the vine
        if (knotObj != null)
        {
            knotObj.transform.position = endObj.transform.position; 
        }

        //Increment figures needed to know when to release.
        if (hingeJoint != null)
        {
            timeInBind += Time.deltaTime;

            // Reads as (over 4 seconds and inside) or over 6 seconds, so a swing never lasts much
            // beyond 6 seconds.
            if (timeInBind > 4f && inside || timeInBind > 6f)
            {
                Release(1.5f, false);
            }

        }
        else
        {
            timeSinceBind += Time.deltaTime;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("VineEnd"))
        {
            inside = false;
        }
    }

    private void Release(float velocityMultiplier = 1.5f, bool force = false)
    {
        if (hingeJoint != null)
        {
            // Unforced releases are ignored during the first second of a swing, so touching a
            // VineEnd straight after grabbing does not drop the ball.
            if (force || timeInBind > 1f)
            {
                if (grabbedBall.playerControlled)
                {
                    Rugs.SFXController.Play(SoundEventName + "_ROPE_RELEASE_PLAYER", grabbedBall.audioSource, -1f, -1f);
                }
                else
                {
                    Rugs.SFXController.Play(SoundEventName + "_ROPE_RELEASE_NON_PLAYER", grabbedBall.audioSource, -1f, -1f);
                }

                Destroy(hingeJoint);
                // Clearing the joint is what lets OnTriggerEnter accept a new grab and stops the
                // swing timer.
                hingeJoint = null;

                sphereCollider.radius = sphereColliderStartSize;

                grabbedBall.ControlPhysics = true;
                // Player releases keep the swing speed, while timed and obstacle releases boost it
                // by 1.5.
                grabbedBall.rb.velocity *= velocityMultiplier;
                grabbedBall.HoldRollForXSeconds(0.02f);
                // Unsubscribed before the reference is cleared, so a Release trigger hit later by
                // this ball no longer affects the vine.
                grabbedBall.OnDelegateTriggerEnter -= OnBallTriggerEnter;
                grabbedBall = null;

                additionalVineTarget = additionalVineRegular;

                //Reset physics properties.
                rbEnd.mass = 0.3f;
                rbEnd.drag = 0.98f;
                rbKnee.mass = 1;
                rbKnee.drag = 0.999f;
                

                //The knot is optional
                if (knotObj != null)
                {
                    iTween.ScaleTo(knotObj, deadKnotScale, 0.5f);
                }

            }
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Sphere") && hingeJoint == null && timeSinceBind > 2f)
        {
            grabbedBall = other.GetComponent<BallPersonSphere>().ballPerson;

            //Handle non swinger collisions.
            if (grabbedBall.isStanding() || grabbedBall.rb.velocity.sqrMagnitude < 20f * 20f)
            {
                rbEnd.AddForce(grabbedBall.rb.velocity * 20);
                grabbedBall = null;
                return;
            }


            //Knock the swinger over so it rolls on the vine.
            grabbedBall.attemptKnockOver(100f, true);


            //Hold and sync ball rigidbody to vine end point.
            grabbedBall.HoldRoll = true;
            // With the automatic anchor off and the connected anchor at zero, the ball's origin is
            // pinned to the end object, so it is moved there before the joint is made.
            grabbedBall.rb.transform.position = endObj.transform.position;
            grabbedBall.ControlPhysics = false;

            grabbedBall.OnDelegateTriggerEnter += OnBallTriggerEnter;

            //Create the joint to swing on.
            hingeJoint = endObj.gameObject.AddComponent<FixedJoint>();
            hingeJoint.autoConfigureConnectedAnchor = false;
            hingeJoint.connectedAnchor = Vector3.zero;
            hingeJoint.connectedBody = other.GetComponent<Rigidbody>();

            //Reset timers.
            timeInBind = 0f;
            // timeSinceBind restarts here, giving a 2 second wait after each swing before the vine
            // can be grabbed again.
            timeSinceBind = 0f;

            //Make sphere collider bigger so balls that fly into the swinging ball don't get knocked off.
            sphereCollider.radius *= 4;


            //Set additional vine value and lerp to it
            additionalVineTarget = additionalVineLengthWithBall;

            //Make ball swing like a pendulum.
            rbEnd.drag = 0.001f;
            rbKnee.mass = 0.1f;
            rbKnee.drag = 0.002f;


            if (grabbedBall.playerControlled)
            {
                fireHardValue = grabbedBall.whiteBallController.player.Input.GetFireHard();
                Rugs.SFXController.Play(SoundEventName + "_ROPE_GRABBED_PLAYER", grabbedBall.audioSource, -1f, -1f);
            }
            else
            {
                Rugs.SFXController.Play(SoundEventName + "_ROPE_GRABBED_NON_PLAYER", grabbedBall.audioSource, -1f, -1f);
            }


            //The knot is optional
            if (knotObj != null)
            {
                knotSprite.enabled = true;
                iTween.ScaleTo(knotObj, knotScale, 0.8f);
            }
        }
        else if (other.CompareTag("VineEnd"))
        {
            inside = true;
            Release(1.5f, false);
        }
    }

    public void OnBallTriggerEnter(Collider other)
    {
        if (other.CompareTag("Release"))
        {
            Release(1, true);
        }
    }

}
