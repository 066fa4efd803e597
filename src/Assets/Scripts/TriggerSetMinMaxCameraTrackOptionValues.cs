/*
 * When the first white ball's sphere collider enters this trigger, min and max are copied into the
 * main camera's CameraTrackWithOptionalValues, if the camera has one.
 */
using UnityEngine;

public class TriggerSetMinMaxCameraTrackOptionValues : MonoBehaviour {
	public Vector3 min;
	public Vector3 max;

	private CameraTrackWithOptionalValues camTrackOpt;


	void Start()
	{
		camTrackOpt = Camera.main.GetComponent<CameraTrackWithOptionalValues>();
	}


	void OnTriggerEnter(Collider other)
	{
		if (other == BallPerson.WhiteBall1.sphere.sphereCollider && camTrackOpt != null) {
			camTrackOpt.min = min;
			camTrackOpt.max = max;
		}
	}
}
