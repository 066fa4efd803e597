/*
 * Draws the aiming guide for a shot: a line from the player's ball to whatever it first hits, an
 * arrow for the rebound, and, when another ball is struck, a further line for that ball's path.
 * UpdateAim casts from the ball and draws pass 0. If a ball is hit, it calls itself for that ball
 * as pass 1, and likewise on to pass 2. Each pass draws into its own AimSpriteManager, which owns
 * one instantiated copy of the aim prefab. Aiming over a hole records the pass in holePass and
 * moves camera focus to that hole through the overHole and collisionHole setters. EndAim hides
 * every pass.
 */
using Rugs;
using UnityEngine;

// Attaches a sprite of the shot's rebound trajectory to each ball.
public class AimDisplay
{
    // # of longest trajectories to render, where # of bounce trajectories = pass - 1
    private int MAX_PASS = 2;
    /// <summary>
    /// Assigned nowhere in the code shown.
    /// </summary>
    private float targetLength;
    // Player's ball
    private BallPerson ballPersonOrigin;
    // Other ball collided with
    private BallPerson collisionBallPerson;
    // Non ball collided with
    internal Collider collisionNonBall;
    // Whatever hole user is aiming at right now
    private Collider _collisionHole;
    // Result of the last aim cast
    private RaycastHit hit;
    // Ray used for aim casts, described by a starting point and direction
    private Ray ray;
    // Angle from ball to target item
    private float angle;
    // Vector from ball to target item
    private Vector3 direction;
    // Position of the ball where it meets the hit collider
    private Vector3 myPositionAtBounce;
    // Other ball's position to calculate direction to center of other object at bounce point
    private Vector3 otherPosition;
    // Vector from bounce point to target item
    private Vector3 directionToOtherBall;
    // Vector from bounce point to ball
    private Vector3 myBounceDirection;
    /// <summary>
    /// Assigned nowhere in the code shown.
    /// </summary>
    private Vector3 directionToBounce;
    // Cached up vector
    private Vector3 up;
    // Vector 0,0,0
    private Vector3 zero;
    // Opposite of up vector
    private Vector3 down;

    /// <summary>
    /// One manager per pass, so MAX_PASS + 1 of them: index 0 draws the shot from the player's
    /// ball, and indices 1 and 2 draw the paths of the balls hit in turn.
    /// </summary>
    internal AimDisplay.AimSpriteManager[] aimSpriteManagers;

    // Where the first aim line ends
    internal Vector3 firstReboundPosition;
    /// <summary>
    /// Pass that UpdateAim is currently drawing. Because each recursive call overwrites it, it
    /// holds the deepest pass reached once the whole update has returned.
    /// </summary>
    private int currentPass;
    // Whether the aim currently ends over a hole
    private bool _overHole;

    // Whether the aim went over a hole on a later pass
    private bool rumbling;
    //  bounce position of the other object if a collision is detected
    private Vector3 otherBouncePosition;
    // Direction the other ball is pushed in after a collision
    private Vector3 otherBounceDirection;
    // Objects to trace trajectories around
    private int aimLayerMask;
    // Highest pass index shown in this update
    private int maxIndexThisUpdate;

    // Color of regular trajectory sprite (white)
    private Color color;

    // Color of trajectory sprite that shows the ball going into a hole (Yellow)
    private Color colorPocket;

    // offset in everything we do, so we can trigger on the top of the sphere
    private Vector3 fYO;

    /// <summary>
    /// Upper bound on the length passed to UpdateAim, and the reach of the sphere cast. A shot that
    /// hits nothing is drawn out to this distance.
    /// </summary>
    public float maximumAimLength = 200f;
    // aimSpriteManagers index. Where they last bounced into a hole
    private int holePass = -1;


