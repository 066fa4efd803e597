/*
 * A revolving door that acts as a ball respawn point. A ball entering the pocket triggers is
 * frozen, hidden and made to respawn here. TriggerRespawn then waits 1.5 s and ThrowBallOut fires
 * the ball out from SpawnPoint while the door gets a spin torque. A lying ball that hits the door
 * fast enough makes it spin with effects. The door's spin decays once nothing has touched it for 5
 * s.
 */
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class RevolvingDoor : BallRespawnPoint
{
    internal BallPerson spunBall;

    public Transform SpawnPoint;
    public float MinVelocity = 10;
    public float FastSpinDuration = 3;
    public float ThrowForce = 30;
    public float SpinDownDuration = 5;
    public ParticleSystem particles;
    public bool isPocket = true;
    public Transform FireTarget;

    Collider[] doorColliders;
    AudioSource audioSource;
    public ColliderWithDelegates pocketTriggers;
    Rigidbody rb;
    float timeSinceHit;

    /// <summary>
    /// Set to 0 by SpinUp; nothing shown here reads it.
    /// </summary>
    float timeInState = 100;

    void Awake()
    {
       doorColliders = GetComponentsInChildren<Collider>();
       audioSource = GetComponent<AudioSource>();
       clearAfterUse = false;
       timeSinceHit = 0;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        clearAfterUse = false;
        pocketTriggers.OnTriggerEnterDelegate += OnDeligateTriggerEnter;

        LevelController.instance.OnBallEvent += Instance_OnBallEvent;
    }

    void OnDeligateTriggerEnter(Collider collider)
    {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);

        // Ignores the first second after level load, so balls that start inside the pocket are not
        // potted.
        if (ballPerson != null && Time.timeSinceLevelLoad>1)
        {
            Pot(ballPerson);
            timeSinceHit = 0;
        }
    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);

        // Only a ball that is not standing and moves at MinVelocity or faster (10 by default)
        // spins the door, and only while no ball is held.
        if (spunBall == null && ball != null && !ball.isStanding())
        {
            if (ball.rb.velocity.magnitude >= MinVelocity)
            {
                SpinUp(ball);
            }
        }
        // This reset comes after SpinUp, so SpinUp's 0.5 s check still sees the time since the
        // previous hit.
        timeSinceHit = 0;
    }


    void Pot(BallPerson ball)
    {
        ball.freeze = true;
        ball.Hide(false, true);
        ball.ignoreFocus = true;
        ball.SetNewSpawnPoint(this);
        ball.BallPottedStart();
    }

    void SpinUp(BallPerson ball, bool forceSpitOut = false)
    {
        timeInState = 0;

        // After a gap of more than 0.5 s, the ball gets back the velocity it had before the impact
        // and the door's own spin is stopped. Quick repeated hits leave both as they are.
        if (timeSinceHit > 0.5f)
        {
            ball.rb.velocity = ball.velocityLastUpdate;
            rb.angularVelocity = Vector3.zero;
        }
        CameraManager.instance.AddFocusItem(gameObject);
        particles.Play();

        SFXController.Play("CITY_REVOLVING_DOOR_SPIN", audioSource);
        timeSinceHit = 0;
    }

    void ThrowBallOut()
    {
        if (spunBall != null)
        {
            spunBall.Show(false);
            // Fires along the door's -right axis by default, or from SpawnPoint toward FireTarget
            // when one is set.
            Vector3 dir = transform.right * -1;

            if (FireTarget != null)
            {
                dir = (FireTarget.transform.position - SpawnPoint.position).normalized;
            }

            spunBall.rb.AddForce(dir * ThrowForce, ForceMode.Impulse);
            spunBall.rb.position = SpawnPoint.position;
            spunBall.ignoreFocus = false;
            spunBall.freeze = false;
            spunBall.KnockOver();
            spunBall = null;
            // Clears the held ball, straightens the door, then spins it with a fresh downward
            // torque of 1000.
            transform.rotation = Quaternion.identity;
        }

        CameraManager.instance.RemoveFocusItem(gameObject);

        particles.Play();
        rb.angularVelocity = Vector3.zero;
        rb.AddTorque(Vector3.down * 1000);
    }

    void FixedUpdate()
    {
        timeSinceHit += Time.deltaTime;
        // Inside FixedUpdate, Time.deltaTime is the fixed step. After 5 s without a hit, spin
        // drops 4% per step, so after 25 steps 0.96^25 leaves about 36%.
        if (timeSinceHit>5)
        {
            rb.angularVelocity *= 0.96f;
        }
    }

    public override bool TriggerRespawn(BallPerson ballPerson)
    {
        // Returning true for a ball over a hole skips this door's sequence. Otherwise the door
        // runs the respawn itself and returns false.
        if (ballPerson.isOverHole())
        {
            return true;
        }

        StartCoroutine(RespawnSequence(ballPerson));
        return false;
    }


    IEnumerator RespawnSequence(BallPerson ballPerson)
    {
        yield return new WaitForSeconds(1.5f);

        // Physics is reset and the ball is set as spunBall so that ThrowBallOut releases it.
        ballPerson.HoldRoll = false;
        ballPerson.rb.isKinematic = false;
        ballPerson.rb.velocity = Vector3.zero;
            ballPerson.rb.angularVelocity = Vector3.zero;
        spunBall = ballPerson;
        ThrowBallOut();

        // Places the sock-jump effect 3 units along -x from the spawn point, turned 90 degrees
        // about z.
        SockPocketJump sock = SockPocketJump.CreateSockJump(SpawnPoint.position + Vector3.left * 3);
        sock.transform.eulerAngles = Vector3.forward * 90;
    }

    private void Instance_OnBallEvent(BallEventType ballEvent, BallPerson ball)
    {
        if (ballEvent == BallEventType.Pot)
        {
            // Shows a count callout at SpawnPoint only for potted balls whose x is greater than
            // the door's x.
            if (ball.GetX() > transform.position.x)
            {
                GameObject callOut = CalloutController.CreateNewCallOut(SpawnPoint.position, ball.GetBallColour(), CalloutController.CallOutType.count);
                callOut.transform.eulerAngles = Vector3.forward * 90.0f;
            }
        }
    }
}
