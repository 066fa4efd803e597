/*
 * Switches the rigidbody between falling and floating as the object crosses the height of
 * waterLevelTransform. Dropping below gives an upward push of 100, a random torque and no gravity;
 * rising above turns gravity back on. Both act only on the frame of the crossing, and a position
 * at exactly the water height counts as below.
 */
using UnityEngine;

public class FloatIfUnderTransform : MonoBehaviour
{
    public Transform waterLevelTransform;
    Rigidbody rb;

    bool above;
    Vector3 tv;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        above = transform.position.y > waterLevelTransform.position.y;
        tv = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        // Compares the current side with the stored one, so forces are applied once per crossing,
        // not every frame.
        if (above != transform.position.y > waterLevelTransform.position.y)
        {
            above = !above;
            if (above)
            {
                rb.useGravity = true;
            }
            else
            {
                rb.AddForce(Vector3.up * 100);
                Rugs.RugsUtilities.RandomVectorXYZ(-1f, 1f, ref tv);
                rb.AddTorque(tv * 100f);
                rb.useGravity = false;
            }
        }
    }
}
