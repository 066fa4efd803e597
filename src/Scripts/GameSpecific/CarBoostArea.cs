/*
 * Registers boost spheres in a static list when they wake and removes them on destroy, so callers
 * can test containment with PointInside and heading with IsFacing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarBoostArea : MonoBehaviour
{
    private static List<CarBoostArea> allBoostArea;

    public static List<CarBoostArea> AllBoostAreas => allBoostArea;
    public float ForceFactor = 3f;
    public float Radius = 1f;
    public float MinDotForFacing = 0.2f;

    private void Awake()
    {
        if (allBoostArea == null)
        {
            allBoostArea = new List<CarBoostArea>();
        }

        allBoostArea.Add(this);
    }
    private void OnDestroy()
    {
        allBoostArea.Remove(this);
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
    public bool PointInside(Vector3 position)
    {
        return (position - transform.position).magnitude < Radius;

    }
    public bool IsFacing(Vector3 position, Vector3 direction)
    {
        // Takes the dot product of the unit vector toward the centre and the unit direction; at
        // 0.2 the heading must lie within about 78 degrees, and a zero direction fails.
        return Vector3.Dot((transform.position - position).normalized, direction.normalized) > MinDotForFacing;
    }
}
