/*
 * Sets a fixed world rotation in LateUpdate every frame, replacing whatever rotation the parent or
 * Update code gave it.
 */
using UnityEngine;

public class ForceGlobalRotation : MonoBehaviour
{
    public Quaternion rotation;
    // Use this for initialization
    void Start ()
    {
	}

    void LateUpdate()
    {
        transform.rotation = rotation;
    }

}
