/*
 * Plays the named sound when a ball person that is not standing hits this object, using the
 * object's own AudioSource or adding one.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaySFXOnCollision : MonoBehaviour {
    public string soundName;
    AudioSource audioSource;

    // Use this for initialization
    void Start () {
        audioSource = GetComponent<AudioSource>();
        if(audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
	}

    void OnCollisionEnter(Collision collision)
    {
        var bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
        // Standing ball persons make no sound; Pachinko2 adds this component to wickets at runtime
        // and sets the sound name.
        if (bp != null && bp.isStanding() == false)
        {
            Rugs.SFXController.Play(soundName, audioSource);
        }
    }
}
