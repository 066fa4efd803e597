/*
 * Drives a bat as a state machine run from FixedUpdate. While Waiting it damps its motion, looks
 * for stalactite hats near it horizontally and flees them, steering toward a cave stalactite that
 * lies roughly in the flee direction, and roosts under a stalactite that made a hole. Dropping
 * below y 15 starts a wait, an upward flight, a floor hit and a turn back to Waiting; losing the
 * floor above makes it drift until floor is found again. Above y 24 it hands its position to
 * myPotReplacement, starts that ball person's potting and destroys itself.
 */
using UnityEngine;

public class BatBallBasic : MonoBehaviour
{
    //BatStates: Waiting, FluAwayFromHole, AboutToStartFlying, FlyUp, TurningRound
    enum BatStates { Waiting, FluAwayFromHole, AboutToStartFlying, FlyUp, TurningRound, Potted };

    private Animator anim;
    private Rigidbody rb;

    private float timeInWrongY;

    private float flyUpTime;

    private float timeInState;

    private bool hitFloorWhileFlying;

    private float timeSincePush;

    /// <summary>
    /// Seconds since the last roost; the hat scan in Waiting only runs once this passes 4, and
    /// Start sets it to 10 so scanning can begin at once.
    /// </summary>
    private float timeSinceRoosted;

    private BatStates batState;


    private Vector3 tv;
    private Vector3 tv2;

    private float maxZ = 25;
    private float minZ = -60;

    private bool isAngry;
    private bool lastIsAngry;

    /// <summary>
    /// Remaining seconds of a flee; while above zero the Waiting state applies scareForce instead
    /// of scanning for hats.
    /// </summary>
    private float scaredTime;
    private Vector3 scareForce;

    private GameObject[] stalectites;

    // Use this for initialization
    void Start()
    {
        stalectites = GameObject.FindGameObjectsWithTag("CaveStalactite");
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        scaredTime = 0;
        timeSinceRoosted = 10;
    }

    private void SetState(BatStates _state)
    {
        // Every state change restarts the timer that the timeouts in FixedUpdate compare against.
        // Potted has no case, so entering it leaves the animator alone.
        timeInState = 0;
        batState = _state;
        switch (batState)
        {
            case BatStates.Waiting:
                anim.SetBool("Flying", false);
                break;
            case BatStates.FluAwayFromHole:
                anim.SetBool("Flying", true);
                break;
            case BatStates.AboutToStartFlying:
                anim.SetBool("Flying", true);
                break;
            case BatStates.FlyUp:
                hitFloorWhileFlying = false;
                anim.SetBool("Flying", true);
                break;
            case BatStates.TurningRound:
                anim.SetBool("Flying", false);
                break;
        }
    }

