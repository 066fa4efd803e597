using System.Collections;
using UnityEngine;
using Rugs;

public class MapFollower : MonoBehaviour
{
    public  Vector2 targetVel = Vector2.zero;
    [HideInInspector]
    public Vector2 vel;
    [HideInInspector]
    public Vector3 newPos;
    private Vector3 startSpriteOffset;
    public Vector3 trackThisOffset = Vector3.zero;
    [HideInInspector]
    public float speed;

	private float dir;
    private float scale = 1;

    //travel direction / the angle the object is moving and how it should be facing.
    [HideInInspector]
    public float travelDirection;

    public float targetTravelDirection;

    [HideInInspector]
    public float extraFloorDistance;

    [HideInInspector]
    public float extraFloorDistanceQuick;

    [HideInInspector]
    public float extraSpeed;

    int facingDir;
    int lastFacingDir;

    [HideInInspector]
    public Vector3 walkingRotation;

    //pauses the control of the object so it can move through code
    
    public bool disableControl;
    [HideInInspector]
    public GameObject characterObject;
    
    MapStuntWhiteBall stuntBall;
    
    public bool canWalk;

    [HideInInspector]
    public SpriteRenderer sr;

    [HideInInspector]
    public Animator anim;
    
    MarkerTemp[] levelMarkers;

    [HideInInspector]
    public Rigidbody rb;
    
    float railTravelDirection = 1;
    float railTravelSpeed = .25f;
    Vector3 tv;
    Vector3 distanceToTracker;
    public Transform trackThis;

    public float minDistance = 10;
    public float maxDistance = 20;
    public float startDistance = 10;

    public bool hideAtStart;

    public bool controlsManagedExternaly;
    private RugsPoly followPoly;
    float currentRailPosition;

    public Transform followThisBall;
    Transform followThisTransform;

    public float walkSpeed = 0.97f;

    public bool startFollowing;
    internal bool isFollowing;
    internal bool isActivelyFollowing;
    private float timeSinceDirectionChange;
    private float timeSinceFollow;

    [HideInInspector]
    public float timeSinceFollowPoly;

    internal Collider collider;

    private bool jumpToWhiteBallPosition;

    private void Awake()
    {
        isActivelyFollowing = false;
        isFollowing = false;
        
        timeSinceFollow = 2;
    }


    private void OnDestroy()
    {
        if (isActivelyFollowing && GameController.Instance != null && !GameController.Instance.mapFollowersFollowingOnSceneEntry.ContainsKey(name))
        {
            GameController.Instance.mapFollowersFollowingOnSceneEntry.Add(name, -distanceToTracker);
        }
    }

    public void SetWalkTo(Transform _walkToTransform)
    {
        followThisTransform = _walkToTransform;
        if (followThisTransform == null)
        {
            speed = 0;
            anim.SetFloat("speed", speed);
        }
    }

    public void SetFollowPoly(RugsPoly _poly, float _direction, float _speed = .25f)
    {
        followPoly = _poly;
        railTravelDirection = _direction;
        railTravelSpeed = _speed;
        if (railTravelDirection < 0)
        {
            currentRailPosition = 1;
        }
        else
        {
            currentRailPosition = 0;
        }
        disableControl = true;
        controlsManagedExternaly = true;
    }

    // Use this for initialization
    internal virtual void Start()
    {
        disableControl = false;
        characterObject = transform.Find("player").gameObject;
        startSpriteOffset = characterObject.transform.localPosition;
        anim = characterObject.GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        sr = characterObject.GetComponent<SpriteRenderer>();

        if (hideAtStart)
        {
            sr.enabled = false;
        }

        extraFloorDistance = 0;
        walkingRotation = characterObject.transform.localEulerAngles;

        this.collider = this.GetComponent<Collider>();

        if (GameController.Instance != null &&
            GameController.Instance.mapFollowersFollowingOnSceneEntry != null &&
            GameController.Instance.mapFollowersFollowingOnSceneEntry.ContainsKey(name))
        {
            GameController.Instance.mapFollowersFollowingOnSceneEntry.TryGetValue(name, out tv);
            GameController.Instance.mapFollowersFollowingOnSceneEntry.Remove(name);

            tv = tv + WorldWhiteBallController3D.instance.transform.position;
            tv.y = transform.position.y;
            transform.position = tv;
            tv -= WorldWhiteBallController3D.instance.transform.position;
            jumpToWhiteBallPosition = true;
        } else
        {
            jumpToWhiteBallPosition = false;
        }
    }
    

