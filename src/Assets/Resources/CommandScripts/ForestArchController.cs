/*
 * Plays a bump animation on this arch when a ball character that is not standing hits it faster
 * than 10, and plays sounds whose names get a level prefix. Start adds an AudioSource and caches
 * the Animator and SortingOrderController that the other methods use, so they only work after
 * Start has run.
 */
using UnityEngine;
using Rugs;

public class ForestArchController : MonoBehaviour {

	private SortingOrderController sortingOrderController;
	private Animation animation;
	private Animator animator;
	private AudioSource audioSource;

	/// <summary>
	/// Prefixed onto every name passed to PlaySound; for example, "HIT" plays "CARPARK_HIT".
	/// </summary>
	public string soundLevelPrefix = "CARPARK_";

	public void PlaySound(string soundName)
	{
		SFXController.Play(soundLevelPrefix + soundName, audioSource);
	}

	// Use this for initialization
	void Start () {
		audioSource = gameObject.AddComponent<AudioSource>();
		animation = GetComponent<Animation>();
		animator = GetComponent<Animator>();
		sortingOrderController = GetComponent<SortingOrderController>();
	}

	// Update is called once per frame
	void Update () {
		
	}

	void ChangeSortingOrderForFrontBoard()
	{
		// Sets the last renderer in the controller's array to order -1 so it draws behind
		// default-order sprites; this throws if the array is empty.
		sortingOrderController.meshRenderers[sortingOrderController.meshRenderers.Length - 1].sortingOrder = -1;
	}

	void ResetTrigger()
	{
		animator.ResetTrigger("Bumped");
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.CompareTag("Sphere"))
		{
			BallPerson bp = collision.gameObject.GetComponentInParent<BallPerson>();
			// The speed must be strictly above 10, so a ball moving at exactly 10 does not bump
			// the arch.
			if (bp != null && bp.isStanding() == false && bp.speed > 10f)
			{
				animator.SetTrigger("Bumped");
			}
		}
	}
}
