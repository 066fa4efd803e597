/*
 * Drives the Animator from this object's trigger: on entry it sets Inside to true and fires
 * Entered, and on exit it sets Inside to false. Each action happens only when the Animator has
 * that parameter.
 */
using Rugs;
using UnityEngine;

public class SetAnimTrigger : MonoBehaviour
{
	private Animator anim;

	private bool hasParamInside;

	private bool hasParamEntered;

	private int paramInsideHash = -1;

	private int paramEnteredHash = -1;

	private void Start()
	{
		anim = GetComponent<Animator>();
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider col)
	{
		// The parameter check is deferred to the first trigger event and cached, with -1 meaning
		// not yet checked; both handlers repeat it because either may fire first.
		if (paramInsideHash == -1)
		{
			paramInsideHash = Animator.StringToHash("Inside");
			paramEnteredHash = Animator.StringToHash("Entered");
			hasParamInside = RugsUtilities.AnimatorHasParameter(anim, paramInsideHash);
			hasParamEntered = RugsUtilities.AnimatorHasParameter(anim, paramEnteredHash);
		}
		if (hasParamInside)
		{
			anim.SetBool("Inside", true);
		}
		if (hasParamEntered)
		{
			anim.SetTrigger("Entered");
		}
	}

	private void OnTriggerExit(Collider col)
	{
		if (paramInsideHash == -1)
		{
			paramInsideHash = Animator.StringToHash("Inside");
			paramEnteredHash = Animator.StringToHash("Entered");
			hasParamInside = RugsUtilities.AnimatorHasParameter(anim, paramInsideHash);
			hasParamEntered = RugsUtilities.AnimatorHasParameter(anim, paramEnteredHash);
		}
		if (hasParamInside)
		{
			anim.SetBool("Inside", false);
		}
	}
}