    public AimDisplay(BallPerson bp)
    {
        ballPersonOrigin = bp;
        ray = new Ray();
        up = Vector3.up;
        zero = Vector3.zero;
        down = Vector3.down;
        direction = zero;

        // Offset from the ball's centre down to its base, so the sprites lie at the bottom of the
        // ball rather than at its centre.
        fYO = down * bp.ballRadius;

        overHole = false;
        

        // Bit mask with one bit per layer the aim casts may hit. Any layer left out here is passed
        // through by the guide.
        aimLayerMask = 1 << KEY.LAYER_BALL | 1 << KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM | 1 << KEY.LAYER_CUSHION | 1 << KEY.LAYER_HOLES | 1 << KEY.LAYER_DEFAULT | 1 << KEY.LAYER_BALL_ONLY;

        // Loaded once and handed to every manager; each manager instantiates its own copy of this
        // prefab.
        GameObject aimDisplayPermanentPool = Resources.Load<GameObject>("_Prefabs/aimDisplay");
        aimSpriteManagers = new AimSpriteManager[MAX_PASS + 1];

        colorPocket = Color.yellow;
        colorPocket.a = 1;


        color = Color.white;
        color.a = 1;

        for (int i = 0; i <= MAX_PASS; i++)
        {
            AimSpriteManager aimSpriteManager = new AimSpriteManager();
            aimSpriteManager.CreateSprites(aimDisplayPermanentPool);
            aimSpriteManager.defaultColor = color; //setting default color for ball rebounds after bounce stuff
            aimSpriteManager.pocketColor = colorPocket;
            aimSpriteManager.SetColor(color);
            aimSpriteManager.Hide();
            // Only the pass 1 manager, which draws the first ball that is hit, shows the focus
            // ring.
            aimSpriteManager.showFocusRing = i == 1;
            aimSpriteManagers[i] = aimSpriteManager;
        }
    }
    internal void SetTeamColor(Color teamCol)
    {
        // With alwaysShowMainRing set, Show followed by Hide leaves only the main ring sprite of
        // pass 0 enabled, so the player's ball stays ringed in the team colour while no aim is
        // shown.
        aimSpriteManagers[0].alwaysShowMainRing = true;
        aimSpriteManagers[0].Show();
        aimSpriteManagers[0].Hide();
        for (int i = 0; i <= MAX_PASS; i++)
        {
            aimSpriteManagers[i].SetColor(teamCol);
            aimSpriteManagers[i].defaultColor = teamCol; //setting default color for ball rebounds after bounce stuff
        }
 
    }
    /// <summary>
    /// The hole the camera is told to focus on. Assigning a new hole removes the old one from the
    /// camera's focus items and adds the new one at MEDIUM priority; assigning the same value does
    /// nothing.
    /// </summary>
    private Collider collisionHole
    {
        get
        {
            return _collisionHole;
        }
        set
        {
            if(_collisionHole == value)
            {
                return;
            }
            if(_collisionHole != null)
            {
                
                CameraManager.instance.RemoveFocusItem(_collisionHole.gameObject, true);
            }
            _collisionHole = value;
            
            if(_collisionHole != null)
            {
                
                CameraManager.instance.AddFocusItem(_collisionHole.gameObject, (int)CameraManager.FocusType.MEDIUM);
            }
        }
    }

    public Collider AimingAtNonBall
    {
        get
        {
            return this.collisionNonBall;
        }
    }


    // Whether the aim ends over a hole; updates the camera focus on that hole
    internal bool overHole
    {
        get
        {
            return _overHole;
        }
        // Acts only when the value changes. Turning it on records the current pass in holePass, so
        // later passes can tell whose hole this is.
        set
        {
            if (value == _overHole)
            {
                return;
            }
            _overHole = value;
            if (_overHole)
            {
                holePass = currentPass;
                if (collisionHole != null && collisionHole != collisionNonBall)
                {
                    CameraManager.instance.RemoveFocusItem(collisionHole.gameObject, true);
                }
                // Assigning collisionHole adds the hole at MEDIUM priority through that property's
                // setter; the next line then adds it again at HIGHEST.
                collisionHole = collisionNonBall;
                CameraManager.instance.AddFocusItem(collisionHole.gameObject, (int)CameraManager.FocusType.HIGHEST);
                
            }
            else if (collisionHole != null)
            {
                CameraManager.instance.RemoveFocusItem(collisionHole.gameObject, true);
                collisionHole = null;
            }
            // rumbling is set only when the hole is reached by a ball other than the player's own,
            // that is, on pass 1 or later.
            if (_overHole && currentPass != 0)
            {
                rumbling = true;
                
            }
            else if (rumbling)
            {
                rumbling = false;
                
            }
        }
    }

