/*
 * Sets up a level whose balls are shown tilted and move under a steady push along negative Z.
 * Start limits the white ball's control to horizontal, tilts each ball's sprite container 80
 * degrees on X and sets disableBehaviours on every ball. Each physics step then pushes qualifying
 * balls and wraps them between MinX and MaxX.
 */
using UnityEngine;

public class LevelVerticalController : MonoBehaviour
{
	public static LevelVerticalController instance = null;
	public AudioSource audioSource;
	private Vector3 tv;
	private bool droppedArm;
	public float floorY = -76.6f;
	public float MaxX = 150f;
	public float MinX = -150f;
	
	private void Awake()
	{
		instance = this;
	}
	
	private void OnDispose()
	{
		instance = null;
	}

	private void Start()
	{
		WhiteBallControlAdjusterHorizontalOnly controlAdjuster = new WhiteBallControlAdjusterHorizontalOnly();
		controlAdjuster.updateAim = false;
		WhiteBallController.P1.controlAdjuster = controlAdjuster;
		this.tv = Vector3.zero;
		this.tv.x = 80f;
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			BallPerson ballPerson = BallManager.GetBall(i);
			ballPerson.spriteContainer.transform.localEulerAngles = this.tv;
			ballPerson.disableBehaviours = true;
		}
	}
	
	private void FixedUpdate()
	{
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			var ballPerson = BallManager.GetBall(i);
			if (!ballPerson.freeze && ballPerson.isOnTable() && !ballPerson.isOverHole())
			{
				// The push is skipped while a ball's Y velocity is 20 or more.
				if (ballPerson.rb.velocity.y < 20f)
				{
					// A player-controlled ball gets no push until more than 0.1 s after it was
					// fired.
					if (!ballPerson.playerControlled || ballPerson.whiteBallController.timeSinceFired > 0.1f)
					{
						ballPerson.rb.AddForce(0f, 0f, -200f);
					}
				}
				if ((ballPerson.currentAnimatorClipHashName != KEY.Roll) && ballPerson.HoldRoll)
				{
				}
				
				// wrap round left and right
				if (ballPerson.GetX() > MaxX)
				{
					this.tv = ballPerson.GetPosition();
					// The overshoot is kept: with MaxX 150 and MinX -150, x = 155 becomes -150 +
					// 155 - 150 = -145.
					this.tv.x = MinX + ballPerson.GetX() - MaxX;
					ballPerson.rb.transform.position = this.tv;
				} else if (ballPerson.GetX() < MinX)
				{
					this.tv = ballPerson.GetPosition();
					this.tv.x = MaxX + ballPerson.GetX() - MinX;
					ballPerson.rb.transform.position = this.tv;
				}
			} else
			{
				// HoldRoll is cleared on balls that are frozen, off the table or over a hole.
				ballPerson.HoldRoll = false;
			}
		}
	}
}
