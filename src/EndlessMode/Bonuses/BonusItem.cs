/*
 * An abstract pickup that expires after Duration seconds and blinks during its last two seconds.
 * After a one-second grace period it checks every ball each frame. A ball collects it when it is
 * within PickupDistance and has a white-ball controller, either its own or, if it is not standing,
 * one reached through affectedByPlayerObject. On collection the subclass's OnCollected gets that
 * controller, and the item shrinks to zero scale and destroys itself.
 */
using UnityEngine;

namespace EndlessMode
{
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(Collider))]
	public abstract class BonusItem : MonoBehaviour
	{
		protected Animator animator;

		protected Rigidbody body;

		private bool collected;

		public float Duration = 10f;

		public float PickupDistance = 6f;
		
		public bool DoesExpire = true;
		private float spawnTime;

		private SpriteRenderer[] sprites;

		private bool spritesHidden;

		private Vector3 pos;

		public Rigidbody Body
		{
			get
			{
				return body;
			}
		}

		protected virtual void Awake()
		{
			body = GetComponent<Rigidbody>();
			spawnTime = Time.time;
			sprites = GetComponentsInChildren<SpriteRenderer>();
		}

		protected void Update()
		{
			// Once collected, only the shrink runs. At 30 units per second a scale of 1 drops
			// below 0.02 in about 0.033 s.
			if (collected)
			{
				transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.zero, 30f * Time.deltaTime);
				if (transform.localScale.x < 0.02f)
				{
					Destroy(gameObject);
				}
				return;
			}
			if (DoesExpire)
			{
				float timeSinceSpawn = Time.time - spawnTime;
				if (timeSinceSpawn > Duration)
				{
					Destroy(gameObject);
				}
				else if (timeSinceSpawn > Duration - 2f)
				{
					// Hides the sprites for the first 0.1 s of each 0.3 s cycle. With the default
					// Duration of 10 this starts after 8 s.
					if (timeSinceSpawn % 0.3f < 0.1f)
					{
						HideSprites();
					}
					else
					{
						ShowSprites();
					}
				}
			}

			if (!collected && Time.time - spawnTime > 1f)
			{
				pos = transform.position;
				for (int i = 0; i < BallManager.GetBallCount(); i++)
				{
					BallPerson ball = BallManager.GetBall(i);
					WhiteBallController whiteBallController = ball.whiteBallController;
					var isWhiteBall = false;
					// The ball that owns a controller counts as the white ball and may collect
					// while standing. Other balls must be linked to a controller and not standing.
					if (whiteBallController != null)
					{
						isWhiteBall = true;
					}
					else if (ball.affectedByPlayerObject != null)
					{
						whiteBallController = ball.affectedByPlayerObject.whiteBallController;
					}
					// Compares squared distances, so a PickupDistance of 6 means a squared gap
					// under 36.
					if ( whiteBallController != null && (isWhiteBall || !ball.isStanding())
						&& (ball.positionStore - pos).sqrMagnitude < PickupDistance * PickupDistance )
					{
						// Makes the item visible again so it is not caught invisible mid-blink
						// while it shrinks.
						ShowSprites();
						OnCollected(whiteBallController);
						collected = true;
					}
				}
			}
		}

		
		private void HideSprites()
		{
			// The flag makes repeated calls from the blink branch touch the renderers only when
			// the state changes.
			if (spritesHidden)
			{
				return;
			}
			for (int j = 0; j < sprites.Length; j++)
			{
				sprites[j].enabled = false;
			}
			spritesHidden = true;
		}

		private void ShowSprites()
		{
			if (!spritesHidden)
			{
				return;
			}
			for (int j = 0; j < sprites.Length; j++)
			{
				sprites[j].enabled = true;
			}
			spritesHidden = false;
		}

		protected abstract void OnCollected( WhiteBallController whiteBallController );
	}
}
