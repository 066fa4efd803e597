/*
 * Holds a frozen ball until another ball hits this collider hard enough, then releases it once,
 * optionally knocking it over, pushing it and playing a sound.
 */
using UnityEngine;
using Rugs;

public class OnCollisionUnFreezeBall : MonoBehaviour {

    public BallPerson ballPerson;
    public bool knockOver;
    public Vector3 addForce;
    private Collider collider;
    public bool removeAfterUse;
    public string playSound;

	// Use this for initialization
	void Start ()
    {

        collider = GetComponent<Collider>();

        // The held ball's own sphere is excluded, so only other balls can set off the release.
        Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, collider);

    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void KnockOff()
    {
        if (ballPerson == null)
        {
            return;
        }

        ballPerson.freeze = false;

        if (knockOver)
        {
            ballPerson.KnockOver();
            ballPerson.rb.AddForce(addForce);
        }

        if(!string.IsNullOrEmpty(playSound))
        {
            ballPerson.PlaySound(playSound);
        }

        // Clearing ballPerson makes the release one-shot, because KnockOff and OnCollisionEnter
        // both return early afterward.
        ballPerson = null;

        if (removeAfterUse)
        {
            // With removeAfterUse set, the collider stops blocking once the ball is released.
            collider.enabled = false;
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (ballPerson == null)
        {
            return;
        }

        BallPerson pb = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (pb == null)
        {
            return;
        }

        if (!pb.isFastEnoughToKnockOver(60))
        {
            return;
        }
        KnockOff();
    }

}
