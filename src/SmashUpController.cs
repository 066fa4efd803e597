/*
 * Lets balls break parts of an object in stages. Each listed collider counts hits whose relative
 * speed reaches its minForce, reports the stage through an Animator integer, and stops counting
 * after maxHits, optionally disabling its collider. One 0.3 second cooldown is shared by all
 * parts, so a single impact cannot count twice.
 */
using System;
using UnityEngine;

public class SmashUpController : MonoBehaviour
{
	[Serializable]
	public class SmashableCollider
	{
		public Collider collider;

		public string AnimatorIntParamName;

		public bool removeColliderOnEnd;

		[HideInInspector]
		public int currentHit;

		[HideInInspector]
		public bool finished;

		public int maxHits = 4;

		public float minForce = 90f;
	}

	public SmashableCollider[] smashableColliders;

	private float timeSinceLastBump;

	private Animator anim;

	private void Start()
	{
		anim = GetComponent<Animator>();
		int i = smashableColliders.Length;
		while (--i >= 0)
		{
			smashableColliders[i].finished = false;
		}
		// Starting above the 0.3 second cooldown lets the very first hit count.
		timeSinceLastBump = 2f;
	}

	private void Update()
	{
		timeSinceLastBump += Time.deltaTime;
	}

	private void OnCollisionEnter(Collision col)
	{
		BallPerson ballPersonFromCollision = col.GetBallPersonFromCollision();
		if (ballPersonFromCollision != null && !(timeSinceLastBump < 0.3f))
		{
			SmashableCollider smashableColliderFromCollision = GetSmashableColliderFromCollision(col);
			if (smashableColliderFromCollision != null && !smashableColliderFromCollision.finished && col.relativeVelocity.magnitude >= smashableColliderFromCollision.minForce)
			{
				smashableColliderFromCollision.currentHit++;
				timeSinceLastBump = 0f;
				if (smashableColliderFromCollision.AnimatorIntParamName != string.Empty)
				{
					// The animator receives the hit count plus one; e.g. it gets 2 after the first
					// hit. An empty parameter name skips the animator.
					anim.SetInteger(smashableColliderFromCollision.AnimatorIntParamName, smashableColliderFromCollision.currentHit + 1);
				}
				if (smashableColliderFromCollision.currentHit >= smashableColliderFromCollision.maxHits)
				{
					smashableColliderFromCollision.finished = true;
					if (smashableColliderFromCollision.removeColliderOnEnd)
					{
						smashableColliderFromCollision.collider.enabled = false;
					}
				}
			}
		}
	}

	private SmashableCollider GetSmashableColliderFromCollision(Collision col)
	{
		// Matches on this object's collider at the first contact point, so each entry must
		// reference one of this object's own colliders.
		Collider thisCollider = col.contacts[0].thisCollider;
		int i = smashableColliders.Length;
		while (--i >= 0)
		{
			if (smashableColliders[i].collider == thisCollider)
			{
				return smashableColliders[i];
			}
		}
		return null;
	}
}
