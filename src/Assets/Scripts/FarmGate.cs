/*
 * Keeps a shared list of every live gate and lets any ball not under player control smash a gate
 * by colliding with it. Awake adds each gate to the list, creating it on first use, and OnDestroy
 * removes it. Start caches the components that the collision handler uses.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmGate : MonoBehaviour
{

    public static List<FarmGate> farmGates = null;
    ParticleSystem particleSystem;
    Collider collider;
    SpriteRenderer spriteRenderer;

    public bool smashed = false;

    void Awake()
    {
        smashed = false;

        if (farmGates == null)
        {
            farmGates = new List<FarmGate>();
        }
        farmGates.Add(this);
    }

    void Start()
    {
        particleSystem = GetComponent<ParticleSystem>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        collider = GetComponent<Collider>();
    }

    void OnDestroy()
    {
        farmGates.Remove(this);
    }


    // Update is called once per frame
    void Update()
    {

    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
        // Non-ball colliders and the player's own ball leave the gate standing.
        if (ball == null || ball.playerControlled)
        {
            return;
        }

        smashed = true;
        particleSystem.Play();
        // With the collider off, no further collisions reach this gate, so the smash runs at most
        // once per gate.
        collider.enabled = false;
        spriteRenderer.enabled = false;
        ball.attemptKnockOver(20, true);
        ball.PlaySound("LONGCROPS_FENCE_SMASH", false);

    }

}
