/*
 * Runs a level whose floor is a square grid of cells that melt away under the white ball. While
 * the ball rolls, each cell it leaves is marked, and once it stands still those cells drop dead,
 * which disables their colliders. A standing ball found on a dead cell is knocked over. Start
 * builds the grid from child transforms by position, and Update tracks the white ball's cell every
 * frame. Respawns jump balls from under a dead cell up onto the nearest live, unoccupied cell. The
 * level fails once, through DieSequence, when lives run out or respawns come too fast, and potting
 * the magic black ball melts the whole board.
 */
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class LevelFoorGridController : BallRespawnPoint
{
    /// <summary>
    /// Indexed [x, z] in cell units, gridNumCols on each side; a slot no child maps to stays null.
    /// </summary>
    private GridCell[,] boardCells;
    public float gridNumColsHalf;
    /// <summary>
    /// With gridNumCols 8, gridNumColsHalf is 4 and this is 3.5, the offset that turns a cell
    /// centre's world coordinate into its index.
    /// </summary>
    public float gridNumColsHalfCell;
    public Transform GridCellContainer;
    public GameObject endLevelFlare;
    public int gridNumCols = 8;
    public float squareSize = 12f;
    private bool whiteBallRolling;
    public int lives = 3;

    private GridCell _currentWhiteBallGridCell;
    private GridCell currentWhiteBallGridCell
    {
        get
        {
            return _currentWhiteBallGridCell;
        }
        set
        {   
            _currentWhiteBallGridCell = value;
            if (_currentWhiteBallGridCell != null && !_currentWhiteBallGridCell.IsDead() && _currentWhiteBallGridCell.ps != null)
            {
                _currentWhiteBallGridCell.ps.Play();
            }
        }
    }
    /// <summary>
    /// Targets of in-progress respawn jumps, one per ball type; IsBallJumpingToCell reads them so a
    /// second respawn does not land on the same cell.
    /// </summary>
    GridCell jumpinigToCellWhiteBall;
    GridCell jumpinigToCellBlackBall;

    /// <summary>
    /// Cells the white ball left during the current roll; they are killed together when it stands.
    /// </summary>
    List<GridCell> GridCellsToKillOnStand;

    /// <summary>
    /// Starts far in the past so the first respawn never counts as a recent one.
    /// </summary>
    float timeOfLastRespawn = -1000;

    Vector3 tv;

    bool whiteBallPottedSteady;

    private void Awake()
    {
        levelFailed = false;
        currentWhiteBallGridCell = null;
        gridNumColsHalf = (float)gridNumCols / 2f;
        gridNumColsHalfCell = gridNumColsHalf - .5f;
        GridCellsToKillOnStand = new List<GridCell>();

        clearAfterUse = false;
    }
    // Use this for initialization
    void Start()
    {
        boardCells = new GridCell[gridNumCols, gridNumCols];
        for (int i = 0; i < GridCellContainer.childCount; i++)
        {
            Transform t = GridCellContainer.GetChild(i);
            GridCell gc = new GridCell();
            gc.transform = t;
            // Example with squareSize 12 and 8 columns: x = -42 gives 3.5 - 3.5 = 0, x = 6 gives
            // 4, x = 42 gives 7; rounding absorbs small position offsets.
            gc.cellXI = Mathf.RoundToInt(gridNumColsHalfCell + (t.position.x / squareSize));
            gc.cellZI = Mathf.RoundToInt(gridNumColsHalfCell + (t.position.z / squareSize));
            // A child outside the grid is logged and left out of the board.
            try
            {
                boardCells[gc.cellXI, gc.cellZI] = gc;
            }
            catch
            {
                Debug.Log("Board Cells is out of range ");
            }
        }

        MeshCollider m = TableManager.instance.gameObject.GetComponent<MeshCollider>();
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson bp = BallManager.Instance.ballPersonList[i];
            // Balls stop colliding with the table mesh, so only cell colliders hold them up and a
            // dead cell lets them fall.
            Physics.IgnoreCollision(bp.sphere.sphereCollider , m);
            if (bp.ballPersonType == BallPerson.BallPersonType.White || bp.ballPersonType == BallPerson.BallPersonType.Black)
            {
                // Only the white and black balls respawn through this grid.
                bp.SetNewSpawnPoint(this);
            }
        }
        LevelController.instance.OnBallEvent += OnBallEvent;
    }

    void OnBallEvent(BallEventType eventType, BallPerson bp)
    {
        if (bp.ballPersonType == BallPerson.BallPersonType.Black && bp.isMagic && eventType == BallEventType.Pot)
        {
            Notify8BallPotted();
        }
    }

    private void OnDestroy()
    {
        
    }


    void UseUpLife(BallPerson bp)
    {
        // cos the first time this get's used is at the start of the level - not nice
        if (Time.timeSinceLevelLoad < 5f)
            return;

        // Retries once a second until the ball is standing, so the life is lost after it settles.
        if (!bp.isStanding())
        {
            bp.ballActions.Wait(1f).CallFunction(bp, UseUpLife);
            return;
        }
        // Lives stop at zero rather than going negative.
        if (lives > 0)
        {
            lives--;
        }

        // The hat animation, and the failure check with it, only happen when the ball has a hat.
        if (bp.hat != null)
        {
            bp.hat.anim.SetInteger("Lives", lives);
            bp.playFaceAnimation(KEY.Sad);
            bp.PlaySound("MAP_PIN_TOPPLE");
            if (lives <= 0 && !levelFailed)
            {
                StartCoroutine(DieSequence());

            }
        }
    }

    private bool levelFailed;
    IEnumerator DieSequence() {

        // Guards against a second failure run, since both UseUpLife and TriggerRespawn can start
        // this.
        if (levelFailed)
            yield break;

        levelFailed = true;

        BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;

        BallPerson.WhiteBall1.playFaceAnimation(KEY.Sad);

        yield return new WaitForSeconds(2.0f);

        BallPerson.WhiteBall1.PlaySound("CRAZYGOLF_ROUND_FAIL");
        LevelController.instance.Mode.EndLevel(false);

    }

	// Update is called once per frame
	void Update()
	{
        // Runs first so the cell list and current cell are up to date before the stand check
        // below.
        UpdateBoardCells();

        if (whiteBallRolling)
        {
            if (BallPerson.WhiteBall1.isStanding())
            {
                whiteBallRolling = false;
                // The cell the ball comes to rest on is spared even if it was added earlier in the
                // roll.
                GridCellsToKillOnStand.Remove(currentWhiteBallGridCell);
                // If the ball rests within squareSize plus its radius of the cell centre (14 units
                // for a 12 size and radius 2), it hops back to the centre of that cell.
                if (currentWhiteBallGridCell != null && !currentWhiteBallGridCell.IsDead() && !BallPerson.WhiteBall1.ballActions.active && RugsUtilities.Vector3SqrDistance(BallPerson.WhiteBall1.GetPosition(), currentWhiteBallGridCell.transform.position) < (squareSize + BallPerson.WhiteBall1.ballRadius) * (squareSize + BallPerson.WhiteBall1.ballRadius))
                {
                    currentWhiteBallGridCell.UnMark();
                    if (currentWhiteBallGridCell.ps != null)
                    {
                        currentWhiteBallGridCell.ps.Play();
                    }
                    BallPerson.WhiteBall1.ballActions.Clear().JumpTo(BallPerson.WhiteBall1,currentWhiteBallGridCell.transform.position + Vector3.up * 2f, 0.2f).WalkTo(BallPerson.WhiteBall1, currentWhiteBallGridCell.transform.position, 18, 1);
                }


                // More than 10 cells, 4 to 10 cells or 1 to 3 cells each pick a different melt
                // sound; an empty list plays none.
                if (GridCellsToKillOnStand.Count > 10)
                {
                    BallPerson.WhiteBall1.PlaySound("MELTING_WAX_MELT_CELL_LOTS");
                }
                else if (GridCellsToKillOnStand.Count > 3)
                {
                    BallPerson.WhiteBall1.PlaySound("MELTING_WAX_MELT_CELL_SOME");
                }
                else if (GridCellsToKillOnStand.Count > 0)
                {
                    BallPerson.WhiteBall1.PlaySound("MELTING_WAX_MELT_CELL_FEW");
                }
                    

                for (int i = 0; i < GridCellsToKillOnStand.Count; i++)
                {
                    GridCellsToKillOnStand[i].DropToDeath();
                }
                GridCellsToKillOnStand.Clear();
            }
        }
        else
        {
            if (!BallPerson.WhiteBall1.isStanding())
            {
                whiteBallRolling = true;
            }
            else if (BallPerson.WhiteBall1.timeSinceRoll > 2.25f)
            {
                BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = false;
            }
        }
                    
        GridCell g = null; 
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson bp = BallManager.Instance.ballPersonList[i];
            // Only settled balls on the table with no queued actions are checked, so balls that
            // are jumping or already falling are left alone.
            if (bp.isStanding() && bp.isOnTable() && !bp.ballActions.active)
            {                
                g = GetCellFromPosition(bp.GetPosition());
                if (g != null && g.IsDead())
                {                    
                    bp.HoldRollForXSeconds(1);                
                    bp.KnockOver();
                    // The push points from the ball toward the dead cell's centre, scaled by 10,
                    // with a downward part so it drops through.
                    tv = (g.transform.position - bp.GetPosition()) * 10f;
                    bp.rb.AddForce(tv + Vector3.down * 10f);
                }
            }
        }
    }

    
    void UpdateBoardCells()
    {
        // Truncating here matches the rounding in Start: x = 6 gives 4.5 and so cell 4, and x = -6
        // gives 3.5 and so cell 3.
        int cellXI = (int)(gridNumColsHalf + BallPerson.WhiteBall1.GetX() / squareSize);
        int cellZI = (int)(gridNumColsHalf + BallPerson.WhiteBall1.GetZ() / squareSize);
        // Clamps to 0..gridNumCols-1, so a ball off the edge maps to the nearest edge cell.
        cellXI = (cellXI > 0 ? cellXI < gridNumCols ? cellXI : gridNumCols - 1: 0);
        cellZI = (cellZI > 0 ? cellZI < gridNumCols ? cellZI : gridNumCols - 1 : 0);
        GridCell newGridCell = boardCells[cellXI, cellZI];
        if (currentWhiteBallGridCell != newGridCell)
        {
            // A cell is marked only when the ball leaves it mid-roll while on the table; leaving
            // it while standing marks nothing.
            if(currentWhiteBallGridCell != null && whiteBallRolling)
            {
                if (BallPerson.WhiteBall1.isOnTable() && !currentWhiteBallGridCell.IsDead())
                {
                    GridCellsToKillOnStand.Add(currentWhiteBallGridCell);
                    currentWhiteBallGridCell.Mark();
                }
            }
        }
        // Off the table the last cell is kept, so a fall does not change which cell counts as
        // current.
        if (BallPerson.WhiteBall1.isOnTable())
        {
            currentWhiteBallGridCell = newGridCell;
        }             
    }

    /// <summary>
    /// Same clamped mapping as UpdateBoardCells; can return null for a slot no child filled.
    /// </summary>
    GridCell GetCellFromPosition(Vector3 pos)
    {
        int cellXI = (int)(gridNumColsHalf + pos.x / squareSize);
        int cellZI = (int)(gridNumColsHalf + pos.z / squareSize);
        cellXI = (cellXI > 0 ? cellXI < gridNumCols ? cellXI : gridNumCols - 1 : 0);
        cellZI = (cellZI > 0 ? cellZI < gridNumCols ? cellZI : gridNumCols - 1 : 0);
        return boardCells[cellXI, cellZI];
    }
    /// <summary>
    /// Snaps x and z to the centre of a live cell; on a dead or missing cell the position comes
    /// back unchanged, y always kept.
    /// </summary>
    internal Vector3 GetClosestFreeSquare(Vector3 pos)
    {
        GridCell g = GetCellFromPosition(pos);
        if (g != null && !g.IsDead())
        {
            pos.x = g.transform.position.x;
            pos.z = g.transform.position.z;
        }
        return pos;
    }


    /// <summary>
    /// Finds the cell nearest the position whose dead state equals isDead, measured as squared
    /// distance in cell units. Ties keep the first found in x-then-z order: from (3,3), cells (3,5)
    /// and (5,3) both score 4 and (3,5) wins.
    /// </summary>
    internal Vector3 GetClosestDeadSquare(Vector3 pos, bool isDead = true)
    {
        GridCell g = GetCellFromPosition(pos);
        if(g != null)
        {                        
            if(g.IsDead() == isDead)
            {
                pos.x = g.transform.position.x;
                pos.z = g.transform.position.z;
            }
            else
            {
                int dist;
                int closestDist = -1;
                GridCell closestCell =null;
                GridCell cc = null;
                for (int x = 0; x < gridNumCols; x++)
                {
                    for (int z = 0; z < gridNumCols; z++)
                    {
                        cc = boardCells[x, z];                        
                        if (cc.IsDead() != isDead)
                            continue;
                        dist = (g.cellXI - cc.cellXI) * (g.cellXI - cc.cellXI) + (g.cellZI - cc.cellZI) * (g.cellZI - cc.cellZI);
                        if (closestCell == null || dist < closestDist)
                        {
                            closestDist = dist;
                            closestCell = cc;
                        }
                    }
                }
                // When no cell matches, the position is returned unsnapped.
                if(closestCell != null)
                {
                    pos.x = closestCell.transform.position.x;
                    pos.z = closestCell.transform.position.z;
                }
            }
        }
        return pos;
    }


    /// <summary>
    /// A cell counts as occupied when the closest ball within squareSize of its centre has a height
    /// above -4, so balls still far below the floor are not counted.
    /// </summary>
    internal bool IsBallOccupyingCell(GridCell cell , BallPerson.BallPersonType ignoreBallType = BallPerson.BallPersonType.Count)
    {
        Vector3 pos = cell.transform.position;
        BallPerson closestBall = BallPerson.GetClosestBall(pos, squareSize, ignoreBallType, BallPerson.BallPersonType.Count);
        return closestBall != null && closestBall.GetY() > -4;
    }

    internal bool IsBallJumpingToCell(GridCell cell )
    {
        return jumpinigToCellWhiteBall == cell || jumpinigToCellBlackBall == cell;
    }

    /// <summary>
    /// On a busy cell it tracks two picks: the nearest live unmarked cell and the nearest such cell
    /// no ball occupies or is jumping to. The free pick overrides the other and is unmarked; if
    /// none exists the ball may land on an occupied cell.
    /// </summary>
    internal Vector3 GetClosestAvailableSquare(Vector3 pos, BallPerson.BallPersonType ignoreBallType = BallPerson.BallPersonType.Count , bool unMarkCell = true)
    {
        GridCell g = GetCellFromPosition(pos);
        if (g != null)
        {
            if(!g.IsDead() &&!IsBallOccupyingCell(g, ignoreBallType) && !IsBallJumpingToCell(g))
            {
                pos.x = g.transform.position.x;
                pos.z = g.transform.position.z;
            }
            else
            {   
                // used to keep track of how far away squares found are
                int dist;
                int closestDist = -1;
                int closestFreeDist = -1;
                // the closest free square
                GridCell closestCell = null;
                // the closest free square that no ball occupies or is jumping to
                GridCell closestFreeCell = null;
                GridCell cc = null;                
                for (int x = 0; x < gridNumCols; x++)
                {
                    for (int z = 0; z < gridNumCols; z++)
                    {
                        cc = boardCells[x, z];                        
                        if (cc.IsDead() || cc.marked )
                            continue;

                        dist = (g.cellXI - cc.cellXI) * (g.cellXI - cc.cellXI) + (g.cellZI - cc.cellZI) * (g.cellZI - cc.cellZI);
                        if (closestCell == null || dist < closestDist)
                        {
                            closestDist = dist;
                            closestCell = cc;
                        }
                        // Occupancy is only queried when the distance would improve, which keeps
                        // the ball lookups down.
                        if (closestFreeCell == null || dist < closestFreeDist)
                        {
                            if (!IsBallOccupyingCell(cc) && !IsBallJumpingToCell(cc))
                            {
                                closestFreeDist = dist;
                                closestFreeCell = cc;
                            }
                        }
                    }
                }
                if (closestCell != null)
                {
                    pos.x = closestCell.transform.position.x;
                    pos.z = closestCell.transform.position.z;
                }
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
        // The respawn starts from where the ball last touched the table, at table height, snapped
        // to the nearest dead cell.
        tv = ballPerson.positionLastOnTable;
        tv.y = TableManager.instance.GetTableY();
        tv = GetClosestDeadSquare(tv);
        // The ball's own old jump target is cleared first so it does not block its own landing.
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            jumpinigToCellBlackBall = null;
        }
        else if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
        {
            jumpinigToCellWhiteBall = null;
        }
        tv = GetClosestAvailableSquare(tv);
        // The body starts 4 units below the dead cell nearest the chosen target, whose collider is
        // off, and JumpTo below raises it to one unit above the target.
        ballPerson.rb.transform.position = GetClosestDeadSquare(tv) + Vector3.down * 4f;
        SockPocketJump.CreateSockJump(ballPerson.rb.transform.position);
        ballPerson.HoldRoll = false;
        ballPerson.rb.isKinematic = false;
        ballPerson.MoveToLayer(KEY.LAYER_SPECIAL_ITEM_ONLY);
        ballPerson.OnVelocityDownSetLayerTo = KEY.LAYER_BALL;

        ballPerson.ballActions.Clear().Freeze(ballPerson).Wait(.1f).UnFreeze(ballPerson).JumpTo(ballPerson, tv + Vector3.up , 2f).CallFunction(ballPerson, EndedRespawnJump);


        // Only a player-controlled ball costs a life; control stays off until the ball has been
        // still for 2.25 seconds.
        if (ballPerson.playerControlled)
        {            
            ballPerson.whiteBallController.disablePlayerControl = true;
            ballPerson.ballActions.PlayFaceAnimation(KEY.Sad).Wait(.5f).CallFunction(ballPerson, UseUpLife);
            whiteBallRolling = false;
        }


        // Recorded after the search so the next respawn of the other ball avoids this landing
        // cell.
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            jumpinigToCellBlackBall = GetCellFromPosition(tv);
        }
        else if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
        {
            jumpinigToCellWhiteBall = GetCellFromPosition(tv);
        }
                

        // Each respawn within 4 seconds of the previous one adds to the count; with respawns at
        // 10, 12, 14 s and so on, the seventh in a row takes it to 7 and fails the level. A longer
        // gap resets it to 0.
        if (Time.timeSinceLevelLoad - timeOfLastRespawn < 4f)
        {
            concurrentRecentRespawns++;
            if (concurrentRecentRespawns > 6 && !levelFailed)
            {
                StartCoroutine(DieSequence());
            }
        }
        else
        {
            concurrentRecentRespawns = 0;
        }
        timeOfLastRespawn = Time.timeSinceLevelLoad;
        return false;
    }




    int concurrentRecentRespawns;

    /// <summary>
    /// Called at the end of the respawn jump, freeing the target cell for other respawns.
    /// </summary>
    public void EndedRespawnJump(BallPerson ballPerson)
    {
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            jumpinigToCellBlackBall = null;
        }
        else if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
        {
            jumpinigToCellWhiteBall = null;
        }
    }

    public void Notify8BallPotted()
    {
        StartCoroutine(KillTable());
    }

    /// <summary>
    /// Enlarges the current flare pocket and locks the player, then after 4 seconds drops each live
    /// cell in x-then-z order. Each drop waits 0.01 seconds, so at least a frame passes between
    /// cells.
    /// </summary>
    IEnumerator KillTable()
    {
        LevelController.instance.currentFlarePocketController.transform.localScale = Vector3.one * 4;
        WhiteBallController.P1.disablePlayerControl = true;
        yield return new WaitForSeconds(4f);
        BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_CLEAR_MELT");

        for (int i = 0; i < gridNumCols; i++)
        {            
            for (int j = 0; j < gridNumCols; j++)
            {
                GridCell currentCell = boardCells[i, j];

                if (currentCell.IsDead())
                    continue;
                

                currentCell.DropToDeath();
                if(currentCell == currentWhiteBallGridCell)
                {
                    BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_WHITE_BALL_CELL");
                }

                yield return new WaitForSeconds(.01f);
            }
        }
        BallPerson.WhiteBall1.PlaySound("MELTING_WAX_END_OF_LEVEL_CLEARED");
    }

    /// <summary>
    /// Plain wrapper around one cell transform; a cell is dead exactly when its box collider is
    /// disabled.
    /// </summary>
    public class GridCell
    {
        public Transform _transform = null;
        private BoxCollider bC;
        private Animator anim;
        internal ParticleSystem ps;
        private float targetY = 0;
        private float difY;
        private bool inMotion;
        internal bool marked;
        public int cellXI;
        public int cellZI;
        Vector3 tv;
        /// <summary>
        /// Assigning the transform caches the collider, animator and particle system, so it must
        /// happen before any other call on the cell.
        /// </summary>
        public Transform transform { get { return _transform; } set { _transform = value; bC = transform.GetComponent<BoxCollider>() ; anim = transform.GetComponent<Animator>(); ps = transform.GetComponentInChildren<ParticleSystem>(); } }
        internal bool IsDead()
        {
            return bC.enabled == false;
        }
        public void Update()
        {                        
        }
        internal void BounceUp()
        {
            inMotion = true;
        }

        internal void DropToDeath()
        {
            if (anim != null)
            {
                anim.Play("Melt");
            }
            if(bC != null)
            {
                bC.enabled = false;
            }
            if(ps != null)
            {
                ps.Play();
            }
            inMotion = true;
        }

        /// <summary>
        /// The marked flag is only set when an Animator exists, so a cell without one is never
        /// marked and stays a candidate in GetClosestAvailableSquare.
        /// </summary>
        internal void Mark()
        {
            if(anim != null)
            {
                anim.Play("Mark");
                BallPerson.WhiteBall1.PlaySound("MELTING_WAX_MARK_CELL");
                marked = true;
            }            
        }
        internal void UnMark()
        {
            if (anim != null)
            {
                anim.Play("Default");
                marked = false;
            }
        }
    }
}
