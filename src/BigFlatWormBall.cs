/*
 * Mirrors a chain of worm segment transforms each frame into optional bones, an optional polyline
 * and a shadow line clamped to y 0.1 at most, while tracking the highest segment. Once even the
 * highest segment sinks below pottedY, KillMe runs once: it lets the linked ball person pass
 * through the segments, drops it through the nearest pocket and hides the worm after 3 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rugs;

public class BigFlatWormBall : MonoBehaviour
{
    private RugsPolyLine polyLine;

    private RugsPolyFlatLine shadowLine;

    public Transform[] wormBits;
    public Transform[] boneBits;
    public Vector3 rotationBoneOffset;

    private Vector3 tv;

    public BallPerson potThisBallPerson;
    
    public float pottedY = -3;

    private bool dead;

    private float myMaxY = 10;

    private void Start()
    {
        dead = false;
        polyLine = GetComponent<RugsPolyLine>();
        shadowLine = GetComponent<RugsPolyFlatLine>();
    }
    private void Update()
    {
        // Starting at -10 means a worm wholly below -10 reports -10; with the default pottedY of
        // -3, segments at -4 and -5 give a highest value of -4 and start the kill.
        myMaxY = -10;
        for (int i = 0; i < wormBits.Length; i++)
        {
            tv = wormBits[i].position;
            // boneBits are indexed with the segment index, so a non-empty bone array has to be at
            // least as long as wormBits.
            if (boneBits.Length > 0)
            {
                boneBits[i].position = tv;
                boneBits[i].eulerAngles = wormBits[i].eulerAngles + rotationBoneOffset;
            }
            if(polyLine != null)
            {
                polyLine.positions[i] = tv;
            }
            myMaxY = Mathf.Max(myMaxY, tv.y);
            // The shadow keeps each segment's x and z but never rises above 0.1, so it stays on
            // the table while segments lift.
            tv.y = Mathf.Min(0.1f, tv.y);
            shadowLine.positions[i] = tv;
        }
        if(polyLine != null)
        {
            polyLine.NotifyChanged();
        }
        shadowLine.NotifyChanged();

        if( myMaxY < pottedY && !dead)
        {
            dead = true;
            StartCoroutine(KillMe());
        }
    }

    private System.Collections.IEnumerator KillMe()
    {
        if(potThisBallPerson != null)
        {
            SFXController.Play("LONGBALLS_LONGBALL_POT", LevelController.instance.audioSourceNoneLooping);
            for (int i = 0; i < wormBits.Length; i++)
            {
                Physics.IgnoreCollision(potThisBallPerson.sphere.sphereCollider, wormBits[i].parent.GetComponent<SphereCollider>());
            }
            // tv still holds the last segment's flattened position from Update, so the pocket
            // nearest that segment is used; the ball person is placed 10 below it and sent down at
            // 100.
            TablePoly.TableHole closestPocket = TableManager.instance.GetClosestPocket(tv);
            tv = closestPocket.GetGlobalPosition();
            tv.y = -10;
            potThisBallPerson.rb.transform.position = tv;
            potThisBallPerson.freeze = false;
            potThisBallPerson.currentPocket = closestPocket;
            potThisBallPerson.rb.isKinematic = false;
            potThisBallPerson.rb.velocity = Vector3.down * 100;
        }
        yield return new WaitForSeconds(3);
        gameObject.SetActive(false);
    }


}
