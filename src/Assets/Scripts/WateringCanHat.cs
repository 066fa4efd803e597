/*
 * A hat whose water level stays between 0 and 1. It leaks steadily, gains water through Fill, and
 * drops to zero over PourDuration through Empty. Update sends the level to the animator. It starts
 * or stops the flow particles and sound only when the level crosses zero, and stops the fill sound
 * once Fill has not been called for 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class WateringCanHat : BallHat
{
    private float waterLevel = 0;

    Animator animator;
    public ParticleSystem Particles;

    public AudioSource flowAudioSource;
    public AudioSource fillAudioSource;

    public float WaterLevel
    {
        get
        {
            return waterLevel;
        }
    }

    public float LeakDuration = 20;
    public float PourDuration = 1;

    private float fillingAt;
    private bool filling = false;
    private bool watering = false;

    void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        // drain water
        animator.SetFloat("JuiceLevel", waterLevel);
        // Leaks 1/LeakDuration per second, so with 20 a full can empties in 20 seconds. The clamp
        // also trims any overfill from Fill.
        waterLevel -= (1f / LeakDuration) * Time.deltaTime;
        waterLevel = Mathf.Clamp01(waterLevel);

        if (filling && Time.time - fillingAt > 0.1f)
        {
            filling = false;
            fillAudioSource.Stop();
        }

        if (waterLevel > 0)
        {
            // Particles and sound switch only on the change between empty and not empty, not every
            // frame.
            if (!watering)
            {
                watering = true;
                Particles.Play();
                Rugs.SFXController.Play("GREENHOUSE_WATERING_CAN_FLOW", flowAudioSource);
            }
        }
        else
        {
            if (watering)
            {
                watering = false;
                Particles.Stop();
                flowAudioSource.Stop();
            }
        }
    }

    public void Empty()
    {
        StartCoroutine(DoEmpty());
    }

    IEnumerator DoEmpty()
    {
        float t = PourDuration;

        float startWaterLevel = waterLevel;
        while (t > 0)
        {
            t -= Time.deltaTime;
            // Drains in a straight line from the starting level to 0. Example: starting at 0.8
            // with PourDuration 1, half a second in gives 0.4.
            waterLevel = t / PourDuration * startWaterLevel;
            yield return null;
        }
        waterLevel = 0;
    }

    public void Fill(float v)
    {
        waterLevel += v;
        if (!filling)
        {
            filling = true;
            Rugs.SFXController.Play("GREENHOUSE_WATERING_CAN_FILL", fillAudioSource);
        }
        fillingAt = Time.time;
    }
}
