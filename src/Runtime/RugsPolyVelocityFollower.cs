using UnityEngine;

// Rugs: a RugsPolyFollower whose speed behaves like a velocity: gravity (Physics.gravity) speeds it up down the
// slope of the segment it is on and slows it going up, so what it carries rolls along the poly as on a rail,
// and may run out of speed and roll back.
public class RugsPolyVelocityFollower : RugsPolyFollower
{
    public RugsPolyVelocityFollower( Transform _transform ) : base( _transform )
    {
    }

    protected override void UpdateSpeed( float deltaTime )
    {
        Vector3 segment = GetSegmentVector();
        float segmentLength = segment.magnitude;
        if (segmentLength <= 0f || polyLength <= 0f)
        {
            return;
        }
        // acceleration along the poly towards its last point, in world units per second per second
        float acceleration = Vector3.Dot( Physics.gravity, segment / segmentLength );
        speed += acceleration * deltaTime / polyLength;
    }
}
