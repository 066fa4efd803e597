/*
 * Plays the named animation when a magic black ball is potted, listening to the level controller's
 * ball events from Start onward.
 */
using UnityEngine;

public class PlayAnimationOn8BallActive : MonoBehaviour
{
    public string animationName = string.Empty;
    Animator anim;
	// Use this for initialization
	void Start ()
    {
        anim = GetComponent<Animator>();
        LevelController.instance.OnBallEvent += OnBallEvent;
	}

    void OnBallEvent(BallEventType ballEvent, BallPerson relatedBP)
    {
        // Pot events for other ball types, or for black balls that are not magic, are ignored.
        if(ballEvent == BallEventType.Pot && relatedBP.ballPersonType == BallPerson.BallPersonType.Black && relatedBP.isMagic)
        {
            anim.Play(animationName);
        }
    }

}
