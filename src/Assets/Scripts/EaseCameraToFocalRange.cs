/*
 * Each physics step closes delta (2% by default) of the remaining gap between the camera's field
 * of view and targetFieldOfView.
 */
using UnityEngine;

public class EaseCameraToFocalRange : MonoBehaviour {

	Camera cam;
	public float targetFieldOfView = 31.3f;
	public float delta = 0.02f;

	// Use this for initialization
	void Start () {
		cam = GetComponent<Camera>();
	}

	void FixedUpdate(){
		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFieldOfView, delta);
	}
}
