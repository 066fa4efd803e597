/*
 * Keeps every puck in a shared static list and, each frame, caps its speed, pulls it back onto the
 * table, checks for a goal and predicts which goal it is heading toward. When the puck passes the
 * goal line inside the goal mouth, it marks itself dead and a coroutine reports the score to the
 * static notifications listener in three timed steps. The static lookup methods read each puck's
 * heading and position to find the nearest puck, or the nearest one heading for a given goal.
 * Collisions only pick impact sounds. notifications must be assigned before any puck scores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirHockeyPuck : MonoBehaviour
{
	private int pukSyncNetIndex;

	private bool updateStateMsgRecvd;

	/// <summary>
	/// Z of the first goal line; the second goal sits at -goalZ. Only the heading prediction uses
	/// it, while the scoring check in Update uses 95.
	/// </summary>
	public static float goalZ = 90f;

	/// <summary>
	/// Set to 1 when the projected path crosses the +goalZ mouth, 2 for the -goalZ mouth, and -1
	/// otherwise or when the puck moves slowly.
	/// </summary>
	private int headingForThisGoal;

	[HideInInspector]
	public int inThisSide;

	[HideInInspector]
	public Rigidbody rb;

	private Vector3 position;

	private float goalHalfWidth;

	[HideInInspector]
	public Vector3 goalCollisionGuess;

	[HideInInspector]
	public float distanceToGoalSqr;

	public static List<AirHockeyPuck> pucks;

	public static AirHockeyPuck.AirHockeyNotifications notifications;

	[HideInInspector]
	public float timeSinceServed;

	[HideInInspector]
	public bool dead;

	private AudioSource audioSource;

	private PukSyncMessage[] pukSyncNetMessages = new PukSyncMessage[5];

	private Rugs.XNet.Utility.MessageBuffer<PukSyncMessage> pukSyncMsgBuffer = new Rugs.XNet.Utility.MessageBuffer<PukSyncMessage>(5);

	private int pukLastSeq = -1;

	private ushort netObjectId = 65535;

	private float goalWidth = 40f;

	private float maxSpeed = 400f;

	public AirHockeyPuck()
	{
	}

	private void Awake()
	{
		// The first puck creates the list and OnDestroy sets it to null when the last puck leaves,
		// so readers must check for null.
		if (AirHockeyPuck.pucks == null)
		{
			AirHockeyPuck.pucks = new List<AirHockeyPuck>();
		}
		AirHockeyPuck.pucks.Add(this);
		this.dead = false;
		this.goalHalfWidth = this.goalWidth / 2f;
		this.rb = base.GetComponent<Rigidbody>();
		this.headingForThisGoal = -1;
		this.goalCollisionGuess = Vector3.zero;
		for (int i = 0; i < this.pukSyncNetMessages.Length; i++)
		{
			this.pukSyncNetMessages[i] = new PukSyncMessage();
		}
	}

	private void Start()
	{
		this.audioSource = base.gameObject.AddComponent<AudioSource>();
	}

	private void OnDestroy()
	{
		if (this.netObjectId != 65535)
		{
			this.netObjectId = 65535;
		}
		List<AirHockeyPuck> airHockeyPucks = AirHockeyPuck.pucks;
		airHockeyPucks.Remove(this);
		if (airHockeyPucks.Count == 0)
		{
			AirHockeyPuck.pucks = null;
		}
	}

	private IEnumerator NotifyPuckPotted()
	{
		// Setting dead first makes Update stop before the goal test, so no second coroutine
		// starts. The listener gets ScoredStart, then Scored 0.25 s later, then PuckDead 1 s after
		// that.
		this.dead = true;
		AirHockeyPuck.notifications.AirHockeyPuck_NotifyScoredStart(this.inThisSide);
		yield return new WaitForSeconds(0.25f);
		AirHockeyPuck.notifications.AirHockeyPuck_NotifyScored(this.inThisSide);
		yield return new WaitForSeconds(1f);
		AirHockeyPuck.notifications.AirHockeyPuck_NotifyPuckDead(this);
	}

	private void Update()
	{
		if (this.dead)
		{
			this.rb.velocity = Vector3.zero;
			this.timeSinceServed = 0f;
			return;
		}
		this.position = base.transform.position;
		// Goal test: the puck is past |z| 95 and |x| is under goalHalfWidth, which is 20 for the
		// 40-wide goal.
		if (Mathf.Abs(this.position.z) > 95f && Mathf.Abs(this.position.x) < this.goalHalfWidth)
		{
			this.rb.velocity = Vector3.zero;
			base.StartCoroutine(this.NotifyPuckPotted());
			return;
		}
		// The table clamp is skipped only during the first second after a serve while z stays
		// within 0.3 of zero.
		if (this.timeSinceServed > 1f || !Rugs.RugsUtilities.FastApproximately(this.position.z, 0f, 0.3f))
		{
			if (!TableManager.instance.IsOverTablePoly(this.position, true))
			{
				float height = this.position.y;
				// Snaps the puck to the nearest table point but keeps its current height.
				this.position = TableManager.instance.GetNearestPointOnTable(this.position, true, -5.1f) + (Vector3.up * height);
				base.transform.position = this.position;
			}
		}
		this.inThisSide = (this.position.z > 0f ? 1 : 2);
		float intersectX = 0f;
		float intersectZ = 0f;
		float intersectT = 0f;
		// For example, a velocity of (300, 0, 400) has magnitude 500 and is scaled to (240, 0,
		// 320).
		if (this.rb.velocity.sqrMagnitude > this.maxSpeed * this.maxSpeed)
		{
			this.rb.velocity = this.rb.velocity.normalized * this.maxSpeed;
		}
		// 300 is a squared speed of about 17.3 units/s. The segment covers 10 seconds of travel
		// and is tested against each goal line from x -20 to 20. The +goalZ goal is checked first,
		// so it wins if both lines are crossed.
		if (this.rb.velocity.sqrMagnitude > 300f)
		{
			bool lineIntersection = Rugs.RugsUtilities.get_line_intersection(-this.goalHalfWidth, AirHockeyPuck.goalZ, this.goalHalfWidth, AirHockeyPuck.goalZ, this.position.x, this.position.z, this.position.x + this.rb.velocity.x * 10f, base.transform.position.z + this.rb.velocity.z * 10f, ref intersectX, ref intersectZ, ref intersectT);
			if (lineIntersection)
			{
				this.headingForThisGoal = 1;
			}
			else
			{
				lineIntersection = Rugs.RugsUtilities.get_line_intersection(-this.goalHalfWidth, -AirHockeyPuck.goalZ, this.goalHalfWidth, -AirHockeyPuck.goalZ, this.position.x, this.position.z, this.position.x + this.rb.velocity.x * 10f, base.transform.position.z + this.rb.velocity.z * 10f, ref intersectX, ref intersectZ, ref intersectT);
				if (lineIntersection)
				{
					this.headingForThisGoal = 2;
				}
				else
				{
					this.headingForThisGoal = -1;
				}
			}
			// The y component is never written here and stays at the 0 set in Awake.
			this.goalCollisionGuess.x = intersectX;
			this.goalCollisionGuess.z = intersectZ;
		}
		else
		{
			this.headingForThisGoal = -1;
		}
		if (this.headingForThisGoal == -1)
		{
			this.distanceToGoalSqr = -1f;
		}
		else
		{
			this.distanceToGoalSqr = Rugs.RugsUtilities.Vector3XZSqrDistance(this.position, this.goalCollisionGuess);
		}
		// A long frame hitch adds at most 0.1 s.
		if (Time.deltaTime >= 0.1f)
		{
			this.timeSinceServed += 0.1f;
		}
		else
		{
			this.timeSinceServed += Time.deltaTime;
		}
		// Only the online host reports a puck dead, and only once it is at least 2 s past its
		// serve and off the table.
		if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost() && this.timeSinceServed >= 2f && !TableManager.instance.IsOverTablePoly(this.rb.position, true))
		{
			AirHockeyPuck.notifications.AirHockeyPuck_NotifyPuckDead(this);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.CompareTag("Cushion"))
		{
			// 10000 is a squared relative speed of 100 units/s. It splits soft from hard cushion
			// sounds, and player hits below it make no sound.
			if (collision.relativeVelocity.sqrMagnitude <= 10000f)
			{
				Rugs.SFXController.Play("AIR_HOCKEY_PUCK_PONK_SLOW", this.audioSource, -1f, -1f, false);
			}
			else
			{
				Rugs.SFXController.Play("AIR_HOCKEY_PUCK_PONK_HARD", this.audioSource, -1f, -1f, false);
			}
		}
		else if (collision.gameObject.CompareTag("Sphere") && collision.relativeVelocity.sqrMagnitude > 10000f)
		{
			Rugs.SFXController.Play("AIR_HOCKEY_PUCK_PONK_PLAYER", this.audioSource, -1f, -1f, false);
		}
	}

	/// <summary>
	/// Returns the puck heading for goalIndex (1 or 2) that is nearest to pos by squared XZ
	/// distance. It returns null if there is no list or no puck matches, and pucks beyond about
	/// 3162 units are never picked.
	/// </summary>
	public static AirHockeyPuck GetClosestOnTargetPuck(int goalIndex, Vector3 pos)
	{
		float closestDistance = 10000000f;
		AirHockeyPuck puck = null;
		AirHockeyPuck closestPuck = null;
		if (AirHockeyPuck.pucks == null)
		{
			Debug.Log("No pucks");
			return null;
		}
		for (int i = 0; i < AirHockeyPuck.pucks.Count; i++)
		{
			if (AirHockeyPuck.pucks[i].headingForThisGoal == goalIndex)
			{
				puck = AirHockeyPuck.pucks[i];
				float distance = Rugs.RugsUtilities.Vector3XZSqrDistance(pos, puck.transform.position);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestPuck = puck;
				}
			}
		}
		return closestPuck;
	}

	/// <summary>
	/// Works like GetClosestOnTargetPuck without the heading filter.
	/// </summary>
	public static AirHockeyPuck GetClosestPuck(Vector3 pos)
	{
		float closestDistance = 10000000f;
		AirHockeyPuck puck = null;
		AirHockeyPuck closestPuck = null;
		if (AirHockeyPuck.pucks == null)
		{
			Debug.Log("No pucks");
			return null;
		}
		for (int i = 0; i < AirHockeyPuck.pucks.Count; i++)
		{
			puck = AirHockeyPuck.pucks[i];
			float distance = Rugs.RugsUtilities.Vector3XZSqrDistance(pos, puck.transform.position);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestPuck = puck;
			}
		}
		return closestPuck;
	}

	/// <summary>
	/// The listener stored in notifications gets these calls from NotifyPuckPotted and, on the
	/// host, from Update.
	/// </summary>
	public interface AirHockeyNotifications
	{
		void AirHockeyPuck_NotifyScored(int inThisSide);

		void AirHockeyPuck_NotifyScoredStart(int inThisSide);

		void AirHockeyPuck_NotifyPuckDead(AirHockeyPuck ahp);
	}
}
