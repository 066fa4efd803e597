/*
 * Each frame copies tran's z position onto this object, keeping its own x and y.
 */
using UnityEngine;

public class TrackTransformZ : MonoBehaviour
{
    public Transform tran;

    Vector3 pos;
    
	void Start ()
    {
	
	}
	
	void Update ()
    {
        pos = transform.position;
        pos.z = tran.position.z;
        transform.position = pos;
	}
}
