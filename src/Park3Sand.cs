/*
 * Slows balls crossing a trigger zone. Ball persons are tracked as they enter and leave, and each
 * physics step their x and z velocities are multiplied down while vertical velocity is left
 * untouched.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityEngine.UI;

public class Park3Sand : MonoBehaviour
{
    //Stores all the items in this zone
    List<BallPerson> peopleInMe;

    public float zVelocityMultiplier = 0.8f;
    public float xVelocityMultiplier = 0.98f;
    // Use this for initialization
    void Start()
    {
        peopleInMe = new List<BallPerson>();
    }

    Vector3 tv;
    // Update is called once per frame
    void FixedUpdate()
    {
        for(var i =0;i<peopleInMe.Count;i++)
        {
            var p = peopleInMe[i];
            tv = p.rb.velocity;
            // The damping compounds per step: with 0.8, z speed falls to 0.64 of its value after
            // two steps.
            tv.z *= zVelocityMultiplier;
            tv.x *= xVelocityMultiplier;
            p.rb.velocity = tv;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(other);
        // A ball with several colliders is added once per entering collider and then damped that
        // many times; each exit removes one entry.
        if (ball != null)
            peopleInMe.Add(ball);
    }

    void OnTriggerExit(Collider other)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (ball != null)
            peopleInMe.Remove(ball);
    }

}
