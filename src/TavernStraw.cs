using UnityEngine;

// the straw in a tavern competitor's drink; its top follows the drinker's face point until trackTo is cleared
public class TavernStraw : MonoBehaviour
{
    internal TavernInteriorScene.TavernCompetitor competitor;
    internal Transform trackTo;

    /// <summary>
    /// Only the face point is kept. The animator and audio source are not used here.
    /// </summary>
    public void SetDrinker(Animator drinkerAnim, Transform faceTrackingPoint, AudioSource drinkerAudioSource)
    {
        trackTo = faceTrackingPoint;
    }

    void Update()
    {
        if (trackTo != null)
        {
            // Turns the straw so its local up axis points from its pivot toward the face point.
            transform.rotation = Quaternion.FromToRotation(Vector3.up, trackTo.position - transform.position);
        }
    }
}
