/*
 * Tilts a plant's first child away from whatever is inside its trigger and lets it spring back
 * when that leaves. While something stays inside, FixedUpdate recomputes the elastic easer's
 * target. The easer only runs until 4 seconds after the last trigger event.
 */
using UnityEngine;

using Rugs;



public class SpringyPlantEffect : MonoBehaviour
{
    Transform childTransform;
    public Vector3 maxRotations;
    Quaternion current;
    Collider col,colOther;
    /// <summary>
    /// Starting at 10 keeps the plant idle until the first contact.
    /// </summary>
    float settleTime = 10;

    public RugsElasticEaserVector3 rotationEaser; 

    Vector3 dif;


    void Start()
    {
        childTransform = transform.GetChild(0);
        col = GetComponent<Collider>();
    }

    void FixedUpdate()
    {
        if (settleTime > 4)
            return;


        settleTime += Time.deltaTime;
        
        if(colOther != null)
            OnTriggerEnter(colOther);

        rotationEaser.Update();
        childTransform.eulerAngles = rotationEaser.current;
    }

    void OnTriggerExit(Collider other)
    {
        rotationEaser.target = Vector3.zero;
        settleTime = 0;
        colOther = null;
    }

    void OnTriggerEnter(Collider other)
    {
        bool first = false;
        if (colOther == null)
        {
            BallPerson person = BallPersonHelpers.GetBallPersonFromCollider(other);

            if(person!=null && !person.isStanding())  
            {
                first = true;
            } 
        }  

        settleTime = 0;
        colOther = other;
        dif = col.bounds.ClosestPoint(other.transform.position);
        dif -= transform.position;
        dif.x /=  col.bounds.extents.x;
        dif.z /=  col.bounds.extents.z;
        // Contact nearer the centre tilts the plant more: an offset of 0.25 of the half-width
        // becomes 0.75, and one at the edge becomes 0. The x and z values are then swapped, so
        // side contact drives rotation about z and front contact about x.
        dif.x = dif.x > 0 ? (1 - dif.x) : (-1 - dif.x); 
        dif.z = dif.z > 0 ? (1 - dif.z) : (-1 - dif.z); 


        dif.y = dif.x;
        dif.x = dif.z;
        dif.z = dif.y;
        dif.y = 0; 

        dif.x *= maxRotations.x;
        dif.z *= maxRotations.z; 


        rotationEaser.target = dif;

        // The first contact by a non-standing ball person also sets the easer's velocity to 0.4
        // times the target.
        if(first)
        {
            rotationEaser.velocity = dif * 0.4f; 

        }

        if (rotationEaser.target.x > 180)
            rotationEaser.target.x -= 360;

        if (rotationEaser.target.z > 180)
            rotationEaser.target.z -= 360;
                        
    }
}
