/*
 * Runs a grid level in which flame balls paint the table cells they roll over in the colour of the
 * player recorded as last affecting them, while rolling white balls clear that paint, and the
 * static scores array counts painted cells per player. Start maps each child of GridCellContainer
 * to a board slot from its world position, subscribes to flame-ball collisions and ball events,
 * and routes survivor and black ball respawns here. Every Update turns ball positions into clamped
 * cell indices and marks or unmarks the cell found. Respawns search for dead and available cells
 * before queuing a jump, and potting the magic black ball melts every live cell in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelMultiplayerGridController : BallRespawnPoint
{
	private LevelMultiplayerGridController.GridCell[,] boardCells;
	
	// track score of each player
	internal static int[] scores;
	
	public Transform GridCellContainer;
	public float gridNumColsHalf;
	public float gridNumColsHalfCell;
	public float squareSize = 12f;
	public int gridNumCols = 8;
	public GameObject endLevelFlare;
	public int lives = 3;
	private bool whiteBallRolling;
	private LevelMultiplayerGridController.GridCell currentWhiteBallGridCell;
	private List<LevelMultiplayerGridController.GridCell> GridCellsToKillOnStand;
	private Vector3 tv;
	private bool whiteBallPottedSteady;
	private bool levelFailed;
	
	internal bool levelStillActive = true;
	
	public BallPerson[] flameBalls;
	
	private LevelMultiplayerGridController.FlameBall[] flameBallClasses;
	
	
	private void Awake()
	{
		// Recreated on every level load, so scores from a previous level never carry over.
		scores = new int[4];
		
		this.levelFailed = false;
		this.currentWhiteBallGridCell = null;
		// With the default 8 columns this gives 4 and 3.5; Start uses the 3.5 offset to round cell
		// centres to indices, and the 4 offset is truncated for ball positions.
		this.gridNumColsHalf = this.gridNumCols / 2f;
		this.gridNumColsHalfCell = this.gridNumColsHalf - 0.5f;
		this.GridCellsToKillOnStand = new List<LevelMultiplayerGridController.GridCell>();
		
		this.clearAfterUse = false;
		this.levelStillActive = true;
	}
	
	private void Start()
	{
		if (GameController.Instance.GameMode != GameController.GameModes.Multiplayer)
		{
			// Fallback palette for non-multiplayer modes; Mark and FlameBall index into it with
			// the zero-based player index, so it needs at least four entries for four players.
			MultiplayerMenuLevelData.sPlayerColorsRef = new Color[] {
				Color.red,
				Color.blue,
				Color.green,
				Color.yellow
			};	
		}
		
		this.flameBallClasses = new LevelMultiplayerGridController.FlameBall[this.flameBalls.Length];
		for (int i = 0; i < this.flameBalls.Length; i++)
		{	
			var flameBall = new LevelMultiplayerGridController.FlameBall();
			flameBall.bp = this.flameBalls[i];
			flameBall.bp.OnDelegateHitOtherBall += this.OnBallCollided;
			this.flameBallClasses[i] = flameBall;
		}
		
		// build map
		this.boardCells = new LevelMultiplayerGridController.GridCell[this.gridNumCols, this.gridNumCols];
		for (int i = 0; i < this.GridCellContainer.childCount; i++)
		{
			Transform child = this.GridCellContainer.GetChild(i);
			var cell = new LevelMultiplayerGridController.GridCell();
			cell.transform = child;
			// Cell centres lie on multiples of squareSize around the origin: with squareSize 12
			// and 8 columns, x = -42 gives 3.5 - 3.5 = 0 and x = 42 gives 3.5 + 3.5 = 7.
			cell.cellXI = Mathf.RoundToInt(this.gridNumColsHalfCell + child.position.x / this.squareSize);
			cell.cellZI = Mathf.RoundToInt(this.gridNumColsHalfCell + child.position.z / this.squareSize);
			try
			{
				// A child whose index lands outside the board throws, is logged and left out;
				// slots that no child fills stay null.
				this.boardCells[cell.cellXI, cell.cellZI] = cell;
			}
			catch
			{
				UnityEngine.Debug.Log("Board Cells is out of range ");
			}
		}
		
		{
			var tableMeshCollider = TableManager.instance.gameObject.GetComponent<MeshCollider>();
			for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
			{	
				var ballPerson = BallManager.Instance.ballPersonList[i];
				// The table mesh stops colliding with every ball, so contact is left to other
				// colliders such as the cells' box colliders, which IsDead and DropToDeath switch
				// on and off.
				Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, tableMeshCollider);
				if (ballPerson.ballPersonType == BallPerson.BallPersonType.Survivor || ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
				{
					ballPerson.SetNewSpawnPoint(this);
				}
			}
		}

		LevelController.instance.OnBallEvent += this.OnBallEvent;
	}
	
	private void OnBallCollided(BallPerson bp1, BallPerson bp2)
	{
		// Only non-player balls that some player affected count; the loop then keeps only those
		// that belong to this level's flame balls.
		if (bp1.affectedByPlayerObject != null && !bp1.playerControlled)
		{
			for (int i = 0; i < this.flameBallClasses.Length; i++)
			{	
				if (this.flameBallClasses[i].bp == bp1)
				{
					var flameBall = this.flameBallClasses[i];
					
					// apply player index as zero index for ease if use
					flameBall.WhiteBallIndex = bp1.affectedByPlayerObject.whiteBallController.PlayerIndex - 1;				
				}
			}
		}
	}
	
	private void OnBallEvent(BallEventType eventType, BallPerson bp)
	{
		if (bp.ballPersonType == BallPerson.BallPersonType.Black && bp.isMagic && eventType == BallEventType.Pot)
		{
			this.Notify8BallPotted();
		}
	}
	
	private void OnDestroy()
	{
	}
	
	private void UseUpLife(BallPerson bp)
	{
		// Losses during the first five seconds of the level, or while the ball is not standing,
		// are ignored.
		if (Time.timeSinceLevelLoad < 5f || !bp.isStanding())
		{
			return;
		}
		// The count drops even without a hat, but only a ball with a hat shows the new count and
		// can trigger the death sequence.
		this.lives--;
		if (bp.hat != null)
		{
			bp.hat.anim.SetInteger("Lives", this.lives);
			bp.playFaceAnimation(KEY.Sad, false);
			if (this.lives <= 0)
			{
				base.StartCoroutine(this.DieSequence());
			}
		}
	}
	
	private IEnumerator DieSequence()
	{
		// Guards against several life losses starting the sequence more than once.
		if (this.levelFailed)
		{
			yield break;
		}
		
		this.levelFailed = true;
		BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;
		BallPerson.WhiteBall1.playFaceAnimation(KEY.Sad, false);
		yield return new WaitForSeconds(2f);
		LevelController.instance.Mode.EndLevel(false);
		yield break;
	}
	
	private void Update()
	{
		if (!this.levelStillActive)
		{
			return;
		}
		
		// Flame balls run first and mark cells; visible white balls then clear the cell they are
		// rolling over.
		for (int i = 0; i < this.flameBallClasses.Length; i++)
		{
			this.UpdateBoardCells(this.flameBallClasses[i]);
		}
		
		for (int i = 0; i < BallPerson.WhiteBalls.Length; i++)
		{
			var whiteBallPerson = BallPerson.WhiteBalls[i];
			if (whiteBallPerson != null && whiteBallPerson.gameObject.activeInHierarchy)
			{
				this.UpdateBoardCells(whiteBallPerson);
			}
		}
	}
	
	private void UpdateBoardCells(LevelMultiplayerGridController.FlameBall fb)
	{
		// Truncation after the 4 offset puts x from 0 to just under 12 into index 4; the clamp
		// then pushes positions beyond the edge onto the border cells.
		int xI = (int)(this.gridNumColsHalf + fb.bp.GetX() / this.squareSize);
		int zI = (int)(this.gridNumColsHalf + fb.bp.GetZ() / this.squareSize);
		xI = ((xI <= 0) ? 0 : ((xI >= this.gridNumCols) ? (this.gridNumCols - 1) : xI));
		zI = ((zI <= 0) ? 0 : ((zI >= this.gridNumCols) ? (this.gridNumCols - 1) : zI));
		var gridCell = this.boardCells[xI, zI];
		// currentCell keeps a ball from re-marking the cell it is already in every frame; the ball
		// must also be owned, rolling, on the table and over a live cell.
		if (fb.WhiteBallIndex > -1 && fb.currentCell != gridCell && gridCell != null && !fb.bp.isStanding() && fb.bp.isOnTable() && !gridCell.IsDead())
		{
			fb.currentCell = gridCell;
			gridCell.Mark(fb.WhiteBallIndex);
		}
	}
	
	private void UpdateBoardCells(BallPerson bp)
	{
		if (bp.isStanding())
		{
			return;
		}
		int xI = (int)(this.gridNumColsHalf + bp.GetX() / this.squareSize);
		int zI = (int)(this.gridNumColsHalf + bp.GetZ() / this.squareSize);
		xI = ((xI <= 0) ? 0 : ((xI >= this.gridNumCols) ? (this.gridNumCols - 1) : xI));
		zI = ((zI <= 0) ? 0 : ((zI >= this.gridNumCols) ? (this.gridNumCols - 1) : zI));
		var gridCell = this.boardCells[xI, zI];
		if (gridCell != null && !bp.isStanding() && bp.isOnTable() && !gridCell.IsDead())
		{
			// A white ball rolling over a live painted cell removes the paint and the point it
			// gave its owner.
			gridCell.UnMark();
		}
	}
	
	private LevelMultiplayerGridController.GridCell GetCellFromPosition(Vector3 pos)
    {
		int xI = (int)(this.gridNumColsHalf + pos.x / this.squareSize);
		int zI = (int)(this.gridNumColsHalf + pos.z / this.squareSize);
		xI = ((xI <= 0) ? 0 : ((xI >= this.gridNumCols) ? (this.gridNumCols - 1) : xI));
		zI = ((zI <= 0) ? 0 : ((zI >= this.gridNumCols) ? (this.gridNumCols - 1) : zI));
		// Can return null for a slot that no child filled.
		return this.boardCells[xI, zI];
	}
	
	/// <summary>
	/// Moves only x and z onto the centre of a live cell; y, and any position over a dead or empty
	/// slot, are returned unchanged.
	/// </summary>
	internal Vector3 GetClosestFreeSquare(Vector3 pos)
	{
		var gridCell = GetCellFromPosition(pos);
		
		if (gridCell != null && !gridCell.IsDead())
		{
			pos.x = gridCell.transform.position.x;
			pos.z = gridCell.transform.position.z;
		}
		
		return pos;
	}
	
	/// <summary>
	/// With isDead true this finds the nearest melted cell, and with false the nearest live one;
	/// the starting cell wins if it already matches.
	/// </summary>
	internal Vector3 GetClosestDeadSquare(Vector3 pos, bool isDead=true)
	{
		var fromCell = GetCellFromPosition(pos);
		
		if (fromCell != null)
		{
			if (fromCell.IsDead() == isDead)
			{
				pos.x = fromCell.transform.position.x;
				pos.z = fromCell.transform.position.z;
			} else
			{
				int dist = 0, closestDist = -1;
				GridCell closestCell = null, cell = null;
				
				for (int row = 0; row < this.gridNumCols; row++)
				{
					for (int col = 0; col < this.gridNumCols; col++)
					{
						cell = this.boardCells[row, col];
						
						
						if (cell.IsDead() != isDead)
						{
							continue;
						}
						
						// Squared distance in cell units: from (2,3) to (4,4) gives 4 + 1 = 5; on
						// equal distances the first cell found in row-major order is kept.
						dist = (fromCell.cellXI - cell.cellXI) * (fromCell.cellXI - cell.cellXI) + (fromCell.cellZI - cell.cellZI) * (fromCell.cellZI - cell.cellZI);
						if ((closestCell == null || dist < closestDist) && cell != null)
						{
							closestDist = dist;
							closestCell = cell;
						}
						
					}
				}
				// If no cell matches, pos comes back unchanged.
				if (closestCell != null)
				{
					pos.x = closestCell.transform.position.x;
					pos.z = closestCell.transform.position.z;
				}
			}
		}
		return pos;		
	}
	
	internal bool IsBallOccupyingCell(LevelMultiplayerGridController.GridCell cell, BallPerson.BallPersonType ignoreBallType=BallPerson.BallPersonType.Count)
	{
		var cellPos = cell.transform.position;
		BallPerson closestBall = BallPerson.GetClosestBall(cellPos, this.squareSize, ignoreBallType, BallPerson.BallPersonType.Count, null, null);
		// Balls at Y -4 or below do not count as occupying the cell.
		return closestBall != null && closestBall.GetY() > -4f;
	}
	
	internal Vector3 GetClosestAvailableSquare(Vector3 pos, BallPerson.BallPersonType ignoreBallType=BallPerson.BallPersonType.Count, bool unMarkCell=true)
    {
		var fromCell = GetCellFromPosition(pos);
		if (fromCell != null)
		{
			// The starting cell is kept when it is live and no other ball is on it.
			if (!fromCell.IsDead() && !this.IsBallOccupyingCell(fromCell, ignoreBallType))
			{
				pos.x = fromCell.transform.position.x;
				pos.z = fromCell.transform.position.z;
			} else
			{
				int dist = 0, closestDist = -1, closestFreeDist = -1;
				GridCell closestCell = null, closestFreeCell = null, cell = null;
				
				for (int row = 0; row < this.gridNumCols; row++)
				{
					for (int col = 0; col < this.gridNumCols; col++)
					{
						cell = this.boardCells[row, col];
						
						// Only live, unmarked cells are candidates.
						if (cell.IsDead() || cell.marked)
						{
							continue;
						}
						
						dist = (fromCell.cellXI - cell.cellXI) * (fromCell.cellXI - cell.cellXI) + (fromCell.cellZI - cell.cellZI) * (fromCell.cellZI - cell.cellZI);
						// closestCell ignores occupancy and is the fallback when every candidate
						// is occupied.
						if ((closestCell == null || dist < closestDist) && cell != null)
						{
							closestDist = dist;
							closestCell = cell;
						}
						// The occupancy test runs only for a cell that would improve the free
						// candidate, which keeps calls to IsBallOccupyingCell down.
						if (closestFreeCell == null || dist < closestFreeDist)
						{
							if (!this.IsBallOccupyingCell(cell, BallPerson.BallPersonType.Count))
							{
								closestFreeDist = dist;
								closestFreeCell = cell;
							}
						}
					}
				}
				if (closestCell != null)
				{
					pos.x = closestCell.transform.position.x;
					pos.z = closestCell.transform.position.z;
				}
				// An unoccupied cell overrides the plain nearest cell.
				if (closestFreeCell != null)
				{
					pos.x = closestFreeCell.transform.position.x;
					pos.z = closestFreeCell.transform.position.z;
					closestFreeCell.UnMark();
				}
			}
		}
		return pos;
	}
	
	public override bool TriggerRespawn(BallPerson ballPerson)
	{
		this.tv = ballPerson.positionLastOnTable;
		this.tv.y = TableManager.instance.GetTableY();
		// Snaps to the nearest melted cell, then looks outward from there for the nearest live,
		// unoccupied cell, which becomes the landing target.
		this.tv = this.GetClosestDeadSquare(this.tv);
		this.tv = this.GetClosestAvailableSquare(this.tv, BallPerson.BallPersonType.Count, true);
		// The ball is placed 4 units below the melted cell nearest the target, so it rises out of
		// a hole and lands on the target.
		ballPerson.rb.transform.position = this.GetClosestDeadSquare(this.tv, true) + Vector3.down * 4f;
		SockPocketJump.CreateSockJump(ballPerson.rb.transform.position);
		ballPerson.HoldRoll = false;
		ballPerson.rb.isKinematic = false;
		// Stays on the special-item layer until its velocity turns downward, then goes back to the
		// ball layer so it lands among other balls.
		ballPerson.MoveToLayer(KEY.LAYER_SPECIAL_ITEM_ONLY);
		ballPerson.OnVelocityDownSetLayerTo = KEY.LAYER_BALL;
		// Freeze, wait 0.1 s, unfreeze, then jump one unit above the target over 2 s.
		ballPerson.ballActions.Clear(false).Freeze(ballPerson, 0.0f).Wait(0.1f).UnFreeze(ballPerson, 0.0f).JumpTo(ballPerson, this.tv + Vector3.up, 2.0f, true, false);
		if (ballPerson.playerControlled)
		{
			// Queued after the jump, so a life is charged about 2.5 s after landing, subject to
			// UseUpLife's standing and five-second checks.
			ballPerson.ballActions.Wait(2.5f).CallFunction(ballPerson, new BallAction.FunctionCall(this.UseUpLife), 0.0f, true);
			this.whiteBallRolling = false;
		}
		return false;
	}
	
	public void Notify8BallPotted()
	{
		base.StartCoroutine(this.KillTable());
	}
	
	private IEnumerator KillTable()
	{
		// Enlarges the flare pocket fourfold and takes control from player one before the
		// four-second pause.
		LevelController.instance.currentFlarePocketController.transform.localScale = Vector3.one * 4f;
		WhiteBallController.P1.disablePlayerControl = true;
		yield return new WaitForSeconds(4f);
		BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_CLEAR_MELT", false);
		
		for (int row = 0; row < this.gridNumCols; row++)
		{
			for (int col = 0; col < this.gridNumCols; col++)
			{
				// Live cells melt one at a time in row-major order with a short wait between them,
				// so 64 cells take at least 64 waits.
				LevelMultiplayerGridController.GridCell currentCell = this.boardCells[row, col];
				if (currentCell.IsDead())
				{
					continue;
				}
				currentCell.DropToDeath();
				if (currentCell == this.currentWhiteBallGridCell)
				{
					BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_WHITE_BALL_CELL", false);
				}
				yield return new WaitForSeconds(0.01f);
			}
		}
		BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_CLEARED", false);
		yield break;
	}
	
	public class GridCell
	{
		/// <summary>
		/// Set through the transform property, whose setter also caches the cell's components.
		/// </summary>
		public Transform _transform;
		private BoxCollider bC;
		private Animator anim;
		private ParticleSystem ps;
		private SpriteRenderer flameSpriteRenderer;
		private float targetY;
		private float difY;
		private bool inMotion;
		public int cellXI;
		public int cellZI;
		internal bool marked;
		private Vector3 tv;
		internal int markedPlayerIndex = -1;
		
		public Transform transform
		{
			get 
			{ 
				return _transform;
			} 
			set 
			{ 
				_transform = value;
				this.bC = this.transform.GetComponent<BoxCollider>();
				this.anim = this.transform.GetComponent<Animator>();
				this.ps = transform.GetComponentInChildren<ParticleSystem>();
				// Every cell transform must contain this child path; Find returning null would
				// make the .gameObject access throw.
				this.flameSpriteRenderer = _transform.Find("Top/wicky_wild_wild_west/forest_flame_0001").gameObject.GetComponent<SpriteRenderer>();
			}
		}
		
		/// <summary>
		/// A cell counts as dead once its box collider is disabled, as DropToDeath does.
		/// </summary>
		internal bool IsDead()
		{
			return !this.bC.enabled;
		}
		
		public void Update()
		{
		}
		
		internal void BounceUp()
		{
			this.inMotion = true;
		}
		
		internal void DropToDeath()
		{
			if (this.anim != null)
			{
				this.anim.Play("Melt");
			}
			if (this.bC != null)
			{
				this.bC.enabled = false;
			}
			if (this.ps != null)
			{
				this.ps.Play();
			}
			
			this.inMotion = true;
		}
		
		internal void Mark(int playerIndex)
		{
			// Needs an animator; marking with the current owner does nothing, so scores are not
			// counted twice.
			if (this.anim != null && this.markedPlayerIndex != playerIndex)
			{
				if (this.markedPlayerIndex > -1)
				{
					// The point moves from the old owner to the new one: a cell owned by player 0
					// and marked by player 1 does scores[0] -= 1 and scores[1] += 1.
					LevelMultiplayerGridController.scores[this.markedPlayerIndex]-=1;
				}
				
				this.markedPlayerIndex = playerIndex;
				
				if (this.markedPlayerIndex > -1)
				{
					LevelMultiplayerGridController.scores[this.markedPlayerIndex]+=1;
				}
				
				this.anim.Play("MarkBlank");
				this.flameSpriteRenderer.color = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndex];
				BallPerson.WhiteBall1.PlaySound("MELTING_WAX_MARK_CELL", false);
				this.marked = true;
			}
		
		}
		
		internal void UnMark()
		{
			
			// Only painted cells are cleared, so an unpainted cell never takes a point away.
			if (this.anim != null && this.marked)
			{
				this.anim.Play("UnMark");
				this.flameSpriteRenderer.color = Color.white;
				this.marked = false;
				if (this.markedPlayerIndex > -1)
				{
					LevelMultiplayerGridController.scores[this.markedPlayerIndex]-=1;
				}
				this.markedPlayerIndex = -1;
			}
		}
	}
	
	private class FlameBall
	{
		internal BallPerson bp;
		internal LevelMultiplayerGridController.GridCell currentCell;
		internal Color color;
		/// <summary>
		/// -1 means no player owns this ball yet, which stops UpdateBoardCells from marking.
		/// </summary>
		private int whiteBallIndex = -1;
		
		public int WhiteBallIndex
		{
			get 
			{ 
				return whiteBallIndex;
			} 
			set 
			{ 
				// Legs and body are recoloured only when the owner changes, not on every
				// collision.
				if (value != this.whiteBallIndex)
				{
					this.whiteBallIndex = value;
					this.color = MultiplayerMenuLevelData.sPlayerColorsRef[whiteBallIndex];
					this.bp.Legs.color = color;
					this.bp.ballBodyRenderer.material.color = color;
				}
			}
		}
	}
}
