/*
 * Runs a speaker prop that a fast enough ball knocks over, and then sends an engineer ball over to
 * put it back up. A collision passes the contact normal to KnockOver, which plays a directional
 * fall animation and raises the shared static counters. It then queues an action chain on the
 * engineer that ends by calling PutBackUp, which lowers the same counters. Every instance's Awake
 * zeroes the counters and its Start adds one to SPEAKER_COUNT, so they are tallies across all
 * speakers. If every speaker is down at once, SPEAKERS_COMPLETE stops all further repairs. While
 * the white ball aims at a standing speaker, Update lights it, widens its crowd separation and
 * adds it as a camera focus item.
 */
using UnityEngine;
using Rugs;

public class FestivalSpeaker : MonoBehaviour
{
    Animator anim;
    bool knockedOver;
    public BallPerson engineer;
    public float fixDistance = 14f;
    /// <summary>
    /// Number of live speakers: Start adds one, OnDestroy subtracts one, and KnockOver compares it
    /// with SPEAKER_OVER_COUNT.
    /// </summary>
    public static int SPEAKER_COUNT;
    public static int SPEAKER_OVER_COUNT;
	/// <summary>
	/// Knocked-over speakers split by the sign of world x; a speaker at exactly x = 0 counts as
	/// left.
	/// </summary>
	public static int SPEAKER_OVER_LEFT_COUNT;
    public static int SPEAKER_OVER_RIGHT_COUNT;
    /// <summary>
    /// Once true, PutBackUp returns at once, so no speaker is repaired for the rest of the level.
    /// </summary>
    public static bool SPEAKERS_COMPLETE;
    public MeshRenderer lightMesh;
    public SpriteRenderer spotLightRenderer;
    public GameObject top;
    bool aimedAt;
    public bool keepFixingEvenAfterAllKnocked;

    AudioSource audioSource;

    CrowdSeparatorAdditionalItem myCrowdSeparator;
    CrowdSeparatorAdditionalItem myCrowdSeparatorTop;

    // Use this for initialization
    void Start()
    {
        myCrowdSeparator = gameObject.GetComponent<CrowdSeparatorAdditionalItem>();
        // The top part's separator lives under the first child, so the speaker needs at least one
        // child. Its repel multiplier is 0 while standing and 4 while knocked over.
        myCrowdSeparatorTop = transform.GetChild(0).GetComponentInChildren<CrowdSeparatorAdditionalItem>();
        // Each speaker gets its own AudioSource, so knock and repair sounds come from this object.
        audioSource = gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
        SPEAKER_COUNT++;

        aimedAt = false;
        lightMesh.enabled = false;
        if (spotLightRenderer != null)
        {
            spotLightRenderer.enabled = false;
        }

        if (myCrowdSeparatorTop != null)
        {
            myCrowdSeparatorTop.crowdSeparatorItem.repelForceMultiplier = 0;
        }
        if (myCrowdSeparator != null)
        {
            myCrowdSeparator.crowdSeparatorItem.radius = 6;
            myCrowdSeparator.crowdSeparatorItem.repelForceMultiplier = 3;
        }
    }

    private void Awake()
    {
        // Every speaker's Awake clears the shared counters; each Start then counts that speaker in
        // again.
        SPEAKERS_COMPLETE = false;
        SPEAKER_COUNT = 0;
		SPEAKER_OVER_LEFT_COUNT = 0;
        SPEAKER_OVER_RIGHT_COUNT = 0;
        SPEAKER_OVER_COUNT = 0;
	}

    void OnDestroy()
    {
        // Drops the top from camera focus in case it was still focused because it was being aimed
        // at.
        CameraManager.instance.RemoveFocusItem(top);
        SPEAKER_COUNT--;
    }

    // Update is called once per frame
    void Update()
    {
        // The branch runs only when the aim state differs from the stored one, so light, radius
        // and focus change once per transition, not every frame. The speaker counts as aimed at
        // only while P1 aims at this object and the speaker is standing.
        if (aimedAt != (WhiteBallController.P1.aimingAtThisGameObject == gameObject && WhiteBallController.P1.aiming && !knockedOver))
        {
            aimedAt = !aimedAt;

            lightMesh.enabled = aimedAt;
            if (spotLightRenderer != null)
            {
                spotLightRenderer.enabled = aimedAt;
            }

            if (aimedAt)
            {
                if (myCrowdSeparator != null)
                {
                    // The separation radius widens from 6 to 20 while aimed at, and returns to 6
                    // when aim leaves.
                    myCrowdSeparator.crowdSeparatorItem.radius = 20;
                }
                CameraManager.instance.AddFocusItem(top);
            }
            else
            {
                if (myCrowdSeparator != null)
                {
                    myCrowdSeparator.crowdSeparatorItem.radius = 6;
                }
                CameraManager.instance.RemoveFocusItem(top);
            }
        }
    }

