/*
 * Every physics step, compares the white ball's squared XZ distance from this object with the
 * squared radius. Moving inside adds focusOnThis as a camera focus item with an argument of 1, and
 * moving out removes it. inView makes these calls happen only on transitions. Distance is measured
 * from this transform even when focusOnThis is some other object.
 */
using UnityEngine;

public class FocusCameraIfWhiteBallInRange : MonoBehaviour
{

    public Transform focusOnThis;

    public float radius;
    float rad_sqr;
    bool inView;
    // Use this for initialization
    void Start ()
    {
        // Squared once in Start, so radius changes after Start are ignored; a radius of 10 gives
        // 100.
        rad_sqr = radius * radius;
        if (focusOnThis == null)
        {
            focusOnThis = transform;
        }
	}
	
	// Update is called once per frame
	void FixedUpdate ()
    {
	    if(Rugs.RugsUtilities.Vector3XZSqrDistance(BallPerson.WhiteBall1.GetPosition(), transform.position)<rad_sqr)
        {
            if(!inView)
            {
                inView = true;
                CameraManager.instance.AddFocusItem(focusOnThis.gameObject,1);
            }
        }
        else
        {
            if(inView)
            {
                inView = false;
                CameraManager.instance.RemoveFocusItem(focusOnThis.gameObject);
            }
        }
	}
}
