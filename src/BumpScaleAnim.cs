/*
 * Gives a transform a squash-and-stretch bounce. A hard hit throws the elastic easer's current
 * scale to a randomly stretched copy of its resting scale, and Update eases it back each frame.
 */
using UnityEngine;
using Rugs;



public class BumpScaleAnim : MonoBehaviour
{

	
	RugsElasticEaserVector3 scaleElastic;


	Vector3 newEaseBash;
	public Vector3 affectedAxisMin;
	public Vector3 affectedAxisMax;
	public Transform easeThisTransform;
	void Start ()
	{
		scaleElastic = new RugsElasticEaserVector3();
		if (easeThisTransform == null)
		{
			easeThisTransform = this.transform;
		}

		// The starting local scale becomes the resting target that every bump stretches from.
		scaleElastic.current = scaleElastic.target = easeThisTransform.localScale;
	}
	
	// Update is called once per frame
	void Update ()
	{

		scaleElastic.Update();
		easeThisTransform.localScale = scaleElastic.current;
	}

	public void OnCollisionEnter(Collision col)
	{
		// Only relative speeds above 100 count; comparing squares avoids a square root.
		if (col.relativeVelocity.sqrMagnitude > 100*100)
		{
			
			newEaseBash = scaleElastic.target;
			// Each axis gets its own factor: a resting x of 1 with a range of 0.8 to 1.2 jumps
			// somewhere in that span.
			newEaseBash.x *= UnityEngine.Random.Range(affectedAxisMin.x, affectedAxisMax.x);
			newEaseBash.y *= UnityEngine.Random.Range(affectedAxisMin.y, affectedAxisMax.y);
			newEaseBash.z *= UnityEngine.Random.Range(affectedAxisMin.z, affectedAxisMax.z);
			scaleElastic.current = newEaseBash;
		}
	}

}
