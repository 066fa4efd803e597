/*
 * Steps like the float easer per Update call; percentOfApplication then blends the result from
 * target, so 1 keeps the full spring and 0 snaps to target.
 */
using System;
using UnityEngine;

// a position that springs towards its target
[Serializable]
public class RugsElasticEaserVector3
{
    public Vector3 current;
    public Vector3 target;
    public Vector3 velocity;
    public float dampening = 0.8f;
    public float v1 = 0.1f;
    public float percentOfApplication = 1f;

    public void Update()
    {
        velocity += (target - current) * v1;
        velocity *= dampening;
        current += velocity;
        current = Vector3.LerpUnclamped(target, current, percentOfApplication);
    }
}
