/*
 * Models a swamp stump or statue that holds an occupant on its seat. Each hit from a BallPerson
 * that is not standing uses one Strength point, knocks the stump along the ball's velocity and
 * sinks it. When Strength reaches zero, the occupant is thrown off toward a random or configured
 * point. Motion runs in coroutines that step the shared Shaker easer toward a target each frame,
 * and every counted hit is reported to SwampController. Reset restores Strength and eases back to
 * the position recorded in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class TreeStump : MonoBehaviour
{
    /// <summary>
    /// Counts the sinking hits left; a hit that takes it to 0 ejects the occupant, and later hits
    /// only shake the stump.
    /// </summary>
    public int Strength = 1;
    public float ShakeAmount = 1;
    public float JumpDistance = 12;
    public float SinkAmount = 3;
    public float SinkDuration = 1;
    public float ResetDuration = 3;
    public float JumpOffDuration = 1;

    public GameObject Occupant;
    BallPerson ball;
    Sinkable sinkable;
    public Transform SeatPosition;

    public RugsElasticEaserVector3 Shaker;
    public GameObject stumpStroke;
    Vector3 originalPosition;
    int originalStrength;
    /// <summary>
    /// Optional component; when it is absent, Unseat picks a random angle instead.
    /// </summary>
    RandomDirection dismountDirection;
    AudioSource audioSource;

    public TreeStumpType StumpType;
    public enum TreeStumpType { Stump, Statue }

    /// <summary>
    /// An occupant set in the inspector is seated instantly if it is a BallPerson. Otherwise it is
    /// only placed at the seat and must carry a Sinkable for Unseat to release it.
    /// </summary>
    void Start()
    {
        if (Occupant != null)
        {
            ball = Occupant.GetComponent<BallPerson>();
            sinkable = Occupant.GetComponent<Sinkable>();
        }
        if (ball != null)
        {
            Sit(ball, true);
        }
        else if (Occupant != null)
        {
            Occupant.transform.position = SeatPosition.position;
        }
        // Recorded after seating and before any hit, so Reset returns to the unsunk height.
        originalPosition = transform.position;
        originalStrength = Strength;
        dismountDirection = GetComponent<RandomDirection>();
        audioSource = GetComponent<AudioSource>();
    }

    public void Reset()
    {
        Strength = originalStrength;
        StartCoroutine(ShakeToPosition(originalPosition));
    }

    /// <summary>
    /// On the instant path, a player ball is teleported and loses canRun until OnTriggerExit
    /// restores it, while other balls are pinned. Otherwise a one-second jump is chained with the
    /// pin, hiding the shadow and the standing animation.
    /// </summary>
    public void Sit(BallPerson ball, bool instant = false)
    {
        Occupant = ball.gameObject;
        this.ball = ball;
        if (instant)
        {
            if (ball.playerControlled)
            {
                ball.rb.transform.position = SeatPosition.position;
                ball.whiteBallController.canRun = false;
            }
            else
            {
                ball.SetPinToTransform(SeatPosition, Vector3.zero);
            }
            ball.HideShadow();
            ball.playAnimation(KEY.Standing);
            ball.HideShadow();
        }
        else
        {
            ball.ballActions.JumpTo(ball, SeatPosition.position, 1f, true, true).PinTo(ball, SeatPosition).ToggleShadow(false).PlayAnimation(KEY.Standing);
        }
    }

    /// <summary>
    /// Computes a landing point JumpDistance from the seat, then releases a ball occupant or moves
    /// any other occupant there.
    /// </summary>
    public void Unseat(bool instant = false)
    {
        if (Occupant == null)
        {
            return;
        }
        Vector3 direction = Vector3.zero;
        if (dismountDirection == null)
        {
            float end = 360;
            float start = 0;
            if(StumpType == TreeStumpType.Statue)
            {
                // AngleAxis about up turns forward (+Z) to +X at 90° and to -X at 270°, so statues
                // throw only into the back half. For example, 180° with JumpDistance 12 lands 12
                // units toward -Z.
                start = 90;
                end = 270;
            }

            direction = SeatPosition.position + Quaternion.AngleAxis(Random.Range(start, end), Vector3.up) * Vector3.forward * JumpDistance;
            // Drops the random point to ground height; the configured-direction branch keeps the
            // seat's height.
            direction.y = 0;
        }
        else
        {
            direction = SeatPosition.position + dismountDirection.Direction * JumpDistance;
        }

        Debug.DrawLine(SeatPosition.position, direction, Color.red, 3);

        if (ball != null)
        {
            ball.ShowShadow();
            if (instant)
            {
                // An instant unseat only removes the pin and leaves the ball where it is.
                ball.RemovePin();
            }
            else
            {
                ball.ballActions.UnPin(ball).JumpTo(ball, direction, JumpOffDuration, true, true);
            }
        }
        else
        {
            sinkable.UnFreeze();
            if (instant)
            {
                Occupant.transform.position = direction;
            }
            else
            {
                iTween.MoveTo(Occupant, direction, JumpOffDuration);
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (ball != null)
        {
            if (ball.playerControlled)
            {
                ball.whiteBallController.canRun = true;
            }
        }
    }

    /// <summary>
    /// Only balls that are not standing count. With Strength 2, the first hit leaves 1 and sinks
    /// the stump. The second reaches 0, ejects the occupant and sinks again. A third hit only
    /// shakes. A ball at rest gives a zero direction, so there is no knock.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (ball != null)
        {
            if (!ball.isStanding())
            {
                if (StumpType == TreeStumpType.Stump)
                {
                    Rugs.SFXController.Play("SWAMP_STUMP_HIT", audioSource);
                }
                if (Strength > 0)
                {
                    Strength--;
                    if (Strength <= 0)
                    {
                        Unseat();
                        if (StumpType == TreeStumpType.Stump)
                        {
                            Rugs.SFXController.Play("SWAMP_STUMP_BALL_EJECT", audioSource);
                        }
                        else if (StumpType == TreeStumpType.Statue)
                        {
                            Rugs.SFXController.Play("SWAMP_STATUE_BALL_EJECT", audioSource);
                        }
                    }
                    else
                    {
                        Rugs.SFXController.Play("SWAMP_STUMP_DESCEND", audioSource);
                    }
                    StartCoroutine(ShakeAndSink(ball.rb.velocity.normalized));
                }
                else
                {
                    StartCoroutine(Shake(ball.rb.velocity.normalized));
                    if (StumpType == TreeStumpType.Statue)
                    {
                        Rugs.SFXController.Play("SWAMP_STATUE_HIT_NO_BALL", audioSource);
                    }
                }
                SwampController.Instance.NotifyStumpHit(this);
            }
        }
    }

    /// <summary>
    /// The target is the current spot, so the stump is knocked ShakeAmount away and eases back for
    /// SinkDuration seconds. All three coroutines share Shaker, so starting one overwrites the
    /// target of any that is still running.
    /// </summary>
    IEnumerator Shake(Vector3 direction)
    {
        Shaker.target = transform.position;
        transform.position += direction * ShakeAmount;
        Shaker.current = transform.position;

        // One frame shows the knocked position before easing begins.
        yield return null;

        float t = SinkDuration;
        while (t > 0)
        {
            Shaker.Update();
            transform.position = Shaker.current;
            t -= Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator ShakeAndSink(Vector3 direction)
    {
        // The target is SinkAmount below the current position, so sinking adds up across hits, for
        // example 3 units lower per hit.
        Shaker.target = transform.position + Vector3.down * SinkAmount;
        transform.position += direction * ShakeAmount;
        Shaker.current = transform.position;

        yield return null;

        float t = SinkDuration;
        while (t > 0)
        {
            Shaker.Update();
            transform.position = Shaker.current;
            t -= Time.deltaTime;
            yield return null;
        }
        // After easing, a seat below world height 4.5 destroys the stump, and its stroke shrinks
        // to nothing over one second.
        if (SeatPosition.position.y < 4.5f)
        {
            if (stumpStroke != null)
            {
                iTween.ScaleTo(stumpStroke, Vector3.zero, 1);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Unlike the hit coroutines, this one has no initial knock and eases over ResetDuration.
    /// </summary>
    IEnumerator ShakeToPosition(Vector3 position)
    {
        Shaker.target = position;
        Shaker.current = transform.position;

        yield return null;

        float t = ResetDuration;
        while (t > 0)
        {
            Shaker.Update();
            transform.position = Shaker.current;
            t -= Time.deltaTime;
            yield return null;
        }
    }
}
