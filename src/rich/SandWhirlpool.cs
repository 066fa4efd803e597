/*
 * Spins around its up axis and, while colliders stay in its trigger, pulls ball persons and
 * grounded cars inward and around its centre with raised drag. Anything inside HoleRadius gets no
 * force, and leaving the trigger resets drag.
 */
using UnityEngine;
using Rugs;

public class SandWhirlpool : MonoBehaviour
{
    public float Speed = 1.0f;
    public float SuckForce = 1.0f;
    public float SpinForce = 1.0f;

    public float CarForceMultiplier = 10;
    public float CarDrag = 10;
    public float BallDrag = 10;
    public float CarDefaultDrag = 0.5f;

    public float HoleRadius = 3f;

    private void Update()
    {
        transform.localRotation *= Quaternion.AngleAxis(Speed * Time.deltaTime, Vector3.up);
    }

    private void OnTriggerStay(Collider collider)
    {
        // Zeroing y keeps the pull horizontal and measures HoleRadius in the plane.
        Vector3 toSuckWater = transform.position - collider.transform.position;
        toSuckWater.y = 0;
        var b = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (toSuckWater.magnitude < HoleRadius)
        {
            if(b != null)
            {
                b.rb.drag = 0;
            }
            return;
        }
        toSuckWater.Normalize();
        // Crossing the inward direction with up gives a tangent, so a negative Speed reverses both
        // the spin and the swirl.
        Vector3 spinWater = Vector3.Cross(toSuckWater, Vector3.up).normalized * Speed;
        Vector3 force = (toSuckWater * SuckForce) + (spinWater * SpinForce);
        if (b != null && !b.freeze)
        {
            // A player-controlled ball in the air gets no force and zero drag.
            if (b.isStanding() || !b.playerControlled)
            {
                b.rb.drag = BallDrag;
                b.rb.AddForce(force);
            }else
            {
                b.rb.drag = 0;
            }
        }
        var c = collider.GetComponentInParent<CarController>();
        if(c != null)
        {
            if (c.IsGrounded)
            {
                c.Body.AddForce(force * CarForceMultiplier);
                c.Body.drag = CarDrag;
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        var b = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (b != null && !b.freeze)
        {
            b.rb.drag = 0;
        }
        var c = collider.GetComponentInParent<CarController>();
        if (c != null)
        {
            // Car drag is restored even if the car was never grounded inside.
            c.Body.drag = CarDefaultDrag;
        }
    }
}
