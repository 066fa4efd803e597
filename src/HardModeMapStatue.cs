/*
 * In hard mode, hides the statue's ball sprite and makes its collider a trigger. When the player
 * enters after 2 seconds in the level, with no load running, it clears the hard-mode save flag,
 * loads a tower room and plays the world white ball's jump-in.
 */
using UnityEngine;

public class HardModeMapStatue : MonoBehaviour
{
	public SpriteRenderer ballSprite = null;

	Collider myCollider = null;

	bool playerEntering = false;

	public bool isMainHole = false;

	// Use this for initialization
	void Start()
	{
		if(GameController.Instance.saveData.hardMode)
		{
			ballSprite.enabled = false;
			myCollider = GetComponent<Collider>();	
			if(myCollider != null)
			{
				myCollider.isTrigger = true;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if(playerEntering)
		{

		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player") && Time.timeSinceLevelLoad > 2.0f && !playerEntering && !GameController.LoadingActive)
		{
			// Set once and never cleared, so later entries are ignored.
			playerEntering = true;

			GameController.Instance.saveData.hardMode = false;

			// Transport!
			GameController.LoadTowerRoom(3, 1);

			// Change out white ball
			WorldWhiteBallController3D.instance.controlsManagedExternaly = false;
			WorldWhiteBallController3D.instance.trackThis = transform;
			WorldWhiteBallController3D.instance.anim.Play("world_white_ball_jump_in");
			WorldWhiteBallController3D.instance.sr.enabled = false;
		}
	}
}