    void FixedUpdate()
    {
        // Cleared each tick and set again by whichever branch sees a threat, so the Angry animator
        // bool is only on while a threat is seen.
        isAngry = false;
        switch (batState)
        {
            case BatStates.Waiting:

                rb.velocity = rb.velocity * 0.8f;

                float rangeSearch = 22;
                float rangeAngry = 18;
                float scaredForce = 25;
                if (scaredTime > 0)
                {
                    scaredTime -= Time.deltaTime;
                    // While a flee lasts, the force is bent back inward near the edges: beyond x
                    // 40 or -40 it gains 250 per second toward the middle, up to 125 over a 0.5
                    // second flee; past the z limits it gains 350 per second, up to 175.
                    if (transform.position.x > 40)
                    {
                        scareForce.x -= 250 * Time.deltaTime;
                    }
                    else if (transform.position.x < -40)
                    {
                        scareForce.x += 250 * Time.deltaTime;
                    }

                    if (transform.position.z > maxZ)
                    {
                        scareForce.z -= 350 * Time.deltaTime;
                    }
                    else if (transform.position.z < minZ)
                    {
                        scareForce.z += 350 * Time.deltaTime;
                    }

                    rb.AddForce(scareForce);
                    isAngry = true;
                    rb.AddForce(0, 5, 0);
                } 
                else if (timeSinceRoosted > 4)
                {
                    // Hats are walked from the end of the list; the first stalactite hat inside
                    // the angry range decides the flee and ends the loop, while hats only within
                    // 22 but not 18 just make the bat angry.
                    for (int i = HatManager.hats.Count - 1; i >= 0; i--)
                    {
                        BallHat h = HatManager.hats[i];
                        if (h.HatType == BallHat.HatTypes.STALACTITE)
                        {
                            tv = transform.position - h.transform.position;
                            tv.y = 0;
                            // Squared distances are compared with squared ranges to avoid a square
                            // root per hat, and only the horizontal offset counts because y was
                            // zeroed.
                            float d = tv.sqrMagnitude;
                            if (d < rangeSearch * rangeSearch)
                            {
                                if (d < rangeAngry * rangeAngry)
                                {
                                    float usedRange = tv.magnitude;
                                    tv /= usedRange;
                                    for (int j = 0; j < stalectites.Length; j++)
                                    {
                                        tv2 = stalectites[j].transform.position - transform.position;

                                        // Stalactites more than 10 units above or below the bat
                                        // are skipped.
                                        if (Mathf.Abs(tv2.y) > 10)
                                        {
                                            continue;
                                        }
                                        tv2.y = 0;

                                        // Within about 2.24 units horizontally (squared 5), a
                                        // stalactite with a hole makes the bat roost and zeroes
                                        // tv, so no flee is started.
                                        if (tv2.sqrMagnitude < 5)
                                        {
                                            CaveStalactite s = stalectites[j].GetComponentInParent<CaveStalactite>();
                                            if (s != null)
                                            {
                                                scaredTime = 0;
                                                if (s.madeAHole)
                                                {
                                                    RoostOnTransform(s.transform);
                                                    tv = Vector3.zero;
                                                    break;
                                                }
                                            }
                                        }

                                        tv2.Normalize();
                                        // A dot above 0.7 means the stalactite lies within about
                                        // 45 degrees of the flee direction, so the bat flees
                                        // toward it instead.
                                        if (Vector3.Dot(tv2, tv) > 0.7f)
                                        {
                                            tv = tv2;
                                            break;
                                        }
                                    }
                                    if (tv != Vector3.zero)
                                    {
                                        tv *= scaredForce;
                                        scareForce = Rugs.RugsUtilities.SnapDirectionVectorTo(tv, 45);
                                        scaredTime = 0.5f;
                                    }
                                    // This break leaves the hat loop, not the switch.
                                    break;
                                }
                                else
                                {
                                    isAngry = true;
                                }
                            }
                        }
                    }
                }

                // A 0.1 second grace in Waiting must pass before a low position restarts the
                // flight sequence.
                if (transform.position.y < 15 && timeInState > 0.1f)
                {
                    SetState(BatStates.AboutToStartFlying);
                } 
                else if (!Physics.Raycast(transform.position, Vector3.up, 30, 1 << KEY.LAYER_FLOOR))
                {
                    SetState(BatStates.FluAwayFromHole);
                }
                break;
            case BatStates.FluAwayFromHole:
                rb.velocity = rb.velocity * 0.8f;
                // tv still holds the direction from the last Waiting tick; if it is zero,
                // Normalize leaves it zero and no push is applied.
                tv.Normalize();
                tv *= 18;
                rb.AddForce(tv);
                if (Physics.Raycast(transform.position, Vector3.up, 30, 1 << KEY.LAYER_FLOOR))
                {
                    SetState(BatStates.Waiting);
                }
                break;
            case BatStates.AboutToStartFlying:
                if (timeInState > 2)
                {
                    SetState(BatStates.FlyUp);
                }
                break;
            case BatStates.FlyUp:
                rb.AddForce(0, 5, 0);
                // OnCollisionEnter sets hitFloorWhileFlying and also resets timeInState, so the
                // turn starts one second after the first floor contact.
                if (hitFloorWhileFlying && timeInState > 1)
                {
                    SetState(BatStates.TurningRound);
                }
                break;
            case BatStates.TurningRound:
                if(transform.position.y < 15)
                {
                    SetState(BatStates.AboutToStartFlying);
                } 
                else
                {
                    // Eases the rotation toward 180 degrees about z each tick; after 2 seconds in
                    // this state the bat goes back to Waiting.
                    transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, Vector3.forward * 180, Time.deltaTime * 7);
                    if (timeInState > 2)
                    {
                        SetState(BatStates.Waiting);
                    }
                }
               
                break;
        }

        timeInState += Time.deltaTime;
        timeSinceRoosted += Time.deltaTime;


        // Writing the Angry bool only when it changes avoids setting the animator every physics
        // tick.
        if (isAngry != lastIsAngry)
        {
            lastIsAngry = isAngry;
            anim.SetBool("Angry", isAngry);
        }


        if (batState != BatStates.Potted)
        {
            // The replacement ball person is moved to the bat through both its rigidbody and its
            // transform before potting starts, and switching to Potted stops this block from
            // running again before the destroy takes effect at the end of the frame.
            if (transform.position.y > 24)
            {
                myPotReplacement.rb.position = transform.position;
                myPotReplacement.rb.transform.position = transform.position;
                myPotReplacement.BallPottedStart(false);
                batState = BatStates.Potted;
                Destroy(gameObject);
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        // Floor contact in the first 0.2 seconds of FlyUp is ignored, and only the first later
        // contact restarts the timer.
        if (batState == BatStates.FlyUp && col.gameObject.layer == KEY.LAYER_FLOOR && timeInState > 0.2f)
        {
            if(!hitFloorWhileFlying)
            {
                hitFloorWhileFlying = true;
                timeInState = 0;
            }
        }else if (batState == BatStates.Waiting && col.gameObject.CompareTag("Hat"))
        {
            scaredTime = 0;
        } else if(col.gameObject.CompareTag("CaveStalactite"))
        {
            CaveStalactite b = col.gameObject.GetComponentInParent<CaveStalactite>();
            if (b != null)
            {
                scaredTime = 0;
                if (b.madeAHole)
                {
                    RoostOnTransform(col.transform);
                }
            }
        }
    }

    public BallPerson myPotReplacement;

    /// <summary>
    /// Pauses the hat scan for 4 seconds through timeSinceRoosted, drops any flee force, halves
    /// velocity and moves the bat 6 units below and 2 units behind the stalactite.
    /// </summary>
    private void RoostOnTransform(Transform tran)
    {
        timeSinceRoosted = 0;
        scareForce = Vector3.zero;
        anim.Play("BatBallFly");
        rb.velocity = rb.velocity * 0.5f;
        rb.MovePosition(tran.position + (Vector3.down * 6) + (Vector3.back * 2));
    }
}
