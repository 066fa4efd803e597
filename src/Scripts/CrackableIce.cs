/*
 * Turns off this ice object when a Snowball bigger than its BallPottableSize hits it.
 */
using UnityEngine;

public class CrackableIce : MonoBehaviour
{
	public CrackableIce()
	{
	}

	private void OnCollisionEnter(Collision collision)
	{
		Snowball snowball = collision.collider.gameObject.GetComponent<Snowball>();
		if (snowball != null && snowball.Size > snowball.BallPottableSize)
		{
			base.gameObject.SetActive(false);
		}
	}
}
