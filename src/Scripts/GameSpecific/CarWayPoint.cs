/*
 * Collects every waypoint into a static list, which the first one to wake creates, and removes
 * each on destroy; AllWayPoints is null until any waypoint wakes.
 */
using System.Collections.Generic;
using UnityEngine;
public class CarWayPoint : MonoBehaviour
{
    private static List<CarWayPoint> allWayPoints;

    public static List<CarWayPoint> AllWayPoints => allWayPoints;

    private void Awake()
    {
        if (allWayPoints == null)
        {
            allWayPoints = new List<CarWayPoint>();
        }

        allWayPoints.Add(this);
    }
    private void OnDestroy()
    {
        allWayPoints.Remove(this);
    }
}