    void PutBackUp(BallPerson _engineer)
    {
        // Reached from the end of the engineer's action chain. It acts only on a knocked-over
        // speaker and reverses what KnockOver added, using the same x test.
        if(SPEAKERS_COMPLETE)
        {
            return;
        }
        Debug.Log("Fixing speaker " + name);
        if (knockedOver)
        {
            SFXController.Play("SPEAKER_REPARED", audioSource);
			if (transform.position.x > 0)
			    SPEAKER_OVER_RIGHT_COUNT--;
            else
                SPEAKER_OVER_LEFT_COUNT--;
            SPEAKER_OVER_COUNT--;
            anim.SetTrigger("Fix");
            knockedOver = false;
            if (myCrowdSeparatorTop != null)
            {
                myCrowdSeparatorTop.crowdSeparatorItem.repelForceMultiplier = 0;
            }
        }
    }

    /// <summary>
    /// angle is the angle between the contact normal and world forward, and cross is forward ×
    /// normal. A second hit while already down is ignored.
    /// </summary>
    void KnockOver(float angle, Vector3 cross)
    {


        if (knockedOver)
        {
            return;
        }
        if (myCrowdSeparatorTop != null)
        {
            myCrowdSeparatorTop.crowdSeparatorItem.repelForceMultiplier = 4;
        }
        if (myCrowdSeparator != null)
        {
            myCrowdSeparator.crowdSeparatorItem.radius = 20;
        }
        knockedOver = true;
        if (engineer == null)
        {
            // With no engineer assigned, one is looked up near the speaker with
            // GetClosestNonFrozenBall. The null checks below cover the case where none is found.
            engineer = BallPerson.GetClosestNonFrozenBall(transform.position, 200, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Red);
        }
		if (transform.position.x > 0)
			SPEAKER_OVER_RIGHT_COUNT++;
		else
			SPEAKER_OVER_LEFT_COUNT++;
        CameraManager.instance.ApplyScreenShake(1.5f);
        SPEAKER_OVER_COUNT++;
        // The sound name carries the running count, so the second speaker down plays
        // "SPEAKER_KNOCKED_2".
        SFXController.Play("SPEAKER_KNOCKED_" + SPEAKER_OVER_COUNT.ToString(), audioSource);
		// Complete only when every counted speaker is down at the same time, unless this speaker
		// is set to keep fixing.
		if (SPEAKER_COUNT == SPEAKER_OVER_COUNT && !keepFixingEvenAfterAllKnocked)
        {
            SPEAKERS_COMPLETE = true;
            if (engineer != null)
            {
                // Clears the engineer's queued actions and sends it walking to the world origin
                // instead of to a speaker.
                engineer.ballActions.Clear(false);
                engineer.ballActions.WalkTo(engineer, Vector3.zero, 24, 18);
            }
		}
        else if (engineer != null)
        {
            engineer.CameraFocusStart ();
			// The engineer waits 3, walks to the speaker using fixDistance, sits, talks, waits 2,
			// screams and rolls, then PutBackUp runs.
			engineer.ballActions.Wait(3)
								.WalkTo(engineer, transform.position, 22, fixDistance)
                .PlayAnimation(engineer, Animator.StringToHash("Sitting"))
                .PlayFaceAnimation(Animator.StringToHash("Talking"))
                .Wait(2)
                .PlayFaceAnimation(Animator.StringToHash("ScreamShort"))
								.PlayAnimation(engineer, Animator.StringToHash("RollEnd"))
								.CallFunction(engineer, PutBackUp)
								;
        }
        // Play the correct frame of the animator
        // See http://answers.unity3d.com/questions/1028444/know-if-an-object-just-collided-from-front-left-ri.html
        if (Mathf.Approximately(angle, 0))
        {
            // Mathf.Approximately matches only near-exact angles: 0 plays "Back" and 180 plays
            // "Forward". Otherwise the sign of cross.y picks the side; a normal of (1,0,0) gives
            // forward × normal = (0,1,0), so "Right".
            anim.Play("Back");
        }
        else if (Mathf.Approximately(angle, 180))
        {
            anim.Play("Forward");
        }
        else
        {
            if (cross.y > 0)
            {
                anim.Play("Right");
            }
            else
            {
                anim.Play("Left");
            }
        }
    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (ball != null)
        {
            // A ball that passes the speed check with 60 knocks the speaker over from the first
            // contact point.
            if (ball.isFastEnoughToKnockOver(60))
            {
                KnockOver(Vector3.Angle(col.contacts[0].normal, Vector3.forward), Vector3.Cross(Vector3.forward, col.contacts[0].normal));
            }
            else if (ball.ballPersonType == BallPerson.BallPersonType.Red && ball.isStanding())
            {
                // A slow, standing red ball has collisions with each touched speaker collider
                // switched off, so it passes through from then on.
                for (int i = 0; i < col.contacts.Length; i++)
                {
                    Physics.IgnoreCollision(ball.sphere.sphereCollider, col.contacts[i].thisCollider);
                }
            }
        }
    }
}
