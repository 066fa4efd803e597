/*
 * BeginCountDown runs one sequence: the warning shows for 3 seconds, then a zone of radius 12
 * gives points for timeGivingPoints seconds, then a hole of size 12 is cut into the table at this
 * object's position. The zone's state is exposed through isGivingPoints and currentRadius.
 */
using System.Collections;
using UnityEngine;

// warns, scores the balls standing in its zone, then opens a hole
public class HoleCreationWarning : MonoBehaviour
{
	public float timeGivingPoints = 5f;

	// shown while counting down
	public GameObject warning;
	// scaled to the zone while it gives points
	public Transform zone;

	[HideInInspector]
	public bool isGivingPoints;
	[HideInInspector]
	public float currentRadius;

	void Start ()
	{
		isGivingPoints = false;
		currentRadius = 0;
		if (warning != null) {
			warning.SetActive (false);
		}
		UpdateZone ();
	}

	public void BeginCountDown ()
	{
		StartCoroutine (CountDown ());
	}

	IEnumerator CountDown ()
	{
		if (warning != null) {
			warning.SetActive (true);
		}
		yield return new WaitForSeconds (3f);
		if (warning != null) {
			warning.SetActive (false);
		}

		isGivingPoints = true;
		currentRadius = 12f;
		UpdateZone ();
		yield return new WaitForSeconds (timeGivingPoints);

		isGivingPoints = false;
		currentRadius = 0;
		UpdateZone ();

		// The hole's position is passed in the table poly's local space, so the world position is
		// converted first.
		Vector3 position = TableManager.instance.tablePoly.transform.InverseTransformPoint (transform.position);
		TableManager.instance.MakeHoleHere (position, 12f, true, false, -1f);
	}

	void UpdateZone ()
	{
		if (zone != null) {
			zone.gameObject.SetActive (currentRadius > 0);
			zone.localScale = Vector3.one * currentRadius * 2;
		}
	}
}
