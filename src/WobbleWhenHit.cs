/*
 * Makes an object shake, play particles and a sound, and optionally break apart when a rolling
 * ball hits it fast enough. Collisions, and triggers when AllowTrigger is set, pass the same
 * checks into PlayHit. PlayHit sets an elastic easer to WobbleMagnitude, easing back to zero.
 * Update then offsets the renderer's object from its start position by the easer's current value
 * every frame.
 */
using System;
using UnityEngine;

public class WobbleWhenHit : MonoBehaviour
{
    [Flags]
    public enum Axes
    {
        /// <summary>
        /// X has the value 0 and adds no bit, so the x offset is applied whatever WobbleAxes holds.
        /// </summary>
        X = 0,
        Y = 1,
        Z = 2
    }

    public RugsElasticEaserFloat Wobbler;

    public bool Wobble = true;

    public float MinHitSpeedToWobble = 10f;

    public float WobbleDuration = 2f;

    public float WobbleMagnitude = 3f;

    public Axes WobbleAxes;

    private float WobbleTimer;

    private Renderer renderer;

    private Vector3 startPos;

    private BallFilter BallFilter;

    public string SfxTriggerName;

    public AudioSource audioSource;

    public ParticleSystem Particles;

    public bool DestroyWhenHit;

    public bool AllowTrigger;

    private void Awake()
    {
        renderer = GetComponentInChildren<Renderer>();
        // This world position is captured once, and Update writes it plus the offset every frame
        // while Wobble is on.
        startPos = renderer.transform.position;
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        if (Particles == null)
        {
            Particles = GetComponentInChildren<ParticleSystem>();
        }
        BallFilter = GetComponent<BallFilter>();
    }

    public void PlayHit()
    {
        if (Wobble)
        {
            WobbleTimer = WobbleDuration;
            Wobbler.target = 0f;
            Wobbler.current = WobbleMagnitude;
        }
        if (Particles != null)
        {
            Particles.Play();
        }
        if (SfxTriggerName != null && SfxTriggerName.Length > 0 && audioSource != null)
        {
            Rugs.SFXController.Play(SfxTriggerName, audioSource, -1f, -1f, false);
        }
        if (DestroyWhenHit)
        {
            // Particles and audio on other objects are moved under a new holder with a 5 second
            // DestroyAfterDelay before this object is destroyed; any that sit on this object
            // itself are destroyed with it.
            GameObject gameObject = new GameObject("temp wobble shrapnel");
            if (Particles != null && Particles.transform != transform)
            {
                Particles.transform.parent = gameObject.transform;
            }
            if (audioSource != null && audioSource.transform != transform)
            {
                audioSource.transform.parent = gameObject.transform;
            }
            DestroyAfterDelay destroyAfterDelay = gameObject.AddComponent<DestroyAfterDelay>();
            destroyAfterDelay.delay = 5f;
            Destroy(base.gameObject);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        BallPerson ballPersonFromCollision = collision.GetBallPersonFromCollision();

        // Ignores standing balls, balls below MinHitSpeedToWobble, and balls rejected by an
        // optional BallFilter; the speed checked is the ball's own, not the relative velocity.
        if (!(ballPersonFromCollision == null) && 
            !ballPersonFromCollision.isStanding() && 
            ballPersonFromCollision.rb.velocity.magnitude >= MinHitSpeedToWobble &&
            (BallFilter == null || BallFilter.IsAllowed(ballPersonFromCollision)))
        {
            PlayHit();
        }
    }

    private void OnTriggerEnter(Collider collision)
    {
        if (!AllowTrigger)
        {
            return;
        }
        BallPerson ballPersonFromCollider = collision.GetBallPersonFromCollider();
        if (!(ballPersonFromCollider == null) && !ballPersonFromCollider.isStanding() && ballPersonFromCollider.rb.velocity.magnitude >= MinHitSpeedToWobble && (BallFilter == null || BallFilter.IsAllowed(ballPersonFromCollider)))
        {
            PlayHit();
        }
    }

    private void Update()
    {
        if (Wobble)
        {
            Wobbler.Update();
            Vector3 wobbleOffset = Vector3.zero;
            wobbleOffset.x = Wobbler.current;
            // Y and Z are added only when their bit is set; e.g. Z (2) alone gives an offset of
            // (current, 0, current).
            if ((WobbleAxes & Axes.Y) == Axes.Y)
            {
                wobbleOffset.y = Wobbler.current;
            }
            if ((WobbleAxes & Axes.Z) == Axes.Z)
            {
                wobbleOffset.z = Wobbler.current;
            }
            renderer.gameObject.transform.position = wobbleOffset + startPos;
        }
    }
}
