/*
 * Tracks crack damage on a fish tank from fast ball hits. It shows the damage by easing a sprite
 * material's alpha cutoff, and plays hit or break sounds and animations. OnExploded is public and
 * starts the level flood and the tank's particles.
 */
using Rugs.XNet.Unity.UI;
using UnityEngine;

public class TinyHouseFishTank : MonoBehaviour
{
    float crackAmount;
    /// <summary>
    /// With the default 0.25, an undamaged tank breaks on the fourth hit.
    /// </summary>
    public float crackAmountPerHit = 0.25f;
    public RugsElasticEaserFloat crackEase;
    public SpriteRenderer crackRenderer;

    ParticleSystem ps;
    Animator anim;

    AudioSource audioSource;

    void Start()
    {
        crackEase.target = crackEase.current = 0;
        crackAmount = 0;

        ps = GetComponentInChildren<ParticleSystem>();
        anim = GetComponent<Animator>();

        LevelController.instance.AddCheat("Hit Fish tank", Hit);
        LevelController.instance.AddCheat("Destroy Fish tank", CheatDestroy);

        audioSource = gameObject.AddComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        crackEase.Update();

        // The cutoff runs from 1 with no damage down to 0.03 at full crack, and never goes below
        // 0.03.
        crackRenderer.material.SetFloat("_Cutoff", 1f - Mathf.Clamp(crackEase.current * 0.97f, 0, 0.97f));
    }

    void CheatDestroy()
    {
        // Puts the crack just under 1, so the following Hit crosses 1 and takes the break path.
        crackAmount = 0.99f;
        Hit();
    }

    void Hit()
    {
        // Once broken, further hits do nothing.
        if (crackAmount >= 1)
        {
            return;
        }


        crackAmount += crackAmountPerHit;
        if (crackAmount >= 1)
        {
            Rugs.SFXController.Play("TINYHOUSE_BOWL_WOBBLE_SMASH", audioSource);
            anim.Play("Destroy");
            crackAmount = 1;
        }
        else
        {
            Rugs.SFXController.Play("TINYHOUSE_BOWL_STRIKE", audioSource);
            anim.Play("Hit");
        }
        crackEase.target = crackAmount;
    }

    public void OnExploded()
    {
        LevelTinyHouseFishFlood.instance.TriggerFlood();

        ps.Play();
    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null)
        {
            // Only ball characters moving fast enough to pass the knock-over test at 60 count as a
            // hit.
            if (bp.isFastEnoughToKnockOver(60f))
            {
                Hit();
            }
        }
    }
}
