/*
 * Floods and drains the tiny house for the fish balls. TriggerFlood acts only while not filled; it
 * plays the flood animation and puts every fish in the pond. A ball that hits the plug fast enough
 * calls TriggerDrain, which acts only after a flood. While flooded or after draining, each physics
 * step sets each active fish's pond state by whether it is below floodFillMarker's height.
 */
using UnityEngine;
using Rugs;

public class LevelTinyHouseFishFlood : MonoBehaviour
{
	private Animator anim;
	public ColliderWithDelegates plug;
	public Transform floodFillMarker;

	private bool filled;
	private bool emptied;

	public static LevelTinyHouseFishFlood instance = null;

	AudioSource audioSource;
	
	// Use this for initialization
	void Start ()
	{
		filled = false;
		emptied = false;
		// The static instance points at this component from Start until it is destroyed.
		instance = this;

		audioSource = gameObject.AddComponent<AudioSource>();

		anim = GetComponent<Animator>();

		plug.OnCollisionEnterDelegate += OnPlugCollisionEnter;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void FixedUpdate()
	{
		if (filled || emptied)
		{
			if (BallBehaviourFish.fishBalls != null)
			{
				for (int i = 0; i < BallBehaviourFish.fishBalls.Count; i++)
				{
					BallBehaviourFish bh = BallBehaviourFish.fishBalls[i];
					if (bh.ballPerson.isActiveAndEnabled)
					{
						// Turning off autoSetInPond leaves pond state to this loop.
						bh.autoSetInPond = false;
						bh.SetIsInPond(bh.ballPerson.GetY() < floodFillMarker.transform.position.y);
					}
				}
			}
		}
	}

	private void OnPlugCollisionEnter(Collision col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

		if (bp != null)
		{
			// Only a collision that passes isFastEnoughToKnockOver(60) drains the house; slower
			// touches do nothing.
			if (bp.isFastEnoughToKnockOver(60))
			{
				TriggerDrain();
			}
		}
	}
	
	public void TriggerFlood ()
	{
		if (filled)
		{
			return;
		}

		filled = true;
		anim.Play("Flood");

		if (BallBehaviourFish.fishBalls != null)
		{
			for (int i = 0; i < BallBehaviourFish.fishBalls.Count; i++)
			{
				BallBehaviourFish bh = BallBehaviourFish.fishBalls[i];
				bh.autoSetInPond = false;
				bh.SetIsInPond(true);
			}
		}
	}

	public void TriggerDrain()
	{
		if (!filled)
		{
			return;
		}

		filled = false;
		emptied = true;
		anim.Play("Drain");
		SFXController.Play("TINYHOUSE2_WATER_DRAIN", audioSource);
	}
}