    // Create flashing focus circle after user has selected a ball
    public void PlayLockOnFlare()
    {
        aimSpriteManagers[1].PlayLockOnFlare();
    }


    // Scale the line overlay and the focus circle
    public void SetLineOverlayPercent(float overlayScale)
    {
        aimSpriteManagers[0].overlayScale = overlayScale;
        aimSpriteManagers[1].SetFocusRingPercent(overlayScale);
    }

    // Tint the rebound arrow by the warning level
    public void SetReboundWarningLevel(float amount)
    {
        aimSpriteManagers[0].SetReboundColor(amount);
    }


    // Aim along an angle in the horizontal plane
    public void UpdateAim(float _angle, float length)
    {
        // The angle is in radians on the XZ plane. For example, 0 aims along +x and PI/2 aims
        // along +z.
        angle = _angle;
        direction.x = Mathf.Cos(angle);
        direction.z = Mathf.Sin(angle);


        UpdateAim(direction, length, ballPersonOrigin, 0);
    }

    // Deactivate focus circles and visibility of trajectory aim
    public void EndAim()
    {
        // Clears every pass's line and lock-on ring. It sets _overHole directly, which bypasses
        // the setter, so camera focus items and rumbling are left as they were.
        int i = 0;
        for (int maxPass = MAX_PASS; i <= maxPass; i++)
        {
            aimSpriteManagers[i].Hide();
            aimSpriteManagers[i].HideLockOn();
        }
        _overHole = false;
    }



    // if aiming at own ball
    public void UpdateNoAim()
    {
        // Keeps only the pass 0 base sprite sized to the ball and placed under it, with no cast;
        // the ball can move between frames, so the origin is refreshed here.
        fYO = down * ballPersonOrigin.ballRadius;
        AimSpriteManager aimSpriteManager = aimSpriteManagers[0];
        aimSpriteManager.SetScale(ballPersonOrigin.ballRadius * 2f);
        aimSpriteManager.SetOrigin(ballPersonOrigin.GetPosition() + fYO);

    }



