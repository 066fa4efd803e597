/*
 * Cycles a lava ball through waiting, jumping and hiding. After timeBetweenJumps in waiting it
 * jumps and adds itself as a camera focus until OnFinishedJump returns it to waiting. While
 * touching a "Volcanoberg"-tagged collider it hides, unless it is mid-jump, in which case it
 * spawns a Lava ball person 3 units above itself and destroys itself.
 */
using UnityEngine;

public class LavaBallJumper : MonoBehaviour 
{
	enum LavaState { waitingForJump, hiding, jumping }
	Animator anim;
	LavaState _state = LavaState.waitingForJump;
	public float timeInState = 0;
	public float timeBetweenJumps = 5;
	/// <summary>
	/// Runs the exit action of the old state (drop camera focus, play "ReturnFromHide") before
	/// switching, then resets the timer and runs the entry action of the new state.
	/// </summary>
	LavaState state
	{
		get{return _state;}
		set
		{
			switch (_state)
			{
				case LavaState.jumping:
					CameraManager.instance.RemoveFocusItem(focalPoint.gameObject);
					break;
				case LavaState.hiding:
					anim.Play("ReturnFromHide");
					break;
			}
			_state = value;
			timeInState = 0;
			switch (_state)
			{
				case LavaState.jumping:
					CameraManager.instance.AddFocusItem(focalPoint.gameObject, 0);
					anim.Play("Jump");
					break;
				case LavaState.hiding:
					anim.Play("Hide");
					break;
			}
		}
	}
	public Transform focalPoint;
	
	
	// Use this for initialization
	void Start () 
	{
		// Writes the backing field directly so no animation or timer side effects run during
		// setup.
		_state = LavaState.waitingForJump;
        anim = GetComponent<Animator>();
	}
	
	public void OnFinishedJump()
	{
		state = LavaState.waitingForJump;
	}
	// Update is called once per frame
	void Update () 
	{
		timeInState += Time.deltaTime;
		switch (_state)
		{
			case LavaState.jumping:
				break;
			case LavaState.waitingForJump:
				if (timeInState > timeBetweenJumps)
				{
					state = LavaState.jumping;
				}
				break;
			case LavaState.hiding:
				break;
		}
	}

	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag("Volcanoberg"))
		{
			if (state == LavaState.jumping)
			{
				// Destroying this object triggers OnDestroy, which drops the camera focus added on
				// entering the jump.
				BallPerson b = LevelController.instance.CreateBallSimple(transform.position + Vector3.up * 3, BallPerson.BallPersonType.Lava, -1, true);				
				Destroy(gameObject);
			} else if (state == LavaState.waitingForJump)
			{
				state = LavaState.hiding;
			}
		}
	}

	void OnTriggerExit(Collider col)
	{
		if (col.CompareTag("Volcanoberg"))
		{
			if (state == LavaState.hiding)
			{
				state = LavaState.waitingForJump;
			}
		}
	}
	
	void OnDestroy()
	{
		CameraManager.instance.RemoveFocusItem(focalPoint.gameObject);
	}
	
}
