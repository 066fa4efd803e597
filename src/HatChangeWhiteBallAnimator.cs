using UnityEngine;

public class HatChangeWhiteBallAnimator : MonoBehaviour
{
	public BallHat ballhat = null;
	public RuntimeAnimatorController animController = null;

	// Use this for initialization
	void Start()
	{
		ballhat.NotifyHatOn += HatOn;
	}

	void HatOn()
	{
		if(ballhat.wearer.ballPersonType == BallPerson.BallPersonType.White)
		{
			// Swap animation teacher!
			ballhat.wearer.SetAnimatorController(animController);
		}
	}

	// Update is called once per frame
	void Update()
	{
	}
}
