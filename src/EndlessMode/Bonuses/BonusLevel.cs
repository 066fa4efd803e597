/*
 * Base behaviour for endless-mode bonus levels. On Start, if an endless session with an RNG
 * exists, it registers itself as the bonus controller and seeds its own rng from that session;
 * otherwise rng stays null. The virtual hooks give defaults a subclass can override: never won,
 * timer runs, no exit hole, no extra balls, table cleared, centre start spot, potting ignored.
 */
using System.Collections.Generic;
using EndlessMode;
using UnityEngine;
using System;

namespace EndlessMode
{
	public abstract class BonusLevel : MonoBehaviour
	{
		protected System.Random rng;

		protected virtual void Start()
		{
			if (EndlessMode.EndlessInstance != null && EndlessMode.EndlessInstance.RNG != null)
			{
				EndlessMode.EndlessInstance.SetBonusController(this);

				// Drawing one value advances the session RNG, so the bonus sequence follows the
				// session's random state.
				rng = new System.Random( EndlessMode.EndlessInstance.RNG.Next() );
			}
		}

		public virtual bool HasWon()
		{
			return false;
		}

		public virtual bool RunTimer()
		{
			return true;
		}
		
		public virtual TablePoly.TableHole ExitHole()
		{
			return null;
		}

		public virtual List<BallPerson.BallPersonType> BallsToSpawn()
		{
			return new List<BallPerson.BallPersonType>();
		}

		public virtual bool ShouldClearTable()
		{
			return true;
		}

		public virtual void OnBlackBallPotted(BallPerson ball, TablePoly.TableHole pocket)
		{
		}

		public virtual void OnBallPotted(BallPerson ball, TablePoly.TableHole pocket)
		{
		}

		public virtual Vector3 GetStartSpot()
		{
			return LevelController.instance.GetCentreSpotOnTable();
		}

		public virtual bool OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
		{
			return false;
		}
	}
}
