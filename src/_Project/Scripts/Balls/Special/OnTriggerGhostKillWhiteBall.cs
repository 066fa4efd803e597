/*
 * Starts the killed-by-ghost sequence, using this object's rotation, each time a standing
 * player-controlled ball enters the trigger. Fallen balls and other balls are ignored.
 */
using UnityEngine;
using Rugs;

public class OnTriggerGhostKillWhiteBall : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
		
	}

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {

        BallPerson pb = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (pb == null)
        {
            return;
        }

        if (!pb.playerControlled || !pb.isStanding())
        {
            return;
        }

        WhiteBallKilledByGhost.Create(transform.rotation, false);
    }
}
