/*
 * Reacts to any collision, ball person or not, by triggering the Bump animation, playing a sound
 * from an AudioSource it adds itself and asking the level controller for a random wheel speed.
 */
using UnityEngine;
using Rugs;

public class FerrisWheelControlBox : MonoBehaviour
{
    private Animator anim;

    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision col)
    {
        anim.SetTrigger("Bump");
        SFXController.Play("FERRIS_WHEEL_CONTROLS_BUMPED", audioSource);
        LevelFerrisWheelController.instance.SetRandomSpeed();
    }
}