    // Cast the aim from a ball, draw its line and rebound, and follow into a hit ball for the next pass
    public void UpdateAim(Vector3 _dir, float length, BallPerson _ballPersonOrigin, int pass = 0)
    {

        BallPerson previousBallPerson = null;

        // Only the clamped value is passed on to later passes; the sphere cast below always
        // reaches maximumAimLength.
        length = Mathf.Min(length, maximumAimLength);
        // Recomputed on each call because a later pass draws from a different ball, whose radius
        // can differ.
        fYO = down * _ballPersonOrigin.ballRadius;

        aimSpriteManagers[pass].Show();
        // Pass 0 later reads this value to see how deep the chain went; each recursive call raises
        // it.
        maxIndexThisUpdate = pass;
        currentPass = pass;
        direction = _dir; // vector
        // Flattening the direction keeps every cast and reflection in the horizontal plane.
        direction.y = 0f;

        ray.origin = _ballPersonOrigin.GetPosition();
        ray.direction = direction;


        AimSpriteManager aimSpriteManager = aimSpriteManagers[pass];
        aimSpriteManager.SetScale(_ballPersonOrigin.ballRadius * 2f);
        aimSpriteManager.SetOrigin(ray.origin + fYO);

        // A short ray reaching just past the ball's radius catches objects already touching the
        // ball, which a sphere cast starting there can miss. If it finds nothing, the sphere cast,
        // as wide as the ball, is used instead.
        bool skinnyCast = Physics.Raycast(ray, out hit, _ballPersonOrigin.ballRadius * 1.05f, aimLayerMask, QueryTriggerInteraction.Collide);


        // Whether casting a regular raycast will get a hit, or if ball is near a wall.
        if (skinnyCast || Physics.SphereCast(ray, _ballPersonOrigin.ballRadius, out hit, maximumAimLength, aimLayerMask, QueryTriggerInteraction.Collide))
        {
            // With a sphere cast this is the ball's centre at the moment of contact, not the
            // contact point itself.
            myPositionAtBounce = ray.origin + ray.direction * hit.distance;
            aimSpriteManager.SetEndPoint(myPositionAtBounce + fYO, _ballPersonOrigin.ballRadius, -1f);

            // Must come after SetEndPoint, because it measures its angle against the mainAngle
            // that SetEndPoint stores.
            aimSpriteManager.AimReboundSpriteAtCollision(hit.point);
            myBounceDirection = Vector3.Reflect(direction, hit.normal);
            myBounceDirection.y = 0f;
            myBounceDirection.Normalize(); 
            if (hit.collider.CompareTag("Sphere"))
            {
                previousBallPerson = collisionBallPerson = BallPersonHelpers.GetBallPersonFromCollider(hit.collider);
                collisionNonBall = null;
                // Hitting a ball on the same pass that last found a hole means the hole is no
                // longer the target.
                if (holePass == pass)
                {
                    overHole = false;
                }
                otherPosition = collisionBallPerson.GetPosition();





                // aligning the direction towards dir in the case of shallow bounces this removes the lateral angle diff in the red line

                float dot = direction.DotXZ(myBounceDirection);

                // Shot trajectory angle
                myBounceDirection = Vector3.Lerp(myBounceDirection, direction, 0.75f + dot * 0.25f);





                // get vector we'll need to rotate if collision is detected
                directionToOtherBall = otherPosition - myPositionAtBounce;
                // The path for the hit ball starts from the line joining the two centres,
                // flattened to XZ.
                directionToOtherBall.y = 0f;
                directionToOtherBall.Normalize();

                dot = direction.DotXZ(directionToOtherBall);

                //calculate how much collision deflection... 

                float angleDifferenceToAdjust = (0.5f + Mathf.Cos(dot * Mathf.PI) * 0.5f) * 33 * Mathf.Deg2Rad;


                bool isOnLeft = direction.IsOnLeft(otherPosition - myPositionAtBounce);

                if (isOnLeft)
                {
                    // The sign flips the deflection to match which side of the shot line the other
                    // ball sits on.
                    angleDifferenceToAdjust = angleDifferenceToAdjust * -1;
                }

                otherBounceDirection = directionToOtherBall;
                // Writes the hit ball's outgoing direction into otherBounceDirection, from the
                // centre-line direction and the signed deflection. The next pass casts along it.
                PridedexUtils.GetProjectedPoint2D(directionToOtherBall.x, directionToOtherBall.z, angleDifferenceToAdjust, ref otherBounceDirection);


            }
            else
            {
                previousBallPerson = collisionBallPerson = null;
                collisionNonBall = hit.collider;

                if (hit.collider.isTrigger)
                {
                    if (hit.collider.CompareTag("Hole"))
                    {
                        // Points the rebound straight up, and a zero-length rebound is drawn, so
                        // no rebound arrow shows over a hole.
                        myBounceDirection = up * 10;
                        overHole = true;
                        aimSpriteManager.SetRebound(zero, -1f, null);
                    }
                    else
                    {
                        overHole = false;
                    }

                }
                else
                {
                    overHole = false;
                }

            }

            ReboundManager reboundManager = hit.collider.GetComponent<ReboundManager>();
            aimSpriteManager.ballTarget = collisionBallPerson;

            

            // The hole look applies only on the pass that found the hole, even if overHole is
            // still set from another pass.
            if (overHole && holePass == pass)
            {
                aimSpriteManager.TargetingHole(holePass);
            }
            else if (reboundManager != null && !reboundManager.ignore && (reboundManager.Filter == null || reboundManager.Filter.IsAllowed(_ballPersonOrigin)))
            {
                if (reboundManager.showReboundAngle)
                {
                    aimSpriteManager.SetRebound(myBounceDirection, 10f, reboundManager.sprite);
                }
                else
                {
                    aimSpriteManager.TargetSpecial(reboundManager.sprite);
                }
            }
            else
            {
                aimSpriteManager.SetRebound(myBounceDirection, 10f, null);
            }

            // Recursion stops at MAX_PASS or at a ball flagged to skip its pass. A hit ball is
            // drawn along otherBounceDirection from its own position.
            if (collisionBallPerson != null && pass < MAX_PASS && !collisionBallPerson.ignoreNextAimDisplayPass)
            {
                UpdateAim(otherBounceDirection, length, collisionBallPerson, pass + 1);
            }
        }
        else
        { 
            overHole = false;
            collisionNonBall = null;
            previousBallPerson = collisionBallPerson = null;
            // With nothing hit, the line runs the full maximum length and the rebound sprite is
            // hidden.
            aimSpriteManager.SetEndPoint(_ballPersonOrigin.GetPosition() + _dir * maximumAimLength, _ballPersonOrigin.ballRadius);
            aimSpriteManager.TargetSpecial(null);
        }
        // Runs last, after all deeper passes have returned, so maxIndexThisUpdate already holds
        // the deepest pass drawn this update.
        if (pass == 0)
        {
            firstReboundPosition = aimSpriteManagers[0].GetEndPoint();
            for (int i = maxIndexThisUpdate + 1; i <= MAX_PASS; i++)
            {
                // Hides managers for passes left over from a longer chain in an earlier update.
                aimSpriteManagers[i].Hide();
            }
            if (ballPersonOrigin.whiteBallController.lockOnBallPerson != null && ballPersonOrigin.whiteBallController.lockOnBallPerson != previousBallPerson)
            {
                // When locked onto a ball other than the one hit first, the overlay is set to the
                // gap between the two balls' surfaces: the distance between centres minus both
                // radii.
                aimSpriteManager.SetOverlayHeight((ballPersonOrigin.positionStore - ballPersonOrigin.whiteBallController.lockOnBallPerson.positionStore).magnitude - ballPersonOrigin.ballRadius - ballPersonOrigin.whiteBallController.lockOnBallPerson.ballRadius);
            }
        }
        // The lock-on ring is drawn by pass 1 when a chain exists, otherwise by pass 0. Pass 1
        // runs inside pass 0's recursion, so it places the ring before pass 0 reaches the line
        // below.
        if (ballPersonOrigin.whiteBallController.lockOn && (pass == 1 || (pass == 0 && maxIndexThisUpdate == 0)))
        {
            aimSpriteManager.SetLockOnPosition(ballPersonOrigin.whiteBallController.lockOnBallPerson);
        }
        if (pass == 0 && (maxIndexThisUpdate > 0 || !ballPersonOrigin.whiteBallController.lockOn))
        {
            aimSpriteManager.HideLockOn();
        }
    }


