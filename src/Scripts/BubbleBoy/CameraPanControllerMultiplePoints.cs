/*
 * Turns the camera toward the average position of the tracked transforms. The aim is pulled back
 * toward the starting rotation and the turn speed is capped. Start adds the rigidbody transforms
 * of the active white balls to any transforms already assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Linq;
using Rugs;
public class CameraPanControllerMultiplePoints : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        camera = GetComponent<Camera>();
        startQuart = fromQuart = transform.rotation;
        if (trackThese == null)
        {
            trackThese = new List<Transform>();
        }
        for(int b = 0; b < BallPerson.WhiteBalls.Length; b++)
        {
            if(BallPerson.WhiteBalls[b] != null)
            {
                if (BallPerson.WhiteBalls[b].gameObject.activeInHierarchy)
                    trackThese.Add(BallPerson.WhiteBalls[b].rb.transform);
            }
        }
    }
    private Camera camera;
    public Transform centreCameraTransform;

    Quaternion fromQuart;
    Quaternion startQuart;
    public List<Transform> trackThese;
    Vector3 position;

    public float percentOfCentralInfluence = 0.5f;
    public float degreesPerSecond = 5;
    float angularDifference;
    // Update is called once per frame
    void Update()
    {
        // With an empty list the camera aims at the world origin.
        position = Vector3.zero;
        if (trackThese.Count > 0)
        {

            for (int a = 0; a < trackThese.Count; a++)
                position += trackThese[a].position;
            position /= trackThese.Count;
        }
        transform.LookAt(position);

        // At the default 0.5 the aim lands halfway between looking at the centroid and the
        // starting rotation.
        transform.rotation = Quaternion.Lerp(transform.rotation, startQuart, percentOfCentralInfluence);
        angularDifference = Quaternion.Angle(fromQuart, transform.rotation);
        // LookAt overwrites the rotation every frame, so fromQuart carries the smoothed result
        // forward. Capping the step at the remaining angle slows small corrections: with a 2° gap
        // the camera turns 2°/s instead of 5°/s.
        transform.rotation = fromQuart = Quaternion.RotateTowards(fromQuart, transform.rotation, Mathf.Min(angularDifference, degreesPerSecond) * Time.deltaTime);
    }
}
