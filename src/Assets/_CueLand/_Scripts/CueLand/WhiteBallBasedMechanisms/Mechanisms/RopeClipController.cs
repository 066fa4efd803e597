/*
 * A table clip that tethers at most one ball person at a time to itself with a simulated rope.
 * Each clip registers in a static list so that a ball already roped elsewhere can be found and
 * handed over. A rolling ball entering the clip's trigger calls CreateNewRope, which reuses the
 * existing rope, refuses the ball, or detaches it from the other clip and builds a new nested
 * RopeClipRope. FixedUpdate fades the swoosh sprite and steps every rope. Each rope keeps its ball
 * within a circle of the current length around the clip, adjusts that length, releases balls over
 * pockets and lays out a three-point line with an eased middle point. The rope calls back into its
 * clip for the swoosh, particles, audio, trigger collider and connectedFrom.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class RopeClipController : MonoBehaviour {
    /// <summary>
    /// Ropes this clip has created. Disconnected ropes stay in the list and keep updating, so their
    /// line still eases in with bp null.
    /// </summary>
    private List<RopeClipRope> ropes;

    public BallPerson attachThisBall;

    public SpriteRenderer swooshSprite;
    public SpriteRenderer knotSprite;

    private bool swooshActive;
    private Color swooshColor;
    private Color swooshColorA;

    /// <summary>
    /// Shared by every clip so ReturnRopeUsedByBall can find a ball's rope on any clip. The first
    /// Awake creates it.
    /// </summary>
    private static List<RopeClipController> ropeClips = null;

    private bool animatingSwoosh;
    private float swooshAnimationValue;

    /// <summary>
    /// The clip this one took its current ball from. CreateNewRope on that other clip refuses to
    /// take the ball straight back while this is set. Rope Update clears it on a fresh shot, when
    /// an AI ball stands, or after a ball collision.
    /// </summary>
    private RopeClipController connectedFrom;

    internal ParticleSystem particles;
    private float settleTime;
    internal AudioSource audioSource;
    private SphereCollider sphereCollider;

    /// <summary>
    /// defaultRopeLength becomes each new rope's targetLength, and its starting length unless
    /// leftover length is handed over.
    /// </summary>
    public float defaultRopeLength = 15f;
    public float maxRopeLength = 60f;

    public bool colourRopeToBall;

    /// <summary>
    /// The AudioSource is added here rather than in Start so that ropes created in Start can
    /// already play sounds. The cached SphereCollider is the trigger that ConnectBall disables and
    /// DisconnectBallPerson re-enables.
    /// </summary>
    private void Awake()
    {
        if (ropeClips == null)
        {
            ropeClips = new List<RopeClipController>();
        }
        ropeClips.Add(this);
        ropes = new List<RopeClipRope>();
        audioSource = gameObject.AddComponent<AudioSource>();
        sphereCollider = GetComponent<SphereCollider>();
    }
    /// <summary>
    /// Caches the swoosh colour and a transparent copy as the two fade endpoints. The preset ball
    /// gets timeSwinging 4 so that HoldRoll, which needs under 3, does not knock it over at once.
    /// Particles are fetched after that rope is made, which is why ConnectBall null-checks them.
    /// </summary>
    private void Start(){
        swooshColor = swooshSprite.color;
        swooshColorA = new Color(swooshColor.r, swooshColor.g, swooshColor.b, 0f);
        swooshActive = false;
        swooshSprite.enabled = false;
        swooshSprite.color = swooshColorA;
        knotSprite.enabled = false;
        if (attachThisBall != null)
        {
            var rrt = CreateNewRope(attachThisBall);
            if(rrt != null)
            {
                rrt.timeSwinging = 4f;
            }
        }
        particles = GetComponentInChildren<ParticleSystem>();
    }
    /// <summary>
    /// Acts only when visibility changes, restarting the fade from zero. Showing shrinks the
    /// player's aim line to 0.1. Hiding restores it to maxLength*1.1, so 50 gives 55.
    /// </summary>
    public void SetSwooshVisible(bool _visible, BallPerson bp = null, float maxLength = 50f)
    {
        if(_visible != swooshActive)
        {
            animatingSwoosh = true;
            swooshActive = _visible;
            if (colourRopeToBall && bp != null)
            {
                swooshColor = bp.whiteBallController.particleColours[0];
                swooshColorA = bp.whiteBallController.particleColours[0];
                swooshColorA.a = 0f;
            }
            swooshAnimationValue = 0f;
            if (swooshActive)
            {
                swooshSprite.enabled = true;
                swooshSprite.color = swooshColorA;
                if(bp != null)
                {
                    bp.whiteBallController.AimDisplay.maximumAimLength = 0.1f;
                }
            }else
            {
                if (bp != null)
                {
                    bp.whiteBallController.AimDisplay.maximumAimLength = maxLength*1.1f;
                }
            }
        }
    }

    /// <summary>
    /// Returns the ball's rope if it is already on this clip. Returns null if this clip already
    /// holds a ball, or if the player ball was fired from another clip under 0.05 s ago. It also
    /// returns null if that other clip took the ball from here. Otherwise it detaches the ball
    /// there and carries over the leftover length and lock flag.
    /// </summary>
    private RopeClipRope CreateNewRope(BallPerson bp)
    {
        RopeClipRope rt = ReturnRopeUsedByBall(bp);

        if(rt != null && rt.ropeController==this)
        {
            return rt;
        }

        // Any rope with a ball means this clip is occupied: one ball per clip.
        for(int r=0;r<ropes.Count;r++)
        {
            if(ropes[r].bp != null)
            {
                return null;
            }
        }

        float rl = defaultRopeLength;

        bool lock_RopeLength = false;

        if(rt!=null)
        {
            if (rt.bp.playerControlled && rt.bp.whiteBallController.timeSinceFired < 0.05f){
                return null;
            }
            if (rt.ropeController.connectedFrom == this)
            {
                return null;
            }
            // Leftover length is the old rope's length minus the old clip's horizontal distance to
            // this clip, e.g. 30 - 18 = 12.
            rl = rt.DisconnectBallPerson(transform.position);
            connectedFrom = rt.ropeController;

            lock_RopeLength = rt.lockRopLength;

            if (bp.playerControlled)
            {
                bp.whiteBallController.AimDisplay.maximumAimLength = rt.maxLength;
            }
        }

        rt = new RopeClipRope(this);
        rt.ConnectBall(bp);
        rt.active = true;
        rt.targetLength = defaultRopeLength;
        // The setter clamps while maxLength still holds its initial 60, so the length lands in
        // [12, 60]. A leftover of -5 becomes 12.
        rt.length = rl;
        rt.maxLength = maxRopeLength;

        rt.lockRopLength = lock_RopeLength;

        ropes.Add(rt);

        return rt;
    }

    /// <summary>
    /// Linear search over every clip's ropes, returning the first rope whose bp matches.
    /// </summary>
    private RopeClipRope ReturnRopeUsedByBall(BallPerson bp)
    {
        for(int rcc=0;rcc<ropeClips.Count;rcc++){
            RopeClipController rcco = ropeClips[rcc];
            for (int rrc = 0; rrc < rcco.ropes.Count; rrc++)
            {
                RopeClipRope rccr = rcco.ropes[rrc];
                if (rccr.bp == bp)
                {
                    return rccr;
                }
            }
        }
        return null;
    }

    private void FixedUpdate()
    {
        if (animatingSwoosh)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step. At 0.02 s each step adds 0.12,
            // so a fade takes nine steps.
            swooshAnimationValue += Time.deltaTime * 6f;
            if (swooshAnimationValue >= 1f)
            {
                swooshAnimationValue = 1f;
                animatingSwoosh = false;
            }
            if (swooshActive)
            {
                swooshSprite.color = Color.Lerp(swooshColorA, swooshColor, swooshAnimationValue);
            }
            else
            {
                swooshSprite.color = Color.Lerp(swooshColor, swooshColorA, swooshAnimationValue);
            }
        }
        // Ropes step here so their velocity and MovePosition changes line up with the physics
        // step.
        for(int r=0;r<ropes.Count;r++)
        {
            RopeClipRope rt = ropes[r];
            rt.Update();
        }
    }
    private void OnTriggerEnter(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        // Only knocked-over balls that entered that state under 3 s ago get roped. While a ball is
        // attached, the trigger is disabled.
        if(bp !=null && !bp.isStanding()&&bp.timeInBallPersonState<3f)
        {
            CreateNewRope(bp);
        }
    }

    /// <summary>
    /// One rope from its clip to a ball person, or a loose rope easing back once the ball is
    /// released.
    /// </summary>
    private class RopeClipRope
    {

        // First attach ball person to rope clip
        // Find rope point point using ball person position
        // length and maxlength dictates position - if ball person is over length, pull toward them

        // If ball person bashes into knot that lets them go, detach from knot 

        public RopeClipController ropeController;
        /// <summary>
        /// Null once disconnected. Update then only animates the line.
        /// </summary>
        public BallPerson bp;


        public Vector3 endPosition; // The second point of the rope - either end of rope is a ball person, or another point on the map
        public Vector3 kneePosition; // Camera position that creates the tidy rope line
        /// <summary>
        /// Eases the middle line point toward a target computed each Update.
        /// </summary>
        private RugsElasticEaserVector3 kneeElastic;

        public GameObject ropeGameObject; // The rope! We use a rugsPolyLine for a line renderer that lives in 3d space
        public RugsPolyLine ropeLineObject;

        private float _length;
        public float targetLength;
        /// <summary>
        /// Every write is clamped to [minLength, maxLength]: with max 60, assigning 70 stores 60.
        /// </summary>
        public float length
        {
            get{
                return _length;
            }
            set{
                _length = Mathf.Clamp(value, minLength, maxLength);
            }
        }


        public float maxLength = 60f; // The maximum length the rope can go until we start to pull the ball person towards the connection
        public float minLength = 12f; // The minimum length at which knot will flip over onto the wall.
        public bool active; // is the rope present in the game?
        /// <summary>
        /// Height of the clip end and the middle point of the line.
        /// </summary>
        private float ropeY = 3;

        // temp vectors
        private Vector3 tv,tv2;

        private float settleTime;

        public float timeSinceConnected;
        public float timeSwinging;
        private float timeSinceJolt;

        internal float timeSinceFired;
        /// <summary>
        /// While true, a rolling player ball's distance no longer resets the length.
        /// </summary>
        internal bool lockRopLength;

        bool disableSwoop;

        /// <summary>
        /// Loads and instantiates the line prefab, then pins point 0 above the clip at ropeY.
        /// Points 1 and 2 are placed in Update.
        /// </summary>
        public RopeClipRope(RopeClipController _ropController)
        {
            ropeController = _ropController;
            GameObject prefab = Resources.Load<GameObject>("_Prefabs/CueLand/ClimbingRopeWhite");
            ropeGameObject = Object.Instantiate<GameObject>(prefab);
            ropeLineObject = ropeGameObject.GetComponent<RugsPolyLine>();
            tv = _ropController.transform.position;
            tv.y = ropeY;
            ropeLineObject.MovePointTo(tv,0);
            kneeElastic = new RugsElasticEaserVector3();
            kneeElastic.v1 = 0.06f;
            kneeElastic.dampening = 0.79f;


            disableSwoop = GameController.Instance.GameMode == GameController.GameModes.Multiplayer;
        }

        public void Update()
        {
            if (!active)
            {
                return;
            }

            if(bp!=null)
            {
                timeSinceConnected += Time.deltaTime;
                timeSwinging += Time.deltaTime;
                if (bp.isStanding())
                {
                    // A standing ball moving slower than 5 near its resting spot is stopped. For
                    // length 20, that spot is x within 3 of the clip and a z gap between 18 and
                    // 22.
                    if (bp.rb.velocity.sqrMagnitude < 5f*5f)
                    {
                        if (Mathf.Abs(bp.GetX() - ropeController.transform.position.x) < 2+length*0.05f)
                        {
                            if (Mathf.Abs(Mathf.Abs(bp.GetZ() - ropeController.transform.position.z) - length) < 2 )
                            {
                                bp.rb.angularVelocity = Vector3.zero;
                                bp.rb.velocity = Vector3.zero;
                            }
                        }
                    }
                }



                if (bp.playerControlled)
                {
                    if (bp.whiteBallController.aiming)
                    {
                        // The stick must be mostly sideways: x 0.8 with y 0.15 qualifies (0.2 >
                        // 0.15), but y 0.25 does not.
                        bool eligibleForSwoop = (!disableSwoop && Mathf.Abs(bp.whiteBallController.aimStickPosition.x) * 0.25f > Mathf.Abs(bp.whiteBallController.aimStickPosition.y));
                        if(eligibleForSwoop)
                        {
                            ropeController.swooshSprite.flipX = bp.whiteBallController.aimStickPosition.x < 0;
                        }
                        ropeController.SetSwooshVisible(eligibleForSwoop, bp, maxLength);
                        // The swoosh sits at the ball and scales with rope length.
                        ropeController.swooshSprite.transform.position = endPosition;
                        ropeController.swooshSprite.transform.localScale = Vector3.one * length;
                    }
                    else
                    {
                        ropeController.SetSwooshVisible(false, bp, 50f);
                    }

                    timeSinceFired = bp.whiteBallController.timeSinceFired;

                    // A shot within the last 0.02 s restarts settling and the swing timer and
                    // clears the return block.
                    if (timeSinceFired < 0.02f)
                    {
                        // just fired!
                        settleTime = 0f;
                        timeSwinging = 0f;
                        ropeController.connectedFrom = null;
                    }

                    // Disable running 
                    bp.whiteBallController.canRun = false;



                    // we add a comfort length control for player ball, makes the shots a little more generous!
                    // controlled by up and down, so don't need a physical button press to do it
                    length += -bp.whiteBallController.player.Input.GetWalkY() * Time.deltaTime * 20;
                    // Longer ropes give stronger shots: length 40 gives 1.4.
                    bp.whiteBallController.customFireForceMultiplier = 1f + (length / 100f);

                    // After 1.5 s standing still, velocity is zeroed on every step.
                    if (bp.isStandingStill)
                    {
                        if (settleTime > 1.5f)
                        {
                            bp.rb.velocity = Vector3.zero;
                        }
                        else
                        {
                            settleTime += Time.deltaTime;
                        }
                    }
                    else
                    {
                        settleTime = 0f;
                    }
                }
                else if (bp.isStanding())
                {
                    ropeController.connectedFrom = null;
                    timeSinceFired = 1f;
                    // we are animating to a new position, so bring the AI ball to a stand-still!
                    if (targetLength > length + 1f)
                    {
                        settleTime = 0f;
                        length += Time.deltaTime * 12f;
                    }
                    else if (targetLength < length - 1f)
                    {
                        settleTime = 0f;
                        length -= Time.deltaTime * 12f;
                    }

                    else if (settleTime > 1.5f)
                    {
                        bp.rb.velocity = Vector3.zero;

                    }
                    else
                    {
                        settleTime += Time.deltaTime;
                    }

                }
                else
                {
                    // A rolling AI ball moves its length toward the target at half that rate, and
                    // settling keeps resetting.
                    if (targetLength > length + 1f)
                    {
                        settleTime = 0f;
                        length += Time.deltaTime * 6f;
                    }
                    else if (targetLength < length - 1f)
                    {
                        settleTime = 0f;
                        length -= Time.deltaTime * 6f;
                    }
                    timeSinceFired = 1f;

                    settleTime = 0f;

                    // just in case!
                    if (bp.timeSinceBallCollision < 0.1f)
                    {
                        ropeController.connectedFrom = null;
                    }
                }
                

                




                // the below does some calculations to see whether we should pull that ball person in, drag them against their will, or go the other way
                bp.lookAtThis = ropeController.transform;
                // Horizontal offset from the clip to the ball.
                tv = bp.GetPosition() - ropeController.transform.position;
                tv.y = 0f;
                if (bp.playerControlled && !bp.isStanding())
                {
                    // A rolling player ball re-measures the length as distance + 1 in two cases.
                    // One is when it is not far below the clip: for length 20, z offset -10 > -17.
                    // The other is a fresh roll moving fast and mostly along z. Both need no
                    // collision in the last second. The length locks if the ball is slower than
                    // 30.
                    if (bp.timeSinceBallCollision > 1f && (tv.z > -0.85f * length || (bp.timeInBallPersonState < 0.5f && (Mathf.Abs(bp.rb.velocity.x)*0.25f < Mathf.Abs(bp.rb.velocity.z)|| disableSwoop) && bp.rb.velocity.sqrMagnitude > 50f * 50f)))
                    {
                        // is it far enough away from the rope connection point to not actually affect rope length? Allow to set rope length, or drag it around
                        if (!lockRopLength)
                        {
                            length = tv.magnitude + 1;
                            lockRopLength = bp.rb.velocity.sqrMagnitude < 30f * 30f;
                        }
                    }
                    else
                    {
                        if (bp.timeInBallPersonState < 0.1f && tv.sqrMagnitude > length * length)
                        {
                            lockRopLength = tv.z < -0.85f * length; // lock the rope length if we're coming in  from underneath - makes the yanking to wall and pockets more intuitive.
                        }
                    }
                }
                else if (bp.playerControlled)
                {
                    // A standing player ball unlocks, so its next roll can re-measure.
                    lockRopLength = false;
                }

                // The rope is taut: the ball is beyond length, and not in the first 0.05 s after a
                // shot.
                if (tv.sqrMagnitude > (length * length) && timeSinceFired > 0.05f)
                {
                    float tvm = tv.magnitude;

                    Debug.DrawLine(bp.GetPosition(), bp.GetPosition() - bp.rb.velocity, Color.green, 1f);

                    tv /= tvm;
                    // Default redirection mirrors the velocity about the rope direction.
                    tv2 = Vector3.Reflect(bp.rb.velocity, tv);

                    // if the projected bounce off the rope is close to vertical, hop to the other directions

                    Vector3 tv3 = tv;
                    // tv3 is the rope direction turned 90 degrees in the XZ plane, i.e. the swing
                    // tangent.
                    tv3.x = tv.z;
                    tv3.z = -tv.x;

                    float dp = Vector3.Dot(tv3, bp.rb.velocity.normalized);

                    // With enough tangential motion, the ball keeps its speed but goes along the
                    // tangent, flipped to match its heading. A mostly radial, fast AI hit only
                    // triggers a jolt, at most once a second.
                    if(Mathf.Abs(dp)>0.3f)
                    {
                        if (dp < 0)
                        {
                            tv3 *= -1;
                        }

                        tv2 = tv3.normalized * bp.rb.velocity.magnitude;
                        tv2.y = 0;
                    }
                    else if (timeSinceJolt > 1f)
                    {

                        if(bp.rb.velocity.sqrMagnitude > 50f*50f && !bp.playerControlled)
                        {
                            timeSinceJolt = 0f;
                            ropeController.particles.Play();
                            SFXController.Play("CLIMBING_ROPE_SMALL_JOLT", ropeController.audioSource,-1,-1,false);
                        }
                    }

                    // The redirection only applies above speed 60. Slower balls just lose 1%.
                    if (tv2.sqrMagnitude > 60f * 60f)
                    {
                        bp.rb.velocity = tv2;
                    }
                    else
                    {
                        bp.rb.velocity *= 0.99f;
                    }

                    //pull ball person into the required slot, maintaining length
                    tv *= length;
                    tv += ropeController.transform.position;
                    tv.y = bp.GetY();
                    bp.rb.MovePosition(tv);

                    // Only the x gap to the spot directly behind the clip remains. A ball 10 to
                    // the right gets force -50 in x; gaps are capped at 15, so force at 75.
                    tv = ropeController.transform.position + Vector3.back * length - bp.GetPosition();
                    tv.y = 0f;
                    tv.z = 0f;
                    if (tv.sqrMagnitude > 15f * 15f)
                    {
                        tv = tv.normalized * 15f;
                    }
                    else
                    {
                        bp.rb.velocity *= 0.98f;
                    }


                    bp.rb.AddForce(tv * 5f);
                }

                // yank direction
                float sleepOffset = Mathf.Abs(bp.GetZ() - (ropeController.transform.position.z - length));
                bp.HoldRoll = (sleepOffset > 5.5f  &&  timeSwinging < 3);
                if (bp.HoldRoll && bp.isStanding())
                {
                    bp.KnockOver();
                }
                // An extra 2% damping on every step while tethered.
                bp.rb.velocity *= 0.98f;
                endPosition = bp.GetPosition();
                // Over a hole, any non-white ball is aimed at the pocket and released, except a
                // black ball that is not magic. After release, bp is null.
                if (bp.isOverHole()){
                    if(bp.ballPersonType != BallPerson.BallPersonType.White)
                    {
                        if (bp.ballPersonType != BallPerson.BallPersonType.Black || bp.isMagic)
                        {
                            bp.rb.velocity = bp.currentPocket.GetGlobalPosition() - bp.GetPosition();
                            bp.rb.angularVelocity = Vector3.zero;
                            DisconnectBallPerson(bp.GetPosition());
                        }
                    }
                }
            } // End if bp connected

            if (bp != null)
            {
                endPosition.y = bp.GetY()-1f;
            }
            else
            {
                endPosition.y = ropeY;
            }

            tv = endPosition - ropeController.transform.position;
            tv.y = 0f;
            float rd = tv.magnitude;


            if(bp==null)
            {
                // A loose rope's length closes 2.5% of the gap per step toward the real distance,
                // but stays at or above 12.
                length = Mathf.Lerp(length, tv.magnitude, 0.025f); // squish in the disconnected rope
            }


            tv *= 0.5f;
            // The middle point starts halfway and is pushed back in z by half the slack. With
            // length 20 and distance 12, it moves back 4.
            tv.z -= (length - rd) / 2f;// to pull the knee in towards the wall when the distance is shorterr

            kneeElastic.target = ropeController.transform.position + tv;
            kneeElastic.target.y = ropeY;
            if (bp != null)
            {
                if (bp.GetY() < 3)
                {
                    tv = bp.GetPosition();
                    tv.y = ropeY;
                    // Lerp clamps its factor, so a ball at y 2.5 pulls the middle point halfway
                    // toward it. At y 2 or below, the point sits over the ball.
                    kneeElastic.target = Vector3.Lerp(kneeElastic.target, tv, 3 - bp.GetY());
                }
            }
            kneeElastic.Update();


            // Point 1 is the eased middle point and point 2 the ball end, with point 0 fixed at
            // the clip.
            ropeLineObject.MovePointTo(kneeElastic.current, 1);
            ropeLineObject.MovePointTo(endPosition, 2);

            timeSinceJolt += Time.deltaTime;


        }

        /// <summary>
        /// Subscribed in ConnectBall and removed in DisconnectBallPerson, so bp is set whenever it
        /// runs. A rolling ball hitting a standing tethered one with impact over 70 restarts the
        /// swing timer, which lets HoldRoll knock it over.
        /// </summary>
        public void OnBallCollisionEnter(Collision col)
        {
            BallPerson ballperson = BallPersonHelpers.GetBallPersonFromCollision(col);
            if (ballperson != null)
            {
                if (bp.isStanding()){
                    if (!ballperson.isStanding())
                    {
                        if(col.impactForceSum.sqrMagnitude > 70f*70f)
                        {
                            timeSwinging = 0f;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Disabling the clip's trigger stops other balls from roping in while this one is
        /// attached. The knot lies flat with a random spin and grows from 0 to 4.77 over a second.
        /// </summary>
        public void ConnectBall(BallPerson _bp)
        {
            SFXController.Play("CLIMBING_ROPE_CLIP_IN", ropeController.audioSource, -1, -1, false);

            if (ropeController.particles != null)
            {
                ropeController.particles.Play();
            }

            timeSwinging = 0f;

            bp = _bp;
            bp.OnDelegateCollisionEnter += new BallPerson.CollisionDelegate(OnBallCollisionEnter);
            timeSinceConnected = 0f;
            ropeController.sphereCollider.enabled = false;
            ropeController.knotSprite.enabled = true;
            ropeController.knotSprite.transform.localScale = Vector3.zero;
            ropeController.knotSprite.transform.localEulerAngles =( Vector3.right * 90f )+(Vector3.up * UnityEngine.Random.Range(0f, 360f));


            if (ropeController.colourRopeToBall && _bp.playerControlled){
                ropeController.knotSprite.color = _bp.whiteBallController.particleColours[0];
                ropeLineObject.lineRenderer.SetColors(_bp.whiteBallController.particleColours[0], _bp.whiteBallController.particleColours[0]);
            }

            if (_bp.playerControlled)
            {
                // At this point maxLength still holds the rope's initial 60, giving 66.
                _bp.whiteBallController.AimDisplay.maximumAimLength = maxLength*1.1f;
            }
            iTween.ScaleTo(ropeController.knotSprite.gameObject, Vector3.one*4.77f, 1f);
        }

        /// <summary>
        /// Unhooks the collision handler, re-enables the trigger and shrinks the knot. It returns
        /// length minus the horizontal distance to _endPosition, which can be negative.
        /// </summary>
        public float DisconnectBallPerson(Vector3 _endPosition)
        {
            endPosition = _endPosition;
            float sq = Rugs.RugsUtilities.Vector3XZSqrDistance(ropeController.transform.position, endPosition);
            if (bp != null)
            {
                bp.OnDelegateCollisionEnter -= OnBallCollisionEnter;
            }
            bp = null;
            ropeController.sphereCollider.enabled = true;
            iTween.ScaleTo(ropeController.knotSprite.gameObject, Vector3.zero, 1f);
            return length - Mathf.Sqrt(sq);
        }

    }

}