    /// <summary>
    /// Holds one instantiated aim prefab and its child transforms. CreateSprites must run before
    /// any other member, since every other member reads the transforms it caches.
    /// </summary>
    internal class AimSpriteManager
    {
        private GameObject mainSprite;

        private SpriteRenderer mainSpriteSr;

        private SpriteRenderer focusCircleSprite;

        /// <summary>
        /// Heading of the current line in degrees. Both SetEndPoint and SetRebound overwrite it, so
        /// the rebound sprite must be aimed between the two calls.
        /// </summary>
        private float mainAngle;

        private float angleFromBouncePointToCollision;

        private Transform mainTransform;
        private Transform focusCircleTransform;

        private Transform line;

        SpriteRenderer lineSr;

        private Transform lineOverlay;

        private Transform lineEnd;
        SpriteRenderer lineEndSr;

        private Transform rebound;

        /// <summary>
        /// The vector from the origin to the last end point, in world units.
        /// </summary>
        internal Vector3 direction;

        private Transform reboundLineContainer;

        private Transform reboundLine;

        private Transform reboundLineEnd;

        /// <summary>
        /// Scratch vector reused by most methods.
        /// </summary>
        private Vector3 tv;

        private bool lineIsTooShortForReboundDisplays;

        private SpriteRenderer[] spriteRenderers;

