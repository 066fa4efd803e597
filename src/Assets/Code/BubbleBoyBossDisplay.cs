/*
 * Raises a row of animated figures from startY to their placed height as progress is reported.
 * Awake drops each figure to startY and plays UnlitNoFace, so each needs an Animator child.
 * SetPercentComplete tweens one figure to a fraction of the rise. SetComplete tweens it fully up
 * and plays Birth, and for every index but 4 points the camera at it for two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubbleBoyBossDisplay : MonoBehaviour
{
    public GameObject[] theLovelyBubbleBoys;
    private Animator[] theLovelyBubbleBoysAnimators;
    private Vector3 tv;

    public float startY;
    internal float targetY;
    private float distanceY;

    public CameraTrackWithOptionalValues cameraWithValues;

    private void Awake()
    {
        theLovelyBubbleBoysAnimators = new Animator[theLovelyBubbleBoys.Length];

        for (int i=0;i<theLovelyBubbleBoys.Length;i++)
        {
            GameObject theLovelyBubbleBoy = theLovelyBubbleBoys[i];
            var animator = theLovelyBubbleBoy.GetComponentInChildren<Animator>();
            theLovelyBubbleBoysAnimators[i] = animator;
            animator.Play("UnlitNoFace");

            tv = theLovelyBubbleBoy.transform.position;
            // targetY ends as the Y of the last element and is shared by all, so distanceY is one
            // rise for every figure.
            targetY = tv.y;
            tv.y = startY;
            theLovelyBubbleBoy.transform.position = tv;
        }

        distanceY = targetY - startY;
    }

    public void SetPercentComplete(float percentComplete,int index)
    {
        GameObject theLovelyBubbleBoy = theLovelyBubbleBoys[index];
        tv = theLovelyBubbleBoy.transform.position;
        // Example: with startY -10 and targetY 0, 0.5 gives -5 and -0.6 gives -16. iTween.Stop
        // cancels any running tween first, so moves do not stack.
        tv.y = startY + (distanceY * percentComplete);
        iTween.Stop(theLovelyBubbleBoy);
        iTween.MoveTo(theLovelyBubbleBoy, tv, 1);
    }

    public void SetComplete(int index, float animTime=0)
    {
        GameObject theLovelyBubbleBoy = theLovelyBubbleBoys[index];

        if (index != 4)
            StartCoroutine(cameraTracker(theLovelyBubbleBoy.transform));

        tv = theLovelyBubbleBoy.transform.position;
        tv.y = targetY;
        iTween.Stop(theLovelyBubbleBoy);
        iTween.MoveTo(theLovelyBubbleBoy, tv, 1);

        

        // animTime is normalized time, so 1 starts Birth at its end.
        theLovelyBubbleBoysAnimators[index].Play("Birth", 0, animTime);
    }

    IEnumerator cameraTracker(Transform trackThis)
    {
        cameraWithValues.trackThis =trackThis;

        float delay = 2;

        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        // The camera goes back to the white ball only if nothing retargeted it in the meantime.
        // When several of these start together, the last one to set the target keeps it and is the
        // only one that hands it back.
        if (cameraWithValues.trackThis == trackThis)
        {
            cameraWithValues.trackThis = BallPerson.WhiteBall1.sphere.transform;
        }
    }

    void Update ()
    { 
	}
}