    internal void setPosition(Vector3 position)
    {
        rb.position = position;
    }

    public void TriggerAttractorAnimation(string animationName, float freezeTime)
    {
        StartCoroutine(FreezeForXSeconds(freezeTime));
        anim.Play(animationName);
    }

    public IEnumerator FreezeForXSeconds(float x)
    {
        speed = 0f;
        vel = Vector2.zero;
        anim.SetFloat("speed", speed);
        controlsManagedExternaly = true;
        
        yield return new WaitForSeconds(x);
        controlsManagedExternaly = false;        
    }
    
    internal virtual void FixedUpdate()
    {
        if (startFollowing)
        {
            isFollowing = startFollowing;
            startFollowing = false;

        }


        if (jumpToWhiteBallPosition)
        {
            jumpToWhiteBallPosition = false;
            tv = tv + WorldWhiteBallController3D.instance.transform.position;
            tv.y = transform.position.y;
            transform.position = tv;
        }

            timeSinceDirectionChange += Time.deltaTime;

        if(extraFloorDistanceQuick > 0)
        {
            extraFloorDistanceQuick -= (Time.deltaTime) * 10;
            if(extraFloorDistanceQuick < 0)
            {
                extraFloorDistanceQuick = 0;
            }

        }

        //the main model or character must be spun smoothly, not instantly or it will look weird and be jarring.
        characterObject.transform.eulerAngles = Vector3.Lerp(characterObject.transform.eulerAngles, walkingRotation, Time.deltaTime);

        // go along a railing poly if needed, travels at a speed and then gives controls back to the player or the players walking behavour.
        UpdateRailRide();

        //the character should be able to walk
        canWalk = true;

        //if the others want to manage the control for you then we'll wait until that is done i think.
        if (controlsManagedExternaly == false)
        {

            // follow a transform if you must
            if (followThisBall != null || followThisTransform != null)
            {

                Transform target = followThisBall;
                float distance = minDistance;

                if (followThisTransform != null)
                {
                    distance = 0.01f;
                    target = followThisTransform;
                    isFollowing = true;
                }

                if (isFollowing)
                {

                    distanceToTracker = target.position - transform.position;
                    vel.x = distanceToTracker.x;
                    vel.y = distanceToTracker.z;
                    targetVel = Vector2.Lerp(targetVel, vel, (Time.deltaTime) * 10);
                    vel = targetVel;
                    targetTravelDirection = PridedexUtils.getAngle(-vel.x, vel.y);
                    
                    timeSinceFollow += Time.deltaTime;

                    if (distanceToTracker.sqrMagnitude > distance && distanceToTracker.sqrMagnitude < maxDistance)
                    {
                        timeSinceFollow = 0;
                        speed = 1;
                        isActivelyFollowing = true;
                    }
                    else
                    {
                        isActivelyFollowing = distanceToTracker.sqrMagnitude < maxDistance;

                        if (timeSinceFollow > .25f)
                        {
                            speed = 0;
                        }
                    }

                }
            }

            //if we are close, then we should remain still.
            if (speed < .4f)
            {
                speed = 0;
                vel = Vector2.zero;
            }
            else
            {
                speed = 1;
                vel.Normalize();
            }

            //set animation speed
            anim.SetFloat("speed", speed);

            //travel direction/the angle the object is going and should be facing is smoothly lerping to the target travel direction based on the current speed and time.
            travelDirection = Mathf.LerpAngle(travelDirection, targetTravelDirection, Time.deltaTime * 4);

            //if the travel direction has exceeded 360 degrees, then we should subtract that excess and clamp it so it stays between 0 and 360.
            travelDirection = Rugs.RugsUtilities.fixAngle(travelDirection);

            //based on the travel direction lets determine the directional frame they should be in.
            updateFacingDir();

            //calculate new position
            newPos = Vector3.zero;
            newPos.x = vel.x;
            newPos.z = vel.y;
            newPos = newPos * Time.deltaTime * 5 * walkSpeed + rb.transform.position;

            //by the way i did notice that casting from the above the enviro works better for the map level.

            RaycastHit hit;
            if (Physics.Raycast(Vector3.up + newPos, Vector3.down, out hit, 30000f, 2048))
            {
                float extraHeight = 0.01f;
                newPos.y = hit.point.y + extraHeight;
            }
            else if (Physics.Raycast(Vector3.down + newPos, Vector3.up, out hit, 30000f))
            {
                float extraHeight = 0.01f;
                newPos.y = hit.point.y + extraHeight;
            }

            // have the movement of the character get forcibly overriden by other forces and
            // then quickly move back to normality.
            newPos.y += extraFloorDistance + extraFloorDistanceQuick;

            //apply the movement calculation to the objects location.
            rb.MovePosition(newPos);

            //apply a new scale to it based on the height for CUTE HEIGHT PERSPECTIVE FRAKING OMFG.
            scale = 0.5f + (12f - newPos.y) * 0.07f;
            Vector3 ts = Vector3.zero;
            ts.x = ts.y = ts.z = scale;

        }
    }


