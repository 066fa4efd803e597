/*
 * Each frame copies tran's x position onto this object, keeping its own y and z.
 */
using UnityEngine;

public class TrackTransformX : MonoBehaviour
{
    public Transform tran;

    Vector3 pos;
    
	void Start ()
    {
	
	}
	
	void Update ()
    {
        pos = transform.position;
        pos.x = tran.position.x;
        transform.position = pos;
	}
}
