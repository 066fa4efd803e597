/*
 * Registers each instance in a static list shared by all avoid points and removes it on destroy,
 * so other code can test positions against every sphere with PointInside.
 */
using System.Collections.Generic;
using UnityEngine;
public class CarAvoidPoint : MonoBehaviour
{
    private static List<CarAvoidPoint> allAvoidPoints;

    public static List<CarAvoidPoint> AllAvoidPoints => allAvoidPoints;
    public float Radius = 1f;

    private void Awake()
    {
        if (allAvoidPoints == null)
        {
            allAvoidPoints = new List<CarAvoidPoint>();
        }

        allAvoidPoints.Add(this);
    }
    private void OnDestroy()
    {
        allAvoidPoints.Remove(this);
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
    public bool PointInside(Vector3 position)
    {
        // The comparison is strict, so with Radius 1 a point exactly 1 unit away counts as
        // outside.
        return (position - transform.position).magnitude < Radius;
    }
}
