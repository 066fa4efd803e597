/*
 * Runs a barbecue prop in the scene. A hard hit from a ball character triggers the bump animation
 * and sound, holds camera focus for three seconds, starts a decaying position shake and slows the
 * ball. SwapInternalPattiesForRigidBodyVersions spawns physics patties, registers them as critter
 * food and tracks them so Update can flip their sprites. Start creates the tracking lists and the
 * AudioSource, so swapping patties or playing sounds before Start would fail.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class ForestBBQController : MonoBehaviour {

    public Animator anim;

    public GameObject pattyResource;
    public GameObject[] pattysToReplace;

    /// <summary>
    /// Static, so all instances share these lists, and each Start replaces them. Both lists are
    /// appended together, so index i refers to the same patty in each.
    /// </summary>
    private static List<GameObject> burgersOnFloorList =null;
    private static List<UnityEngine.SpriteRenderer> burgersOnFloorSRList;


    float returnCameraFocusAfter;

    private Vector3 startPosition;

	public static ForestBBQController instance;

	private void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () {
        burgersOnFloorList = new List<GameObject>();
        burgersOnFloorSRList = new List<SpriteRenderer>();

        anim = GetComponentInChildren<Animator>();

        returnCameraFocusAfter = 0f;
        startPosition = this.transform.position;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

	private void OnDestroy()
	{
		instance = null;
	}

	public void SwapInternalPattiesForRigidBodyVersions()
    {
        for (int i = 0; i < pattysToReplace.Length; i++)
        {

            GameObject p = Instantiate(pattyResource, pattysToReplace[i].transform.position, Quaternion.identity);
            // Pushes each patty down by 100 and sideways by a random amount between -30 and 30 on
            // x and z, so they scatter.
            p.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.Range(-30f, 30f), -100, UnityEngine.Random.Range(-30f, 30f));


            burgersOnFloorList.Add(p);
            burgersOnFloorSRList.Add(p.GetComponent<SpriteRenderer>());

            // Register them as food
            BallBehaviourCritter.RegisterFoodWithCritter(p);
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < burgersOnFloorList.Count; i++)
        {
            // Flips the sprite when the patty's z rotation is more than 90 degrees from upright;
            // for example, 135 degrees gives flipY true.
            burgersOnFloorSRList[i].flipY = Mathf.Abs(RugsUtilities.shortestDistanceBetweenAngles(burgersOnFloorList[i].transform.localEulerAngles.z, 0)) > 90;
        }

        if (returnCameraFocusAfter > 0)
        {
            returnCameraFocusAfter -= Time.deltaTime;
            if (returnCameraFocusAfter <= 0)
            {
                returnCameraFocusAfter = 0;
                // Focus is added with 3 seconds on the timer at a hit, so it is released about 3
                // seconds later; a new hit restarts the count.
                CameraManager.instance.RemoveFocusItem(this.gameObject);
            }
        }


        if (shakeAmount > 0)
        {
            // Decays at 6 per second, so a hit's 1.0 lasts about 0.17 s and a kick's 0.8 about
            // 0.13 s.
            shakeAmount -= Time.deltaTime * 6;
            if (shakeAmount <= 0)
            {
                shakeAmount = 0;
                transform.position = startPosition;
            }
            else
            {
                // Offsets x and z by up to 2 × shakeAmount from the saved start position, so the
                // jitter shrinks as the shake decays.
                transform.position = startPosition + Vector3.left * UnityEngine.Random.Range(-2f, 2f) * shakeAmount + Vector3.forward * UnityEngine.Random.Range(-2f, 2f) * shakeAmount;
            }
        }
    }


    public void SprayingFood()
    {
		SFXController.Play("SCOUTCAMP_BBQ_SCATTER_FOOD", audioSource);
        // Play sound - foood spray
    }


    public void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null)
        {
            // 2500 is the squared speed, so the relative speed must exceed 50.
            if (col.relativeVelocity.sqrMagnitude > 2500)
            {
                anim.SetTrigger("Bumped");
                // play sound here - Hit the BBQ
                SFXController.Play("SCOUTCAMP_BBQ_HIT", audioSource);
                CameraManager.instance.AddFocusItem(this.gameObject, 2);
                returnCameraFocusAfter = 3f;
                shakeAmount = 1f;

                // Leaves the ball with a quarter of its velocity after the hit.
                bp.rb.velocity *= 0.25f;
            }
        }
    }

    private float shakeAmount;

    // Kicked BBQ
    public void Shake()
    {
        shakeAmount = 0.8f;
    }


    // KickBBq
    public void Kick()
    {
		SFXController.Play("SCOUTCAMP_BBQ_HIT", audioSource);
		shakeAmount = 0.8f;
        anim.SetTrigger("Kicked");
    }

    public bool readyForKick;

    public void ReadyForKick()
    {
        readyForKick = true;
    }

    public void NotReadyForKick()
    {
        // Clears any pending Kicked trigger so it cannot fire once kicking is disallowed.
        anim.ResetTrigger("Kicked");
        readyForKick = false;
    }




    AudioSource audioSource;
}