        SpriteRenderer lineOverlaySpriteRenderer;

        public Color defaultColor;
        public Color pocketColor;
        private ParticleSystem lockOnParticles;
        private AimSpriteManager child;
        internal BallPerson ballTarget;
        internal bool alwaysShowMainRing;
        SpriteRenderer reboundSpriteRenderer;
        Sprite reboundSprite;
        internal bool showFocusRing;
        private Color color;

        float scale = 1;
        private float _overlayScale;

        internal bool visible = true;

        internal Color reboundColourRegular = Color.black;
        internal Color reboundColourWarning = Color.red;
        internal Color reboundColourOther = Color.white;


        public float overlayScale
        {
            get
            {
                return _overlayScale;
            }
            set
            {
                // Scales the overlay's height by the line's current y scale, so it must be applied
                // again whenever the line is resized, as SetEndPoint does.
                _overlayScale = value;
                tv = line.localScale;
                tv.y *= overlayScale;
                lineOverlay.localScale = tv;
            }
        }

        public void SetOverlayHeight(float distance)
        {
            tv = line.localScale;
            // Divides by scale because mainTransform is scaled by the ball's diameter. For
            // example, a 3-unit gap at scale 1.5 gives a local height of 2.
            tv.y = distance / scale;
            lineOverlay.localScale = tv;
        }

        public void SetScale(float _scale)
        {
            scale = _scale;
            mainTransform.localScale = Vector3.one * scale;
        }

        public Vector3 GetOrigin()
        {
            return mainTransform.position;
        }

        public void SetOrigin(Vector3 pos)
        {
            // The small lift above the origin point raises the sprite slightly off the surface.
            mainTransform.position = pos + Vector3.up * .1f;
        }


        //  trajectory line of aiming at bounceable objects
        public void SetEndPoint(Vector3 pos, float radius, float length = -1f)
        {
            tv = pos - mainTransform.position;
            direction = tv;
            // The prefab lies along local +x and is turned by -90 on x and by this value on y, so
            // the line faces the end point on the XZ plane.
            mainAngle = (90f - tv.getAngleXZ());
            if (length == -1)
            {
                length = tv.magnitude;
            }
            length /= scale;
            tv = line.localScale;
            // Line height in local units, minus the line's own offset from the origin. For
            // example, a distance of 3 at scale 1 with a 0.5 offset gives 2.5.
            tv.y = (length - line.localPosition.x);

            // A line shorter than 0.075 local units cannot fit the rebound sprites. A strongly
            // negative height, below -0.45, is pinned to -0.05, and any other short height to 0.2;
            // length is then moved to match so the end cap sits at the line's tip.
            lineIsTooShortForReboundDisplays = tv.y < 0.075f;
            if (lineIsTooShortForReboundDisplays)
            {
                reboundSpriteRenderer.enabled = false;
                if (tv.y < -0.45f)
                {
                    tv.y = -0.05f;
                    length = tv.y + line.localPosition.x;
                }
                else
                {
                    tv.y = 0.2f;
                    length = tv.y + line.localPosition.x;
                }
                line.localScale = tv;
                overlayScale = _overlayScale;
            }
            else
            {
                line.localScale = tv;
                overlayScale = _overlayScale;
            }
            tv.x = -90f;
            tv.y = mainAngle;
            tv.z = 0f;
            mainTransform.localEulerAngles = tv;
            lineEnd.localPosition = Vector3.right * length;
        }


