/*
 * Raises BallExit or GreenLit from parameterless methods, and does nothing when an event has no
 * subscribers.
 */
using UnityEngine;

public class TrafficLightAnimEvents : MonoBehaviour
{
    public event System.Action BallExit;
    void OnBallExit()
    {
        if (BallExit != null)
        {
            BallExit();
        }
    }
    public event System.Action GreenLit;
    void OnGreenLit()
    {
        if (GreenLit != null)
        {
            GreenLit();
        }
    }
}
