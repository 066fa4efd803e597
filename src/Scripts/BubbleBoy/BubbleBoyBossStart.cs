/*
 * Keeps a kinematic ball sinking onto the floor until the attached EndBossDeadBall leaves its
 * start state. The first collision with a BallPerson smashes it: a sound plays, the "Hit"
 * animation runs, the crowd separator radius is set to 2 and the camera shakes. ReleaseFace hands
 * the ball's current position to the face swirler.
 */
using UnityEngine;
public class BubbleBoyBossStart : MonoBehaviour
{
    public BubbleBoyFaceSwirler faceSwirler;
    bool hit;
    Animator anim;
    CrowdSeparatorAdditionalItem csai;
    Rigidbody rb;
    SphereCollider sphereCollider;
    EndBossDeadBall deadBall;
    Vector3 tv;
    bool dropToFloor = true;
    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        sphereCollider = GetComponent<SphereCollider>();
        rb = GetComponent<Rigidbody>();
        csai = GetComponent<CrowdSeparatorAdditionalItem>();

        deadBall = GetComponent<EndBossDeadBall>();
        hit = false;

        dropToFloor = true;
    }

    public void ReleaseFace()
    {
        faceSwirler.AddFace(transform.position);
    }
    // Update is called once per frame
    void Update()
    {
        if (dropToFloor)
        {
            // Once the dead ball leaves its start state the drop stops for good, because only
            // Start sets dropToFloor back to true.
            if (deadBall.state != deadBall.startState)
            {
                dropToFloor = false;
            }
        }

        if (dropToFloor)
        {
            if (rb.isKinematic)
            {
                tv = transform.position;
                tv.y = 0;
                // The target height is radius times the x scale, so the sphere's bottom rests on y
                // = 0 (radius 0.5 at scale 4 gives y = 2); only the x scale is used.
                tv.y += sphereCollider.radius * transform.localScale.x;
                transform.position = Vector3.MoveTowards(transform.position, tv, 35 * Time.deltaTime);

            }
        }

        
    }

    public void Smash()
    {
        // The hit flag makes the smash run once, whether it comes from a collision or a direct
        // call.
        if (!hit)
        {
            Rugs.SFXController.Play("BOSS_BALL_INTRO_SMASH", BallPerson.WhiteBall1.audioSource, -1, -1, false);
            anim.Play("Hit");
            hit = true;
            csai.crowdSeparatorItem.radius = 2;
            CameraManager.Instance.ApplyScreenShake(1);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (hit)
            return;
        BallPerson wb = BallPersonHelpers.GetBallPersonFromCollision(collision);

        if (wb != null)
        {
            Smash();
        }
    }
}
