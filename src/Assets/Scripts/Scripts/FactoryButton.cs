/*
 * Any ball person entering the trigger plays the parent's press animation, fires Action and calls
 * FlipStopStart on every listed belt and cog.
 */
using UnityEngine;
using UnityEngine.Events;

public class FactoryButton : MonoBehaviour 
{
	private Animator animator;
	public UnityEvent Action;
	public FactoryCog[] Cogs;
	public FactoryConveyorBelt[] Belts;
	
	void Awake()
	{
		animator = GetComponentInParent<Animator>();
	}

	public void Pressed()
	{
	}

	void OnTriggerEnter(Collider collider)
	{
		BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		
		if (ballPerson != null)
		{
			animator.Play("Press");
			Action.Invoke();

			for (int i = 0; i < Belts.Length; i++)
			{
				Belts[i].FlipStopStart();
			}

			for (int i = 0; i < Cogs.Length; i++)
			{
				Cogs[i].FlipStopStart();
			}
		}
	}
}
