/*
 * Keeps BallPerson.OtherAimItems holding each live aim item: added in Start with its Rigidbody
 * cached, removed when destroyed.
 */
using UnityEngine;

public class AimableItemController : MonoBehaviour
{
    public float ballRadius;
    public Rigidbody rb;

    public float aimCircleRadius;
    public float aimCircleScale;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        BallPerson.OtherAimItems.Add(this);
    }

    void OnDestroy()
    {
        BallPerson.OtherAimItems.Remove(this);
    }

    void Update()
    {
    }
}
