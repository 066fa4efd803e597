/*
 * Drives one bonus-round ball from spawn until it is scored or lost, keeping two static counters,
 * BallsActive and BallsNotOnRail, in step. Setup gives the ball its colour, alpha and sprite, and
 * Start registers it in both counters. Under physics it is held still until the player enters the
 * smash area, then kept at a steady speed. Striking a non-wall bumper moves it onto that bumper's
 * rail, where it slides back to the rail's start. It then reports to BonusRoundController by
 * bumper type and destroys itself, as it also does after falling 50 units.
 */
using UnityEngine;

public class BonusRoundBall : MonoBehaviour 
{
    private Collider collider;
	private Rigidbody rb;
	private float velocitySqrMag;
	private RugsPoly rail;
	private float railPosition;
    private Vector3 newRailPos;
	private float maxVelocity = 165.0f;
	public Color ballColor;
	public bool alreadyUsed;
	public bool potted;
	public int ballIndex;
	public static int BallsActive;
	private float startY;
	private float easeOntoRail = 0.1f;
	private bool touchdown;
    private BonusEdgeBumper hitBumper;
    public static int BallsNotOnRail = 0;
    private Sprite sprite;
    private SpriteRenderer sr;
    private bool playerInSmashArea;
    private bool counted;
    private bool ended;

	// Use this for initialization
	void Start () 
	{
        touchdown = false;
        collider = GetComponent<Collider>();
		rb = GetComponent<Rigidbody>();
		velocitySqrMag = 0.0f;
        newRailPos = Vector3.zero;

        if (sr == null)
        {
            sr = GetComponentInChildren<SpriteRenderer>();
        }

        sr.sprite = sprite;
        sr.color = ballColor;

		if (!potted)
		{
			GetComponent<MeshRenderer>().enabled = false;
		}

		startY = transform.position.y;

		// Counted as off-rail until AddBallToRail runs; counted marks that OnDestroy must undo
		// both increments.
		BallsNotOnRail++;
		BallsActive++;
		counted = true;

	}

	void FixedUpdate () 
	{
		if (rail != null)
		{
			if (railPosition <= 0.0f)
			{
				Ended();
			}
			else
			{
				// easeOntoRail ramps from 0.1 to 1 over about 0.9 s, so the ball speeds up gently
				// and blends from where it was hit; at full ease a trip from position 1 to 0 takes
				// 1.25 s.
				if (easeOntoRail < 1.0f)
				{
					easeOntoRail += Time.deltaTime;
					if (easeOntoRail > 1.0f)
					{
						easeOntoRail = 1.0f;
					}
				}
				railPosition -= Time.deltaTime * 0.8f * easeOntoRail;
				RugsPoly.GetPointAtDistanceFromStart(rail.GetTotalLength() * railPosition, ref newRailPos, ref rail.positions, 0);
				newRailPos = rail.transform.TransformPoint(newRailPos);
				newRailPos.y += 3.0f;
				transform.position = Vector3.Lerp(transform.position, newRailPos, easeOntoRail );
			}
			// Returning here skips the fall check while the ball is on a rail.
			return;
		}
		else
		{
            // velocitySqrMag starts at 0, so the first step in the smash area just records the
            // current speed. Later steps restore that speed if the ball slows or passes
            // maxVelocity. For example, with 100 stored (speed 10) and a current square of 64,
            // velocity is rescaled to length 10.
            if (playerInSmashArea == false)
            {
                rb.velocity = Vector3.zero;
            }
            else if (rb.velocity.sqrMagnitude < velocitySqrMag || rb.velocity.sqrMagnitude > maxVelocity * maxVelocity)
            {
                rb.velocity = rb.velocity.normalized * Mathf.Sqrt(velocitySqrMag);
            }
            else
            {
                velocitySqrMag = Mathf.Min(rb.velocity.sqrMagnitude, maxVelocity * maxVelocity);
            }
		}

		if (startY - 50.0f > transform.position.y)
		{
			Ended();
		}
	}

    public void AddBallToRail(RugsPolyLine _rail)
	{
		if (rail == null)
		{
				BallsNotOnRail--;
			rail = _rail;
			// railPosition is a 0..1 fraction of the rail's length, found in the rail's local
			// space.
			railPosition = _rail.GetTravelPercentFromPosition(rail.transform.InverseTransformPoint(transform.position));

            RugsPoly.GetPointAtDistanceFromStart(rail.GetTotalLength() * railPosition, ref newRailPos, ref rail.positions, 0);
            newRailPos = rail.transform.TransformPoint(newRailPos);
            newRailPos.y += 3.0f;
		}
	}

    public void BallHitBumper(BonusEdgeBumper bumper)
    {
        AddBallToRail(bumper.edgeLine);
        gameObject.layer = KEY.LAYER_FLOOR_ONLY;
        rb.isKinematic = true;
    }

	void OnCollisionEnter(Collision collision)
    {
        if (hitBumper == null)
        {
            // hitBumper is set at most once per ball; a Wall bumper clears it so later collisions
            // are still checked.
            if (!collision.gameObject.CompareTag("Sphere") && !collision.gameObject.CompareTag("SkyDiveMat"))
            {
                hitBumper = collision.gameObject.GetComponentInParent<BonusEdgeBumper>();
                if (hitBumper != null && hitBumper.bumperType != BonusEdgeBumper.BonusBumperTypes.Wall)
                {
                    rb.velocity = -collision.relativeVelocity;
                    BallHitBumper(hitBumper);
                }
                else
                {
                    hitBumper = null;
                }
            }
        }
	}

	public void Ended()
	{
        // Guards against counting twice, since the rail end and the fall check can both call this.
        if (ended)
        {
            return;
        }
        ended = true;

        if (hitBumper != null)
        {
            if (hitBumper.bumperType == BonusEdgeBumper.BonusBumperTypes.Points)
            {
                BonusRoundController.instance.NotifyBallInGoodBin(ballColor, alreadyUsed, potted);
            }
            else if (hitBumper.bumperType == BonusEdgeBumper.BonusBumperTypes.Bin)
            {
                BonusRoundController.instance.NotifyBallInBadBin(ballColor, alreadyUsed, potted);
            }
        }

		// Decremented here, so OnDestroy sees ended and skips it.
		BallsActive--;
		Destroy(this.gameObject);
	}

    void OnDestroy()
    {
        // A ball destroyed before Start never incremented the counters.
        if (!counted)
        {
            return;
        }
        if (!ended)
        {
            BallsActive--;
        }
        // ReferenceEquals bypasses Unity's null override, so a destroyed rail still counts as
        // assigned.
        if (object.ReferenceEquals(rail, null))
        {
            BallsNotOnRail--;
        }
    }

    public void Setup(int i, Color color, bool _potted, bool _used, Sprite _sprite)
    {
        ballIndex = i;
        ballColor = color;
        potted = _potted;
        alreadyUsed = _used;
        sprite = _sprite;

        // Potted balls draw opaque and others half transparent; Start applies the colour and
        // sprite again.
        if (_potted)
        {
            ballColor.a = 1.0f;
        }
        else
        {
            ballColor.a = 0.5f;
        }

        if (sr == null)
        {
            sr = GetComponentInChildren<SpriteRenderer>();
        }

        sr.color = ballColor;
    }

    internal void NotifyPlayerInCrashArea()
    {
        playerInSmashArea = true;
    }

    internal void NotifyPlayerCrashed(GameObject player)
    {
        // Pushes the ball away from the player, with force 200 within a radius of 1000.
        rb.AddExplosionForce(200, player.transform.position, 1000);
        touchdown = true;
    }
}
