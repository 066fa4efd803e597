/*
 * Marks a ball as a chess piece. Each instance joins a shared static list in Awake and leaves it
 * in OnDestroy. If a LevelChessController instance exists at Start, grid snapping is switched on.
 * With snapping on, a piece that comes to rest moves to the closest free square. Cueing this piece
 * tells the controller a turn is in progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourChess : BallBehaviour
{
	/// <summary>
	/// Created by the first piece's Awake and shared by all pieces. It stays null until then.
	/// </summary>
	public static List<BallBehaviourChess> chessPieces = null;

	public LevelChessController.ChessBoardCell currentCell;

	bool snapToGrid;

	public override void Awake(BallPerson _ballPerson)
	{
		if (chessPieces == null)
		{
			chessPieces = new List<BallBehaviourChess>();
		}
		chessPieces.Add(this);

		base.Awake(_ballPerson);
	}

	public override void Start()
	{
		snapToGrid = LevelChessController.instance != null;
	}

	public override void OnDestroy()
	{
		chessPieces.Remove(this);
	}

	public override bool Update()
	{
		if (snapToGrid)
		{
			ballPerson.CameraFocusStart(false);
		}
		return false;
	}

	public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
		// This tests the controller directly rather than snapToGrid, so it depends only on whether
		// an instance exists at the moment of cueing.
		if (_ballPerson == ballPerson && LevelChessController.instance != null)
		{
			LevelChessController.instance.TurnInProgress();
		}
		return false;
    }
	
	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson)
		{
		}

		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		if (_aimingAt == ballPerson && ballPerson.isStanding())
		{
		}


		 return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == ballPerson && snapToGrid)
		{
			ballPerson.MoveToPoint(LevelChessController.instance.GetClosestFreeSquare(ballPerson.GetPosition()), 0.5f, 18);
		}

		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}
}