        // ancillary projected arrow that displays the direction of rebound after a non ball collision if applicable
        public void AimReboundSpriteAtCollision(Vector3 collisionPoint)
        {
            // Angle from the line's end to the contact point, taken relative to mainAngle. This
            // turns the rebound sprite to face the surface that was struck.
            angleFromBouncePointToCollision = -(lineEnd.position - collisionPoint).getAngleXZ();
            tv.x = 0f;
            tv.y = 0f;
            tv.z = angleFromBouncePointToCollision - mainAngle - 90f;
            rebound.localEulerAngles = tv;
        }

        public Vector3 GetEndPoint()
        {
            return lineEnd.position;
        }
        public Vector3 GetStartPoint()
        {
            return mainTransform.position;
        }

        public void TargetingHole(int pass = 0)
        {
           
            // Pass 0 keeps its own colour; only the hit ball's path is tinted with pocketColor.
            if (pass != 0)
            {
                SetColor(pocketColor);
            }
            reboundLineContainer.gameObject.SetActive(false);
 
            reboundSpriteRenderer.enabled = false;

        }

        public void TargetSpecial(Sprite sprite)
        {
            // A given sprite replaces the rebound arrow, with no rebound line; null hides both.
            if (sprite != null)
            {
                reboundSpriteRenderer.sprite = sprite;
                reboundLineContainer.gameObject.SetActive(false);
                reboundSpriteRenderer.enabled = true;
            }
            else
            {
                reboundLineContainer.gameObject.SetActive(false);
                reboundSpriteRenderer.enabled = false;
            }
        }
  

        public void SetReboundColor(float warningAmount)
        {
            // Only the default rebound sprite is tinted, lerping from black at 0 to red at 1, so
            // 0.5 gives the midpoint. Replacement sprites are always drawn white.
            if (reboundSpriteRenderer.sprite == reboundSprite)
            {
                reboundSpriteRenderer.color = Color.Lerp(reboundColourRegular, reboundColourWarning, warningAmount);
            }
            else
            {
                reboundSpriteRenderer.color = reboundColourOther;
            }
        }
        public void SetRebound(Vector3 dir, float length = -1f, Sprite alternateReboundSprite = null)
        {
            // When the line is too short, the rebound line is collapsed to zero height and the
            // sprite hidden; the return also skips the colour reset below.
            if (lineIsTooShortForReboundDisplays)
            {
                tv = line.localScale;
                tv.y = 0;
                reboundLine.localScale = tv;
                reboundSpriteRenderer.enabled = false;
                return;
            }
            reboundSpriteRenderer.enabled = true;

            if (alternateReboundSprite != null)
            {
                reboundSpriteRenderer.sprite = alternateReboundSprite;
            }
            else
            {
                reboundSpriteRenderer.sprite = reboundSprite;
            }


            // Restores defaultColor, which clears any pocket tint left by TargetingHole on an
            // earlier update.
            SetColor(defaultColor);
            
            reboundLineContainer.gameObject.SetActive(true);
            tv = dir;
            mainAngle = -tv.getAngleXZ();
            if (length == -1f)
            {
                // A length of -1 means the direction's magnitude; the hole case passes zero here
                // and so draws no rebound.
                length = tv.magnitude;
            }
            length /= scale;
            tv = line.localScale;
            tv.y = length;
            reboundLine.localScale = tv;
            tv.x = -90f;
            tv.y = mainAngle;
            tv.z = 0f;
            // Set in world angles, unlike the main transform's local ones, so the rebound points
            // along the world direction dir.
            reboundLineContainer.eulerAngles = tv;
            reboundLineEnd.localPosition = Vector3.right * length;
        }
        public void CreateSprites(GameObject resourse)
        {
            // Each call makes a new instance, so calling it again on the same manager leaves the
            // previous copy in the scene.
            mainSprite = Object.Instantiate(resourse);
            mainTransform = mainSprite.transform;
            mainSpriteSr = mainTransform.GetComponent<SpriteRenderer>();
            line = mainTransform.Find("line");
            lineSr = line.Find("aimLineLongTaper").GetComponent<SpriteRenderer>();
            lineOverlay = mainTransform.Find("lineOverlay");
            lineOverlaySpriteRenderer = lineOverlay.GetComponent<SpriteRenderer>();
            lineEnd = mainTransform.Find("lineEnd");
            lineEndSr = lineEnd.Find("aimLineEnd").GetComponent<SpriteRenderer>();
            rebound = lineEnd.Find("rebound");
            reboundLineContainer = lineEnd.Find("reboundLine");
            reboundLine = lineEnd.Find("reboundLine/line");
            reboundLineEnd = lineEnd.Find("reboundLine/lineEnd");
            // Collected once here, so Show and Hide toggle every child renderer, including the
            // focus ring; renderers added later are not toggled.
            spriteRenderers = mainTransform.GetComponentsInChildren<SpriteRenderer>();
            focusCircleTransform = mainTransform.Find("aim_circle_focus");
            focusCircleSprite = focusCircleTransform.GetComponent<SpriteRenderer>();

            lockOnParticles = focusCircleTransform.GetComponent<ParticleSystem>();

            reboundSpriteRenderer = rebound.GetComponent<SpriteRenderer>();
            // Keeps the prefab's own rebound sprite, so SetRebound and SetReboundColor can tell it
            // apart from replacement sprites.
            reboundSprite = reboundSpriteRenderer.sprite;


        }

