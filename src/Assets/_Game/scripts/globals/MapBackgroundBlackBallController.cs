/*
 * Runs a 2D map marker for one level. Start finds the ball and table sprites and sets the
 * animator's "done" flag if the level is complete. Any 2D collider entering or leaving plays a
 * sound, toggles "active" and sets or clears the static currentLevelMarker; for a completed level,
 * entry also opens the star rating panel with the level's rating.
 */
using UnityEngine;


public class MapBlackBallController : MonoBehaviour
{
	/// <summary>
	/// Set on trigger enter and cleared on trigger exit; it is also cleared whenever any instance
	/// is destroyed.
	/// </summary>
	public static MapBlackBallController currentLevelMarker = null;

	Vector3 whiteBallOffset;

	bool whiteBallInside;
	bool complete;
	public int levelIndex;
	GameObject ballObj;
	GameObject tableObj;
	SpriteRenderer ballSR;
	SpriteRenderer tableSR;

	public AudioClip soundOpen;
	public AudioClip soundClose;
	public AudioClip soundStart;
	AudioSource audioSource;

	Animator anim;

	void Start()
	{
		anim = GetComponent<Animator>();
		whiteBallInside = true;

		whiteBallOffset = Vector3.zero;

		ballObj = transform.Find("BlackBall").gameObject;
		tableObj = transform.Find("tiny_table_0001").gameObject;
		ballSR = ballObj.GetComponent<SpriteRenderer>();
		tableSR = tableObj.GetComponent<SpriteRenderer>();

		// Read only once here, so the rating panel follows the state at scene start.
		complete = GameController.IsLevelComplete(levelIndex);
		if (complete)
		{
			anim.SetBool("done", true);

		}

		audioSource = gameObject.AddComponent<AudioSource>();
	}
	void Update()
	{

	}

	// -------------------------------------------------------------------------------------------
	public void SetWhiteBallOffsetY(float y)
	{
		// Only Y is changed; X and Z keep the zero set in Start, and the whole vector goes to the
		// 2D world ball controller.
		whiteBallOffset.y = y;
		WorldWhiteBallController.instance.setCharacterOffset(whiteBallOffset);
	}


	// -------------------------------------------------------------------------------------------
	public void SetNewOrderInLayer(int underIndex)
	{
		// Places both sprites under the given order, with the table below the ball. For example,
		// underIndex 5 gives the ball 4 and the table 3.
		ballSR.sortingOrder = underIndex - 1;
		tableSR.sortingOrder = underIndex - 2;
	}

	// -------------------------------------------------------------------------------------------
	void OnDestroy()
	{
		currentLevelMarker = null;
	}

	// -------------------------------------------------------------------------------------------
	void OnTriggerEnter2D(Collider2D other)
	{
		audioSource.PlayOneShot(soundOpen);
		anim.SetBool("active", true);
		currentLevelMarker = this;





		if (complete)
		{
			// The star rating is truncated to an int before it is passed to the panel, along with
			// this marker's object.
			TriangleRating.instance.Open((int)GameController.GetStarRating(levelIndex), gameObject);
		}
	}

	// -------------------------------------------------------------------------------------------
	void OnTriggerExit2D(Collider2D other)
	{
		audioSource.PlayOneShot(soundClose);
		TriangleRating.instance.Close();
		anim.SetBool("active", false);
		currentLevelMarker = null;
	}

	// -------------------------------------------------------------------------------------------
	public void TriggerOpenLevelSound()
	{
		audioSource.PlayOneShot(soundStart);
	}


}
