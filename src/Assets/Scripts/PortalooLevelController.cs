/*
 * Scripts a level intro. The door rigidbody is pushed back with a large force, and a ball person
 * waits one second, walks to a target and then triggers ShutDoor. ShutDoor starts a one-second
 * countdown during which FixedUpdate pushes the door forward and left; when the countdown ends,
 * the poo objects are enabled.
 */
using UnityEngine;

public class PortalooLevelController : MonoBehaviour {

    public BallPerson runInAtStart;
    public GameObject runIntoThis;
    public Rigidbody runIntoPortalooDoor;
    public GameObject poosToEnable;
    private float shuttingDoor = -1f;

	void Start () {
		runInAtStart.ballActions.Wait( 1f ).WalkTo( runInAtStart, runIntoThis.transform, 28f, 7f, true, true ).CallFunction( runInAtStart, ShutDoor, 0f, true );
        
        runIntoPortalooDoor.AddForce(Vector3.back*10000);
	}
	
    void ShutDoor( BallPerson bp ) {
        runInAtStart.SetWalkTowards( runIntoThis.transform, 28f, 1f, false);
        shuttingDoor = 1f;
    }

    void FixedUpdate() {
        if ( shuttingDoor > 0f ) {
            shuttingDoor -= Time.deltaTime;
            runIntoPortalooDoor.AddForce(Vector3.forward*500f + Vector3.left*300f);
            if ( shuttingDoor <= 0f ) {
                poosToEnable.SetActive( true );
            }
        }
    }
}
