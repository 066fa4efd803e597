/*
 * Plays the cowboy level intro and awards an achievement. While inIntro is set, Update walks the
 * white ball's horse toward the black ball with its behaviours held off, and the camera stays
 * soloed on cameraStartForcus. Once the horse passes left of that collider's x, the rider is
 * thrown off, the horse keeps walking, and endIntro hands control back after two seconds. A ball
 * event listener grants COWBOYS_GUN_ONLY when the black ball is potted with no shots taken by
 * player one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CowboyLevelController : MonoBehaviour
{
  public BallPerson whiteBallsHorse;
  private BallBehaviourHorse horseBehaviour;
  public SphereCollider cameraStartForcus;
  private bool inIntro;

  void Start()
  {
    inIntro = true;
    whiteBallsHorse.disableBehaviours = true;
    horseBehaviour = whiteBallsHorse.GetBehaviourByType<BallBehaviourHorse>();
    CameraManager.instance.SetSoloTarget(cameraStartForcus);
    LevelController.instance.OnBallEvent += Instance_OnBallEvent;

    BallPerson.WhiteBall1.lookAtThis = BallPerson.BlackBall.rb.transform;
  }

  private void Instance_OnBallEvent(BallEventType arg1, BallPerson arg2)
  {
    if (arg1 == BallEventType.Pot && arg2.ballPersonType == BallPerson.BallPersonType.Black)
    {
      if (StoryMode.StoryInstance.ballsPottedToActivateBlackBall <= 0)
      {
        if (WhiteBallController.P1.ShotsTaken <= 0)
        {
          PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.COWBOYS_GUN_ONLY);
        }
      }
    }
  }

  void Update()
  {
    if (inIntro)
    {
      whiteBallsHorse.SetWalkTowards(BallPerson.BlackBall.rb.transform, 60, 3);
      // Reasserted every frame while the intro runs so the horse's own behaviours stay off.
      whiteBallsHorse.disableBehaviours = true;
      if (whiteBallsHorse.GetX() < cameraStartForcus.transform.position.x) // come to the end
      {
        if (horseBehaviour.rider != null)
        {
          var rider = horseBehaviour.rider;
          // The rider is cached before RemoveRider so it can still be launched after the horse
          // lets go.
          horseBehaviour.RemoveRider();
          if (rider.playerControlled)
          {
            rider.holdStanding = true;
            rider.whiteBallController.Jump();
            rider.rb.AddForce(Vector3.up * 3000);
          }
        }
        whiteBallsHorse.WalkTo(BallPerson.BlackBall.rb.transform, 30, 3);
        StartCoroutine(endIntro());
        // Cleared here so the hand-off and the endIntro coroutine run once.
        inIntro = false;
      }
    }
  }

  private IEnumerator endIntro()
  {
    whiteBallsHorse.disableBehaviours = false;
    yield return new WaitForSeconds(2f);
    BallPerson.WhiteBall1.holdStanding = false;
    BallPerson.WhiteBall1.lookAtThis = null;
    CameraManager.instance.SetSoloTarget(null);
  }
}
