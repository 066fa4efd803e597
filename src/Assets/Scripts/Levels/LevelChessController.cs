/*
 * Runs a chess level on the table. It maps the container's child transforms onto a square grid of
 * cells, and each cell sinks while a chess ball sits on it and springs back when the ball leaves.
 * Turns alternate: after the player's shot, the turn passes once every chess piece is standing. On
 * the computer's turn, it picks the non-player piece with the shortest clear queen, rook or bishop
 * line to the player's cell. That piece jumps cell by cell, lands on the white ball to pot it, and
 * hands the turn back through a chained callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelChessController : MonoBehaviour {
	public static LevelChessController instance = null;

	/// <summary>
	/// Holds one square and at most one chess ball; its local y springs toward -1 while occupied
	/// and toward 0 while empty.
	/// </summary>
	public class ChessBoardCell {
		public Transform transform;
		BallBehaviourChess ballPerson = null;
		float targetY;
		float difY;
		bool inMotion = false;

		public int cellXI;
		public int cellZI;

		Vector3 tv;

		RugsElasticEaserFloat elasticFloat = new RugsElasticEaserFloat();

		public ChessBoardCell() {
			elasticFloat = new RugsElasticEaserFloat();
			elasticFloat.dampening = 0.92f;
		}

		public void Update() {
			if(inMotion) {
				elasticFloat.Update();
				tv = transform.localPosition;
				tv.y = elasticFloat.current;
				transform.localPosition = tv;

				// Stays in motion until both the spring's speed and its distance from the target
				// are within 0.01.
				inMotion = Mathf.Abs(elasticFloat.velocity) > 0.01f || Mathf.Abs(elasticFloat.current - elasticFloat.target) > 0.01f;
			}
		}

		public void RegisterBallWithSquare(BallBehaviourChess bp) {
			// Returning early when the same ball is already here keeps the sink from restarting
			// every frame.
			if(bp == ballPerson) {
				return;
			}

			if(ballPerson != bp && ballPerson != null) {
				ballPerson.currentCell = null;
			}

			// Moving a ball here first releases its old cell, which springs back up.
			if(bp.currentCell != null && bp.currentCell != this) {
				bp.currentCell.DeRegisterBallWithSquare(bp);
			}

			inMotion = true;
			ballPerson = bp;
			ballPerson.currentCell = this;
			targetY = -1f;
			elasticFloat.target = -1f;
		}

		public void DeRegisterBallWithSquare(BallBehaviourChess bp) {
			if(ballPerson == bp) {
				ballPerson.currentCell = null;
				ballPerson = null;
			}

			// The cell rises even when bp was not its occupant.
			targetY = 0f;
			elasticFloat.target = 0f;
			inMotion = true;			
		}

		internal void BounceUp() {
			// Gives an upward kick on top of the return to height 0, used when a ball leaves the
			// table.
			elasticFloat.velocity = 1.2f;
			inMotion = true;
		}

		internal bool HasBall() {
			return ballPerson != null;
		}
	}

	ChessBoardCell[,] boardCells;

	public Transform ChessBoardCellContainer;

	public float squareSize = 12f;

	List<ChessBoardCell> AIMoveCells;
	public int gridNumCols = 8;
	public float gridNumColsHalf;
	public float gridNumColsHalfCell;
	public bool isPlayersTurn;

	bool waitingForPlayToSettle = false;
	BallBehaviourChess playerChessPiece = null;

	void Awake() {
		AIMoveCells = new List<ChessBoardCell>();

		// For 8 columns, half is 4 and halfCell is 3.5.
		gridNumColsHalf = (float) gridNumCols / 2f;
		gridNumColsHalfCell = gridNumColsHalf - 0.5f;

		instance = this;
		isPlayersTurn = true;

		waitingForPlayToSettle = false;
	}

	// Use this for initialization
	void Start () {
		boardCells = new ChessBoardCell[gridNumCols, gridNumCols];

		for(int i = 0; i < ChessBoardCellContainer.childCount; i++) {
			Transform t = ChessBoardCellContainer.GetChild(i);
			ChessBoardCell c = new ChessBoardCell();
			c.transform = t;

			// Cell centres use halfCell; with squareSize 12, a centre at x = -42 gives 3.5 - 3.5 =
			// 0 and one at x = 42 gives 7.
			c.cellXI = (int) (gridNumColsHalfCell + t.position.x/squareSize);
			c.cellZI = (int) (gridNumColsHalfCell + t.position.z/squareSize);

			// A child whose index falls outside the grid throws here and is left off the board.
			try {
				boardCells[c.cellXI, c.cellZI] = c;
			}
			catch {
			}
		}

		playerChessPiece =  (BallBehaviourChess)BallPerson.WhiteBall1.GetBehaviourByType(typeof(BallBehaviourChess));
	}

	void OnDestroy() {
		instance = null;
	}

	// Update is called once per frame
	void Update () {
		// waitingForPlayToSettle is set by TurnInProgress, and the turn ends on the first frame in
		// which no chess piece is moving.
		if(waitingForPlayToSettle && isPlayersTurn) {
			bool moving = false;
			for(int i = 0; i < BallBehaviourChess.chessPieces.Count; i++) {
				if(!BallBehaviourChess.chessPieces[i].ballPerson.isStanding()) {
					moving = true;
					break;
				}
			}

			if(!moving) {
				TurnEnded();
			}

		}

		UpdateBoardCells();
	}

	private void UpdateBoardCells() {
		for(int i = 0; i < BallBehaviourChess.chessPieces.Count; i++) {
			BallBehaviourChess bp = BallBehaviourChess.chessPieces[i];
			if(!bp.ballPerson.isOnTable()) {
				if(bp.currentCell != null) {
					bp.currentCell.BounceUp();
					bp.currentCell.DeRegisterBallWithSquare(bp);
				}
			}
			else {
				// Balls use half instead of halfCell; x = -42 gives 4 - 3.5 = 0.5, which truncates
				// to 0, so each square-wide band maps to one index.
				int cellXI = (int) (gridNumColsHalf + (bp.ballPerson.GetX() / squareSize));
				int cellZI = (int) (gridNumColsHalf + (bp.ballPerson.GetZ() / squareSize));

				boardCells[cellXI, cellZI].RegisterBallWithSquare(bp);
			}
		}

		for(int i = 0; i < gridNumCols; i++) {
			for(int j = 0; j < gridNumCols; j++) {
				boardCells[i, j].Update();
			}
		}		
	}

	/// <summary>
	/// Out-of-range indices clamp to the edge; x = 60 with 8 columns gives 4 + 5 = 9, which becomes
	/// 7.
	/// </summary>
	ChessBoardCell GetCellFromPosition(Vector3 pos) {
		int cellXI = (int) (gridNumColsHalf + (pos.x / squareSize));
		int cellZI = (int) (gridNumColsHalf + (pos.z / squareSize));

		if(cellXI < 0) {
			cellXI = 0;
		}
		else if(cellXI >= gridNumCols) {
			cellXI = gridNumCols - 1;
		}

		if(cellZI < 0) {
			cellZI = 0;
		}
		else if(cellZI >= gridNumCols) {
			cellZI = gridNumCols - 1;
		}
		
		return boardCells[cellXI, cellZI];
	}

	/// <summary>
	/// Only x and z snap to the cell centre; y is kept.
	/// </summary>
	internal Vector3 GetClosestFreeSquare(Vector3 pos) {
		ChessBoardCell c = GetCellFromPosition(pos);

		if(c != null) {
			pos.x = c.transform.position.x;
			pos.z = c.transform.position.z;
		}
		
		return pos;
	}

	/// <summary>
	/// The unused parameter lets this method serve as a BallAction.FunctionCall callback. Aim is
	/// disabled during the computer's turn, and a computer turn picks its move at once.
	/// </summary>
	void TurnEnded(BallPerson bp = null) {
		waitingForPlayToSettle = false;

		isPlayersTurn = !isPlayersTurn;

		WhiteBallController.P1.disableAim = !isPlayersTurn;

		Debug.Log("Turn ended. Is player turn " + isPlayersTurn);


		if(!isPlayersTurn) {
			ChooseNextBallMove();
		}
	}

	public void TurnInProgress() {
		WhiteBallController.P1.disableAim = true;
		waitingForPlayToSettle = true;
	}

	void ChooseNextBallMove() {
		// If the player's piece is on no cell, the computer passes straight back.
		if(playerChessPiece.currentCell == null) {
			TurnEnded();
			return;
		}
		
		int closestLineOfSite = 1000;		
		BallBehaviourChess bestBall = null;
		for(int i = 0; i < BallBehaviourChess.chessPieces.Count; i++) {
			BallBehaviourChess bp = BallBehaviourChess.chessPieces[i];
			if(!bp.ballPerson.playerControlled) {
				int lineOfSite = lineOfSiteValue(bp);
				// A strictly lower value is needed to replace the current best, so on ties the
				// earlier piece in chessPieces wins.
				if(lineOfSite != -1 && lineOfSite < closestLineOfSite)				{
					closestLineOfSite = lineOfSite;
					bestBall = bp;
				}
			}
		}

		// No move
		if(bestBall == null) {
			TurnEnded();
			return;
		}

		StampAIMoveToPlayer(bestBall);

		bestBall.ballPerson.CameraFocusStart(false);

		// The actions below chain onto the piece's ballActions: look at the white ball, a series
		// of jumps, the hit, then the callback that ends the turn.
		bestBall.ballPerson.ballActions.LookAt(bestBall.ballPerson, BallPerson.WhiteBall1.rb.transform, 4f, false)
			.PlayFaceAnimation(KEY.Happy).Wait(1.2f);
			
		Vector3 newPos;
		float power = 1f;
		// Jump power starts at 1 and drops by 10% per cell, with a floor of 0.6: 1, 0.9, 0.81,
		// 0.729, 0.656, then 0.6. The last cell is the player's, so that jump is raised by the
		// white ball's radius to land on top of it at full power. HurtWhiteBall then runs, and a
		// second jump drops the piece back to table height.
		for(int i = 0; i < AIMoveCells.Count; i++) {
			newPos = AIMoveCells[i].transform.position;
			newPos.y = TableManager.instance.GetTableY() + bestBall.ballPerson.ballRadius;
			if(i == AIMoveCells.Count - 1) {
				bestBall.ballPerson.ballActions.PlayFaceAnimation(BallPerson.WhiteBall1, KEY.Sad);
				newPos.y += BallPerson.WhiteBall1.ballRadius;
				power = 1f;
			}

			bestBall.ballPerson.ballActions.Wait(0.1f)
				.JumpTo(bestBall.ballPerson, newPos, power, true, true);

			if(i == AIMoveCells.Count - 1) {				
				newPos.y -= BallPerson.WhiteBall1.ballRadius;
				bestBall.ballPerson.ballActions.PlayFaceAnimation(BallPerson.WhiteBall1, KEY.Sad)
					.PlayFaceAnimation(KEY.Happy);
				bestBall.ballPerson.ballActions.CallFunction(bestBall.ballPerson, new BallAction.FunctionCall(HurtWhiteBall))
					.JumpTo(bestBall.ballPerson, newPos, 1f, true, true);
			}
			power *= 0.9f;
			if(power < 0.6f) {
				power = 0.6f;
			}
		}
		

		bestBall.ballPerson.ballActions.CallFunction(bestBall.ballPerson, new BallAction.FunctionCall(TurnEnded))
			.PlayFaceAnimation(KEY.Happy);
			
		// Each jump already got its own copy of newPos, so the path list is only needed while the
		// jumps are chained.
		AIMoveCells.Clear();
	}

	void HurtWhiteBall(BallPerson bp) {
		bp.CameraFocusEnd(false);
		BallPerson.WhiteBall1.BallPottedStart(false);
	}

	/// <summary>
	/// Builds the path from the piece to the player. Each step moves the offset one cell closer on
	/// each axis: a piece at (5, 2) with the player at (2, 2) gives (4, 2), (3, 2), (2, 2). Knights
	/// get an empty path.
	/// </summary>
	void StampAIMoveToPlayer(BallBehaviourChess chessBall) {
		AIMoveCells.Clear();

		if(chessBall.ballPerson.hat.HatType != BallHat.HatTypes.CHESS_KNITE) {
			int deltaX = chessBall.currentCell.cellXI - playerChessPiece.currentCell.cellXI;
			int deltaZ = chessBall.currentCell.cellZI - playerChessPiece.currentCell.cellZI;

			while(deltaX != 0 || deltaZ != 0) {
				if(deltaX < 0) {
					deltaX++;
				}
				else if(deltaX > 0) {
					deltaX--;
				}

				if(deltaZ < 0) {
					deltaZ++;
				}
				else if(deltaZ > 0) {
					deltaZ--;
				}

				AIMoveCells.Add(boardCells[playerChessPiece.currentCell.cellXI + deltaX, playerChessPiece.currentCell.cellZI + deltaZ]);
			}
			
		}
	}

	/// <summary>
	/// Returns the truncated straight-line distance in cells, or -1 for no clear line, no cell, no
	/// hat, the same cell, or any other hat type. For example, offsets of 3 and 3 give sqrt(18) =
	/// 4.24, which becomes 4.
	/// </summary>
	int lineOfSiteValue(BallBehaviourChess chessBall) {
		int lineOfSite = -1;
		
		if(chessBall.currentCell == null || chessBall.ballPerson.hat == null) {
			return -1;
		}
		int deltaX = playerChessPiece.currentCell.cellXI - chessBall.currentCell.cellXI;
		int deltaZ = playerChessPiece.currentCell.cellZI - chessBall.currentCell.cellZI;
		int distance = (int) Mathf.Sqrt(deltaX*deltaX + deltaZ*deltaZ);
		switch(chessBall.ballPerson.hat.HatType) {
			case BallHat.HatTypes.CHESS_QUEEN:
				if(System.Math.Abs(deltaX) == System.Math.Abs(deltaZ) || deltaX == 0 || deltaZ == 0) {
					if(distance > 0) {
						if(AreCellsEmptyFromCellToDistance(chessBall.currentCell, deltaX, deltaZ)) {
							lineOfSite = distance;
						}
					}
				}
				break;
			case BallHat.HatTypes.CHESS_ROOK:
				if(deltaX == 0 || deltaZ == 0) {
					if(distance > 0) {
						if(AreCellsEmptyFromCellToDistance(chessBall.currentCell, deltaX, deltaZ)) {
							lineOfSite = distance;
						}
					}
				}
				break;
			case BallHat.HatTypes.CHESS_BISHOP:
				if(System.Math.Abs(deltaX) == System.Math.Abs(deltaZ) && distance > 0) {
					if(AreCellsEmptyFromCellToDistance(chessBall.currentCell, deltaX, deltaZ)) {
						lineOfSite = distance;
					}
				}
				break;
		}

		return lineOfSite;
	}

	/// <summary>
	/// Checks only the cells strictly between the two squares; the offset is relative to
	/// currentCell. Shrinking it once skips the target cell, and the loop stops before the offset
	/// reaches zero, so offsets (3, 0) check (2, 0) and (1, 0).
	/// </summary>
	bool AreCellsEmptyFromCellToDistance(ChessBoardCell currentCell, int xDis, int zDis) {
		if(xDis < 0) {
			xDis ++;
		}
		if(xDis > 0) {
			xDis--;
		}

		if(zDis < 0) {
			zDis ++;
		}
		if(zDis > 0) {
			zDis--;
		}
		
		while(xDis != 0 || zDis != 0) {
			if(boardCells[currentCell.cellXI + xDis, currentCell.cellZI + zDis].HasBall()) {
				return false;
			}
			if(xDis < 0) {
				xDis ++;
			}
			if(xDis > 0) {
				xDis--;
			}

			if(zDis < 0) {
				zDis ++;
			}
			if(zDis > 0) {
				zDis--;
			}
		}

		return true;
	}
}
