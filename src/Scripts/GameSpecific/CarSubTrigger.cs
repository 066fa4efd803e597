/*
 * Turns trigger entries on a car part into events for people and for other cars, skipping the
 * car's own driver and the car itself.
 */
using System;
using UnityEngine;

public class CarSubTrigger : MonoBehaviour
{
    public Action<BallPerson> BallPersonHit;
    public Action<CarController> CarHit;

    CarController thisCar;

    void Start()
    {
        thisCar = GetComponentInParent<CarController>();
    }

    void OnTriggerEnter(Collider collider)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (bp != null && bp != thisCar.Driver)
        {
            BallPersonHit?.Invoke(bp);
        }
        // One collider can raise both events.
        CarController cc = collider.GetComponentInParent<CarController>();
        if (cc != null && cc != thisCar)
        {
            CarHit?.Invoke(cc);
        }
    }
}
