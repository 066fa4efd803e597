/*
 * Runs a bonus level built around a car smasher. After the base Start seeds rng, it subscribes to
 * the car's smash events. Each smash spawns a random bonus item with probability SpawnChance, and
 * a full smash always spawns the final item. The level is won once the car is fully smashed, runs
 * without a timer and exits through the configured hole.
 */
using UnityEngine;

namespace EndlessMode
{
	public class CarSmashBonus : BonusLevel
	{
		protected override void Start()
		{
			// Must run before subscribing, because SpawnBonus needs the rng that base Start
			// creates.
			base.Start();
			Car.OnSmash += SpawnBonus;
			Car.OnFullySmashed += FinalBonus;
		}

		private void SpawnBonus(Collider collision)
		{
			// NextDouble is in [0,1), so with 0.2 roughly one smash in five spawns an item.
			if (rng.NextDouble() < SpawnChance)
			{
				var g = Instantiate(BonusItems[rng.Next(0, BonusItems.Length)]);
				g.gameObject.SetActive(true);
				g.transform.position = transform.position + Vector3.up * 2;
				// Launch direction is opposite the white ball's travel, plus up. For example, a
				// ball moving along +x gives (-1,1,0) times SpawnVelocity.
				g.Body.velocity = ( BallPerson.WhiteBall1.rb.velocity.normalized * -1 + Vector3.up ) * SpawnVelocity;
			}
		}

		private void FinalBonus(Collider collision)
		{
			var g = Instantiate(FinalBonusItem);
			g.gameObject.SetActive(true);
			g.transform.position = transform.position + Vector3.up * 2;
			g.Body.velocity = ( BallPerson.WhiteBall1.rb.velocity.normalized * -1 + Vector3.up ) * SpawnVelocity;
		}

		public override bool RunTimer()
		{
			return false;
		}

		public override bool HasWon()
		{
			return Car.CarFullySmashed;
		}

		public override TablePoly.TableHole ExitHole()
		{
			// ExitHoleIndex must be a valid index into the table's holes.
			return TableManager.instance.tablePoly.holes[ExitHoleIndex];
		}

		public override System.Collections.Generic.List<BallPerson.BallPersonType> BallsToSpawn()
		{
			return new System.Collections.Generic.List<BallPerson.BallPersonType>();
		}

		public GarageCarSmasher Car;

		public BonusItem[] BonusItems;

		public BonusItem FinalBonusItem;

		public int ExitHoleIndex;

		public float SpawnVelocity = 1f;

		public float SpawnChance = 0.2f;
	}
}
