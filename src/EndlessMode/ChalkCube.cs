/*
 * A singleton chalk cube for endless mode that persists across levels once SetActive detaches it
 * and marks it DontDestroyOnLoad. Awake keeps only the first instance, and only while ActsPlayed
 * is at most 1. It subscribes to level end, level load, close and ball events, and OnDestroy
 * removes those subscriptions. The cube is killed if a level ends, or the black ball is potted
 * with no balls remaining, before the cube falls below y = -6. Kill plays the explosion particles,
 * hides the mesh and destroys the object when the particles finish.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EndlessMode
{
	public class ChalkCube : MonoBehaviour
	{
        #region instance checks
		public static ChalkCube instance = null;
		#endregion
		
		private Rigidbody body;

		public Rigidbody Body
		{
			get
			{
				return body;
			}
		}

		private void Awake()
		{
			body = GetComponent<Rigidbody>();
			explodeParticles = GetComponentInChildren<ParticleSystem>();
			meshRenderer = GetComponentInChildren<MeshRenderer>();

			// The early return keeps a rejected copy from subscribing to any events.
			if (instance != null || EndlessMode.EndlessInstance.ActsPlayed > 1)
			{
				Destroy(this.gameObject);
				return;
			}
			
			instance = this;
			
			EndlessMode.EndlessInstance.OnLevelEnd += OnLevelEnd;
			EndlessMode.EndlessInstance.OnLevelLoad += OnLevelLoad;
			LevelController.instance.OnBallEvent += OnBallPotted;
			EndlessMode.EndlessInstance.OnClose += OnEndlessClose;
		}


		void OnEndlessClose()
		{
			GameObject.Destroy(this.gameObject);
		}

		private void OnDestroy()
		{
			// The publishers may already be gone during teardown, hence the null checks.
			if (EndlessMode.EndlessInstance != null)
			{
				EndlessMode.EndlessInstance.OnLevelEnd -= OnLevelEnd;
				EndlessMode.EndlessInstance.OnLevelLoad -= OnLevelLoad;
				EndlessMode.EndlessInstance.OnClose -= OnEndlessClose;
			}
			
			if (LevelController.instance != null)
			{
				LevelController.instance.OnBallEvent -= OnBallPotted;
			}

			if (instance == this)
			{
				instance = null;
			}
		}

		private void Update()
		{
			// The flag counts a fall at most once per level. pottedCount is static, so it is
			// shared and kept across levels.
			if ( transform.position.y < -6 && pottedThisLevel == false )
			{
				pottedCount++;
				pottedThisLevel = true;
			}
		}

		private void OnLevelEnd()
		{
			if ( pottedThisLevel == false )
			{
				Kill();
			}
			// Cleared after the check so the next level starts unpotted.
			pottedThisLevel = false;
		}

		private void OnLevelLoad(string levelName, LevelType levelType)
		{
			// Loads are ignored until SetActive has been called. A cube hidden in an intermission
			// or bonus level is re-enabled on the next load.
			if ( active)
			{
				gameObject.SetActive(true);
				
				switch (levelType)
				{
					case LevelType.Normal:
						// Keeps the horizontal spread of a radius-10 sphere point but drops the
						// cube from height 10. For example, (3, -8, 5) becomes (3, 10, 5).
						Vector3 randPos = UnityEngine.Random.onUnitSphere * 10;
						randPos.y = 10;
						transform.position = randPos;
						body.useGravity = true;
						break;
					case LevelType.Intermission:
						gameObject.SetActive(false );
						// FindObjectsOfTypeAll also returns inactive objects, so a disabled
						// SkyDiveFriend can be found and switched on.
						SkyDiveFriend[] knight = Resources.FindObjectsOfTypeAll<SkyDiveFriend>();
						if (knight.Length > 0)
						{
							knight[0].gameObject.SetActive(true);
						}
						break;
					case LevelType.Bonus:
						gameObject.SetActive(false);
						break;
					default:
						break;
				}
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(collision);
			if ( ballPersonFromCollision != null && ballPersonFromCollision.isStanding() == false )
			{
				if (ballPersonFromCollision.rb.velocity.magnitude > MinVelocityToJump)
				{
					Jump();
				}
			}

		}

		void OnBallPotted(BallEventType eventType, BallPerson ball)
		{
			if (eventType == BallEventType.Pot )
			{
				if (ball.ballPersonType == BallPerson.BallPersonType.Black
					&& EndlessMode.EndlessInstance.BallsRemaining == 0
					&& pottedThisLevel == false)
				{
					Kill();
				}
			}
		}


		public void Jump()
		{
			// Jumping only from rest keeps repeated hits from stacking impulses.
			if (body.IsSleeping())
			{
				body.AddForce(Vector3.up * JumpForce , ForceMode.Impulse );
				body.angularVelocity = TwistVelocity;
			}
		}

		internal static int pottedCount = 0;

		private bool pottedThisLevel;

		public Vector3 TwistVelocity;

		public int potCountToBreak = 3;
		public float MinVelocityToJump = 10f;

		public float JumpForce = 100f;

		private bool active;

		public void SetActive()
		{
			active = true;
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
		}

		ParticleSystem explodeParticles;
		MeshRenderer meshRenderer;

		public void Kill()
		{
			// A coroutine cannot start on an inactive object, so a hidden cube is destroyed at
			// once.
			if (!gameObject.activeInHierarchy)
			{
				GameObject.Destroy(this.gameObject);
				return;
			}
			explodeParticles.Play();
			meshRenderer.enabled = false;
			StartCoroutine(DoKill());
		}

		IEnumerator DoKill()
		{
			// Polls once per frame until the explosion finishes, then destroys the cube.
			while (explodeParticles.isPlaying)
			{
				yield return null;
			}

			GameObject.Destroy(this.gameObject);
		}
	}
}
