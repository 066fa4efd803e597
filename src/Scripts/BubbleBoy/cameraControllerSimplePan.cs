/*
 * Single-target version of the panning camera: it looks at trackThis, blends halfway back toward
 * the starting rotation and turns at most degreesPerSecond.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Rugs;
public class cameraControllerSimplePan : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        camera = GetComponent<Camera>();
        startQuart = fromQuart = transform.rotation;
        // Without an assigned target, the camera follows WhiteBall1's rigidbody.
        if(trackThis == null)
            trackThis = (BallPerson.WhiteBall1.rb).transform;
    }

    private Camera camera;
    public Transform centreCameraTransform;

    Quaternion fromQuart;
    Quaternion startQuart;
    public Transform trackThis;
    public float percentOfCentralInfluence = 0.5f;
    public float degreesPerSecond = 5;
    // Update is called once per frame
    void Update()
    {
        transform.LookAt(trackThis);

        transform.rotation = Quaternion.Lerp(transform.rotation, startQuart, percentOfCentralInfluence);
        // fromQuart keeps the rate-limited rotation, because LookAt discards the previous frame's
        // turn.
        transform.rotation = fromQuart = Quaternion.RotateTowards(fromQuart, transform.rotation, degreesPerSecond * Time.deltaTime);
    }
}