        public void SetColor(Color _color)
        {
            color = _color;
            lineSr.color = _color;
            mainSpriteSr.color = _color;
            lineEndSr.color = _color;
        }
        public void Show()
        {

            // Does nothing if already visible. Otherwise it enables every renderer, then sets the
            // focus ring from showFocusRing.
            if (!visible)
            {
                visible = true;
                for (int i = 0; i < spriteRenderers.Length; i++)
                {
                    spriteRenderers[i].enabled = true;
                }
                focusCircleSprite.enabled = showFocusRing;
            }
        }
        public void Hide()
        {
            // The focus ring is turned off even when the sprites are already hidden; the rest runs
            // only on a change from visible to hidden.
            focusCircleSprite.enabled = false;
            if (!visible)
            {
                return;
            }
            ballTarget = null;
            visible = false;
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].enabled = false;
            }
            if (alwaysShowMainRing)
            {
                // Leaves the base ring under the ball on while the rest of the guide is hidden.
                mainSpriteSr.enabled = true;
            }
        }
        public bool isVisible()
        {
            return visible;
        }

        // Sets Lock On circle height
        public void SetFocusRingPercent(float percent)
        {
            // Recentres the ring on the origin and sizes it by percent, which is relative to the
            // ball's diameter because of the parent's scale.
            focusCircleTransform.localPosition = Vector3.zero;
            focusCircleTransform.localScale = Vector3.one * percent;

        }

        public void PlayLockOnFlare()
        {
            lockOnParticles.Play();
        }

        // drives the focus ring on or off depending on current state user is in
        internal void SetLockOnPosition(BallPerson lockOnBallPerson)
        {

            if (lockOnBallPerson != null)
            {
                // Moves the ring to the lock-on ball's world position, then zeroes its local z
                // offset.
                focusCircleTransform.position = lockOnBallPerson.positionStore;
                tv = focusCircleTransform.localPosition;
                tv.z = 0;
                focusCircleTransform.localPosition = tv;
                focusCircleSprite.enabled = true;

            }
            else
            {
                // With no ball, the ring goes back to the centre of the origin; its enabled state
                // is left unchanged.
                focusCircleTransform.localPosition = Vector3.zero;
            }
        }

        internal void HideLockOn()
        {
            focusCircleSprite.enabled = false;
        }
    }
}
