/*
 * Holds spore tuning values in a ScriptableObject asset, created from the "Pool Panic/Spore
 * Properties" menu, so the same distances and forces can be shared and edited outside code.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Pool Panic/Spore Properties")]
public class SporeProperties : ScriptableObject
{
    public float maxDistance = 20;
    public float pushAppartDistance = 6;

    public float VelocityDecreaseFactor = 0.9f;

    public float JoiningForce = 0.2f;
    public float pushAppartForce = 1;

    public float ballAttractionForce = 1;
    public float ballMaxDistance = 30;

    public float pushAppartBallDistance = 18;
    public float pushAppartBallForce = 5;

    public float reseptorMaxDist = 10;
    public float reseptorMinDist = 2;
    public float reseptorAttractionForce = 8;
}
