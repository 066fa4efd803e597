/*
 * Holds a child rigidbody kinematic from Awake until UnFreeze is called, and on every physics step
 * moves this object to where that rigidbody now is.
 */
using UnityEngine;

public class Sinkable : MonoBehaviour
{
    private SpriteRenderer sprite;
    private Rigidbody rigidbody;
    private Vector3 offset;

    void Awake()
    {
        sprite = GetComponentInChildren<SpriteRenderer>();
        rigidbody = GetComponentInChildren<Rigidbody>();
        // Kept kinematic so physics cannot move it until TreeStump.Unseat calls UnFreeze.
        rigidbody.isKinematic = true;
    }

    public void SetSpriteOffset(Vector3 direction)
    {
        offset = direction;
    }

    public void UnFreeze()
    {
        rigidbody.isKinematic = false;
    }

    private void FixedUpdate()
    {
        Vector3 directionFromOffset = transform.position - rigidbody.transform.position;

        transform.position = rigidbody.transform.position;
    }
}
