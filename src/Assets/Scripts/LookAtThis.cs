/*
 * In LateUpdate, turns this object to face trackTransform, using worldUp as up.
 */
using UnityEngine;

public class LookAtThis : MonoBehaviour
{
    public Transform trackTransform;

    public Vector3 worldUp;

    private void Start()
    {
    }

    private void LateUpdate()
    {
        base.transform.LookAt(trackTransform, worldUp);
    }
}
