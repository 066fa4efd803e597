/*
 * Breaks a window once, when a cue trigger enters it more than two seconds after level load.
 * Breaking every counted window grants an achievement.
 */
using Rugs;
using UnityEngine;

public class ChurchWindowSmash : MonoBehaviour
{
	private bool smashed;

	public ParticleSystem particles;

	public SpriteRenderer sprite;

	private AudioSource audioSource;

	private static int WINDOW_COUNT;

	private void Awake()
	{
		// For objects loaded with the scene, all Awake calls run before any Start, so this reset
		// precedes every increment.
		WINDOW_COUNT = 0;
	}

	private void Start()
	{
		WINDOW_COUNT++;
		audioSource = base.gameObject.AddComponent<AudioSource>();
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!smashed && other.isTrigger && other.CompareTag("Cue") && Time.timeSinceLevelLoad > 2f)
		{
			smashed = true;
			SFXController.Play("CHURCH_WINDOW_SMASH", audioSource);
			particles.Play();
			sprite.enabled = false;
			WhiteBallController.P1.player.Input.Vibrate(1f, 0.7f, 0.3f, 0.5f);
			if (LevelChurchController.Instance != null)
			{
				LevelChurchController.Instance.NotifyWindowSmashed(base.transform.position);
				// The count only drops when a LevelChurchController exists.
				WINDOW_COUNT--;
				if (WINDOW_COUNT == 0)
				{
					PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.BREAK_CHURCH_WINDOWS);
				}
			}
		}
	}
}
