/*
 * Keeps a static list of circular obstacles and answers nearest-obstacle queries by XZ distance.
 * Awake creates the list, but each object joins it only in Start and leaves in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class ObjectWithRadius : MonoBehaviour {

	internal static List<ObjectWithRadius> ObjectsWithRadiusList = null;
    public float radius = 1f;

    void Awake()
    {
        if (ObjectsWithRadiusList == null)
        {
            ObjectsWithRadiusList = new List<ObjectWithRadius>();
        }
    }

    void OnDestroy()
    {
        ObjectsWithRadiusList.Remove(this);
    }

    // Use this for initialization
    void Start()
    {
        ObjectsWithRadiusList.Add(this);
    }

	/// <summary>
	/// Returns the nearest obstacle whose circle overlaps a circle of radius rad at pos, comparing
	/// squared XZ distances. With radius 1 and rad 1 the limit is 4, so an obstacle 1.5 away (2.25
	/// squared) qualifies. Returns null when nothing overlaps or the list does not exist.
	/// </summary>
	public static ObjectWithRadius GetNearestClippingObsticle(Vector3 pos, float rad = 1f)
	{
		if (ObjectsWithRadiusList == null)
		{
			return null;
		}

		ObjectWithRadius nearest = null;
		// Starting at 1000000 squared means nothing farther than 1000 units can be chosen as
		// nearest.
		float nearestDist = 1000000f;
		float dist = 1000000f;
		for (int i = 0; i < ObjectsWithRadiusList.Count; i++)
		{
			var obstacle = ObjectsWithRadiusList[i];
			float clipDist = obstacle.radius + rad;
            dist = RugsUtilities.Vector3XZSqrDistance(obstacle.transform.position, pos);
            if (dist < nearestDist && clipDist * clipDist > dist)
			{
				nearestDist = dist;
				nearest = obstacle;
			}
		}

		return nearest;
	}

    /// <summary>
    /// The same search but ignoring radii, so it returns the closest obstacle however far it is,
    /// within that 1000-unit cap.
    /// </summary>
    public static ObjectWithRadius GetNearestObsticle(Vector3 pos)
    {
        if (ObjectsWithRadiusList == null)
        {
            return null;
        }

        ObjectWithRadius nearest = null;
        float nearestDist = 1000000f;
        float dist = 1000000f;
        for (int i = 0; i < ObjectsWithRadiusList.Count; i++)
        {
            var obstacle = ObjectsWithRadiusList[i];
            dist = RugsUtilities.Vector3XZSqrDistance(obstacle.transform.position, pos);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = obstacle;
            }
        }

        return nearest;
    }

    // Update is called once per frame
    void Update ()
    {
		
	}

	/// <summary>
	/// In the editor, draws the radius as a half-transparent yellow sphere while the object is
	/// selected.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Color c = Color.yellow;
		c.a = 0.5f;
		Gizmos.color = c;

        Gizmos.DrawSphere(transform.position, radius);
	}
}
