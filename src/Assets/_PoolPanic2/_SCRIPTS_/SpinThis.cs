/*
 * Spins the object by perSecond degrees per second on its local Euler angles, pausing while its
 * renderer is off screen. With no renderer, the object counts as on screen.
 */
using UnityEngine;

public class SpinThis : MonoBehaviour
{
    public Vector3 perSecond;
    Vector3 tv = Vector3.zero;

    bool onScreen;

    Renderer ren;

    public bool OnScreenCheck = true;

    void Start()
    {
        // Angles build up in tv instead of being read back from the transform.
        tv = transform.localEulerAngles;   
        ren = GetComponent<Renderer>();
        onScreen = ren == null || ren.isVisible;  
    }

    void Update()
    { 
        if(!onScreen)
            return;

        tv += perSecond * Time.deltaTime;
        transform.localEulerAngles = tv;
    }

    void OnBecameVisible()
    {
        onScreen = true;
    }

    void OnBecameInvisible()
    {
        onScreen = false;
    }

}
