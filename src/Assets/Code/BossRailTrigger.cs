/*
 * Sends a ball that enters this trigger along poly and eases the trigger up toward launchY. It
 * then sets GameController.onTheFinalRail and reloads the game world after one second. If a scene
 * starts with that flag set and this is the main rail, the return plays instead. The white ball is
 * placed at the poly's last point and held for two seconds. It then runs along the poly with a
 * direction value of -1 instead of 1 and is pushed left twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossRailTrigger : MonoBehaviour {

    /// <summary>
    /// While this is set, OnTriggerEnter ignores balls. The return sequence keeps it set until 2.5
    /// s after the pushes, so the returning ball does not trigger the rail again.
    /// </summary>
    bool triggered;
    public RugsPoly poly;
    public RugsElasticEaserFloat myY;
    public bool isMainRail;
    public float launchY=16.5f;
    private Vector3 tv;

	// Use this for initialization
	void Start () {
        // current and target both start at the placed Y, so the easer begins at rest.
        myY.target = myY.current = transform.position.y;
        tv = transform.position;

        if (GameController.Instance.onTheFinalRail && isMainRail)
        {
            GameController.Instance.onTheFinalRail = false;
            StartCoroutine(WhiteBallEnteringLevel());
        }
    }

    IEnumerator WhiteBallEnteringLevel()
    {
        triggered = true;
        float delay = 2;
        // The ball is placed only after the next physics step.
        yield return new WaitForFixedUpdate();
        BallPerson.WhiteBall1.rb.transform.position = poly.GetGlobalPoint(poly.positions.Length - 1);
        BallPerson.WhiteBall1.freeze = true;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        BallPerson.WhiteBall1.freeze = false;
        BallPerson.WhiteBall1.AddBallToPoly(poly, 180, -1f, 1, true, false, true, 0);
        // Waits for the poly follower to finish before the two pushes, which come 0.5 s apart.
        while (BallPerson.WhiteBall1.polyFollower.active)
        {
            yield return null;
        }
        BallPerson.WhiteBall1.rb.AddForce(Vector3.left * 400);
        delay = 0.5f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        BallPerson.WhiteBall1.rb.AddForce(Vector3.left * 400);

        delay = 2.5f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        triggered = false;
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        // Only Y follows the easer; X and Z are the Start values, written back every step.
        myY.Update();
        tv.y = myY.current;
        transform.position = tv;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered==true)
            return;

        BallPerson ballP = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (ballP != null)
        {
            triggered = true;
            ballP.disableAutoFocusControl = true;
            ballP.CameraFocusEnd(true);
            ballP.ignoreFocus = true;

            ballP.AddBallToPoly(poly, 180, 1f, 1, true, true, true, 0);

            myY.target = launchY;
            GameController.Instance.onTheFinalRail = true;
            StartCoroutine(railSequence());
        }
    }

    IEnumerator railSequence()
    {
        float delay = 1;

        while (delay>0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        GameController.LoadGameWorld(0.6f);
    }
}
