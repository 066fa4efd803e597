using UnityEngine;

public class RugsPolyVelocityFollower : RugsPolyFollower
{
    public RugsPolyVelocityFollower( Transform _transform ) : base( _transform )
    {
    }
}
