/*
 * Turns the travel of a tracked ball into sawing progress on a tree. Start pins the chained ball
 * person to that ball and anchors the child hinge at the tree's position, at the ball's height.
 * FixedUpdate adds each step's travel to distanceSawed, scrubs the chop animation by it and drives
 * a looping saw sound. Past 1, Completed fells the tree, and OnTreeToppled hands the trunk to
 * physics.
 */
using UnityEngine;
using Rugs;

public class DeforistationTree : MonoBehaviour 
{
	private Rigidbody ballPersonRB;
	private Vector3 lastBallPersonPosition;
	private Vector3 tv;
	private float distanceSawed;
	public BallPerson chainedBallPerson;
	public Transform trackedBall;
	private ParticleSystem ps;
	public string fallAnimName;
	private bool fallen;
	private Animator anim;
	public Rigidbody treeTrunkRigidBody;
	private HingeJoint hingeJoint;
	private AudioSource audioSource;
	private AudioSource sawingAudioSource;
	private bool startedAudio;
	private float easedVolume;
	public float sawPowerMultiplier = 0.2f;
	
	void Start () 
	{
		anim = GetComponent<Animator>();
		
		if(chainedBallPerson != null)
		{
			chainedBallPerson.SetPinToTransform(trackedBall, Vector3.zero);
			chainedBallPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);

			tv = transform.position;
			tv.y = trackedBall.position.y;
			hingeJoint = GetComponentInChildren<HingeJoint>();
			hingeJoint.connectedAnchor = tv;
		}
		
		ps = GetComponentInChildren<ParticleSystem>();
		
		lastBallPersonPosition = trackedBall.position;
		// Starting below zero hides the first 0.03 of progress. At the default multiplier each
		// unit of travel adds 0.002, so about 515 units are needed to pass 1.
		distanceSawed = -0.03f;

		audioSource = gameObject.AddComponent<AudioSource>();
		sawingAudioSource = gameObject.AddComponent<AudioSource>();
		sawingAudioSource.volume = 0;
		sawingAudioSource.loop = true;
		audioSource.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
		sawingAudioSource.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
	}
	
	void Completed()
	{
		fallen = true;
		
		SFXController.Play("SAW_KNOCKED_TREE_OVER", audioSource);
		sawingAudioSource.Stop();

		anim.Play(fallAnimName);
		
		chainedBallPerson.MoveToLayer(KEY.LAYER_BALL);
		chainedBallPerson.RemovePin();
		
		trackedBall.gameObject.SetActive(false);
	}
	
	public void OnTreeToppled()
	{
		anim.enabled = false;
		treeTrunkRigidBody.isKinematic = false;
		ps.Stop();
	}

	void FixedUpdate () 
	{
		if(fallen) return;
		
		tv = lastBallPersonPosition - trackedBall.position;
		lastBallPersonPosition = trackedBall.position;

		float amountMoved = 0;
		
		// A step moving 0.1 units or less counts as idle and stops the chips.
		if(tv.sqrMagnitude > 0.01f)
		{
			amountMoved = tv.magnitude;
			distanceSawed += amountMoved * 0.01f * sawPowerMultiplier;
			
			if(distanceSawed > 1)
			{
				Completed();
			}
			else
			{
				ps.Play();
				anim.Play("DeforestTreeChop", 0, Mathf.Max(0, distanceSawed));
			}
		}
		else
		{
			ps.Stop();
		}

		float targetVolume = Mathf.Min(1, Mathf.Min(1, amountMoved * 10));

		// With a target of 1, the 0.92 damping makes this settle near 0.53, not 1.
		easedVolume = Mathf.Lerp(easedVolume, targetVolume, 0.1f) * 0.92f;

		// Fires once as the volume crosses below 0.1, compared with the volume set on the previous
		// step.
		if (easedVolume < 0.1f && sawingAudioSource.volume > 0.1f)
		{
			SFXController.Play("SAWING_AT_TREE_STOP", audioSource);
		}

		if (!startedAudio && easedVolume >0.01f)
		 {
			startedAudio = true;

			SFXController.Play("SAWING_AT_TREE_LOOP", sawingAudioSource, 
				0, -1, true);
		} 
		else if (startedAudio)
		{
			sawingAudioSource.pitch = 0.8f + amountMoved * 0.2f;
			sawingAudioSource.volume = easedVolume;
		}
	}
}
