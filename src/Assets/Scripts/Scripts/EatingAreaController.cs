/*
 * Seats ball people on picnic benches and takes them off again, calling a supplied callback once
 * the bench reports the add or removal. Awake publishes the static instance and subscribes to
 * BallRemoved on every bench, so each removal also tells the ball's queuer behaviour to finish
 * eating.
 */
using System;
using UnityEngine;

public class EatingAreaController : MonoBehaviour
{
	private static EatingAreaController _instance;
	public ForestPicnicBench[] Benches ;

	public static EatingAreaController Instance{ get{ return _instance; }}

	/// <summary>
	/// True as soon as one bench is not full; an empty array gives false.
	/// </summary>
	public bool HasBenches { get {
			for (int i = 0; i < Benches.Length; i++)
			{
				if(Benches[i].full==false)
					return true;
			}
			return false;
		}}

	void Awake()
	{
		_instance = this;
		for (int i = 0; i < Benches.Length; i++)
		{
			ForestPicnicBench b = Benches[i];
			b.BallRemoved += OnBallRemoved;
		}
	}

	private void OnBallRemoved(BallPerson ball)
	{
		var behaviourQueuer = ball.GetBehaviourByType<BallBehaviourQueuer>();
		if (behaviourQueuer != null)
		{
			behaviourQueuer.FinishEating();
		}
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	public void PutBallOnBench(BallPerson ball, Action then)
	{
		for (int i = 0; i < Benches.Length; i++)
		{
			var bench = Benches[i];
			// Declared before assignment so the lambda can unsubscribe itself, making then run
			// only once.
			Action<BallPerson> onBallAdded = null;
			onBallAdded = bp =>
				{
					bench.BallAdded -= onBallAdded;
					then();
				};
			bench.BallAdded += onBallAdded;
			if (bench.AddBenchPasseneger(ball) == true)
			{
				break;
			}
			// A bench that refuses the ball loses the handler and the next bench is tried; if all
			// refuse, then never runs.
			bench.BallAdded -= onBallAdded;
		}
	}

	public void RemoveBallFromBench(BallPerson ballPerson, Action then)
	{
		var b = ballPerson.GetBehaviourByType<BallBehaviourQueuer>();
		for (int i = 0; i < Benches.Length; i++)
		{
			var bench = Benches[i];
			if (bench != null && bench.passengers != null && Array.IndexOf(bench.passengers, ballPerson) >= 0)
			{
				Action<BallPerson> onBallRemoved = null;
				onBallRemoved = bp =>
					{
						bench.BallRemoved -= onBallRemoved;
						then();
					};
				bench.BallRemoved += onBallRemoved;
				bench.RemoveBenchPassengerCalmly(ballPerson);
			}
		}
	}
}
