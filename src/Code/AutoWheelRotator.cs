/*
 * Each frame, turns the object by the angle that a wheel of Radius would roll through for its
 * movement along world X, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoWheelRotator : MonoBehaviour
{
    Vector3 prevPosition;

    public float Radius = 1;
    public Vector3 RotAxis = Vector3.back;

    void Awake()
    {
        prevPosition = transform.position;
    }

    void Update()
    {
        Vector3 vel = transform.position - prevPosition;
        prevPosition = transform.position;
        float displacement = Vector3.Dot(vel, Vector3.right);
        // Distance divided by circumference, times 360 degrees: with Radius 1, moving 2π units
        // gives one full turn.
        float rot = displacement / (Radius * 2 * Mathf.PI) * 360f;
        transform.Rotate(RotAxis * rot);
    }
}
