/*
 * Spawns a short-lived sock effect at a pocket from a prefab cached in a static field. It plays
 * its respawn sound on a fresh AudioSource and destroys itself after two seconds.
 */
using System.Collections;
using UnityEngine;

public class SockPocketJump : MonoBehaviour
{
	private static GameObject resource = null;

	private AudioSource sockSound;

	private void Start()
	{
		sockSound = gameObject.AddComponent<AudioSource>();
		Rugs.SFXController.Play("SOCK_RESPAWN", sockSound, -1f, -1f, false);
		StartCoroutine(Die());
	}

	private void Update()
	{
	}

	private IEnumerator Die()
	{
		float delay = 2f;
		while (delay > 0f)
		{
			yield return null;
			delay -= Time.deltaTime;
		}
		Object.Destroy(gameObject);
	}

	public static void ReadyReasources()
	{
		if (resource == null)
		{
			resource = (Resources.Load("_Prefabs/SockPocketJump") as GameObject);
		}
	}

	/// <summary>
	/// Clearing the cache makes the next CreateSockJump reload the prefab.
	/// </summary>
	public static void ResetResources()
	{
		resource = null;
	}

	public static SockPocketJump CreateSockJump(GameObject pocket)
	{
		Vector3 position = pocket.transform.position;
		// Only x and z come from the pocket; the height is fixed at -3.3.
		position.y = -3.3f;
		return CreateSockJump(position);
	}

	public static SockPocketJump CreateSockJump(Vector3 position)
	{
		ReadyReasources();
		GameObject gameObject = Object.Instantiate(resource);
		SockPocketJump component = gameObject.GetComponent<SockPocketJump>();
		gameObject.transform.position = position;
		return component;
	}
}
