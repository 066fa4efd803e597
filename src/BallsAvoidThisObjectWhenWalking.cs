/*
 * Keeps a static list of circular obstacles and finds the nearest one a ball overlaps in the XZ
 * plane. Awake adds each instance and OnDestroy removes it, returning the list to null when the
 * last one goes.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class BallsAvoidThisObjectWhenWalking : MonoBehaviour 
{
    public static List<BallsAvoidThisObjectWhenWalking> Obsticles = null;
    public float radius = 1;


    void Awake()
    {
        if (Obsticles == null)
        {
            Obsticles = new List<BallsAvoidThisObjectWhenWalking>();
        }
        Obsticles.Add(this);
    }

    void OnDestroy()
    {
        Obsticles.Remove(this);
        if (Obsticles.Count == 0)
            Obsticles = null;
    }

	// Use this for initialization
	void Start () {
		
	}

    public static BallsAvoidThisObjectWhenWalking GetNearestClippingObsticle(BallPerson bp)
    {
        if (Obsticles == null)
            return null;

        BallsAvoidThisObjectWhenWalking nearest = null;
        float nSqrD = 1000000;

        for (int i = 0; i < Obsticles.Count; i++)
        {
            BallsAvoidThisObjectWhenWalking o = Obsticles[i];

            float minD = o.radius + bp.ballRadius;
            float sqrD = RugsUtilities.Vector3XZSqrDistance(o.transform.position, bp.GetPosition());
            // Counts only overlapping obstacles, those closer than their radius plus the ball's:
            // radius 1 with ball radius 2 needs a squared distance under 9. The 1,000,000 starting
            // value also excludes anything 1000 or more units away.
            if (sqrD < nSqrD)
            {
                if (minD * minD > sqrD)
                {
                    nSqrD = sqrD;
                    nearest = o;
                }
            }
        }

        return nearest;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    private void OnDrawGizmosSelected()
    {
        Color c = Color.yellow;
        c.a = 0.5f;

        Gizmos.color = c;

        Gizmos.DrawSphere(transform.position, radius);
    }
}
