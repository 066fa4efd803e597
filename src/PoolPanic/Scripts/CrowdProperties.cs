/*
 * Holds tunable distances and forces for crowd grouping, spacing and ball attraction as an asset
 * created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Pool Panic/Crowd Properties")]
public class CrowdProperties : ScriptableObject {
	
	public float maxDistance = 20;
	public float pushAppartDistance = 6f;
	public float VelocityDecreaseFactor = 0.9f;
	public float JoiningForce = 0.2f;
	public float pushAppartForce = 1.0f;

	public float ballAttractionForce = 1.0f;
	public float ballMaxDistance = 30f;
	public float pushAppartBallDistance = 18f;
	public float pushAppartBallForce = 5f;
}
