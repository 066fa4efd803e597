/*
 * Each late update restores the starting local rotation, then moves 70% of the way toward a world
 * rotation that keeps only its z angle.
 */
using UnityEngine;

public class SpriteLookAtCameraWithRotation : MonoBehaviour
{
    Quaternion quart, startRotation;
    Vector3 tv;

    void Start()
    {
        startRotation = transform.localRotation;
    }


    void LateUpdate()
    {
        transform.localRotation = startRotation; 

        tv = transform.eulerAngles; 
        tv.x = 0;
        tv.y = 0;

        transform.rotation =  Quaternion.Lerp(transform.rotation, Quaternion.Euler(tv),0.7f);
    }
}
