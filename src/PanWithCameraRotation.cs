using UnityEngine;

public class PanWithCameraRotation : MonoBehaviour
{
    public float rotationMultiplier;
    public Transform cameraTransform;
    Vector3 startPos;

    // Use this for initialization
    void Start()
    {
        startPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // DeltaAngle maps yaw into -180..180, so 350 degrees reads as -10 and shifts right by 10
        // times rotationMultiplier.
        transform.position = startPos + (Vector3.left * Mathf.DeltaAngle(0, cameraTransform.eulerAngles.y) * rotationMultiplier);
    }
}
