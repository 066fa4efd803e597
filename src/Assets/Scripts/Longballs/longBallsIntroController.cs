/*
 * Runs the level's intro: a victim ball walks off, and the first ball to enter the finish trigger
 * starts the sequence, which introFinished lets run once. That ball loses player control, is
 * frozen, the camera switches from the top pan to the level view, the mini balls are fired out,
 * and the ball is potted. Alongside, after timeUntilEvacuate plus 3.2 seconds, otherBallToActivate
 * is unfrozen, knocked over and pushed with evacuationForce.
 */
using System.Collections;
using UnityEngine;

public class longBallsIntroController : MonoBehaviour
{
    public BallPerson temporaryPlayerBall;

    public BallPerson temporaryVictimBall;

    public BallPerson otherBallToActivate;

    public Vector3 evacuationForce;

    public float timeUntilEvacuate;

    public float fireOutPower = 1000f;

    public ColliderWithDelegates finishTrigger;

    public Camera myCamera;

    private MoveCameraIntoPosition cameraControllerLevel;

    private cameraControllerSimplePan cameraControllerTop;

    private bool introFinished;

    private AudioSource audioSource;

    public BallPerson[] miniBalls;

    private void Start()
    {
        audioSource = base.gameObject.AddComponent<AudioSource>();
        cameraControllerLevel = myCamera.GetComponent<MoveCameraIntoPosition>();
        cameraControllerTop = myCamera.GetComponent<cameraControllerSimplePan>();
        introFinished = false;
        finishTrigger.OnTriggerEnterDelegate += ConveyorTriggerEnter;
        // Sends the victim ball toward a point 5 units behind where it now stands.
        temporaryVictimBall.SetWalkTowards(temporaryVictimBall.GetPosition() + Vector3.back * 5f, 18f, 1f);
        Rugs.SFXController.Play("LONGBALLS_PISTON_LOOP", audioSource, -1f, -1f);
    }

    private void Update()
    {
    }

    private void ConveyorTriggerEnter(Collider col)
    {
        if (!introFinished)
        {
            introFinished = true;
            Rugs.SFXController.Play("LONGBALLS_DOWN_CHUTE", audioSource, -1f, -1f);
            BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
            if (ballPersonFromCollider != null)
            {
                // Started on the entering ball, so the coroutine runs on that ball's object.
                ballPersonFromCollider.StartCoroutine(KillOriginalWhiteBall(ballPersonFromCollider));
            }
            StartCoroutine(SendOutRed());
        }
    }

    private IEnumerator SendOutRed()
    {
        // The 3.2 seconds adds to timeUntilEvacuate; e.g. a value of 2 waits 5.2 seconds after the
        // trigger.
        yield return new WaitForSeconds(timeUntilEvacuate + 3.2f);
        if (otherBallToActivate != null)
        {
            Rugs.SFXController.Play("LONGBALLS_BIG_RED_ARRIVAL", audioSource, -1f, -1f);
            otherBallToActivate.freeze = false;
            otherBallToActivate.KnockOver();
            otherBallToActivate.rb.AddForce(evacuationForce);
        }
    }

    private IEnumerator KillOriginalWhiteBall(BallPerson bp)
    {
        bp.whiteBallController.disablePlayerControl = true;
        yield return new WaitForSeconds(0.2f);
        // The ball is frozen only after 0.2 seconds without control, and then the camera hands
        // over to the level controller.
        bp.freeze = true;
        cameraControllerLevel.enabled = true;
        cameraControllerTop.enabled = false;
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < miniBalls.Length; i++)
        {
            BallPerson ballPerson = miniBalls[i];
            ballPerson.freeze = false;
            ballPerson.KnockOver();
            // Launches left at fireOutPower and up at 80% of it; with 1000 the force is (-1000,
            // 800, 0).
            ballPerson.rb.AddForce(Vector3.left * fireOutPower + Vector3.up * fireOutPower * 0.8f);
        }
        bp.BallPottedStart();
    }
}
