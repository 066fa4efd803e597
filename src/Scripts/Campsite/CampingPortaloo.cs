/*
 * Drives a breakable portable toilet built from a body rigidbody and a door rigidbody, whose
 * collision and trigger events arrive through ColliderWithDelegatesNoStay subscriptions made in
 * Start. Fast hits from ball people count down hitsUntilDead and topple the cabin with torque; on
 * the last hit the body is swapped for deadBody. Ball people inside the trigger are listed, held
 * rolling and shown by the lock sprite. FixedUpdate watches the door's rotation relative to the
 * body and pushes them out when the door opens. A static counter shared by all cabins grants an
 * achievement once every cabin has been knocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine.SceneManagement;

public class CampingPortaloo : MonoBehaviour
{
    private bool doorIsClosed = true;
    public Rigidbody bodyRb;
    public Rigidbody doorRb;
    private ColliderWithDelegatesNoStay bodyColDel;

    public float bashForce = 2000f;
    public float bashUpForce = 2000f;
    public float sideBashForceMultiplier = 1.5f;
    public int hitsUntilDead = 10;
    private Vector3 tv;

    public SpriteRenderer doorLock;
    public Sprite doorLockEmptySprite;
    public Sprite doorLockFullSprite;

    public GameObject deadBody;
    public BoxShadow shadow;

    private bool occupied;
    private bool doorOpenedLastUpdate;

    private HingeJoint hinge;
    private Quaternion tq;
    private bool knocked;
    /// <summary>
    /// Every instance's Awake resets this and each Start adds one. For cabins loaded with the
    /// scene, all Awake calls run before any Start, so the count ends as the number of cabins.
    /// </summary>
    static int UnKnockedPortaloo = 0;

    private AudioSource audioSource;
    private BallPerson bpInside;
    private List<BallPerson> bpInsideList;
    public BoxCollider insideTriggerCollider;
    private bool exploded;

    void Awake()
    {
        knocked = false;
        exploded = false;
        UnKnockedPortaloo = 0;
    }

    void Start()
    {
        bpInsideList = new List<BallPerson>();
        ++UnKnockedPortaloo;
        // occupied is still false here, so this call returns at once and leaves the lock sprite as
        // it was set in the scene.
        this.SetDoorLock(false);

        hinge = this.GetComponentInChildren<HingeJoint>();
        bodyColDel = bodyRb.GetComponent<ColliderWithDelegatesNoStay>();
        // ExplodeSequence removes these with new wrappers, which works because delegate removal
        // matches by target and method.
        bodyColDel.OnCollisionEnterDelegate += new ColliderWithDelegatesNoStay.CollisionDelegate(OnCollisionEnter);
        bodyColDel.OnTriggerEnterDelegate += new ColliderWithDelegatesNoStay.TriggerDelefate(OnTriggerEnter);
        bodyColDel.OnTriggerExitDelegate += new ColliderWithDelegatesNoStay.TriggerDelefate(OnTriggerExit);

        audioSource = bodyRb.gameObject.AddComponent<AudioSource>();

        doorRb.GetComponent<ColliderWithDelegatesNoStay>().OnCollisionEnterDelegate += new ColliderWithDelegatesNoStay.CollisionDelegate(OnCollisionEnter);
    }

    void FixedUpdate()
    {
        doorOpenedLastUpdate = false;
        // This is the door's rotation in the body's space. For a turn about the vertical axis its
        // y component is sin(angle/2), so -0.6 is about 74 degrees and -0.2 about 23. The gap
        // between the two thresholds keeps the open state from flickering near a single angle.
        tq = Quaternion.Inverse(bodyRb.rotation) * doorRb.rotation;
        if (doorIsClosed && tq.y < -0.6f)
        {
            if (doorRb.transform.position.y < 8f)
            {
                doorOpenedLastUpdate = true;
                this.doorIsClosed = false;
                for (int i = 0; i < bpInsideList.Count; ++i)
                {
                    // Each occupant is pushed back along the body's forward here, and again by
                    // UpdateBPInside below while doorOpenedLastUpdate is still set.
                    bpInsideList[i].rb.AddForce(bodyRb.transform.forward * (-1000f));
                }
            }
        }
        else if (!doorIsClosed && tq.y > -0.2f)
        {
            this.doorIsClosed = true;
        }

        for (int i = 0; i < bpInsideList.Count; ++i)
        {
            UpdateBPInside(bpInsideList[i]);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (ball != null)
        {
            if (col.relativeVelocity.sqrMagnitude > (80f * 80f))
            {
                // Hits slower than 80 in relative speed are ignored. With the default of 10, nine
                // fast hits topple the cabin and the tenth explodes it.
                --hitsUntilDead;
                if (hitsUntilDead <= 0)
                {
                    ExplodeCabin();
                }
                else
                {
                    this.bodyRb.velocity = Vector3.zero;
                    this.bodyRb.angularVelocity = Vector3.zero;

                    // Keeps only the dominant horizontal axis of the hit, so a hit along (0.8,
                    // 0.1, 0.6) becomes (1, 0, 0).
                    tv = col.relativeVelocity.normalized;
                    tv.y = 0f;
                    if (Mathf.Abs(tv.x) > Mathf.Abs(tv.z))
                    {
                        tv.z = 0f;
                    }
                    else
                    {
                        tv.x = 0f;
                    }
                    tv.Normalize();

                    // Turns (x, 0, z) into (z, 0, -x), which is Vector3.up crossed with it, so the
                    // torque axis is horizontal and perpendicular to the hit: (1, 0, 0) gives (0,
                    // 0, -1).
                    tv.y = tv.x;
                    tv.x = tv.z;
                    tv.z = -tv.y;
                    tv.y = 0f;

                    bodyRb.velocity = Vector3.zero;

                    // The upward force and the side multiplier apply only while the top of the
                    // inside trigger is below 10 in world height.
                    if(insideTriggerCollider.bounds.max.y< 10f)
                    {
                        tv *= sideBashForceMultiplier;
                        bodyRb.AddForce(Vector3.up* bashUpForce);
                    }
                    this.bodyRb.AddTorque(tv * bashForce);

                    SFXController.Play("PORTALOO_BASH", audioSource);

                    // Only the first qualifying hit on each cabin counts toward the shared total;
                    // the exploding hit takes the other branch and never decrements it.
                    if (knocked == false)
                    {
                        knocked = true;
                        --UnKnockedPortaloo;
                        if (UnKnockedPortaloo == 0)
                        {
                            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TOPPLE_ALL_TOILETS);
                        }
                    }
                }
            }
        }
    }


    void ExplodeCabin()
    {
       
        if (!exploded)
        {
            StartCoroutine(ExplodeSequence());
        }
    }
    IEnumerator ExplodeSequence()
    {
        if (exploded || !this.bodyColDel.gameObject.activeInHierarchy)
        {
            yield break;
        }
        exploded = true;
        // Shrinks the inside trigger and moves its centre far above, so nothing overlaps it any
        // more. The subscriptions stay for two more frames, so exit events raised in that time
        // still reach OnTriggerExit and release occupants.
        insideTriggerCollider.size = Vector3.zero;
        insideTriggerCollider.center = Vector3.up * 10000f;
        yield return null;
        shadow.gameObject.SetActive(false);
        yield return null;
        bodyColDel.OnCollisionEnterDelegate -= new ColliderWithDelegatesNoStay.CollisionDelegate(OnCollisionEnter);
        bodyColDel.OnTriggerEnterDelegate -= new ColliderWithDelegatesNoStay.TriggerDelefate(OnTriggerEnter);
        bodyColDel.OnTriggerExitDelegate -= new ColliderWithDelegatesNoStay.TriggerDelefate(OnTriggerExit);
        deadBody.transform.position = bodyColDel.transform.position;
        deadBody.transform.rotation = bodyColDel.transform.rotation;
        bodyColDel.gameObject.SetActive(false);
        deadBody.gameObject.SetActive(true);
        
        // The dead body's own AudioSource replaces the one added in Start, which is deactivated
        // along with the body.
        audioSource = deadBody.GetComponent<AudioSource>();
        SFXController.Play("PORTALOO_EXPLODE", audioSource);
    }

    void SetDoorLock(bool val)
    {
        // Repeated calls with the same value do nothing, which matters because UpdateBPInside
        // calls this every physics step.
        if(occupied == val)
        {
            return;
        }
        occupied = val;
        if (val)
        {
            //door locked because someone inside
            if (doorLockFullSprite != null)
            {
                doorLock.sprite = doorLockFullSprite;
            }
            else
            {
                doorLock.color = Color.red;
            }
        }
        else
        {
            if (doorLockEmptySprite != null)
            {
                doorLock.sprite = doorLockEmptySprite;
            }
            else
            {
                doorLock.color = Color.green;
            }
        }
    }

    void OnTriggerEnter(Collider col)
    {
        BallPerson person;
        // Reuses the last handled occupant when its sphere collider is the one entering, which
        // skips the lookup.
        if (bpInside != null && bpInside.sphere.sphereCollider == col)
        {
            person = bpInside;
        }
        else
        {
            person = BallPersonHelpers.GetBallPersonFromCollider(col);
        }

        if (person != null)
        {
            if (!bpInsideList.Contains(person))
            {
                bpInsideList.Add(person);
            }
            UpdateBPInside(person);
        }

    }

    /// <summary>
    /// Runs on entry and again every FixedUpdate for each listed occupant, so these flags are
    /// reasserted for as long as a ball person stays inside.
    /// </summary>
    void UpdateBPInside(BallPerson bp)
    {

        bpInside = bp;
        bp.HoldRoll = true;
        bp.KnockOver();
        bp.forceIsOnTableTrue = true;

        if (bp.playerControlled)
        {
            bp.whiteBallController.canAimRolling = true;
        }

        if (doorOpenedLastUpdate)
        {
            bp.rb.AddForce(bodyRb.transform.forward * (-1000f));
        }
        // Sounds play only on the change from empty to occupied, and not in the first two seconds
        // of the level, so occupants present at load stay silent.
        if (occupied == false && Time.timeSinceLevelLoad > 2f)
        {
            SFXController.Play("PORTALOO_LOCKED", audioSource);
            SFXController.Play("PORTALOO_BALL_ENTERING", audioSource);
        }
        SetDoorLock(true);

    }

    void OnTriggerExit(Collider col)
    {
        BallPerson person = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (person != null)
        {
            bpInsideList.Remove(person);
            if (person == bpInside)
            {
                bpInside = null;
            }
            person.forceIsOnTableTrue = false;
            person.HoldRoll = false;

            if (person.playerControlled)
            {
                person.whiteBallController.canAimRolling = false;
            }

            if (occupied)
            {
                SFXController.Play("PORTALOO_BALL_LEAVING", audioSource);
                SFXController.Play("PORTALOO_UNLOCKED", audioSource);
            }
            // Unlocks even if others remain in the list. The next FixedUpdate's UpdateBPInside
            // locks it again for them and, after the first two seconds of the level, plays the
            // entering sounds again.
            SetDoorLock(false);
        }
    }
}
