/*
 * Builds a wall segment between two points on the table and handles it being touched, fried
 * through, and destroyed. SetStart places the first point and hides the object, and SetEnd can be
 * called repeatedly to stretch the wall, its shadow, colliders and particles toward an end point,
 * or into a pocket. Finalise then locks the trail in, or destroys it if it is shorter than 5
 * units. Collisions from white balls record a per-player contact time. Update turns continuous
 * contact into a fry timer that ends with Die, as does MaxLife running out.
 */
using Rugs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JawaTrailSection : MonoBehaviour
{
    /// <summary>
    /// Shared counter used only to give each trail a unique object name.
    /// </summary>
    private static int id = 0;

    public ParticleSystem hitParticles;
    public ParticleSystem deathParticles;
    public ParticleSystem lifeParticles;
    public RugsPolyFlatLine wall;
    public RugsPolyFlatLine shadow;

    public BoxCollider Collider;
    public BoxCollider Trigger;

    public SpriteRenderer cornerSprite;
    private SpriteRenderer secondCornerSprite;

    /// <summary>
    /// A contact older than this many seconds no longer counts as ongoing frying.
    /// </summary>
    private const float fryCooldown = 0.1f;

    public float TimeToDie = 3f;
    public float Height = 8f;
    public float MaxLife = 10f;
    private Vector3 start;
    private Vector3 end;
    private bool dying = false;

    private Animator animator;
    private AudioSource audioSource;
    private MeshRenderer renderer;
    private MaterialPropertyBlock propertyBlock;

    private bool finalised = false;

    public bool DieOnTimeout = true;

    /// <summary>
    /// Indexed by PlayerIndex - 1, so only player indices 1 to 4 fit.
    /// </summary>
    private float[] lastCollideTime = new float[4];
    private float[] collideDuration = new float[4];

    public bool JawasKillMe = true;

    void Awake()
    {
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();

        wall.width = Height;

        renderer = GetComponent<MeshRenderer>();
        propertyBlock = new MaterialPropertyBlock();

        dying = false;

        shadow.positions = new Vector3[wall.positions.Length];
        // Requires wall.positions to already be sized, since the shadow gets a matching array
        // length.
        name = "jawa trail " + (id++);
    }

    public void SetStart(Vector3 start)
    {
        // Wall and shadow sit slightly above the table at y 0.1, while the corner sprite is placed
        // at y 0.
        start.y = 0.1f;
        this.start = start;
        wall.MovePointTo(start, 0);
        shadow.MovePointTo(start, 0);

        Collider.transform.position = start;

        start.y = 0;
        cornerSprite.transform.position = start;

        // The trail stays hidden until SetEnd makes it at least 5 units long.
        gameObject.SetActive(false);
        SFXController.Play("JAWA_TRAIL_FIZZLE", audioSource);
    }

    public void SetEnd(Vector3 end, TablePoly.TableHole pocket=null)
    {
        if (pocket != null)
        {
            end = pocket.position;
        }

        // this.end is stored before the early return, even when the end point is too close to the
        // start to build geometry.
        end.y = 0.1f;
        this.end = end;

        Vector3 endForShadowstart = end;
        
        Vector3 diff = end - start;
        diff.y = 0;
        if (diff.sqrMagnitude < 0.001f)
        {
            return;
        }
        
        // Interior points are spaced evenly along the XZ offset. With 5 positions, points 1 to 3
        // sit at 25%, 50% and 75% of the way.
        for( int i = 1; i < wall.positions.Length-1; ++i )
        {
            Vector3 wallPos = start + (diff * (float)i/(float)(wall.positions.Length-1));
            wall.MovePointTo(wallPos,i);
            shadow.MovePointTo(wallPos,i);
        }
        
        
        if(pocket!=null)
        {
            Vector3 fwd = diff.normalized;

            // For a pocket, the second-to-last wall point is pulled back by the pocket's
            // originalSize and dropped 0.7. The final point goes to y -10, so the smoothed wall
            // dives into the hole.
            Vector3 wallEnd = end - (fwd * pocket.originalSize);


            wall.MovePointTo(wallEnd+Vector3.down*0.7f, wall.positions.Length-2);

            wall.subdivide = true;
            wall.smoothing = true;

            shadow.MovePointTo(wallEnd, wall.positions.Length-2);

            end.y = -10;


            // endForShadowstart was copied at y 0.1, so the shadow end stays on the table and
            // stops 30% of the pocket size short of its centre.
            endForShadowstart -= fwd * pocket.originalSize * 0.3f;


        }
        

        wall.MovePointTo(end, wall.positions.Length-1);
        shadow.MovePointTo(endForShadowstart, wall.positions.Length-1);


        float magnitude = diff.magnitude;

        // The solid collider is 0.3 thick, and the trigger is 3 wide so it detects things beside
        // the wall. Both span the full length and are centred at the midpoint, facing along the
        // wall.
        Collider.transform.localScale = new Vector3(0.3f, Height, diff.magnitude);
        Trigger.transform.localScale = new Vector3(3f, Height, diff.magnitude);
        
        Collider.transform.rotation = Trigger.transform.rotation = Quaternion.LookRotation( diff, Vector3.up );
        Collider.transform.position = Trigger.transform.position = start + diff * 0.5f;

        deathParticles.transform.rotation = Collider.transform.rotation*Quaternion.AngleAxis(90,Vector3.up);
        deathParticles.transform.position = Collider.transform.position;
        lifeParticles.transform.position = Collider.transform.position + Vector3.up*Height*0.5f;
        lifeParticles.transform.rotation = Collider.transform.rotation*Quaternion.AngleAxis(90,Vector3.up);

        ParticleSystem.ShapeModule m = deathParticles.shape;
        // Particle emitters use a radius of half the wall length so they cover it end to end.
        m.radius = diff.magnitude * 0.5f;
        m = deathParticles.transform.GetChild(0).GetComponent<ParticleSystem>().shape;
        m.radius = diff.magnitude * 0.5f;
        m = lifeParticles.shape;
        m.radius = diff.magnitude * 0.5f;

        if (wall.GetTotalLength() >= 5 && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }
    

    void OnTriggerEnter(Collider collider)
    {
        // Jawas only break a trail after it has been finalised, and only while they are not
        // standing.
        if (finalised)
        {
            if (JawasKillMe)
            {
                BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
                if (bp!= null && bp.ballPersonType == BallPerson.BallPersonType.Jawa)
                {
                    if (bp.isStanding() == false)
                    {
                        StartCoroutine(Die());
                    }
                }
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);

        bool doStartFrying = false;
        if (bp != null && bp.ballPersonType == BallPerson.BallPersonType.White)
        {
            // Recording the time is what keeps frying alive; Update checks it against fryCooldown.
            lastCollideTime[bp.whiteBallController.PlayerIndex-1] = Time.time;
            doStartFrying = true;
        }

        if (doStartFrying)
        {
            StartFrying();
        }
    }

    public bool Finalise()
    {
        // Too short to keep: the object is destroyed, false is returned, and no second corner
        // sprite is made.
        if (wall.GetTotalLength() < 5)
        {
            Destroy(gameObject);
            finalised = true;
            SFXController.Play("JAWA_TRAIL_DIE", audioSource);

            return false;
        }

        
        // A copy of the start corner sprite marks the far end of the wall.
        secondCornerSprite = Instantiate(cornerSprite);
        secondCornerSprite.transform.position = wall.positions[wall.positions.Length - 1];

        finalised = true;

        SFXController.Play("JAWA_TRAIL_DIE", audioSource);

        return true;
    }

    void OnCollisionStay(Collision collision)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);

        // Hit particles follow the first contact point and face into the wall. This happens for
        // any colliding object, not only white balls.
        hitParticles.transform.position = collision.contacts[0].point;
        hitParticles.transform.localRotation = Quaternion.LookRotation(collision.contacts[0].normal * -1);
        if (bp != null && bp.ballPersonType == BallPerson.BallPersonType.White)
        {
            // Refreshing the time every physics step keeps the contact within fryCooldown while
            // the ball stays pressed against the wall.
            lastCollideTime[bp.whiteBallController.PlayerIndex-1] = Time.time;

            bp.playFaceAnimation(KEY.Scared);
        }
    }

    public void Ignore(Collider otherCollider)
    {
        // Both the solid collider and the trigger are toggled together so the other collider
        // neither bumps nor triggers.
        Physics.IgnoreCollision(Collider,otherCollider);
        Physics.IgnoreCollision(Trigger,otherCollider);
    }

    public void Unignore(Collider otherCollider)
    {
        Physics.IgnoreCollision(Collider,otherCollider,false);
        Physics.IgnoreCollision(Trigger,otherCollider,false);
    }

    void Update()
    {
        // Die sets dying before its first yield, so once it starts, Update stops doing anything.
        if (dying)
        {
            return;
        }

        bool any = false;
        float duration = 0;
        for (int i=0; i< lastCollideTime.Length; i++)
        {
            // A slot fries while its last contact is under 0.1 seconds old. Duration builds up by
            // frame time, and a gap resets it to 0.
            if (Time.time - lastCollideTime[i] < fryCooldown)
            {
                collideDuration[i] += Time.deltaTime;
                duration = collideDuration[i];
                any = true;
            }
            else
            {
                collideDuration[i] = 0;
            }

            // Example: with TimeToDie 3, a ball held against the wall for just over 3 seconds
            // kills the trail and passes its slot index so that ball is punished.
            if (collideDuration[i] > TimeToDie)
            {
                StartCoroutine(Die(true, i));

                return;
            }
        }


        if (!any)
        {
            StopFrying();
        }
        
        if (finalised && DieOnTimeout)
        {
            // A finalised trail also counts down MaxLife and dies slowly, without screen shake,
            // when it runs out.
            MaxLife -= Time.deltaTime;
            if (MaxLife <= 0)
            {
                StartCoroutine(Die(false));
            }
        }
    }

    private void StopFrying()
    {
        hitParticles.Stop();
        animator.SetBool("frying", false);
        SFXController.Play("JAWA_TRAIL_FRY_END", audioSource);
    }
    
    private void StartFrying()
    {
        hitParticles.Play();
        animator.SetBool("frying", true);
        SFXController.Play("JAWA_TRAIL_FRY", audioSource);
        // The vibration always goes to player one's controller.
        WhiteBallController.P1.Vibrate(0.1f,0.4f,0.01f,0.95f);
    }

    public void KillSelf()
    {
        StartCoroutine(Die());
    }

    IEnumerator Die(bool fast = true, int ball_i = -1)
    {
        dying = true;

        BallPerson ball = null;
        // Only slots 0 and 1 map to a ball, so a timeout (-1) or other slots kill the trail
        // without taking a life.
        if (ball_i == 0)
        {
            ball = BallPerson.WhiteBall1;
        }
        else if (ball_i == 1)
        {
            ball = BallPerson.WhiteBall2;
        }

        if (ball != null)
        {
            LevelMode.instance.TakeLife(ball.whiteBallController);

            // The ball loses a life, is popped upward with an impulse of 60, and is knocked over.
            Vector3 up = new Vector3(0,60,0);
            ball.rb.AddForce(up, ForceMode.Impulse);
            ball.playFaceAnimation(KEY.Scared, false);

            ball.HoldRollForXSeconds(0.3f);
            ball.attemptKnockOver(100, true);
        }

        StopFrying();
        if (fast)
        {
            CameraManager.instance.ApplyScreenShake(1.0f);
        }

        deathParticles.Play();
        wall.GetComponent<MeshRenderer>().enabled = false;
        shadow.GetComponent<MeshRenderer>().enabled = false;

        cornerSprite.gameObject.SetActive(false);
        if (secondCornerSprite != null)
        {
            secondCornerSprite.gameObject.SetActive(false);
        }
        hitParticles.Stop();
        lifeParticles.Stop();

        // Visuals are hidden at once, but the object lives 2 more seconds so the death particles
        // can play out.
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
