/*
 * Test rig: any key press puts col2 on layer 0 with gravity on, and when col2's collider reports a
 * collision it is shifted along the line to col1 by the first contact's separation.
 */
using UnityEngine;
using Rugs;

public class DebugSolveTest : MonoBehaviour
{

    public Collider col1;
    public Collider col2;
    // Use this for initialization
    void Start()
    {
        col2.GetComponent<ColliderWithDelegates>().OnCollisionEnterDelegate += OnCollisionEnter;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown)
        {
            col2.gameObject.layer = 0;
            col2.GetComponent<Rigidbody>().useGravity = true;
        }
    }
    void OnCollisionEnter(Collision col)
    {
        Vector3 v = col1.transform.position - col2.transform.position;
        // A negative separation, as Unity reports for overlap, moves col2 away from col1.
        v = v.normalized * col.contacts[0].separation;
        col2.transform.position = v + col2.transform.position;
    }
}
