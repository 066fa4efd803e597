using Rugs;
using UnityEngine;

/// <summary>
/// The straw in a tavern competitor's drink on the bar.
/// Every so often the competitor sups (SetDrinker): the drinker's animation and slurp play and the straw's top
/// swings to follow the drinker's face point (trackTo) until the sup is over, then settles back upright.
/// A ball knocking the straw makes its owner (angryAnim) angry.
/// </summary>
public class TavernStraw : MonoBehaviour
{
    public float SupDuration = 2f;
    public float SwingSpeed = 8f;

    internal TavernInteriorScene.TavernCompetitor angryAnim;
    internal Transform trackTo;

    Quaternion restRotation;
    float supTimeLeft;

    void Awake()
    {
        restRotation = transform.rotation;
    }

    public void SetDrinker(Animator drinkerAnim, Transform faceTrackingPoint, AudioSource drinkerAudioSource)
    {
        trackTo = faceTrackingPoint;
        supTimeLeft = SupDuration;

        drinkerAnim.Play("Sup", 1);
        SFXController.Play("TAVERN_STRAW_SUP", drinkerAudioSource);
    }

    void Update()
    {
        Quaternion target = restRotation;

        if (trackTo != null)
        {
            supTimeLeft -= Time.deltaTime;
            if (supTimeLeft <= 0f)
            {
                trackTo = null;
            }
            else
            {
                target = Quaternion.FromToRotation(Vector3.up, trackTo.position - transform.position);
            }
        }

        transform.rotation = Quaternion.Slerp(transform.rotation, target, SwingSpeed * Time.deltaTime);
    }

    void OnCollisionEnter(Collision col)
    {
        if (angryAnim == null || BallPersonHelpers.GetBallPersonFromCollision(col) == null)
        {
            return;
        }

        angryAnim.myAnim.Play("Angry", 1);
    }
}
