/*
 * Subclass of MapFollower that adds a map blocker name and runs the base Start and FixedUpdate
 * unchanged.
 */
using UnityEngine;
using Rugs;

public class MapFollowerSurvivor : MapFollower{

    public PoolPanicSaveData.MapBlockerNames mapBlockerName;

    // Use this for initialization
    internal override void Start()
    {
        base.Start();
    }

    internal override void FixedUpdate()
    {
        base.FixedUpdate();
    }
}
