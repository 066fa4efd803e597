/*
 * Shared tuning asset for spore flocking, created from the asset menu. Every spore that references
 * the asset reads these values live, so an edit affects them all.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Pool Panic/Spore 2 Properties")]
public class Spore2Properties : ScriptableObject
{
    public float FlockMinDot = -0.5f;
    public float FlockMinDistance = 20;
    public float AlignmentLerp = 0.1f;
    public float CentreForce = 0.1f;
    public float SeperationForce = 0.1f;
    public float Speed = 1;
    public float PushAwayDistance = 4;
    public float pushAwayFactor = 5;
    public float VelocityDecreaseFactor = 0.9f;
    public float POIFactor = 3;
    public float Height = 2;
    public float MinPOIDist = 0.3f;
}
