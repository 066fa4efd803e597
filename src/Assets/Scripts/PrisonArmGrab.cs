/*
 * Drives an arm that grabs a standing ball person who bumps the prison bars, keeps it pinned and
 * looking at a point for up to three seconds, then knocks it over. PrisonBars calls StartGrab
 * through the static instance. The armState setter does all the state work, and it subscribes to
 * the ball's collision and trigger events while grabbing. A hit from a fallen ball, or contact
 * with the truncheon, releases the ball and smashes the cage.
 */
using UnityEngine;

public class PrisonArmGrab : MonoBehaviour {

    enum ArmStates {
        idle,
        grabbing,
        waving
    }
    ArmStates _armState = ArmStates.idle;
    /// <summary>
    /// Every assignment, even of the current state, resets timeInState and reruns that state's
    /// setup. The idle branch is guarded by the null check on grabbedBallPerson, which it then
    /// clears.
    /// </summary>
    ArmStates armState {
        get { return _armState; }
        set {
            timeInState = 0f;
            _armState = value;
            switch ( _armState ) {
            case ArmStates.idle:
                // Reset the ball
                if ( grabbedBallPerson != null ) {
                    grabbedBallPerson.holdStanding = false;
                    grabbedBallPerson.RemovePin();
                    grabbedBallPerson.lookAtThis = null;
                    grabbedBallPerson.KnockOver();
					grabbedBallPerson.playFaceAnimation( KEY.Sad, false );
                    grabbedBallPerson.OnDelegateCollisionEnter -= OnBallCollision;
                    grabbedBallPerson.OnDelegateTriggerEnter -= OnBallTrigger;
                    grabbedBallPerson = null;
                }
                // Reset the animation
                anim.SetBool( "Grab", false );
                break;
            case ArmStates.grabbing:
                anim.SetBool( "Grab", true );
                // Make the ball stand, and keep it standing
                grabbedBallPerson.MakeBallStand( true );
                grabbedBallPerson.holdStanding = true;
                grabbedBallPerson.lookAtThis = ballLookPoint;
                // Put a pin near the front of the ball
                grabbedBallPerson.SetPinToTransformAutoOffset( pinPoint );
				grabbedBallPerson.playFaceAnimation( KEY.Sad, false );
                grabbedBallPerson.OnDelegateCollisionEnter += OnBallCollision;
                grabbedBallPerson.OnDelegateTriggerEnter += OnBallTrigger;
                break;
            case ArmStates.waving:
                break;
            }
        }
    }

    Animator anim;

    public static PrisonArmGrab instance;

    public Transform pinPoint;
    public Transform ballLookPoint;
    Vector3 tv;

    public PrisonBars prisonBars;

    void Awake() { instance = this; }
    void OnDestroy() { instance = null; }

    void Start () {
        anim = GetComponentInChildren<Animator>();
    }
	
    void OnBallCollision( Collision col ) {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision( col );
        if ( bp != null && ( bp.isStanding() == false ) ) {
            if ( prisonBars != null ) {
                armState = PrisonArmGrab.ArmStates.idle;
                prisonBars.SmashCage();
            }
        }
    }

    void OnBallTrigger( Collider col ) {
        if ( col.gameObject.name == "TruncheonCapsule" ) {
            if ( prisonBars != null ) {
                armState = PrisonArmGrab.ArmStates.idle;
                prisonBars.SmashCage();
            }
        }
    }

    float timeInState;
    void Update () {
        timeInState += Time.deltaTime;
        switch ( armState ) {
        case ArmStates.idle:
            break;
        case ArmStates.grabbing:
            // Don't let the ball get too far off the shelf.
            grabbedBallPerson.pinToTransformOffset *= 0.98f;
            if ( timeInState > 3f ) {
                armState = ArmStates.idle;
            }
            else {
				grabbedBallPerson.playFaceAnimation( KEY.Sad, false );
            }
            break;
        case ArmStates.waving:
            break;
        }
	}

    BallPerson grabbedBallPerson;
    public void StartGrab( Vector3 position, BallPerson bp, PrisonBars _prisonBar ) {
        tv = position;
        // A contact on the positive x side mirrors the arm with a -1 x scale and places it one
        // unit further along +x. Otherwise the arm keeps normal scale and moves one unit toward
        // -x. In both cases the height is fixed at 4.8 above the table and z is pulled back by
        // 2.5.
        if ( position.x > 0f ) {
            tv = Vector3.one;
            tv.x = -1f;
            transform.localScale = tv;
            tv = position;
            tv.x++;
        }
        else {
            transform.localScale = Vector3.one;
            tv.x--;
        }
        tv.y = TableManager.instance.GetTableY() + 4.8f;
        tv.z -= 2.5f;
        transform.position = tv;
        grabbedBallPerson = bp;
        prisonBars = _prisonBar;
        armState = PrisonArmGrab.ArmStates.grabbing;
    }
}
