using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Teleports balls to the linked door's exit point. linkedDoor must be set.
/// </summary>
public class LevelDoor : MonoBehaviour {
    
    public enum AllowedStates { All, Rolling, Standing };

    public Camera activateThisCamera;
	public LevelDoor linkedDoor;
	private Transform exitPoint;
    [HideInInspector]
	public DoorActionDeligate OnDeligateDoorEnterPlayer;
    [HideInInspector]
    public DoorActionDeligate OnDeligateDoorExitPlayer;
    [HideInInspector]
    public DoorActionDeligate OnDeligateDoorExitAny;
    [HideInInspector]
    public DoorActionDeligate OnDeligateDoorEnterAny;
	private List<BallPerson> ExitingBalls;
	public bool ResetCameraOnExit = false;
    public AllowedStates allowState = AllowedStates.All;
    public BallHat.HatTypes requireHat = BallHat.HatTypes.NONE;

    // There might be cases where we want a larger object to pass through unharmed.
    // We don't necessarily want it to be destroyed or blow up. In those cases,
    // we can set this to a non-negative number greater than zero.
    public float maxBallRadius = -1;

    /* if true, then the door will always use the door exit position, not the travel direction, to orient ball to a forward rolling position.
     * this is particularly noticeable in levels where the balls go in one room through a door at a diagonal. They would normally continue in a
     * diagonal manner swishing from side to side, but this fixes this, and becomes much smoother
     */
    public bool ReorientExit = false; 


    public bool PreventReentry = false;
	CameraControllerSuburbiaHouse suburbiaCamera;

	public float Delay;

	void Awake(){
		ExitingBalls = new List<BallPerson>();
	}

	void Start(){
		// The first child marks the exit point. With no children, the door itself is used.
		if(transform.childCount>0){
			exitPoint = transform.GetChild(0);
		} else {
			exitPoint = transform;
		}
		if(activateThisCamera != null){
			suburbiaCamera = activateThisCamera.gameObject.GetComponent<CameraControllerSuburbiaHouse>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	private void ExitBall(BallPerson bp){
		bp.rb.transform.position = linkedDoor.exitPoint.position;
        if (ReorientExit) {
            // Keeps the speed but points it against the linked door's forward, so the exit
            // direction no longer depends on the entry angle.
            bp.rb.velocity = linkedDoor.transform.forward * -1f * (bp.rb.velocity.magnitude);
        }
		// Marks the ball on the linked door so its PreventReentry can refuse an immediate bounce
		// back. The mark clears when the ball leaves that door's trigger.
		linkedDoor.HasExited(bp);
		if(bp.playerControlled){
			// The camera only swaps when the linked door has a camera.
			if(linkedDoor.activateThisCamera != null){
				if(activateThisCamera != null) activateThisCamera.enabled = false;
				linkedDoor.activateThisCamera.enabled = true;
			}
			if(linkedDoor.ResetCameraOnExit){
				CameraManager.instance.Reset();
				if(linkedDoor.suburbiaCamera != null) linkedDoor.suburbiaCamera.Snap();
			}
			// Enter callbacks come from this door and exit callbacks from the linked one. The
			// player callbacks fire before the Any callbacks.
			if(OnDeligateDoorEnterPlayer != null){
				OnDeligateDoorEnterPlayer(bp, this, linkedDoor);
			}
			if(linkedDoor.OnDeligateDoorExitPlayer != null){
				linkedDoor.OnDeligateDoorExitPlayer(bp, this, linkedDoor);
			}
		}
		if(OnDeligateDoorEnterAny != null){
			OnDeligateDoorEnterAny(bp, this, linkedDoor);
		}
		if(linkedDoor.OnDeligateDoorExitAny != null){
			linkedDoor.OnDeligateDoorExitAny(bp, this, linkedDoor);
		}
	}

	void OnTriggerEnter(Collider col) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
		if(bp != null){
            // Zero or negative turns the radius limit off.
            if (maxBallRadius > 0 && bp.ballRadius > maxBallRadius) {
                return;
            }
            if (requireHat != BallHat.HatTypes.NONE) {
                if (bp.hat == null || bp.hat.HatType != requireHat) {
                    return;
                }
            }
			// This door refuses balls that have just arrived through it.
			if(PreventReentry && ExitingBalls.IndexOf(bp) != -1) return;
			if(Delay > 0){
                StartCoroutine(DelayThenExit(bp));
            }else {
                ExitBall(bp);
            }
        }
    }

	/// <summary>
	/// The ball is parked frozen 1000 units below and waits out Delay in scaled time. Its velocity
	/// is restored before ExitBall, so ReorientExit still sees the original speed.
	/// </summary>
	IEnumerator DelayThenExit(BallPerson bp){
		bp.ignoreFocus = true;
		bp.CameraFocusEnd(true);
		CameraControllerLevel.instance.SetSoloTarget(linkedDoor.GetComponentInChildren<SphereCollider>());
		Vector3 initialVelocity = bp.rb.velocity;
		bp.freeze = true;
		Vector3 initialPosition = bp.GetPosition();
		bp.rb.position = Vector3.down * 1000;
		float t = Delay;
		while(t > 0){
			t -= Time.deltaTime;
			yield return null;
		}
		bp.rb.position = initialPosition;
		bp.freeze = false;
		bp.rb.velocity = initialVelocity;
		CameraControllerLevel.instance.SetSoloTarget(null);
		bp.ignoreFocus = false;
		bp.CameraFocusStart(false);
		ExitBall(bp);

	}

	void OnTriggerExit(Collider collider) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if(bp){
			ExitingBalls.Remove(bp);
		}
    }
    
    public delegate void DoorActionDeligate(BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor);

	private void HasExited(BallPerson bp){
		ExitingBalls.Add(bp);
	}
}
