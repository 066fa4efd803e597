using UnityEngine;

public class HatDropWithForceTrigger : MonoBehaviour
{
	public Vector3 forceToApply;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Hat"))
		{
			BallHat hat = other.gameObject.GetComponent<BallHat>();
			if(hat != null)
			{
				hat.RemoveHat();
				Rigidbody rb = other.gameObject.GetComponent<Rigidbody>();
				rb.AddForce(forceToApply);
			}
		}
	}
}
