/*
 * Releases a stream of spores once, when a ball hits this object fast enough, and pushes each
 * spore along the direction of the collision's relative velocity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MushroomSporeReleaser : MonoBehaviour {
    public MushroomSpore.SporeType type;
    public float releasePower;
    private Vector3 releaseForce;
    public GameObject sporePrefab;
    public int count = 10;
    public float emitSpeed = 0.1f;
    private bool used;

    // Use this for initialization
    void Start ()
    {

        used = false;
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    void OnCollisionEnter(Collision col)
    {

        // used makes the release one-shot, so later hits are ignored.
        if(used)
        {
            return;
        }

        BallPerson pb = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (pb != null)
        {
            if (pb.isFastEnoughToKnockOver(60))
            {
                used = true;
                // The direction comes from the hit's relative velocity, and releasePower sets its
                // length.
                releaseForce = col.relativeVelocity.normalized * releasePower;
                StartCoroutine(ReleaseSpores());
            }
        }
    }

    IEnumerator ReleaseSpores()
    {
        // Spawns one spore per emitSpeed seconds of real time, unaffected by timeScale, and pushes
        // each by releaseForce for 10 seconds. count is used up, so 10 spores at 0.1 take about
        // one second.
        while (count > 0)
        {
            GameObject newSporeGameObject = (GameObject)Instantiate(sporePrefab, this.transform.position, Quaternion.identity);
            MushroomSpore newSporeMushroomSpore = newSporeGameObject.GetComponent<MushroomSpore>();
            newSporeMushroomSpore.startingForce = releaseForce;
            newSporeMushroomSpore.applyForceForXSeconds = 10;
            yield return new WaitForSecondsRealtime(emitSpeed);
            count--;
        }
    }
}
