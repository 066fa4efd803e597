/*
 * Animates a map signpost that rises on a pole when the player's white ball enters its trigger and
 * sinks when it leaves. Raise and Lower only set the target and spring settings of an elastic
 * easer, then restart animateIt. Each physics step, animateIt reads the easer, places and scales
 * the top ball, and bends the pole line through a knee point. Below a threshold the small miniMe
 * stands in for the big sign, and dropping back below it ends the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class SignPost : MonoBehaviour
{
    public RugsElasticEaserFloat percentageOfRaiseEaser;

    IEnumerator myNumerator;

    public RugsPolyLine myLinePoly;

    public Vector3 targetEndPosition;
    public Transform ballTransform;

    public float downPercentage = 0.2f;

    public float targetTopScale = 3;
    public float targetTopLineScale = 1.5f;

    public GameObject miniMe;

    Vector3 tv;
    Vector3 tv2;
    public Vector3 swayAmount;

    AudioSource audioSource;

    bool showBig = true;

    private MapSignArrowBig[] signs;

    // Start is called before the first frame update
    void Start()
    {
        miniMe.SetActive(true);
        ballTransform.gameObject.SetActive(false);

        myLinePoly.minimiseResizing = true;
        myLinePoly.updateSmoothedLengthValue = false;
        myLinePoly.lineRenderer.enabled = false;
        showBig = false;

    }

    // Update is called once per frame
    void Update()
    {
    }

    float rotationY;
    float rotationX;
    IEnumerator animateIt(bool startSwaying = false)
    {
        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

        float t = 0;
        // t only ever decreases, so the loop ends through the break below when the sign returns to
        // its small form, or when Raise or Lower stops it.
        while (t < 2f)
        {
            percentageOfRaiseEaser.Update();

            // LerpUnclamped lets an elastic overshoot carry the ball past targetEndPosition. Sway
            // is scaled by the same value, so it grows in as the sign rises.
            tv = Vector3.LerpUnclamped(Vector3.zero, targetEndPosition, percentageOfRaiseEaser.current);
            tv.x += swayAmount.x * Mathf.Sin(t * 0.5f) * percentageOfRaiseEaser.current;
            tv.z += swayAmount.z * Mathf.Sin((t * 0.35f) + 0.5f) * percentageOfRaiseEaser.current;

            ballTransform.transform.localPosition = tv;

            myLinePoly.MovePointTo(tv, 2);
            // The knee sits at half the top's height, with x and z cut to an eighth. For example,
            // a top at (4, 10, 8) gives a knee at (0.5, 5, 1).
            tv2 = tv * 0.5f;
            tv2.z *= 0.25f;
            tv2.x *= 0.25f;
            myLinePoly.MovePointTo(tv2, 1);

            UpdateSignRotation(tv2, tv);

            myLinePoly.lineRenderer.widthMultiplier = percentageOfRaiseEaser.current * targetTopLineScale;
            // Scale runs from 0.5 at an easer value of 0 to targetTopScale at 1. With the default
            // of 3 and the easer at 0.5, it is 1.75.
            var v = percentageOfRaiseEaser.current * (targetTopScale - 0.5f) + 0.5f;
            ballTransform.transform.localScale = Vector3.one * v;


            // With the default downPercentage of 0.2, the sign is big above 0.21, a small margin
            // over the lowered target.
            bool shouldShowBig = percentageOfRaiseEaser.current > (downPercentage + 0.01f);
            if (showBig != shouldShowBig)
            {
                miniMe.SetActive(showBig);
                ballTransform.gameObject.SetActive(!showBig);
                myLinePoly.lineRenderer.enabled = !showBig;
                showBig = !showBig;

                if (showBig == false)
                {
                    // Snapping to the target and zeroing velocity leaves the easer at rest in the
                    // lowered state for the next Raise.
                    percentageOfRaiseEaser.current = percentageOfRaiseEaser.target;
                    percentageOfRaiseEaser.velocity = 0;

                    break;
                }
            }

            yield return fixedUpdate;

            t -= Time.deltaTime;
        }

        if (startSwaying)
        {
            StartCoroutine(swayIt(t));
        }
    }

    IEnumerator swayIt(float startT)
    {
        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
        float t = startT;

        while (true)
        {
            t += Time.deltaTime;
            tv = targetEndPosition;
            tv.x += swayAmount.x * Mathf.Sin(t * 0.5f);
            tv.z += swayAmount.z * Mathf.Sin((t * 0.35f) + 0.5f);

            ballTransform.transform.localPosition = tv;

            myLinePoly.MovePointTo(tv, 2);
            tv2 = tv * 0.5f;
            tv2.z *= 0.25f;
            tv2.x *= 0.25f;
            myLinePoly.MovePointTo(tv2, 1);

            UpdateSignRotation(tv2, tv);

            yield return fixedUpdate;
        }
    }

    private void UpdateSignRotation(Vector3 top, Vector3 knee)
    {
        // The roll angle comes from the vector from the second argument to the first, so the ball
        // leans along the pole's upper segment.
        top -= knee;

        // Each call moves yaw and pitch 4% of the remaining way toward -32 times the aim X and -5
        // times the aim Y, which smooths input changes.
        rotationY = Mathf.Lerp(rotationY, (WorldWhiteBallController3D.instance.player.Input.GetAimX() * -32f), 0.04f);
        rotationX = Mathf.Lerp(rotationX, (WorldWhiteBallController3D.instance.player.Input.GetAimY() * -5f), 0.04f);
        ballTransform.transform.localEulerAngles = (Vector3.forward * RugsUtilities.getAngle(top.x, top.y))
            + (Vector3.up * rotationY)
            + (Vector3.left * rotationX);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == WorldWhiteBallController3D.instance.sphereCollider)
        {
            Raise();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other == WorldWhiteBallController3D.instance.sphereCollider)
        {
            Lower();
        }
    }

    void Raise()
    {
        if(audioSource == null)
        {
            audioSource = this.gameObject.AddComponent<AudioSource>();
        }
        SFXController.Play("MAP_SIGNPOST_RISE", audioSource);

        if (signs == null || signs.Length == 0)
        {
            signs = GetComponentsInChildren<MapSignArrowBig>(true);
        }
        for(int i = 0; i < signs.Length; ++i)
        {
            signs[i].UpdateDisplay();
        }

        percentageOfRaiseEaser.target = 1;
        percentageOfRaiseEaser.dampening = 0.88f;
        percentageOfRaiseEaser.v1 = 0.1f;

        // Stopping first leaves a single animateIt running, from whichever of Raise or Lower came
        // last.
        StopAllCoroutines();
        StartCoroutine(animateIt());

        MapCameraController1.Instance.DisablePointsOfInterest(true);
    }

    void Lower()
    {
        SFXController.Play("MAP_SIGNPOST_LOWER", audioSource);

        percentageOfRaiseEaser.target = downPercentage;
        percentageOfRaiseEaser.velocity = 0.25f;
        percentageOfRaiseEaser.dampening = 0.75f;
        percentageOfRaiseEaser.v1 = 0.08f;

        StopAllCoroutines();
        StartCoroutine(animateIt());

        MapCameraController1.Instance.DisablePointsOfInterest(false);
    }

}
