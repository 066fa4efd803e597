/*
 * Launches any ball person entering this trigger upward, with extra force scaled by its speed and
 * capped at maxPower, and optionally plays a sound.
 */
using UnityEngine;
using Rugs;

public class JumpTrigger : MonoBehaviour 
{
	public float jumpPower = 100;
	public float maxPower = 2000;
	public string jumpSound = "SKI_JUMP";
    public float velocityMultiplier;
	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	
	private void OnTriggerEnter(Collider col)
	{
		BallPerson b = BallPersonHelpers.GetBallPersonFromCollider(col);
		if (b != null)
		{
			// With jumpPower 100, speed 10 and multiplier 5, the force is 100 + 50 = 150, well
			// under the 2000 cap. The multiplier defaults to 0, which gives a flat jumpPower.
			float j = Mathf.Min(maxPower, jumpPower + b.rb.velocity.magnitude * velocityMultiplier);
			b.rb.AddForce(Vector3.up * j);
			if (!string.IsNullOrEmpty(jumpSound))
			{
				b.PlaySound(jumpSound, true);
			}
		}
	}
}
