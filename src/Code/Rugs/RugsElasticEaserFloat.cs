/*
 * Each Update adds v1 of the gap to velocity, damps it and moves current by it, overshooting then
 * settling.
 */
using System;
using UnityEngine;

// a value that springs towards its target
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
