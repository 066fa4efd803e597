/*
 * Connects a sphere collider to its ball person. Awake caches the collider and finds the owner
 * among the parents, then each trigger and collision event is relayed to that owner if one was
 * found.
 */
using UnityEngine;

public class BallPersonSphere : MonoBehaviour
{
    public BallPerson ballPerson;
    public SphereCollider sphereCollider;
    private void Awake()
    {
        sphereCollider = GetComponent<SphereCollider>();
        ballPerson = GetComponentInParent<BallPerson>();
        // Only objects still on the default layer are moved to the ball layer, so a layer chosen
        // elsewhere is kept.
        if (gameObject.layer == KEY.LAYER_DEFAULT) gameObject.layer = KEY.LAYER_BALL;
    }
    public void SetupCollider()
    {
        sphereCollider = GetComponent<SphereCollider>();
    }
    public void OnTriggerEnter(Collider other)
    {
        if (ballPerson)
            ballPerson.OnTriggerEnter(other);
    }
    public void OnTriggerExit(Collider other)
    {
        if (ballPerson)
            ballPerson.OnTriggerExit(other);
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (ballPerson)
            ballPerson.OnCollisionEnter(collision);
    }
    private void OnCollisionExit(Collision collision)
    {
        if (ballPerson)
            ballPerson.OnCollisionExit(collision);
    }

    private void OnDestroy()
    {
        // Removes this object from the camera's focus items when it is destroyed.
        CameraManager.instance.RemoveFocusItem(gameObject, true);
    }
}
