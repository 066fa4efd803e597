/*
 * Runs a zombie-level rule where the player can fire only while holding cue pieces collected from
 * the table. The white ball picks pieces up into a bag, and each FixedUpdate floats the bagged
 * pieces in a row above it. While the player aims, pieces move from the bag into use and follow
 * children of cueBitsContainer, which tracks the player's cue. After a shot is counted, the in-use
 * pieces are flung back onto the table as physics bodies; an aim that ends without a shot returns
 * them to the bag. Empty cue slots flash red, and pieces that fall off the table or stall high up
 * are recovered.
 */
using Rugs;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ZombieLevelController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; a later instance's Awake overwrites it.
	/// </summary>
	public static ZombieLevelController instance = null;
	void Awake(){
		instance = this;
	}
	void OnDestroy(){instance = null;}

	GameObject[] escapeAreas;

	CuePiece[] cuePieces;

	MeshRenderer[] CueTrackingMeshRenderers;

	/// <summary>
	/// The number of pieces needed to fire. cueBitsContainer must have at least this many children,
	/// since the slot transforms and tracking renderers are indexed up to it.
	/// </summary>
	int piecesPerCue = 1;
	/// <summary>
	/// A piece is in at most one of these lists: AddCueToBag rejects pieces found in either, and
	/// pieces only move between them by transfer.
	/// </summary>
	List<CuePiece> cuePiecesInBag;
	List<CuePiece> cuePiecesInUse;

	Transform playerCueTran;

	public Transform cueBitsContainer;
	List<Rigidbody> cueBits;
	List<Rigidbody> cueBitsInUse;

	/// <summary>
	/// Scratch vector reused for the bag layout on each FixedUpdate.
	/// </summary>
	Vector3 tv;

	/// <summary>
	/// Wraps one collectible piece with the three scales it switches between and a child trigger
	/// used for pickup.
	/// </summary>
	class CuePiece
	{
		public Rigidbody rb;
		public CapsuleCollider newTriggerCollider;
		public GameObject newTriggerGo;

		//CuePiece current states (these are built on setup)
		Vector3 inUseScale;
		Vector3 stashedScale;
		Vector3 onFloorScale;

		public bool inUse;

		public void SetupGameObject (GameObject gO)
		{
			rb = gO.GetComponent<Rigidbody>();
			inUseScale = gO.transform.localScale;
			gO.layer = KEY.LAYER_IGNORE_BALL;
			//------ stashed
			stashedScale = inUseScale * 0.2f;
			//------ floor
			onFloorScale = inUseScale * 0.45f;
			// Pieces start on the table at floor scale; the original scale is reached only while
			// in use.
			rb.transform.localScale = onFloorScale;

			newTriggerGo = new GameObject("capsuleTrigger");
			newTriggerGo.transform.SetParent (gO.transform,false);
			newTriggerGo.transform.localPosition = Vector3.zero;
			newTriggerGo.tag = "CuePiece";
			newTriggerGo.layer = KEY.LAYER_IGNORE_RAYCAST;
			newTriggerCollider = newTriggerGo.AddComponent<CapsuleCollider>();
			newTriggerCollider.isTrigger = true;
			newTriggerCollider.radius = 0.5f;
			newTriggerCollider.height = 12;
			// With direction 0 the capsule lies along local X. Centred at 5 with height 12, it
			// spans x -1 to 11 before the piece's scale applies.
			newTriggerCollider.center = Vector3.right * 5;
			newTriggerCollider.direction = 0;
		}

		/// <summary>
		/// multiplier is the lerp fraction: 1 snaps to the target, and 0.4 covers 40% of the
		/// remaining gap per call. Scale heads for full size while inUse and for the stashed size
		/// otherwise.
		/// </summary>
		public void Update(Vector3 targetPosition, Vector3 targetRotation, float multiplier)
		{
			rb.transform.position = Vector3.Lerp(rb.transform.position, targetPosition, multiplier);
			rb.transform.localEulerAngles = targetRotation;
			rb.transform.localScale = Vector3.Lerp(rb.transform.localScale, inUse? inUseScale : stashedScale, multiplier);
		}

		public void Use()
		{
			// Hands the piece back to physics at floor scale. It is thrown upward with 5000 to
			// 6500, given a random horizontal push of up to 5000 per axis plus 0.3 of the white
			// ball's velocity, and set spinning at random.
			inUse = false;
			rb.isKinematic = false;

			rb.transform.localScale = onFloorScale;

			rb.AddForce(BallPerson.WhiteBall1.rb.velocity * 0.3f + Vector3.up * UnityEngine.Random.Range(5000f, 6500f) );
			rb.AddForce(UnityEngine.Random.Range(-5000f, 5000f), 0  , UnityEngine.Random.Range(-5000f, 5000f) );
			rb.AddTorque(UnityEngine.Random.Range(-1000f, 1000f), UnityEngine.Random.Range(-1000f, 1000f) , UnityEngine.Random.Range(-1000f, 1000f));
		}
	}

	Color warningColor = Color.red;

	void Start()
	{
		//find the checkpoint(s)
		escapeAreas = GameObject.FindGameObjectsWithTag("Exit");

		// The first child of the cue is the transform that the in-use pieces follow.
		playerCueTran = WhiteBallController.P1.cueObj.transform.GetChild(0);

		cueBits = new List<Rigidbody>();
		cueBitsInUse = new List<Rigidbody>();
		cuePiecesInBag = new List<CuePiece>();
		cuePiecesInUse = new List<CuePiece>();

		for (int i = 0; i < cueBitsContainer.childCount; i++)
		{
			cueBits.Add(cueBitsContainer.GetChild(i).GetComponent<Rigidbody>());
			cueBitsInUse.Add(cueBitsContainer.GetChild(i).GetComponent<Rigidbody>());
		}


		// Pickup goes through the white ball's trigger events, so its contact with a piece's
		// capsule trigger reaches OnTriggerEnter here.
		BallPerson.WhiteBall1.OnDelegateTriggerEnter += OnTriggerEnter;

		//Set up the cue pieces
		var cueObjs = GameObject.FindGameObjectsWithTag("CuePiece");
		cuePieces = new CuePiece[cueObjs.Length];
		for (int i = 0; i < cuePieces.Length; i++) 
		{
			CuePiece cP = new CuePiece();
			cP.SetupGameObject(cueObjs[i]);
			cuePieces[i] = cP;
		}

		CueTrackingMeshRenderers = new MeshRenderer[cueBitsContainer.childCount];
		for (int i = 0; i < cueBitsContainer.childCount; i++)
		{
			CueTrackingMeshRenderers[i] = cueBitsContainer.GetChild(i).GetComponent<MeshRenderer>();
		}

		aiming = false;


		BallPerson.BlackBall.rb.gameObject.layer = KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM;
		BallPerson.WhiteBall1.rb.gameObject.layer = KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM;

        LevelController.instance.OnBallEvent += Instance_OnBallEvent;
    }

    private void Instance_OnBallEvent(BallEventType ballEvent, BallPerson bp)
    {
        switch(ballEvent)
        {
            case BallEventType.Pot:
                
                if(bp.ballPersonType == BallPerson.BallPersonType.Red && // Player has potted a red
                   bp.HasBehaviour(typeof(BallBehaviourZombie)) && // And it is a zombie
                   BallBehaviourZombie.zombies != null && 
                   BallBehaviourZombie.zombies.Count == 1 &&  // And there is only one zombie left 
                   BallBehaviourZombie.BiteCount == 0 ) // And the player did not get bitten
                { 
                    PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.STOP_INFECTION);
                }
                break;
        }
    }

	public void AddCueToBag(GameObject Go)
	{
		Rigidbody rb = Go.GetComponent<Rigidbody>();
		if (rb != null)
		{
			AddCueToBag(rb);
		}
	}

	public void AddCueToBag(Rigidbody rb)
	{
		// A piece is collected only while the white ball is standing; otherwise it is knocked
		// upward and stays in play.
		if(!BallPerson.WhiteBall1.isStanding())
		{
			rb.AddForce(Vector3.up * 1350);
			return;
		}

		for (int i = 0; i < cuePieces.Length; i++) 
		{
			if(cuePieces[i].rb == rb)
			{
				// Pieces already bagged or in use are ignored. The loop stops at the first match,
				// and a rigidbody that matches no piece does nothing.
				if ( !cuePiecesInBag.Contains(cuePieces[i]) && 
					 !cuePiecesInUse.Contains(cuePieces[i])) 
				{
					// Once kinematic, a bagged piece is moved only by CuePiece.Update, not by
					// physics.
					rb.isKinematic = true;
					rb.gameObject.layer = KEY.LAYER_IGNORE_BALL;
					cuePiecesInBag.Add(cuePieces[i]);
					BallPerson.WhiteBall1.PlaySound("ZOMBIE1_PICKUP_CUE");

					// The vibration fires only when the held total reaches exactly 3.
					if(cuePiecesInBag.Count + cuePiecesInUse.Count == 3)
					{
						WhiteBallController.P1.Vibrate(0.02f, 0.75f, 0.3f, 0.96f);
					}
				}
				break;
			}
		}
	}

	public void OnTriggerEnter (Collider other)
	{
		if (other.gameObject.CompareTag("CuePiece")) 
		{
			// The trigger is the capsule child, so its parent is the piece that carries the
			// rigidbody.
			AddCueToBag(other.transform.parent.gameObject);
		}
	}

	public void OnCollisionEnter (Collision col)
	{
		if (col.gameObject.CompareTag("CuePiece")) 
		{
			AddCueToBag(col.gameObject);
		}
	}

	public void OnCollisionExit (Collision col)
	{
	}

	void FixedUpdate()
	{
		// Firing is blocked while the bag and the cue together hold fewer than piecesPerCue
		// pieces.
		WhiteBallController.P1.disableFire = (cuePiecesInBag.Count + cuePiecesInUse.Count) < piecesPerCue;

		if(WhiteBallController.P1.aiming)
		{
			StartAim();
			// This is cleared while aiming, so that after a shot the release waits one more step.
			destroyNextFrame = false;
			TrackPlayerCue (playerCueTran, 1);
		}
		else
		{
			// When ShotsTaken changes, the first step only tracks the cue and sets
			// destroyNextFrame. The next step tracks again, records the count and releases the
			// pieces. After that the counts match, and EndAimWithoutShot just resets aiming.
			if(shotsTaken != WhiteBallController.P1.ShotsTaken)
			{
				TrackPlayerCue (playerCueTran, 1);
				if(destroyNextFrame)
				{
					//shot is taken and now can pickup the cue from wherever the player we be
					shotsTaken = WhiteBallController.P1.ShotsTaken;
					UsePieces();
				}
				destroyNextFrame = true;
			}
			else
			{
				EndAimWithoutShot();
			}
		}

		// Each bag piece i is laid out from offset+i, so three pieces use -1.5, -0.5 and 0.5,
		// centred on zero. That value goes with 2.5 and the white ball's facing angle in radians;
		// the result is raised to y 6 and eased 40% of the way each step.
		float offset = -cuePiecesInBag.Count/2f;

		for (int i = cuePiecesInBag.Count - 1; i >= 0 ; i--)
		{
			tv = Vector3.zero;
			PridedexUtils.GetProjectedPoint2D(offset + i, 2.5f, BallPerson.WhiteBall1.facingAngle * Mathf.Deg2Rad, ref tv);
			tv.y = 6;
			cuePiecesInBag[i].Update(tv + BallPerson.WhiteBall1.GetPosition() , Vector3.back * 90 , 0.4f);
		}

		CheckForCuePiecesThatAreOffTheTable();

		//flash warning colour on cue track
		warningColor.a = 0.5f + Mathf.Sin(Time.timeSinceLevelLoad * 10) * 0.3f;
		// The alpha set above ranges from 0.2 to 0.8; only the renderers left enabled by
		// TrackPlayerCue show it.
		for (int i = 0; i < CueTrackingMeshRenderers.Length; i++)
		{
			CueTrackingMeshRenderers[i].material.color = warningColor;
		}

	}


	void CheckForCuePiecesThatAreOffTheTable()
	{
		for (int i = 0; i < cuePieces.Length; i++)
		{
			CuePiece cP = cuePieces[i];

			//if it is off the table (or whithin y-axis value)
			if(cP.rb.transform.position.y < -10)
			{
				// Pieces that fell below y -10 are put back at a random table point and stopped.
				cP.rb.transform.position = TableManager.instance.GetRandomPointOnTable(30);
				cP.rb.velocity = Vector3.zero;
			}
			else
			{
				if(cP.rb.IsSleeping())
				{
					// A piece that has come to rest above y 10 gets a random upward kick and spin
					// to set it moving again.
					if(cP.rb.transform.position.y > 10)
					{
						cP.rb.AddForce(UnityEngine.Random.Range(-3000f, 3000f), 3000, UnityEngine.Random.Range(-3000f, 3000f));
						cP.rb.AddTorque(UnityEngine.Random.Range(-1000f, 1000f), UnityEngine.Random.Range(-1000f, 1000f), UnityEngine.Random.Range(-1000f, 1000f));
					}
				}
			}
		}
	}

	bool aiming;
	void StartAim()
	{
		if (cuePiecesInUse.Count >= piecesPerCue)
		{
			return;
		}		

		// Only as many pieces as are missing and available are moved, taken from the end of the
		// bag. For example, needing 1 with 3 bagged moves the last one.
		int movePieces = Math.Min(piecesPerCue - cuePiecesInUse.Count, cuePiecesInBag.Count);

		if (cuePiecesInBag.Count > 0)
		{

			for (int ii = 1; ii <= movePieces; ii++)
			{
				CuePiece cP = cuePiecesInBag [ cuePiecesInBag.Count - ii];
				cP.inUse = true;

				cuePiecesInUse.Add(cP);			
			}
			cuePiecesInBag.RemoveRange (cuePiecesInBag.Count - movePieces, movePieces);
		}

		if(cuePiecesInUse.Count < piecesPerCue)
		{
			// The warning fires when aiming starts or when pieces were just moved, not on every
			// step of a short-handed aim.
			if(movePieces > 0 || !aiming)
			{
				// Both counts are ints and the count here is below piecesPerCue, so the quotient
				// is 0 and the vibration is (0.4, 0.1, 0.5, 0.5).
				float moveDirMultiplier = (0.8f - cuePiecesInUse.Count / piecesPerCue);
				float otherMulti = 1 - moveDirMultiplier;
				WhiteBallController.P1.Vibrate(moveDirMultiplier *0.5f, otherMulti*0.5f, 0.5f, 0.5f);
				BallPerson.WhiteBall1.PlaySound("ZOMBIE1_NO_CUES_LEFT");
			}
		}

		aiming = true;
	}

	void EndAimWithoutShot()
	{
		// Runs once per aim, since aiming is cleared here and is set again only by StartAim.
		if (!aiming)
		{
			return;
		}

		aiming = false;

		for (int ii = 0; ii < piecesPerCue; ii++)
		{
			CueTrackingMeshRenderers[ii].enabled = false;
		}

		if (cuePiecesInUse.Count == 0)
		{
			return;
		}

		if (cuePiecesInUse.Count > 0)
		{

			// Returned pieces drop inUse, so CuePiece.Update shrinks them to stashed size in the
			// bag row.
			for (int ii = 0; ii < cuePiecesInUse.Count; ii++)
			{
				CuePiece cP = cuePiecesInUse [ii];
				cP.inUse = false;
			}

			cuePiecesInBag.AddRange (cuePiecesInUse);

			cuePiecesInUse.Clear();
		}
	}

	int shotsTaken;
	bool destroyNextFrame;

	public void UsePieces(bool includeBag = false)
	{
		for (int i = 0; i < piecesPerCue; i++)
		{
			CueTrackingMeshRenderers[i].enabled = false;
		}

		// In-use pieces are always released, but the bag is emptied only with includeBag. The
		// warning sound plays whenever the bag ends up empty.
		for (int ii = cuePiecesInUse.Count - 1; ii >= 0; ii--)
		{
			cuePiecesInUse[ii].Use();
		}

		cuePiecesInUse.Clear();

		if (includeBag)
		{
			for (int ii = cuePiecesInBag.Count - 1; ii >= 0; ii--)
			{
				cuePiecesInBag[ii].Use();
			}

			cuePiecesInBag.Clear();
		}

		if (cuePiecesInBag.Count == 0)
		{
			BallPerson.WhiteBall1.PlaySound("ZOMBIE1_NO_CUE_WARNING");
		}
	}


	public void TrackPlayerCue(Transform mainCueTransform, float speed)
	{
		float dist = Rugs.RugsUtilities.Vector3XZSqrDistance(gameObject.transform.position, mainCueTransform.position);
		dist = Mathf.Sqrt(dist);

		// Speed 1 snaps the container onto the cue at five times its scale. Other speeds ease
		// toward the cue, raised by the XZ distance between this object and the cue.
		if (speed == 1)
		{
			dist = 0;
			cueBitsContainer.position = mainCueTransform.position + Vector3.up * dist ;
			cueBitsContainer.localScale = mainCueTransform.localScale * 5;
			cueBitsContainer.rotation = mainCueTransform.rotation;
		}
		else
		{
			cueBitsContainer.position = Vector3.Lerp(cueBitsContainer.position, mainCueTransform.position + Vector3.up * dist, speed);
			cueBitsContainer.localScale = Vector3.Lerp(cueBitsContainer.localScale, mainCueTransform.localScale * 5, speed);
			cueBitsContainer.rotation = Quaternion.Lerp(cueBitsContainer.rotation, mainCueTransform.rotation, speed);
		}
		// In-use piece ii fills slot piecesPerCue-1-ii, so slots fill from the last child
		// backwards. Filled slots hide their tracking renderer, and the rest are shown so they
		// flash as missing; with piecesPerCue 1 and no piece in use, slot 0 flashes.
		for (int ii = 0; ii < cuePiecesInUse.Count; ii++)
		{
			CuePiece cP = cuePiecesInUse[ii];
			Transform t = cueBitsContainer.GetChild(piecesPerCue - 1 - ii);
			cP.Update(t.position, t.eulerAngles, speed);
			CueTrackingMeshRenderers[piecesPerCue - 1 - ii].enabled = false;
		}

		for (int ii = cuePiecesInUse.Count; ii < piecesPerCue; ii++)
		{
			CueTrackingMeshRenderers[piecesPerCue - 1 - ii].enabled = true;
		}

	}
}
