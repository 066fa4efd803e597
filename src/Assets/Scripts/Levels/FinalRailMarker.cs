/*
 * When the white ball enters this trigger after the credits have been reached, the marker either
 * fires the ball out along railPoly or loads the final showdown level. It fires the ball when more
 * than a second has passed since the ball last followed a poly and the marker isn't locked. Firing
 * holds the ball at the marker for two seconds in a coroutine, then hands it to SetFollowPoly.
 * firedOut stops a second firing from the same marker.
 */
using System.Collections;
using Rugs;
using UnityEngine;

public class FinalRailMarker : ComponentWithLevelAndArea
{

    public bool complete;
    bool lastPlayed;
    public RugsPoly railPoly;
    public float characterTrackingMultiplier = 1f;
    public float direction = 1f;
    public float speed = 0.4f;

    public bool locked;
    public int railIndex;

    bool firedOut;

    private SphereCollider sphereCollider;

    void Update()
    {
    }

    IEnumerator WaitABitThenFollow()
    {
        // Set before the wait loop, so triggers during the two-second hold don't start another
        // coroutine.
        firedOut = true;
        float delay = 2f;
        while (delay > 0)
        {
            // The ball is pinned to the marker every frame of the delay, then set to follow
            // railPoly with this marker's direction and speed.
            WorldWhiteBallController3D.instance.setPosition(transform.position);
            yield return null;
            delay -= Time.deltaTime;
        }
        WorldWhiteBallController3D.instance.SetFollowPoly(railPoly, direction, speed);
    }

    public void TriggerRail()
    {
        if (WorldWhiteBallController3D.instance.timeSinceFollowPoly > 1f && !locked)
        {
            if (!firedOut)
                StartCoroutine(WaitABitThenFollow());
        }
        else
        {
            // This branch runs when the ball followed a poly within the last second or the marker
            // is locked; entries in the first 4 seconds after level load do nothing.
            if (Time.timeSinceLevelLoad > 4f)
            {
                GameController.Instance.onTheFinalRail = true;
                WorldWhiteBallController3D.instance.railTravelSpeed = 0;
                GameController.LoadLevelFromFileName("level_underground_finalShowdown");
            }
        }
    }

    public void OnTriggerEnter(Collider col)
    {
        if (GameController.Instance.saveData.creditsReached)
        {
            if (col.gameObject == WorldWhiteBallController3D.instance.gameObject)
            {
                TriggerRail();
            }
        }
    }
}
