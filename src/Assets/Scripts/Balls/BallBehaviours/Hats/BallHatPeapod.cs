/*
 * A hat subclass that carries a pod of peas. At start it can put itself on the first ball in Peas
 * and add the rest to that pea's pod, all hidden. While a pea wears it, hat events pick the sound
 * variant and hide the pea, Update feeds the pod size to the animator, and LateUpdate pins the hat
 * to a pea wearer's position.
 */
using UnityEngine;
using Rugs;

public class BallHatPeapod : BallHat {
	
	public BallPerson[] Peas;
	public BallBehaviourPea2 peaWearer;

	private int lastPeaCount = -1;

	void Start () {
		base.Start ();

		if (gameObject.activeSelf) {
			SetupPeas();
		}
		NotifyHatOn += HatOn;
		NotifyHatOnFully += HatFullyOn;
		NotifyHatOff += HatOff;
		// Runs HatOn directly when already worn, since the events were subscribed after it was put
		// on.
		if(wearer != null)
		{
			HatOn();
		}
	}

	private void HatOn()
	{
		BallBehaviourPea2 pea = wearer.GetBehaviourByType<BallBehaviourPea2>();
		if(pea != null)
		{
			peaWearer = pea;
			wearer.PlaySound("GREENHOUSE2_PEA_HAT_ON_PEA");
		}
		else if (wearer.playerControlled)
		{
			wearer.PlaySound("GREENHOUSE2_PEA_HAT_ON_WHITEBALL");
		}
	}
	private void HatFullyOn()
	{

		if(peaWearer != null)
		{
			peaWearer.ballPerson.playAnimation (KEY.Hide);
		}
	}
	private void HatOff() {
		if(peaWearer != null)
		{
			wearer.PlaySound("GREENHOUSE2_PEA_HAT_OFF_PEA");
		}
		else if (wearer.playerControlled)
		{
			wearer.PlaySound("GREENHOUSE2_PEA_HAT_OFF_WHITEBALL");
		}
		peaWearer = null;
	}

	private void NotifyAnimPeaPodReadyForHiding(int count){
		if(peaWearer != null)
		{
			peaWearer.HidePeaInPodPosition (count);
		}
	}
	void Update()
	{
		UpdateAnimationCounts();
	}

	public void UpdateAnimationCounts()
	{
		if(peaWearer != null)
		{
			// The Peas integer counts the wearer plus settled friends, so 2 settled gives 3;
			// without a pea wearer it is 0, and it is set only on change.
			if(lastPeaCount != peaWearer.podFriendSettledCount+1)
			{
				lastPeaCount = peaWearer.podFriendSettledCount+1;
				anim.SetInteger("Peas", lastPeaCount);
			}
		}
		else if(lastPeaCount != 0)
		{
			lastPeaCount = 0;
			anim.SetInteger("Peas", lastPeaCount);
		}
	}

	public override void LateUpdate () {

		base.LateUpdate ();

		if (wearer != null) {
			if (wearer.ballPersonType == BallPerson.BallPersonType.Pea) {
				tv = wearer.GetPosition ();
				transform.position = tv;
			}
		}
	}


    public void SetupPeas()
    {
		if (Peas.Length > 0) {
			BallPerson mainPea = Peas
			[0];
			BallBehaviourPea2 peaBeh = mainPea.GetBehaviourByType<BallBehaviourPea2>();

			peaBeh.myBodyMeshRenderer.enabled = false;
			peaBeh.ballPerson.playAnimation (KEY.Hide);
			PutHatOnBall (mainPea, true);
			// The remaining peas join the first pea's pod, hidden.
			for (int i = 1; i < Peas.Length; i++) {
                
				BallPerson pea = Peas[i];
				BallBehaviourPea2 pea2 = pea.GetBehaviourByType<BallBehaviourPea2> ();

				peaBeh.AddToPod(pea2, false, true);
				pea2.myBodyMeshRenderer.enabled = false;
				pea2.ballPerson.playAnimation (KEY.Hide);
			}
		}
    }
}
