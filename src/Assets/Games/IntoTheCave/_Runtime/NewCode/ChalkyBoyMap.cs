/*
 * Shows a tutorial speech bubble when the player's white ball enters this trigger, and shrinks it
 * when the ball leaves. The text is set only once, except for the centre-points tutorial, whose
 * message is chosen again from save data on each entry.
 */
using UnityEngine;

public class ChalkyBoyMap : MonoBehaviour
{
	public PoolPanicLanguage.Words word;

	public SpeechBubbleSprite speachBubble;

	private bool initialisedBubble;

	private bool isCentreTutorial;

	private void Awake()
	{
		// Records this before OnTriggerEnter overwrites word, because word later holds the other
		// centre messages.
		isCentreTutorial = word == PoolPanicLanguage.Words.CHALK_CENTRE_POINTS;
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!(other != WorldWhiteBallController3D.instance.sphereCollider))
		{
			// Hard mode wins first, then fewer than two completed levels, then no points left to
			// spend; clearing initialisedBubble pushes the new text into the bubble.
			if (isCentreTutorial)
			{
				if (GameController.Instance.saveData.hardMode)
				{
					word = PoolPanicLanguage.Words.CHALK_CENTRE_HARDMODE;
				}
				else if (GameController.Instance.saveData.levelCompleteCount < 2)
				{
					word = PoolPanicLanguage.Words.CHALK_CENTRE_LEVEL_MARKER;
				}
				else if (GameController.Instance.GetPrayPointsToSpend() == 0)
				{
					word = PoolPanicLanguage.Words.CHALK_CENTRE_POINTS_DONE;
				}
				else
				{
					word = PoolPanicLanguage.Words.CHALK_CENTRE_POINTS;
				}
				initialisedBubble = false;
			}
			if (!initialisedBubble)
			{
				initialisedBubble = true;
				speachBubble.gameObject.SetActive(value: true);
				speachBubble.ChangeText(word);
			}
			// Resetting to zero scale makes the elastic pop replay on every entry.
			speachBubble.transform.localScale = Vector3.zero;
			iTween.ScaleTo(speachBubble.gameObject, iTween.Hash("scale", Vector3.one, "easetype", "easeOutElastic", "time", 1.2f));
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!(other != WorldWhiteBallController3D.instance.sphereCollider))
		{
			iTween.ScaleTo(speachBubble.gameObject, iTween.Hash("scale", Vector3.zero, "easetype", "linear", "time", 0.125f));
		}
	}
}
