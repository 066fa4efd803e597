/*
 * Keeps one lazily created list of ball people sorted by UniqueStartPosition, gives each
 * non-player ball a save index and colour slot, and maps save indices to bits of an int register.
 * AssignBallUniqueIds works only once until the list empties or Reset runs, and balls added after
 * it take the running level count as their index.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallManager
{
	private static BallManager instance = null;

	public static BallManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new BallManager();
				// BallManager is not a MonoBehaviour, so Awake is called by hand to build the list
				// and colour table.
				instance.Awake();
			}

			return instance;
		}
	}

	public static int GetBallCount()
	{
		return instance.ballPersonList.Count;
	}

	public static BallPerson GetBall(int index)
	{
		return instance.ballPersonList[index];
	}

	public List<BallPerson> ballPersonList;
	public Color[] ballColorsBySaveIndex;

	bool assignedNewIdsSinceListEmpty;

	int ballsPottedData;

	public int ballsCurrentLevel;

	int ballCountThisLevel;

	public void Awake()
	{
		ballColorsBySaveIndex = new Color[64];
		// All 64 colour slots stay red until AssignBallUniqueIds writes a ball's colour at its
		// save index.
		for (int ii = 0; ii < 64; ii++)
		{
			ballColorsBySaveIndex[ii] = Color.red;
		}

		ballPersonList = new List<BallPerson>();
		assignedNewIdsSinceListEmpty = false;
	}

	public static void AddToBallList(BallPerson bp)
	{
		int previousRow = 0;

		var balls = Instance.ballPersonList;
		// Scanning from the end finds the last ball with a smaller UniqueStartPosition and inserts
		// bp just after it, ahead of any equal values; with no smaller value, or an empty list, it
		// goes to index 0. Example: positions 2, 5, 8 and bp 6 give index 2.
		for (int i = balls.Count - 1; i >= 0; i--)
		{
			BallPerson other = balls[i];
			previousRow = i;

			if (other.UniqueStartPosition < bp.UniqueStartPosition)
			{
				previousRow++;
				break;
			}
		}

		Instance.ballCountThisLevel++;

		Instance.ballPersonList.Insert(previousRow, bp);

		if (Instance.assignedNewIdsSinceListEmpty)
		{
			bp.saveIndex = Instance.ballCountThisLevel;
		}
	}

	public static void RemoveFromBallList(BallPerson bp)
	{
		Instance.ballPersonList.Remove(bp);

		if (Instance.ballPersonList.Count == 0)
		{
			Instance.assignedNewIdsSinceListEmpty = false;
			Instance.ballCountThisLevel = 0;
		}
	}

	public static void AssignBallUniqueIds()
	{
		if (!Instance.assignedNewIdsSinceListEmpty)
		{
			Instance.assignedNewIdsSinceListEmpty = true;
			var count = 0;
			var balls = instance.ballPersonList;
			// Player balls get their negated player index, and the rest get 0, 1, 2 and so on in
			// reverse list order.
			for (int i = balls.Count - 1; i >= 0; i--)
			{
				BallPerson ball = balls[i];
				if (ball.playerControlled)
				{
					ball.saveIndex = -ball.whiteBallController.PlayerIndex;
				}
				else
				{
					ball.saveIndex = count;
					Instance.ballColorsBySaveIndex[count] = ball.GetBallColour();
					count += 1;
				}
			}

			Instance.ballsCurrentLevel = count;
		}
	}

	public static BallPerson GetRandomBall(BallPerson.BallPersonType ballType)
	{
		// The int overload excludes the maximum, so the target is 1 to Count-1. Each pass over
		// matching balls counts it down, and the Count type matches any ball. If a whole pass
		// finds no match, the method returns null. Example: a target of 3 with two matches returns
		// the match nearest the list end on the second pass.
		var targetIndex = Random.Range(1, instance.ballPersonList.Count);

		bool continueLoop = true;

		while (targetIndex > 0 && continueLoop)
		{
			continueLoop = false;
			var balls = instance.ballPersonList;
			for (int i = balls.Count - 1; i >= 0; i--)
			{
				BallPerson ball = balls[i];
				if (ballType == BallPerson.BallPersonType.Count || ballType == ball.ballPersonType)
				{
					continueLoop = true;
					targetIndex--;
					if (targetIndex <= 0)
					{
						return ball;
					}
				}
			}
		}

		return null;
	}

	public static int MarkBallOffInList(int ballRegister, BallPerson ballPerson)
	{
		if (ballPerson.saveIndex != -1)
		{
			// Each save index owns one bit, and -1 leaves the register unchanged.
			ballRegister |= 1 << ballPerson.saveIndex;
		}

		return ballRegister;
	}

	public static int UnMarkBallOffInList(int ballRegister, BallPerson ballPerson)
	{
		if (ballPerson.saveIndex != -1)
		{
			ballRegister &= ~(1 << ballPerson.saveIndex);
		}

		return ballRegister;
	}

	public static void Reset()
	{
		var balls = Instance.ballPersonList;
		for (int i = balls.Count - 1; i >= 0; i--)
		{
			BallPerson bp = balls[i];
			if (bp != null && bp.gameObject != null)
			{
				if(bp.isDestroyed == false 
					&& bp.gameObject.activeInHierarchy == true)
				{
					// Live, active balls get a MenuBlankBallPerson before only their BallPerson
					// component is destroyed, so the GameObject stays.
					bp.gameObject.AddComponent<MenuBlankBallPerson>();
				}
				
				GameObject.Destroy(bp);
				//Don't destroy the ballperson object. Because now the menu balls are using the same singleton list
			}
		}

		Instance.ballPersonList.Clear();
		Instance.ballsPottedData = 0;
		Instance.assignedNewIdsSinceListEmpty = false;
		BallPerson.ballIndexCount = 4;
	}
}
