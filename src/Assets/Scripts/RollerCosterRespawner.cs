/*
 * Holds fallen ball people far off to the side and releases them one at a time when a respawn
 * position comes near the camera in Z. TriggerRespawn freezes a ball, parks it at x 2000 and adds
 * it to the queue. GetBallPersonInRange hands out a queued ball when the position is within range
 * of the camera, and it widens the range after each miss.
 */
using UnityEngine;
using System.Collections.Generic;

public class RollerCosterRespawner : BallRespawnPoint {
    public static RollerCosterRespawner Instance = null;

    void Awake() {
        awaitingRespawn = new List<BallPerson>();
        Instance = this;
    }

    // Use this for initialization
    void Start() {
        BallPerson.WhiteBall1.SetNewSpawnPoint( this );
        BallPerson.BlackBall.SetNewSpawnPoint( this );
    }

    internal List<BallPerson> awaitingRespawn;
    public Transform cameraTransform;
    public float cameraZDistanceRange = 200f;
    public float cameraZDistanceAddition = -50f;

    public static BallPerson GetBallPersonInRange( Vector3 respawnPosition ) {
        if ( Instance == null || Instance.awaitingRespawn.Count == 0 ) { return null; }
        for ( int i = 0; i < Instance.awaitingRespawn.Count; i++ ) {
            // PRIORITY: Get them on to the loop quicker
            BallPerson bp = Instance.awaitingRespawn[i];
            {
                // With the default addition of -50 and range of 200, a position at z 300 with the
                // camera at z 100 gives 150, which is in range. Because the test does not depend
                // on the ball, the first queued ball is the one returned. missAddition grows by 2
                // on each failed call and resets on success.
                float bpZ = respawnPosition.z + Instance.cameraZDistanceAddition - Instance.cameraTransform.position.z;
                if ( Mathf.Abs( bpZ ) < Instance.cameraZDistanceRange + Instance.missAddition ) {
                    Instance.missAddition = 0f;
                    Instance.awaitingRespawn.Remove( bp );
                    return bp;
                }
            }
        }

        Instance.missAddition+= 2f;
        return null;
    }

    void OnDestroy() {
        Instance = null;
    }

    // Update is called once per frame
    void Update() {

    }

    Vector3 tv;
    public override bool TriggerRespawn( BallPerson ballPerson ) {
        ballPerson.freeze = true;
        tv = ballPerson.GetPosition();
        tv.x = 2000f;
        tv.y = 6f;
        ballPerson.rb.position = tv;
        awaitingRespawn.Add( ballPerson );
        return false;
    }
    float missAddition= 0f;
}
