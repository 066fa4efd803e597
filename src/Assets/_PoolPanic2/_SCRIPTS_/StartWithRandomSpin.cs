/*
 * On Start, applies one torque to rb, built by RugsUtilities.RandomVectorXYZ with bounds -800 and
 * 800.
 */
using UnityEngine;

using Rugs;

public class StartWithRandomSpin : MonoBehaviour
{
    public Rigidbody rb;
    Vector3 velocity;

    void Start()
    {
        velocity = Vector3.one;  
        RugsUtilities.RandomVectorXYZ(-800,800,ref velocity);
        rb.AddTorque(velocity); 

    }

    void Update()
    { 
    }
}
