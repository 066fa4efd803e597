/*
 * Counts fast hits from ball people who are not standing. Each hit while hits remain plays a bump
 * animation, the hit that exhausts the count plays the drop animation, and later hits play
 * nothing. ActivateChalkCube enables the chalk and then switches off this component and its
 * animator.
 */
using UnityEngine;

namespace EndlessMode
{
	public class ChalkDispenser : MonoBehaviour
	{
		void Awake()
		{
			// Overwrites any chalk assigned in the inspector with the first child ChalkCube.
			chalk = GetComponentInChildren<ChalkCube>();
			animator = GetComponent<Animator>();
		}

		private void OnTriggerEnter(Collider collider)
		{
			BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(collider);
			if (ballPersonFromCollider != null && ballPersonFromCollider.isStanding() == false )
			{
				if (ballPersonFromCollider.rb.velocity.magnitude > 10f)
				{
					Hit();
				}
			}
		}

		private void Hit()
		{
			// With 3, hits one to three leave 2, 1 and 0 and bump. Hit four reaches -1 and drops,
			// and any later hit goes below -1 and matches no branch.
			hitsTillDispense--;
			if (hitsTillDispense >= 0)
			{
				animator.Play("Bump");
			}
			else if( hitsTillDispense == -1 )
			{
				animator.Play("Drop");
			}
		}

		public void ActivateChalkCube()
		{
			chalk.SetActive();
			enabled = false;
			animator.enabled = false;
		}

		public ChalkCube chalk;

		private Animator animator;

		public int hitsTillDispense = 3;

		public float DispenseForce = 100f;
	}
}
