using UnityEngine;

public class CrackableIce : MonoBehaviour
{
	public CrackableIce()
	{
	}

	private void OnCollisionEnter(Collision collision)
	{
		Snowball component = collision.collider.gameObject.GetComponent<Snowball>();
		if (component != null && component.Size > component.BallPottableSize)
		{
			base.gameObject.SetActive(false);
		}
	}
}
