using UnityEngine;

public class TrackTransform : MonoBehaviour
{
    public Transform trackThis;

    private Transform tracked;
    private Vector3 offset;
    private Vector3 wokeAt;

    void Awake ()
    {
        wokeAt = transform.position;
    }

	void LateUpdate ()
    {
        if (trackThis != null)
        {
            // a new target keeps the offset this was put at from it (EndlessBackground, in front of its camera);
            // a tracker never moved since it woke follows its target exactly (BallPerson's)
            if (trackThis != tracked)
            {
                tracked = trackThis;
                offset = transform.position == wokeAt ? Vector3.zero : transform.position - trackThis.position;
            }
            transform.position = trackThis.position + offset;
        }
	}
}
