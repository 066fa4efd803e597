/*
 * A map marker for a rail ride: it blocks the world ball while locked, unlocks when the ball bumps
 * into it at the end of a ride, and starts a ride when the ball enters it afterwards. In Start, a
 * locked marker whose rail is not recorded as complete plays the locked animation and makes its
 * sphere collider solid. A collision soon after rail following unlocks it and saves the rail. A
 * later trigger entry disables control and plays the fire animation. The Notify methods then give
 * the ball railPoly and later restore control and position.
 */
using UnityEngine;
using Rugs;

public class RailMarker : MonoBehaviour
{
    /// <summary>
    /// Animator state names; FireAnim starts as FIRE_ANIMATION but can be set per marker.
    /// </summary>
    private const string FIRE_ANIMATION = "Fire";
    private const string LOCKED_ANIMATION = "Locked";
    private const string UNLOCK_ANIMATION = "Unlock";

    [HideInInspector]
    [SerializeField]
    public int areaIndex;

    [HideInInspector]
    [SerializeField]
    public int levelIndex;
    public bool complete;
    private bool lastPlayed;
    public RugsPoly railPoly;
    public bool locked;
    public int railIndex;

    public float characterTrackingMultiplier = 1.0f;

    private Animator anim;
    private bool placeWhiteBall;
    public string FireAnim = FIRE_ANIMATION;
    /// <summary>
    /// Passed unchanged with railPoly to SetFollowPoly in NotifyHideLevelWhiteBall.
    /// </summary>
    public float direction = 1.0f, speed = 0.4f, sinSpeedExtra = -0.1f;
    public Transform ballTransform;
    private SphereCollider sphereCollider;
    private SpriteRenderer spriteRenderer;
    private AudioSource audioSource;

    // Use this for initialization.
    void Start()
    {
        this.spriteRenderer = this.GetComponentInChildren<SpriteRenderer>();
        this.placeWhiteBall = false;
        this.anim = this.GetComponent<Animator>();
        this.sphereCollider = this.GetComponent<SphereCollider>();

        // A rail already complete in save data unlocks the marker and returns early, which also
        // skips adding the AudioSource below.
        if(locked)
		{
            // Check if the rail has been completed, and if so, unlock it.
			if(railIndex != -1 && GameController.Instance.saveData.isRailComplete(railIndex))
			{
				locked = false;
				return;
			}

            this.anim.Play(LOCKED_ANIMATION);
            // A solid collider makes the ball collide with the marker instead of passing through
            // it, so OnCollisionEnter can unlock it.
            this.sphereCollider.isTrigger = false;
            this.spriteRenderer.sortingOrder = 2;
		}

        this.audioSource = this.gameObject.AddComponent<AudioSource>();
    }

    // Update is called once per frame.
    void Update()
    {
    }

    /// <summary>
    /// Control is disabled even without an Animator, but the camera zoom and lock only happen when
    /// one exists.
    /// </summary>
    public void TriggerLevelTransition()
    {
        WorldWhiteBallController3D.instance.disableControl = true;
        if(this.anim != null)
        {
            this.anim.Play(FireAnim);
            MapCameraController1.Instance.ZoomIn();
            MapCameraController1.Instance.instantLock = true;
        }

        SFXController.Play("MAP_RAIL_RIDE", WorldWhiteBallController3D.instance.audioSource, -1f, -1f, false);
    }

    public void NotifyReadyForLevel()
    {
    }

    public void OnTriggerEnter(Collider col)
    {
        // Only a ball more than one second past its rail follow starts a ride. This keeps the
        // contact that ends a ride from starting another at once.
        if(col.gameObject == WorldWhiteBallController3D.instance.gameObject
        && WorldWhiteBallController3D.instance.timeSinceFollowPoly > 1.0f
        && this.locked == false)
        {
            this.placeWhiteBall = true;
            this.TriggerLevelTransition();
        }
    }

    public void OnCollisionEnter(Collision col)
    {
        // This is the reverse timing test: contact within a second of following a rail unlocks the
        // marker.
        if(col.gameObject == WorldWhiteBallController3D.instance.gameObject
        && WorldWhiteBallController3D.instance.timeSinceFollowPoly < 1.0f)
        {
            // Turning the collider back into a trigger lets the next contact reach OnTriggerEnter.
            // The save and the unlock sound happen only for a marker with a real railIndex, not
            // -1.
            this.sphereCollider.isTrigger = true;
            this.locked = false;
            this.anim.Play(UNLOCK_ANIMATION);
            this.spriteRenderer.sortingOrder = -4;
			if(railIndex != -1)
			{
	            GameController.Instance.saveData.completeRail(railIndex);
                SFXController.Play("MAP_RAIL_RIDE_UNLOCK_AT_END", WorldWhiteBallController3D.instance.audioSource, -1f, -1f, false);
			}

            MapCameraController1.Instance.ZoomOut();
            MapCameraController1.Instance.instantLock = false;

        }
    }

    public void OnTriggerExit(Collider col)
    {
        if(col.gameObject == WorldWhiteBallController3D.instance.gameObject)
        {
        }
    }

    /// <summary>
    /// Gives control back and resets the character sprite's offset to the ball's origin.
    /// </summary>
    public void NotifyMarkerFullyDown()
    {
        this.placeWhiteBall = false;
        WorldWhiteBallController3D.instance.disableControl = false;
        WorldWhiteBallController3D.instance.setCharacterOffset(Vector3.zero);
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Shows the character sprite again, moves the ball onto ballTransform and undoes the zoom and
    /// camera lock from TriggerLevelTransition.
    /// </summary>
    public void NotifyWhiteBallLanded()
    {
        WorldWhiteBallController3D.instance.disableControl = false;
        SpriteRenderer sr = WorldWhiteBallController3D.instance.characterObject.GetComponent<SpriteRenderer>();

        sr.enabled = true;
        WorldWhiteBallController3D.instance.setPosition(ballTransform.position);

        MapCameraController1.Instance.ZoomOut();
        MapCameraController1.Instance.instantLock = false;
    }

    /// <summary>
    /// Puts the ball on this marker's rail with the direction, speed and sinSpeedExtra set on this
    /// marker.
    /// </summary>
    public void NotifyHideLevelWhiteBall()
    {
        WorldWhiteBallController3D.instance.SetFollowPoly(railPoly, direction, speed, sinSpeedExtra);
    }
}
