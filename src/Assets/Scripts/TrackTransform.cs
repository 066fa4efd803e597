using UnityEngine;

public class TrackTransform : MonoBehaviour
{
    public Transform trackThis;

	void LateUpdate ()
    {
        if (trackThis != null)
        {
            transform.position = trackThis.position;
        }
	}
}
