/*
 * When the white ball's own collider enters this trigger, it sets the map camera's focal target to
 * applyFocusTo. With applyOnlyIfCurrentFocalPoint set, it acts only while the camera's current
 * point of interest is this object, so focus passes along a chain of triggers.
 */
using UnityEngine;

public class FocalPointTrigger : MonoBehaviour
{

    public GameObject applyFocusTo;

    public bool applyOnlyIfCurrentFocalPoint=true;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void OnTriggerEnter(Collider col)
    {
        if(col!=WorldWhiteBallController3D.instance.collider)
        {
            return;
        }
        if(applyOnlyIfCurrentFocalPoint && MapCameraController1.Instance.pointOfInterest!=gameObject)
        {
            return;
        }
        MapCameraController1.Instance.SetFocalPointTarget(applyFocusTo);
    }
}
