/*
 * Destroys its game object once more than delay seconds have passed since Awake.
 */
using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour
{
	public float delay = 1;
	private float time;
 		void Awake()
	{
		time = Time.time;
	}
	void Update ()
	{
		if (Time.time - time > delay) Destroy (this.gameObject);
	}
}
