/*
 * On each physics step, tests whether the first white ball, while on the table, lies inside any
 * spider web polygon using its x and z. For a player-controlled ball, being inside a web disables
 * running, shows the leg overlay and damps the velocity.
 */
using UnityEngine;

using Rugs;

public class LevelSpiderController : MonoBehaviour
{
	public RugsPolyFilled[] spiderWebs;
	public float minVelocityForWebStop;

	public MeshRenderer legOverlay;

	// Use this for initialization
	void Start ()
	{
	
	}

	void FixedUpdate()
	{
		bool anyInside = false;
		BallPerson ballPerson = BallPerson.WhiteBall1;
		if (ballPerson.isOnTable())
		{
			for (int i = 0; i < spiderWebs.Length; ++i)
			{
				RugsPolyFilled testPoly = spiderWebs[i];
				if (RugsUtilities.IsPointInsidePoly2D(
					ref testPoly.positions,
					ballPerson.GetX(),
					ballPerson.GetZ()
				))
				{
					anyInside = true;
					// One web is enough, so the search stops at the first match.
					break;
				}
			}
		}

		if (ballPerson.playerControlled)
		{
			ballPerson.whiteBallController.canRun = !anyInside;

			if (legOverlay != null)
			{
				legOverlay.enabled = anyInside;
			}

			if (anyInside)
			{
				// Below minVelocityForWebStop the velocity drops to 20% each step, which nearly
				// stops the ball; a faster ball loses only 4% per step and slows gradually.
				if (ballPerson.rb.velocity.sqrMagnitude < minVelocityForWebStop * minVelocityForWebStop)
				{
					ballPerson.rb.velocity *= 0.2f;
				}
				else
				{
					ballPerson.rb.velocity *= 0.96f;
				}
			}
		}
	}
}
