/*
 * Stores tunable distances, forces, speeds and a velocity decrease factor as a ScriptableObject
 * asset created from the editor's asset menu, so objects that reference the asset read one shared
 * set of values.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Pool Panic/Blob Properties")]
public class BlobProperties : ScriptableObject {
    public float maxDistance = 20;
    public float pushAppartDistance = 6;
    public float VelocityDecreaseFactor = 0.9f;
    public float JoiningForce = 0.2f;
    public float pushAppartForce = 1;

    public float ballAttractionForce = 1;
    public float ballMaxDistance = 30;
    public float pushAppartBallDistance = 18;
    public float pushAppartBallForce = 5;
    public float blobInternalSpacing = 3;
    public float blobInternalLerpSpeed = 10;
    public float blobJoinDistance = 4;
}
