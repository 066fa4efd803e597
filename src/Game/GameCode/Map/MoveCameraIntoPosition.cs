/*
 * Moves and turns this object toward a target pose at constant speeds each frame.
 */
using UnityEngine;

public class MoveCameraIntoPosition : MonoBehaviour
{
    public float positionSpeed = 10;
    public float rotationSpeed = 10;

    public Vector3 targetPosition;
    public Vector3 targetRotation;
    Quaternion quartenion;

    // Use this for initialization
    void Start()
    {
        quartenion = Quaternion.Euler(targetRotation);
    }

    public void SetTargetRotation(Vector3 _newTarget)
    {
        targetRotation = _newTarget;
        // targetRotation is turned into a quaternion only here and in Start, so setting the field
        // directly later has no effect, while targetPosition is read every frame. Example:
        // rotationSpeed 10 turns at most 10 degrees per second.
        quartenion = Quaternion.Euler(targetRotation);
    }
    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, positionSpeed * Time.deltaTime);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, quartenion, rotationSpeed * Time.deltaTime);
    }
}
