/*
 * Runs a bonus level whose spider is made of a black body ball and leg balls that carry a leg
 * behaviour. Start collects both from the ball manager. Potting legs counts down until three or
 * fewer remain, and then the rest of the spider is released to roll freely. Potting the body makes
 * the chest appear.
 */
using System.Collections.Generic;

namespace EndlessMode
{
	public class GiantSpiderBonus : BonusLevel
	{
		public BonusChest Chest;

		private int legCount;
		public int LegTimeBonus = 20;
		private List<BallBehaviourGiantSpiderLeg> legs;
		private BallPerson body;
		private bool spiderKilled;
		
		override protected void Start()
		{
			legs = new List<BallBehaviourGiantSpiderLeg>();

			for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
			{
				BallPerson ball = BallManager.Instance.ballPersonList[i];
				BallBehaviourGiantSpiderLeg leg = ball.GetBehaviourByType<BallBehaviourGiantSpiderLeg>();
				if (leg != null)
				{
					legs.Add(leg);
				}
				else if (ball.ballPersonType == BallPerson.BallPersonType.Black)
				{
					body = ball;
				}
			}

			legCount = legs.Count;

			base.Start();
		}

		public override bool ShouldClearTable()
		{
			return false;
		}

		public override void OnBlackBallPotted(BallPerson ball, TablePoly.TableHole pocket)
		{
			if (Chest != null)
			{
				Chest.Appear();
			}
		}

		public override void OnBallPotted(BallPerson ball, TablePoly.TableHole pocket)
		{
			BallBehaviourGiantSpiderLeg leg = ball.GetBehaviourByType<BallBehaviourGiantSpiderLeg>();
			if (leg != null)
			{
				// Example: with six legs, the third leg potted brings the count to 3 and releases
				// the spider.
				legCount--;
				legs.Remove(leg);
				if (legCount <= 3)
				{
					KillTheSpider();
				}
			}
		}

		void KillTheSpider()
		{
			// This guard makes any leg potted after the release do nothing more.
			if (spiderKilled == true)
				return;
			spiderKilled = true;
			for (int i = 0; i < legs.Count; i++)
			{
				legs[i].ballPerson.disableBehaviours = true;
				legs[i].ballPerson.freeze = false;
				legs[i].legLine.enabled = false;
			}
			body.disableBehaviours = true;
			body.freeze = false;
		}
	}
}
