/*
 * Counts collisions from ball persons, playing a hit sound each time and passing the running count
 * to the animator's HitCount integer. NotifyBallDrop forwards this object's position to the level
 * controller's NotifyBlackBallActive.
 */
using UnityEngine;
using Rugs;

public class FerrisWheelCentre : MonoBehaviour
{
    private AudioSource audioSource;

    private Animator anim;

    private int hitCount;

    // Use this for initialization
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision col)
    {
        var b = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (b != null)
        {
            // The count only ever grows, so the animator sees every hit since the object started.
            hitCount++;
            SFXController.Play("FERRIS_WHEEL_CENTER_HIT", audioSource);
            if (anim != null)
            {
                anim.SetInteger("HitCount", hitCount);
            }
        }
    }

    public void NotifyBallDrop()
    {
        LevelFerrisWheelController.instance.NotifyBlackBallActive(transform.position);
    }
}
