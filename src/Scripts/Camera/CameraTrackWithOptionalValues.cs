/*
 * Keeps this object at the offset from trackThis that it had in Awake, per axis and optionally
 * clamped to min and max, and glides there each LateUpdate at a speed proportional to the
 * remaining distance. Player one's aim or walk input shifts the X and Z targets by up to
 * player1AimAndWalkAddition, and ApplyScreenShake adds random jitter that decays every frame. Axes
 * that are not tracked follow currentPosition, which eases toward startPosition, or toward
 * easeFromPosition while easeToeaseFromPosition is set. Awake sets the static Instance and reads
 * trackThis, so trackThis must be assigned before the scene starts; Start sets CameraManager's
 * cameraType.
 */
using UnityEngine;

public class CameraTrackWithOptionalValues : MonoBehaviour
{
    public static CameraTrackWithOptionalValues Instance = null;

    public Transform trackThis;

    internal Vector3 startOffset;
    Vector3 startPosition;
    Vector3 currentPosition;
    public bool trackX = true;
    public bool trackY = true;
    public bool trackZ=true;
    public bool useEaseFromPosition;
    public Vector3 easeFromPosition;
    public float movementSpeed;
    public float lerpSpeed = 0.7f;

    public Vector3 min = new Vector3(-1000f, -1000f, -1000f);
    public Vector3 max = new Vector3(1000f, 1000f, 1000f);
    public Vector2 player1AimAndWalkAddition = new Vector2(0f, 0f);
    
    Vector3 tv;
    public float holdFor;

    internal bool easeToeaseFromPosition;
    internal bool disableAimWalk;
    internal bool disableMinMax;

    float screenShakeAmount;
    Vector3 screenShakeAddon;

    Vector2 addionalControlOffset;
    float velocity;


    void Awake()
    {
        Instance = this;
        screenShakeAmount = 0f;
        screenShakeAddon = Vector3.zero;
        easeToeaseFromPosition = false;
        // Captured once and kept for every later frame: a camera at (0, 20, -10) with its target
        // at the origin gives (0, 20, -10).
        startOffset = this.transform.position - trackThis.position;
        startPosition = this.transform.position;

        if(useEaseFromPosition)
        {
            // Starting at easeFromPosition also snaps the transform there, so the camera glides
            // from that point to the tracked position.
            currentPosition = easeFromPosition;
            this.transform.position = currentPosition;
        }
        else
        {
            currentPosition = startPosition;
        }
    }

    void Start()
    {
        CameraManager.Instance.cameraType = CameraManager.CameraType.CameraTrackWithOptionalValues;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void LateUpdate()
    {

        // While holdFor counts down, the whole update is skipped, so the camera and any shake
        // freeze in place.
        if (holdFor > 0)
        {
            holdFor -= Time.deltaTime;
            return;
        }
        else
        {
            if (easeToeaseFromPosition)
            {
                currentPosition = Vector3.MoveTowards(currentPosition, easeFromPosition, movementSpeed * Time.deltaTime);
            }
            else
            {
                currentPosition = Vector3.MoveTowards(currentPosition, startPosition, movementSpeed * Time.deltaTime);
            }

            // tv starts from currentPosition so that untracked axes keep the eased value; tracked
            // axes are overwritten below.
            tv = currentPosition;
        }

        if(!disableAimWalk && WhiteBallController.P1.player.Input.GetAiming())
        {
            // The step is deltaTime times the maximum offset, so a full deflection reaches the
            // full offset in about one second; an addition of 4 moves 4 units per second. Aim Y
            // feeds the Z axis.
            addionalControlOffset.x = Mathf.MoveTowards(addionalControlOffset.x, WhiteBallController.P1.player.Input.GetAimX() * player1AimAndWalkAddition.x, (Time.deltaTime*player1AimAndWalkAddition.x));
            addionalControlOffset.y = Mathf.MoveTowards(addionalControlOffset.y, WhiteBallController.P1.player.Input.GetAimY() * player1AimAndWalkAddition.y, (Time.deltaTime*player1AimAndWalkAddition.y));
        }
        else if (!disableAimWalk && WhiteBallController.P1.canRun && WhiteBallController.P1.player.Input.IsWalking())
        {
            addionalControlOffset.x = Mathf.MoveTowards(addionalControlOffset.x, WhiteBallController.P1.player.Input.GetWalkX() * player1AimAndWalkAddition.x, (Time.deltaTime * player1AimAndWalkAddition.x));
            addionalControlOffset.y = Mathf.MoveTowards(addionalControlOffset.y, WhiteBallController.P1.player.Input.GetWalkY() * player1AimAndWalkAddition.y, (Time.deltaTime * player1AimAndWalkAddition.y));
        }
        else
        {
            // Both axes return to zero at the X rate.
            addionalControlOffset = Vector2.MoveTowards(addionalControlOffset, Vector2.zero, (Time.deltaTime * player1AimAndWalkAddition.x));
        }

        if (disableMinMax)
        {
            if (trackX) tv.x = trackThis.position.x + startOffset.x + addionalControlOffset.x;
            if (trackY) tv.y = trackThis.position.y + startOffset.y;
            if (trackZ) tv.z = trackThis.position.z + startOffset.z + addionalControlOffset.y;
        }
        else
        {
            if (trackX) tv.x = Mathf.Clamp(trackThis.position.x + startOffset.x + addionalControlOffset.x,min.x,max.x);
            if (trackY) tv.y = Mathf.Clamp(trackThis.position.y + startOffset.y, min.y,max.y);
            if (trackZ) tv.z = Mathf.Clamp(trackThis.position.z + startOffset.z + addionalControlOffset.y,min.z,max.z);
        }

        if (screenShakeAmount > 0.01f)
        {
            // Decays by a factor of (1 - 3 deltaTime) per frame, so 1.0 becomes 0.94 at 0.02 s,
            // and is reset to zero once it falls below 0.01.
            screenShakeAmount -= (screenShakeAmount * Time.deltaTime * 3f);
            if (screenShakeAmount > 0.01f)
            {
                screenShakeAddon.x= Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.y = Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.z = Random.Range(-screenShakeAmount, screenShakeAmount);
            }
            else
            {
                screenShakeAddon = Vector3.zero;
                screenShakeAmount = 0f;
            }
        }
        // The step is the remaining distance times lerpSpeed times deltaTime, which gives an
        // exponential approach: with 0.7 and a 0.02 s frame, the camera covers 1.4 percent of the
        // gap. Shake is added after the move, so the next frame starts from the shaken position.
        transform.position = Vector3.MoveTowards(transform.position, tv,
            Vector3.Distance(transform.position, tv) * lerpSpeed* Time.deltaTime) + screenShakeAddon;
    }

    public void ApplyScreenShake(float amount)
    {
        screenShakeAmount = amount;
    }
}
