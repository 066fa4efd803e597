/*
 * Runs the pond interior. Each frame it pulls airborne ball people beyond x 600 toward pondInner,
 * spins the rotateThese transforms and wobbles the camera vortex and vignette. A sphere-tagged
 * collider entering the trigger without falling fast is sent back outside by TransferOutPond,
 * which places splashes. For the player, TransferOutPond also swaps back to the outside camera,
 * fades an overlay and stops the interior ambience.
 */
using UnityEngine;
using Rugs;

public class ForestPondLowerController : MonoBehaviour 
{
	public static ForestPondLowerController instance = null;

	float floorPositionY = -2.5f;

	public GameObject pondInner;

	public Camera outsideCam;
	public Camera insideCam;

	public VignetteController vignette;

	public Transform[] rotateThese;
	public Transform[] attractToThese;

    public GameObject splashResource;
    
	Vector3 tv = Vector3.zero;

	public UnityStandardAssets.ImageEffects.Vortex cameraVortextScript;
	public UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration cameraVignetteScript;

	public AudioSource audioSource;
	public AudioClip insideClip;

	public void WhiteBallEnteredPond()
	{
		SFXController.Play("POND_INSIDE_ATMOS", audioSource);
	}

	public void WhiteBallExited()
	{
		audioSource.Stop();
	}

	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
	}

	// Use this for initialization
	void Start () 
	{
		instance = this;
		tv = new Vector3();
	}

	private void OnDestroy()
	{
		instance = null;	
	}

	// Update is called once per frame
	void Update ()
	{
		int i = 0;
		for (; i < BallManager.Instance.ballPersonList.Count; ++i)
		{
			BallPerson bp = BallManager.Instance.ballPersonList[i];

			// Exclude the enclosed pond
			if(bp.rb.transform.position.x <= 600f) continue;

			// Only airborne balls above the floor, not rising at 1 or more, and over 2 seconds
			// into their state are pulled.
			if (bp.isStanding()) continue;
			if (bp.rb.transform.position.y <= floorPositionY) continue;
			if (bp.rb.velocity.y >= 1f) continue;
			if (bp.timeInBallPersonState <= 2f) continue;

			tv = bp.rb.transform.position;
			tv -= pondInner.transform.position;
			// A spring toward pondInner: a ball 10 units to its right gets a force of 20 to the
			// left.
			bp.rb.AddForce(tv * -2f);
		}

		i = 0;
		for(; i < rotateThese.Length; ++i)
		{
			Transform t = rotateThese[i];

			tv = t.eulerAngles;
			// Later entries spin faster: 60 degrees per second for the first, 70 for the second.
			tv.y += Time.deltaTime * (60f + i * 10f);
			t.eulerAngles = tv;
		}

		// The vortex swings by up to 36 degrees every 18 seconds or so, and the vignette stays
		// between 0.475 and 0.525.
		cameraVortextScript.angle = Mathf.Sin(Time.timeSinceLevelLoad * 0.35f) * 36f;
		cameraVignetteScript.intensity = 0.5f + Mathf.Sin(Time.timeSinceLevelLoad) * 0.025f;
	}

	public void OnTriggerEnter(Collider other)
	{
        if (!other.gameObject.CompareTag("Sphere")) return;

        BallPerson bp = other.gameObject.GetComponentInParent<BallPerson>();
        // Balls falling at 10 or faster stay inside.
        if (bp.rb.velocity.y > -10f)
        {
            TransferOutPond(bp);
        }
	}

	public void TransferOutPond(BallPerson ballPerson)
	{
		if (splashResource != null)
		{
			Instantiate(splashResource, ballPerson.rb.transform.position, Quaternion.identity);
		}

		GameObject g = null;

		// Keeps the ball's offset from pondInner as its new outside position, lifted to height 6.
		Vector3 tp = ballPerson.rb.transform.position - pondInner.transform.position;
		tp.y = 6f;
		ballPerson.rb.transform.position = tp;
		ballPerson.ignoreFocus = false;
		ballPerson.CameraFocusStart(false);
		ballPerson.rb.velocity *= 0.4f;

		if (ForestPondUpperController.instance.splashResource != null)
		{
			// The exit splash goes at half that offset, at the upper pond's height.
			tp *=0.5f;
			tp.y = ForestPondUpperController.instance.transform.position.y;
			g = (GameObject)Instantiate(ForestPondUpperController.instance.splashResource, tp, Quaternion.identity);
			AudioSource gAudioSource = g.GetComponent<AudioSource>();
			if(gAudioSource != null)
			{
				SFXController.Play("POND_BALL_EXIT_SPLASH", gAudioSource);
			}
		}

		// Camera and overlay changes apply only to the player.
		if(ballPerson.CompareTag("Player") == false) return;

		insideCam.enabled = false;
		outsideCam.enabled = true;
		CameraManager.instance.SetSoloTarget(null);
		CameraManager.instance.Reset();

		vignette.SetFullScreenOverlayColor(new Color(127f/255f, 190f/255f, 1f));
        vignette.TweenToFullScreenOverlayColor(Color.clear, 2, 0);

		// Stops the ambience that WhiteBallEnteredPond starts.
		WhiteBallExited();
	}
}
