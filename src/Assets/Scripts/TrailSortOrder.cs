/*
 * Sets the attached TrailRenderer's sorting order once at start, and does nothing when there is no
 * TrailRenderer.
 */
using UnityEngine;

public class TrailSortOrder : MonoBehaviour
{
    public int order;

    TrailRenderer trail;
    
    void Start()
    {
        trail = GetComponent<TrailRenderer>();
        if (trail != null)
        {
            trail.sortingOrder = order;
        }
    }

    void Update()
    {
    }
}
