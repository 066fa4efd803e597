/*
 * Shuts the game down. Start runs DeleteAll, which mutes music, disables RugsRoot and clears root
 * coroutines. It then destroys root objects one per frame, except itself, the InControl manager
 * and RugsRoot. After that it destroys RugsRoot, then everything left, and quits. QuickDeleteAll
 * does a similar teardown in one call without quitting. It wraps each stage in its own try/catch,
 * so a failure in one stage still lets the next run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Rugs.XNet.Unity.UI;
using Rugs;

public class ClosePoolPanic : MonoBehaviour {

	// Use this for initialization
	void Start () {
		StartCoroutine(DeleteAll());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public static void QuickDeleteAll() {
		if (BallManager.Instance != null) {
			// Visits the balls from the last index to the first.
			for (int i = BallManager.GetBallCount() - 1; i >= 0; i--) {
				Destroy(BallManager.GetBall(i).gameObject);
			}
		}
		try {
			RugsGlobals.ClearAllRootCoroutines();
		} catch {
		}
		try {
			Transform rugsTransform = null;
			if (MusicController.Instance != null) {
				MusicController.Instance.mute = true;
			}
			Transform inControlTransform = InControl.InControlManager.Instance.transform;
			if (RugsRoot.Instance != null) {
				rugsTransform = RugsRoot.Instance.transform;
				RugsRoot.Instance.enabled = false;
			}
			// Only root objects are destroyed, because destroying a root takes its children with
			// it.
			foreach (Transform transform in FindObjectsOfType<Transform>()) {
				if (transform != rugsTransform && transform != null && transform != inControlTransform && transform.parent == null) {
					Destroy(transform.gameObject);
				}
			}
		}
		catch {
		}
		try {
			if (RugsRoot.Instance != null) Destroy(RugsRoot.Instance.gameObject);
			// This last pass has no exclusions, so the InControl manager goes too.
			foreach (Transform transform in FindObjectsOfType<Transform>()) {
				if (transform != null) Destroy(transform.gameObject);
			}
		} catch {
		}
	}

	public IEnumerator DeleteAll() {
		Time.timeScale = 1f;
		Debug.Log("Clearing all none Rugs gameObjects");
		Transform inControlTransform = InControl.InControlManager.Instance.transform;
		Transform rugsRootTransform = null;

		MusicController.Instance.mute = true;

		if (RugsRoot.Instance != null) {
			rugsRootTransform = RugsRoot.Instance.transform;
			RugsRoot.Instance.enabled = false;
		}

		RugsGlobals.ClearAllRootCoroutines();

		foreach (Transform transform in FindObjectsOfType<Transform>()) {
			if (transform != this.transform && transform != null && transform != inControlTransform && transform != rugsRootTransform && transform.parent == null) {
				try {
					Destroy(transform.gameObject);
				} catch {
				}
				Debug.Log("Cleared - " + transform.name);
				// Destroys one object per frame before moving to the next.
				yield return null;
			}
		}
		RugsGlobals.ClearAllRootCoroutines();

		Debug.Log("Cleared");
		// A realtime wait does not depend on timeScale.
		yield return new WaitForSecondsRealtime(0.1f);
		Debug.Log("Clearing Rugs");
		try {
			if (RugsRoot.Instance != null) Destroy(RugsRoot.Instance.gameObject);
		} catch (System.Exception ex) {
			Debug.LogError("Error clearing rugs : " + ex.Message);
		}
		Debug.Log("Cleared");
		Debug.Log("Final clearup");
		try {
			// Everything except this object is removed, including the InControl manager kept
			// earlier.
			foreach (Transform transform in FindObjectsOfType<Transform>()) {
				if (transform != this.transform && transform != null)
					Destroy(transform.gameObject);
			}
		} catch {
		}
		Debug.Log("Quitting");
		Application.Quit();
	}
}
