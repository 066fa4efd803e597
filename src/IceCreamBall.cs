/*
 * Plays a tinted flipbook of sprites with matching particles. StartIceCream activates the object,
 * sets color and frame time and shows the first sprite; Update counts down and NextFrame advances
 * one sprite per elapsed interval, stopping particles two sprites before the end and returning the
 * object to FoodStandController after the last. Awake marks it complete so it stays idle until
 * started.
 */
using UnityEngine;
using Rugs;

[RequireComponent(typeof(SpriteRenderer))]
public class IceCreamBall : MonoBehaviour
{
    private SpriteRenderer tintSprite;

    public Sprite[] sprites;

    private int currentSprite;

    private float timeBetweenFrames;

    private float currentFrameTime;

    private bool complete;

    public ParticleSystem myParticles;

    private ParticleSystem.MainModule particleModule;

    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        complete = true;
        tintSprite = GetComponent<SpriteRenderer>();
        tintSprite.enabled = false;
        particleModule = myParticles.main;
    }

    void Update()
    {
        if (complete)
        {
            return;
        }
        currentFrameTime -= Time.deltaTime;
        if (currentFrameTime <= 0)
        {
            NextFrame();
        }
    }

    private void NextFrame()
    {
        // Adding the interval instead of resetting keeps the overshoot: with 0.1 seconds per frame
        // and a countdown at -0.05, the next frame is due in 0.05.
        currentFrameTime += timeBetweenFrames;
        currentSprite++;
        if (currentSprite < sprites.Length)
        {
            tintSprite.sprite = sprites[currentSprite];
            // With five sprites the particles stop when index 3 shows.
            if (currentSprite == sprites.Length - 2)
            {
                myParticles.Stop();
            }
        }
        else
        {
            if (FoodStandController.Instance != null)
            {
                FoodStandController.Instance.ReturnFood(gameObject);
            }

            complete = true;
        }
    }

    public void Reset()
    {
        myParticles.Clear();
        myParticles.Stop();
        tintSprite.enabled = false;
    }

    public void StartIceCream(Color color, float frameTime)
    {
        complete = false;
        gameObject.SetActive(true);
        timeBetweenFrames = frameTime;
        tintSprite.enabled = true;
        tintSprite.color = color;
        currentSprite = 0;
        tintSprite.sprite = sprites[0];
        myParticles.Play();
        // particleModule is the MainModule cached in Awake, and setting startColor through it
        // changes the live particle system.
        particleModule.startColor = new ParticleSystem.MinMaxGradient(color);
    }
}
