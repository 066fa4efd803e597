/*
 * While a ball's tagged sphere is inside this trigger, the ball's extra sprite container is
 * shifted by offset; leaving sets the offset back to zero.
 */
using UnityEngine;
using Rugs;

public class BallOffsetTrigger : MonoBehaviour
{
    public Vector3 offset;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Sphere"))
        {
            // The BallPerson is found on the sphere's object or its parents; other tagged
            // colliders without one are ignored.
            BallPerson bp = other.gameObject.GetComponentInParent<BallPerson>();
            if(bp != null)
            {
                bp.SetExtraSpriteContainerOffset(offset);                
            }
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Sphere"))
        {
            BallPerson bp = other.gameObject.GetComponentInParent<BallPerson>();
            if (bp != null)
            {
                bp.SetExtraSpriteContainerOffset(Vector3.zero);
            }
        }
    }
}
