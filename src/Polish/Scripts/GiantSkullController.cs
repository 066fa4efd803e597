/*
 * Runs a breakable skull. Fast hits from a rolling player ball move its damage animation forward,
 * and the last hit kills it. Death disables the collider, cuts a hole at holePosition and starts a
 * coroutine that releases each skull ball in turn with a jump in a random flat direction.
 */
using UnityEngine;
using System.Collections;

public class GiantSkullController : MonoBehaviour {

	public BallPerson[] SkullBalls;
	public float MinDamageSpeed = 10.0f;
	public float SkullBallJumpDistance = 10.0f;
	public float SkullBallReleaseInterval = 1.0f;

	Animator animator;
	float animLength;
	public Collider collider;
	float damage;
	GiantSkullStates state = GiantSkullStates.Idle;
	BallBehaviourArcheologist archeologist;
	public Vector3 holePosition;

	public GiantSkullStates State
	{
		get { return state; }
	}

	AudioSource audioSource;
	void Awake () 
	{
		audioSource = gameObject.AddComponent<AudioSource>();

		animator = GetComponent<Animator> ();
		AnimatorClipInfo[] clipInfos = animator.GetCurrentAnimatorClipInfo (0);
		// Length in seconds of the clip playing at Awake. It also sets how many hits kill the
		// skull.
		animLength = clipInfos [0].clip.length;

		// BallPerson.BlackBall and its archeologist behaviour must already exist when Awake runs.
		archeologist = BallPerson.BlackBall.GetBehaviourByType<BallBehaviourArcheologist> ();
	}

	void OnCollisionEnter (Collision collision)
	{
		var ball = BallPersonHelpers.GetBallPersonFromCollision (collision);
		if (ball != null && ball.playerControlled && !ball.isStanding ()) {			
			if (ball.rb.velocity.magnitude > MinDamageSpeed) {
				DamageSkull ();
			}
		}
	}

	void DamageSkull()
	{
		// damage the skull (wake up and play an animation)
		// put ball behaviour archeo at idle, wake him up
		archeologist.WakeUp();

		// Damage the skull
		damage++;
		CameraManager.instance.ApplyScreenShake(1);
		// Each hit moves the Damage clip to damage/animLength. With animLength 2.5, hits 1 and 2
		// play at 0.4 and 0.8, and hit 3 kills.
		if (damage < animLength) {
			animator.Play (
				"Damage",
				       0,
				       damage / animLength);
			Rugs.SFXController.Play ("ARCHEOLOGY_SKULL_HIT", audioSource);
			BallPerson.BlackBall.playFaceAnimation ("ScreamShort");
			BallPerson.BlackBall.TriggerAudio (BallAudioManager.AudioEventType.BallPotted);
		}
		else {
			//kill the skull
			BallPerson.BlackBall.playFaceAnimation ("ScreamShort");
			BallPerson.BlackBall.TriggerAudio (BallAudioManager.AudioEventType.BallPotted);
			Die ();
		}
	}

	void Die()
	{
		// The state check means later calls do nothing.
		if (state != GiantSkullStates.Dead) {
			state = GiantSkullStates.Dead;

			animator.Play ("Die");
			collider.gameObject.SetActive (false);
			TableManager.instance.MakeHoleHere (holePosition, 10, false, false, -1f);
			Rugs.SFXController.Play ("ARCHEOLOGY_SKULL_SMASH", audioSource);

			// Release skulls, they jump off in random directions
			StartCoroutine (ReleaseSkullBalls ());
		}
	}

	IEnumerator ReleaseSkullBalls()
	{
		for (int s = 0; s < SkullBalls.Length; s++) {
			// The wait comes before each release, so the first skull appears one interval after
			// death.
			yield return new WaitForSeconds (SkullBallReleaseInterval);
			var skull = SkullBalls [s];
			skull.gameObject.SetActive (true);
			var target = Random.onUnitSphere;
			target.y = 0;
			target.Normalize ();
			target *= SkullBallJumpDistance;
			target += skull.GetPosition ();
			// The skull ignores pockets until the action chain ends by calling
			// EnableHolePhysicsAgain.
			skull.ignorePockets = true;

			skull.ballActions.Freeze (skull).Wait (0.01f).UnFreeze (skull).JumpTo (skull, target, 1.5f, true).CallFunction (skull, EnableHolePhysicsAgain);
			Rugs.SFXController.Play ("CEMETRY_GRAVE_SKELETON_SPAWN", audioSource);
		}
	}

	void EnableHolePhysicsAgain(BallPerson bp)
	{
		bp.ignorePockets = false;
	}
}
