/*
 * Keeps the table pocket nearest this object closed, left out of searches and with its collider
 * off, until a player-controlled ball that is not standing hits the Ladder sub-collider. That hit
 * reopens the pocket, plays a sound and the Flip animation, and unsubscribes, so the change
 * happens once.
 */
using Rugs;
using UnityEngine;

public class ManholePuzzle : MonoBehaviour
{
    Animator animator;

    public SubCollider Ladder;

    bool flipped;

    AudioSource audioSource;
    TablePoly.TableHole hole;

    void Awake()
    {
        animator = GetComponent<Animator>();

        Ladder.OnCollisionEnterDelegate += LadderHit;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    void Start()
    {
        hole = TableManager.instance.GetClosestPocket(transform.position);

        if (hole != null)
        {
            hole.ignoreInSearches = true;
            hole.collider.enabled = false;
        }
    }

    void LadderHit(Collision collision)
    {
        // Guards against hits already queued before the unsubscribe.
        if (flipped)
        {
            return;
        }

        var ball = collision.GetBallPersonFromCollision();

        if (ball != null && !ball.isStanding() && ball.playerControlled)
        {
            if (hole != null)
            {
                hole.ignoreInSearches = false;
                hole.collider.enabled = true;
            }

            SFXController.Play("STREETPARTY_LADDER_HIT", audioSource);

            Ladder.OnCollisionEnterDelegate -= LadderHit;
            animator.Play("Flip");
            flipped = true;
        }
    }
}
