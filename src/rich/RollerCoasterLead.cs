/*
 * Moves a cart along the chain of poly-line rails held by RollerCoasterTrackManager, placing it
 * each physics step at a distance along the current rail plus trackOffset. Start follows
 * cartInfront to the front cart and sets this cart one fixed gap further back for each cart ahead.
 * Only the front cart changes speed, from its change in z and a handbrake after wrapping to rail
 * 0, and followers copy it. A cart with holdHereUntilHitRail waits until a trigger releases it
 * onto that rail.
 */
using UnityEngine;
using Rugs;

public class RollerCoasterLead : MonoBehaviour
{
    private RugsPolyLineRail currentRail;

    public int currentRailIndex;

    [HideInInspector]
    public float currentSpeed;

    private float targetSpeed = 1;

    private float distanceBetweenCarts = 11;

    private float currentRailSpeedMultiplier;

    private float distanceIntoRail;

    private float currentPercent;

    private float lastZ;

    public RollerCoasterLead cartInfront;

    private RollerCoasterLead leadCart;

    private AudioSource audioSourceLoop;

    public RugsPolyLineRail holdHereUntilHitRail;

    private BallPersonCarriage bpc;

    public Vector3 trackOffset;

    private Vector3 tv;

    private bool handBreak;

    private bool holding;

    // Use this for initialization
    void Start()
    {
        bpc = GetComponent<BallPersonCarriage>();
        audioSourceLoop = gameObject.AddComponent<AudioSource>();
        audioSourceLoop.spread = 180;
        audioSourceLoop.spatialBlend = 1;
        handBreak = false;
        lastZ = transform.position.z;
        // Ends with leadCart as the front-most cart. With two carts ahead, distanceIntoRail starts
        // at -22, so this cart trails the front by 22 units.
        for (RollerCoasterLead tempLead = cartInfront; tempLead != null; tempLead = tempLead.cartInfront)
        {
            leadCart = tempLead;
            distanceIntoRail -= distanceBetweenCarts;
        }

        if (leadCart != null)
        {
            currentRailIndex = leadCart.currentRailIndex;
        }
        else if (!holding)
        {
            SFXController.Play("ROLLER_COASTER_ROLLING", audioSourceLoop);
        }

        tv = Vector3.zero;

        if (holdHereUntilHitRail != null)
        {
            holding = true;
        }
        else
        {
            // The decrement cancels the increment in GetNextRail, so the cart starts on the rail
            // at its own index. A front cart starting at index 0 begins with the handbrake on.
            currentRailIndex--;
            GetNextRail();
        }

    }

    /// <summary>
    /// Subtracting the old length carries the overshoot onto the new rail, so 105 into a rail of
    /// length 100 becomes 5.
    /// </summary>
    public void SetPoly(RugsPolyLineRail newRail)
    {
        if (currentRail != null)
        {
            distanceIntoRail -= currentRail.smoothedLength;
        }
        currentRail = newRail;
        currentRailSpeedMultiplier = 1 / currentRail.smoothedLength;
    }

    /// <summary>
    /// Wraps to rail 0 after the last rail, and there the front cart brakes. An empty carriage
    /// seats a waiting ball person found near the cart.
    /// </summary>
    public void GetNextRail()
    {
        currentRailIndex++;
        if (currentRailIndex >= RollerCoasterTrackManager.instance.rails.Length)
        {
            currentRailIndex = 0;
        }

        if (currentRailIndex == 0 && cartInfront == null)
        {
            handBreak = true;
            SFXController.Play("ROLLER_COASTER_BREAK", bpc.audioSource);
        }
        SetPoly(RollerCoasterTrackManager.instance.rails[currentRailIndex]);

        if (bpc.resident == null)
        {
            if (RollerCosterRespawner.Instance != null && RollerCosterRespawner.Instance.awaitingRespawn.Count > 0)
            {
                BallPerson b = RollerCosterRespawner.GetBallPersonInRange(transform.position);
                if (b != null)
                {
                    b.rb.transform.position = transform.position;
                    bpc.AddResident(b);
                }
            }
        }

    }

    private void FixedUpdate()
    {
        if (holding)
        {
            return;
        }
        distanceIntoRail += currentSpeed * Time.deltaTime;
        // Only one rail is advanced per step.
        if (distanceIntoRail > currentRail.smoothedLength)
        {
            GetNextRail();
        }
        currentPercent = distanceIntoRail / currentRail.smoothedLength;
        // A negative fraction means a following cart has not yet reached the rail, so its position
        // is left unchanged.
        if (currentPercent >= 0)
        {
            currentRail.GetPointOnPoly(ref tv, currentPercent);
            tv += trackOffset;
            transform.position = tv;
        }

        if (cartInfront == null)
        {
            if (handBreak)
            {
                // Starting from the minimum speed of 12, it takes about 118 steps at 0.96 to fall
                // below 0.1. The cart then sets off, and the next step clamps its speed back up to
                // 12.
                currentSpeed *= 0.96f;
                if (currentSpeed < 0.1f)
                {
                    currentSpeed = 0.1f;
                    handBreak = false;
                    SFXController.Play("ROLLER_COASTER_SET_OFF", bpc.audioSource);
                    SFXController.Play("ROLLER_COASTER_HILL_CLIMB", audioSourceLoop);
                }
            }
            else
            {
                // A drop in z adds its full amount to the speed, while a rise subtracts only a
                // tenth of it. For example, z going from 50 to 48 adds 2, and from 48 to 50
                // subtracts 0.2.
                float deltaSpeed = lastZ - transform.position.z;
                if (deltaSpeed <= 0)
                {
                    deltaSpeed *= 0.1f;
                }
                currentSpeed += deltaSpeed;
                currentSpeed = Mathf.Clamp(currentSpeed, 12, 120);
                lastZ = transform.position.z;
            }
        }
        else
        {
            currentSpeed = leadCart.currentSpeed;
        }
    }
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Carriage"))
        {
            RollerCoasterLead c = collision.gameObject.GetComponent<RollerCoasterLead>();
        }
    }

    void OnTriggerEnter(Collider col)
    {
        // A held cart is released by any trigger once three seconds have passed since the level
        // loaded. Otherwise, triggers named by the audio tag switch the sounds.
        if (holding && Time.timeSinceLevelLoad > 3)
        {
            SFXController.Play("ROLLER_COASTER_8BALL_RELEASE", bpc.audioSource);
            SFXController.Play("ROLLER_COASTER_ROLLING", audioSourceLoop);
            currentSpeed = 80;
            holding = false;
            SetPoly(holdHereUntilHitRail);
        }else if (col.gameObject.CompareTag("AudioTrigger"))
        {
            if (col.name == "StartDrop")
            {
                SFXController.Play("ROLLER_COASTER_FAST_DESCENT", audioSourceLoop);
            }else if (col.name == "loopTheLoop")
            {
                SFXController.Play("ROLLER_COASTER_ROLLING", audioSourceLoop);
                SFXController.Play("ROLLER_COASTER_LOOP_THE_LOOP", bpc.audioSource);
            }
        }
    }
}
