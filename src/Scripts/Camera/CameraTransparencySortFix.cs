/*
 * Makes the attached Camera sort transparent objects along the direction vector instead of in its
 * default order.
 */
using UnityEngine;

public class CameraTransparencySortFix : MonoBehaviour
{
    public Vector3 direction = Vector3.forward;

    void Start ()
    {
        var cam = GetComponent<Camera>();
        cam.transparencySortAxis = direction;
        cam.transparencySortMode = TransparencySortMode.CustomAxis;
    }
}