    void UpdateRailRide()
    {
        if (followPoly == null)
        {
            timeSinceFollowPoly += Time.deltaTime;
            return;
        }

        timeSinceFollowPoly = 0;

        currentRailPosition += (Time.deltaTime) * (railTravelSpeed * railTravelDirection);

        followPoly.GetPointOnPoly(ref tv, Mathf.Clamp(currentRailPosition, 0, 1));
        
        transform.position = tv;

        if (currentRailPosition >= 1)
        {
            currentRailPosition = 1;
        }
        else if (currentRailPosition <= 0)
        {
            currentRailPosition = 0;
        }
        else
        {
            return;
        }

        disableControl = false;
        controlsManagedExternaly = false;
        followPoly = null;
    }

    public void setCharacterOffset(Vector3 offset)
    {
        characterObject.transform.localPosition = offset + startSpriteOffset;
    }

    //since the charcter sprite is a 3D object, we need to change its sprite direction based on the direction travelling.
    public void updateFacingDir()
    {
        if (travelDirection < 22.5f || travelDirection > 337.5)
        {
            facingDir = 0;
        }
        else if (travelDirection >= 22.5f && travelDirection <= 67.5)
        {
            facingDir = 1;
        }
        else if (travelDirection > 67.5f && travelDirection < 112.5f)
        {
            facingDir = 2;
        }
        else if (travelDirection > 112.5f && travelDirection < 157.5f)
        {
            facingDir = 3;
        }
        else if (travelDirection > 157.5f && travelDirection < 202.5f)
        {
            facingDir = 4;
        }
        else if (travelDirection > 202.5f && travelDirection < 247.5)
        {
            facingDir = 5;
        }
        else if (travelDirection > 247.5f && travelDirection < 292.5f)
        {
            facingDir = 6;
        }
        else if (travelDirection > 292.5f)
        {
            facingDir = 7;
        }

        if (facingDir != lastFacingDir)
        {
            if (timeSinceDirectionChange < .25f)
            {
                facingDir = lastFacingDir;
                return;
            }

            timeSinceDirectionChange = 0;

            lastFacingDir = facingDir;

            anim.SetFloat("dir", (float)facingDir);
        }
    }
}
