using System;
using UnityEngine;

// A value that springs towards its target: each Update pulls the velocity towards the target by v1,
// damps it, and moves the current value by it.
[Serializable]
public class RugsElasticEaserFloat
{
    public float current;
    public float target;
    public float velocity;
    public float dampening = 0.8f;
    public float v1 = 0.1f;

    public void Update()
    {
        velocity += (target - current) * v1;
        velocity *= dampening;
        current += velocity;
    }
}
